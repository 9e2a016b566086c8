/*
 * Draws a frame that follows the selected control. Highlight reparents the frame onto the target
 * and sizes it to the target plus Margin, tweening there when the frame is already visible and
 * jumping there and fading in when it is hidden. Hide moves the frame back under the root UI and
 * fades it out, after which it deactivates itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    public class SelectionHighlighter : MonoBehaviour
    {
        [SerializeField]
        private float Margin = 4;

        private Sequence _moveAndResizeTween;
        private Graphic _graphic;
        private Color _originalColor;

        private bool Visible { get; set; }

        private void SetVisible(bool value, bool instant = false)
        {
            // The instant path sets alpha and active state whatever Visible already is; Awake uses
            // it to start hidden.
            if (instant)
            {
                Visible = value;
                gameObject.SetActive(value);
                var color = _originalColor;
                color.a = value ? 1 : 0;
                _graphic.color = color;
            }
            else if (Visible != value)
            {
                Visible = value;
                if (value)
                {
                    gameObject.SetActive(true);
                    // Killing the graphic's tweens first stops an unfinished fade-out's OnComplete
                    // from deactivating the object after this fade-in.
                    DOTween.Kill(_graphic);
                    _graphic.DOFade(1, 0.15f);
                }
                else
                {
                    DOTween.Kill(_graphic);
                    _graphic.DOFade(0, 0.15f).OnComplete(() => gameObject.SetActive(false));
                }
            }
        }

        private void Awake()
        {
            _graphic = GetComponent<Graphic>();
            _originalColor = _graphic.color;
            SetVisible(false, true);
        }

        public void Highlight(RectTransform target)
        {
            var size = target.rect.size;
            // A 100x40 target with Margin 4 gives a size of 104x44.
            size.x += Margin;
            size.y += Margin;

            var rt = (RectTransform)transform;
            // worldPositionStays keeps the frame where it is on screen, so the tween below travels
            // from the old target to the new one.
            rt.SetParent(target, true);

            _moveAndResizeTween?.Kill();
            if (Visible)
            {
                _moveAndResizeTween = DOTween.Sequence();
                _moveAndResizeTween.Insert(0, rt.DOAnchorPos(Vector2.zero, 0.15f).SetEase(Ease.InOutSine));
                _moveAndResizeTween.Insert(0, DOTween.To(() => rt.sizeDelta, v => rt.sizeDelta = v, size, 0.15f));
                _moveAndResizeTween.OnKill(() => _moveAndResizeTween = null);
            }
            else
            {
                rt.anchoredPosition = Vector2.zero;
                rt.sizeDelta = size;
                SetVisible(true);
            }
        }

        public void Hide()
        {
            // A running move would carry the frame toward the root's centre once it is reparented.
            _moveAndResizeTween?.Kill();
            transform.SetParent(Main.UI.transform, true);
            SetVisible(false);
        }
    }
}

/*
 * Fades a TextMeshPro label in when the parent level container enters the playable area, and fades
 * it out when the container leaves. It can also replace the label's text with a text asset's
 * contents at startup. Awake caches the label, the container and the authored colour, then hides
 * the label instantly. OnEnable and OnDisable attach and detach the container's two events, and
 * both handlers route into SetVisibility.
 */
using DG.Tweening;
using PlantsGame.Levels;
using TMPro;
using UnityEngine;

namespace PlantsGame
{
    [RequireComponent(typeof(TMP_Text))]
    public class CreditsText : MonoBehaviour
    {
        private TMP_Text _label;
        private LevelContainer _levelContainer;
        private bool _visible;
        private Color _originalColor;

        [SerializeField] private TextAsset _copyTextFrom;

        private void Awake()
        {
            _label = GetComponent<TMP_Text>();
            _levelContainer = GetComponentInParent<LevelContainer>();
            _originalColor = _label.color;
            // The instant hide sets alpha to zero, so the first fade-in starts from fully
            // transparent.
            SetVisibility(false, true);
            if (_copyTextFrom != null) _label.text = _copyTextFrom.text;
        }

        private void OnEnable()
        {
            _levelContainer.AddedToPlayableArea += HandleAddedToPlayableArea;
            _levelContainer.RemovedFromPlayableArea += HandleRemovedFromPlayableArea;
        }

        private void OnDisable()
        {
            _levelContainer.AddedToPlayableArea -= HandleAddedToPlayableArea;
            _levelContainer.RemovedFromPlayableArea -= HandleRemovedFromPlayableArea;
        }

        private void HandleAddedToPlayableArea()
        {
            SetVisibility(true, false);
        }

        private void HandleRemovedFromPlayableArea()
        {
            SetVisibility(false, false);
        }

        private void SetVisibility(bool value, bool instant = false)
        {
            // A non-instant call that would not change the state is ignored, so a repeated event
            // does not restart a running fade. Instant calls always apply.
            if (!instant && _visible == value) return;
            _visible = value;
            // Stops any running fade on the label so that the old tween cannot keep driving the
            // colour against this new change.
            _label.DOKill();
            if (instant)
            {
                _label.enabled = false;
                var invisibleColor = _originalColor;
                invisibleColor.a = 0;
                _label.color = value ? _originalColor : invisibleColor;
            }
            else
            {
                _label.enabled = true;
                if (value)
                {
                    _label.DOFade(1, 1.0f);
                }
                else
                {
                    // The label is disabled only once the one-second fade has finished. A later
                    // DOKill stops the tween before this callback runs.
                    _label.DOFade(0, 1.0f).OnComplete(() => _label.enabled = false);
                }
            }
        }
    }
}

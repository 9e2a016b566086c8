using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    /// <summary>
    /// A dialog GameUI opens, stacks and closes. Showing fades its CanvasGroup in and scales it up
    /// from 90%; once hidden the object is deactivated, so its tab managers and buttons only act
    /// while the window is shown. Opened and Closed fire at once, before the fade finishes.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class Window : MonoBehaviour, IWindow, IPointerEnterHandler, IPointerExitHandler
    {
        private static readonly List<Selectable> Selectables = new List<Selectable>();

        [SerializeField] private bool _reopenWhenOtherWindowClosed;
        [SerializeField] private Color _overlayColor = new Color(0f, 0f, 0f, 0.5f);

        private CanvasGroup _canvasGroup;
        private VisibilityTweener _visibilityTweener;
        private bool _pointerOver;

        public event Action<IWindow> Opened;
        public event Action<IWindow> Closed;

        public bool Visible { get; private set; }
        public bool PointerOverWindow => Visible && _pointerOver;
        public bool ReopenWhenOtherWindowClosed => _reopenWhenOtherWindowClosed;
        public Color OverlayColor => _overlayColor;

        /// <summary>
        /// Made on first use, because GameUI may hide a window before the window's own Awake has
        /// run.
        /// </summary>
        private VisibilityTweener VisibilityTweener
        {
            get
            {
                if (_visibilityTweener == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                    _visibilityTweener = new VisibilityTweener(this, () => Visibility, v => Visibility = v, Visible)
                    {
                        DurationIn = 0.2f,
                        DurationOut = 0.15f,
                    };
                }

                return _visibilityTweener;
            }
        }

        private float Visibility
        {
            get => _canvasGroup.alpha;
            set
            {
                _canvasGroup.alpha = Mathf.Clamp01(value);
                transform.localScale = Vector3.one * Mathf.Lerp(0.9f, 1f, value);
                // Only a hidden window is deactivated; a window being shown starts its fade at 0.
                if (value <= 0f && !Visible)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        public void Open()
        {
            SetVisible(true);
        }

        public void Close()
        {
            SetVisible(false);
        }

        public void ProcessCancel()
        {
            Close();
        }

        /// <summary>
        /// instant skips the fade. The events fire only when the visibility changes.
        /// </summary>
        public void SetVisible(bool value, bool instant = false)
        {
            if (Visible == value && !instant)
            {
                return;
            }

            var changed = Visible != value;
            Visible = value;

            if (value)
            {
                gameObject.SetActive(true);
                VisibilityTweener.SetVisible(true, instant);

                if (changed)
                {
                    // GameUI closes the previously open window in this handler, so the selection
                    // below comes after that window has given up its own.
                    Opened?.Invoke(this);
                }

                if (Main.InputHandler.UsingGamepad)
                {
                    DoInitialSelection();
                }
            }
            else
            {
                _pointerOver = false;
                VisibilityTweener.SetVisible(false, instant);

                if (changed)
                {
                    // Cleared before Closed, since GameUI may reopen a stacked window there.
                    EventSystem.current.SetSelectedGameObject(null);
                    Closed?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Selects the first active, interactable selectable in the window, or the window itself
        /// when there is none, so a gamepad can navigate from there.
        /// </summary>
        public void DoInitialSelection()
        {
            GetComponentsInChildren(false, Selectables);
            var first = Selectables.Find(s => s.IsInteractable());
            EventSystem.current.SetSelectedGameObject(first != null ? first.gameObject : gameObject);
            Selectables.Clear();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _pointerOver = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _pointerOver = false;
        }
    }
}

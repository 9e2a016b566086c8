/*
 * Keeps keyboard and gamepad selection inside a ScrollRect visible, and can replace mouse-wheel
 * scrolling with tweened smooth scrolling. Selection events from child items bubble up to
 * OnSelect, which calls ScrollIntoFocus; that method works out a new viewport top and passes it to
 * ScrollTo, which tweens the ScrollRect's verticalNormalizedPosition. Every ScrollRect value
 * change runs HandleScrollChanged, which recomputes ViewportTop, ViewportBottom and ContentHeight
 * in content-local y. All scroll maths reads those cached values, so they stay stale until the
 * first value change. Pointer hover and release give selection back to this object, and a later
 * move event restores selection into the list.
 */
using DG.Tweening;
using MEC;
using static PlantsGame.Configs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    public class ScrollRectSelectionManager : MonoBehaviour, ISelectionManager, ISelectionSource, IMoveHandler, IScrollHandler
    {
        public bool FocusScrollOnSelected { get; set; } = true;

        /// <summary>
        /// Gap, in content-local units, left above a target by the RectTransform overload of
        /// ScrollToTop.
        /// </summary>
        private const float ScrollToMargin = 20;

        public ScrollRect ScrollRect => _scrollRect;

        [SerializeField]
        private ScrollRect _scrollRect;
        [SerializeField, Tooltip("Enable smooth scrolling (when using mouse), override ScrollRect default behavior")]
        private bool _smoothScroll;
        [SerializeField, Range(0, 1)]
        private float FocusDeadZone = 0.5f;

        public delegate void ScrollChangedEvent(float scrollValue, int scrollDirection);
        public event ScrollChangedEvent ScrollChanged;

        private Tweener _scrollTween;
        private CoroutineHandle _scrollDelayedHandle;
        private float _previousScrollPosition;
        private int _scrollDirection;
        private float _scrollSensitivity;
        private float _scrollTarget;
        /// <summary>
        /// Remembered so DoInitialSelection can return to the item that was last hovered or
        /// selected.
        /// </summary>
        private GameObject _lastSelected;
        /// <summary>
        /// Frame in which OnEnable ran; ScrollIntoFocus waits one frame when called during that
        /// frame.
        /// </summary>
        private int _enabledInFrame;
        private bool _insideScrollChangedHandler;
        public float ViewportTop { get; private set; }
        public float ViewportBottom { get; private set; }
        public float ContentHeight { get; private set; }
        public float ViewportHeight { get; private set; }

        private bool NotAnchoredToTop => _scrollRect != null && _scrollRect.content != null &&
            (_scrollRect.content.anchorMin.y < 1 || _scrollRect.content.anchorMax.y < 1);

        /// <summary>
        /// Starts with the direction set to 1 and the previous position at 1, matching
        /// verticalNormalizedPosition 1, which is the top.
        /// </summary>
        private void Awake()
        {
            _scrollDirection = 1;
            ViewportHeight = _scrollRect.viewport.rect.height;
            _previousScrollPosition = 1;

            if (_smoothScroll)
            {
                // The ScrollRect's own wheel sensitivity is stored and then set to zero, so its
                // built-in wheel scrolling stops moving the content; OnScroll uses the stored
                // value as its multiplier instead.
                _scrollSensitivity = _scrollRect.scrollSensitivity;
                _scrollRect.scrollSensitivity = 0;
            }

            Game.ScreenSizeChanged += HandleScreenSizeChanged;
            _scrollRect.onValueChanged.AddListener(HandleScrollChanged);
        }

        private void OnEnable()
        {
            // The smooth-scroll target restarts from where the viewport is now, so the first wheel
            // step does not jump to an old target.
            _scrollTarget = ViewportTop;
            _enabledInFrame = Time.frameCount;

            Main.InputHandler.EnableGamepadScrolling = true;
        }

        private void OnDisable()
        {
            Main.InputHandler.EnableGamepadScrolling = false;
        }

        private void OnDestroy()
        {
            Game.ScreenSizeChanged -= HandleScreenSizeChanged;
        }

        public bool OnSelect(ISelectionSource source, BaseEventData eventData)
        {
            _lastSelected = source.gameObject;

            // Only selection that does not come from a pointer scrolls the list. Selection raised
            // from a ScrollChanged listener is skipped, so a scroll cannot start a second scroll
            // from inside its own callback.
            if (FocusScrollOnSelected && !_insideScrollChangedHandler && eventData is not PointerEventData)
            {
                ScrollIntoFocus(source.transform as RectTransform);
            }

            // Returning true lets the event keep bubbling to managers higher up.
            return true;
        }

        public bool OnPointerEnter(ISelectionSource source)
        {
            if (source.gameObject != EventSystem.current.currentSelectedGameObject)
            {
                // Selection moves to this manager's object, not to the hovered item, so an older
                // keyboard selection is dropped while the hovered item is still remembered below.
                EventSystem.current.SetSelectedGameObject(gameObject);
            }

            _lastSelected = source.gameObject;
            return true;
        }

        public bool OnPointerExit(ISelectionSource source)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
            return true;
        }

        public bool OnPointerUp(ISelectionSource source)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
            return true;
        }

        /// <summary>
        /// Move events reach this object while it holds selection itself, after a pointer has
        /// handed focus back, so the next navigation input selects an item again.
        /// </summary>
        public void OnMove(AxisEventData eventData)
        {
            DoInitialSelection();
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (_smoothScroll)
            {
                var scroll = eventData.scrollDelta.y;

                // Accelerate neutral scrolling, decelerate reverse scrolling
                if ((_scrollTarget - ViewportTop) * scroll > 0)
                {
                    _scrollTarget += scroll * _scrollSensitivity;
                }
                else
                {
                    _scrollTarget = ViewportTop + scroll;
                }

                // Prevent excessive scrolling
                const float excessMargin = 0.6f;
                var excess = ViewportHeight * excessMargin;
                // With ViewportHeight 400 the target stays within 240 of the current top. The
                // second clamp keeps it inside the valid range from ViewportHeight minus
                // ContentHeight up to 0.
                _scrollTarget = Mathf.Clamp(_scrollTarget, ViewportTop - excess, ViewportTop + excess);
                _scrollTarget = Mathf.Clamp(_scrollTarget, ViewportHeight - ContentHeight, 0);

                ScrollTo(_scrollTarget);
            }
        }

        private static readonly List<Selectable> TempSelectableList = new();

        /// <summary>
        /// Prefers the last selected item if it is still active in the hierarchy. Otherwise it
        /// takes the first child Selectable whose content-local y lies below ViewportTop, meaning
        /// below the viewport's top edge.
        /// </summary>
        public void DoInitialSelection()
        {
            if (_lastSelected != null && _lastSelected.gameObject.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(_lastSelected.gameObject);
            }
            else
            {
                GetComponentsInChildren(false, TempSelectableList);

                foreach (var selectable in TempSelectableList)
                {
                    if (_scrollRect.content.transform.InverseTransformPoint(selectable.transform.position).y < ViewportTop)
                    {
                        EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                        return;
                    }
                }

                TempSelectableList.Clear();

                // Fallback: if we didn't find anything, maybe we're over-scrolled (eg. ticked NonSelectables here) use first Selectable
                EventSystem.current.SetSelectedGameObject(GetComponentInChildren<Selectable>().gameObject);
            }
        }

        /// <summary>
        /// Converts a content-local viewport-top target into a normalized position. With
        /// ContentHeight 1000 and ViewportHeight 400, a target of 0 gives InverseLerp(400, 1000,
        /// 1000) = 1 (top), -600 gives 0 (bottom) and -300 gives 0.5. Any running tween is killed
        /// first, so only the newest target is animated.
        /// </summary>
        public void ScrollTo(float scrollTarget, bool instant = false, Action onComplete = null)
        {
            _scrollTarget = scrollTarget;

            var scrollAmount = Mathf.InverseLerp(ViewportHeight, ContentHeight, scrollTarget + ContentHeight);
            _scrollTween?.Kill();

            if (instant)
            {
                _scrollRect.verticalNormalizedPosition = scrollAmount;
                onComplete?.Invoke();
                return;
            }

            _scrollTween = DOTween.To(() => _scrollRect.verticalNormalizedPosition, f => _scrollRect.verticalNormalizedPosition = f, scrollAmount, 0.3f)
                .SetEase(Ease.InOutSine)
                .OnComplete(() =>
                {
                    _scrollTween = null;
                    onComplete?.Invoke();
                });
        }

        public void ScrollToTop(bool instant = false)
        {
            ScrollTo(0, instant);
        }

        public void ScrollToTop(RectTransform target, bool instant = false, Action onComplete = null)
        {
            // Puts the target's pivot ScrollToMargin units below the top edge of the viewport.
            var scrollTarget = _scrollRect.content.transform.InverseTransformPoint(target.position).y + ScrollToMargin;
            ScrollTo(scrollTarget, instant, onComplete);
        }

        public void ScrollIntoFocus(RectTransform target, bool instant = false)
        {
            // Cancels any delayed call that is still pending, so only the latest target is
            // scrolled to.
            Timing.KillCoroutines(_scrollDelayedHandle);

            if (Time.frameCount <= _enabledInFrame)
            {
                // Local points are unreliable in the frame the scroll rect gets enabled, so just wait a frame
                _scrollDelayedHandle = Timing.RunCoroutine(ScrollIntoFocusDelayed(target, instant));
                return;
            }

            var localPoint = _scrollRect.content.transform.InverseTransformPoint(target.position).y;

            // The focus band runs from ViewportBottom + padding up to ViewportTop - padding.
            // Example: top -200, bottom -600, height 400 and dead zone 0.5 give padding 100 and a
            // band of -500 to -300. A target at -550 is 50 below the band, so the new top is -250.
            // Targets inside the band do not scroll.
            var padding = ViewportHeight * (1 - FocusDeadZone) * .5f;

            var bottom = ViewportBottom + padding;
            var top = ViewportTop - padding;

            if (localPoint < bottom)
            {
                ScrollTo(ViewportTop - (bottom - localPoint), instant);
            }
            else if (localPoint > top)
            {
                ScrollTo(ViewportTop + (localPoint - top), instant);
            }
        }

        private IEnumerator<float> ScrollIntoFocusDelayed(RectTransform target, bool instant)
        {
            // Runs the check again on the next frame, when frameCount has passed _enabledInFrame.
            yield return float.NegativeInfinity;
            ScrollIntoFocus(target, instant);
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; it fills in the
        /// ScrollRect reference from the children.
        /// </summary>
        private void Reset()
        {
            if (_scrollRect == null)
            {
                _scrollRect = GetComponentInChildren<ScrollRect>();
            }
        }

        private void HandleScrollChanged(Vector2 scroll)
        {
            // Direction is 1 when the normalized position grows toward the top and -1 when it
            // shrinks; equal values keep the last direction.
            if (scroll.y > _previousScrollPosition)
            {
                _scrollDirection = 1;
            }
            else if (scroll.y < _previousScrollPosition)
            {
                _scrollDirection = -1;
            }

            _previousScrollPosition = scroll.y;

            ContentHeight = _scrollRect.content.sizeDelta.y;
            ViewportHeight = _scrollRect.viewport.rect.height;
            // Bounds in content-local y. With ContentHeight 1000 and ViewportHeight 400, position
            // 1 gives bottom -400 and top 0, and position 0 gives bottom -1000 and top -600.
            ViewportBottom = Mathf.Max(0, ContentHeight - ViewportHeight) * _scrollRect.verticalNormalizedPosition - ContentHeight;
            ViewportTop = ViewportBottom + ViewportHeight;

            // The flag is true only while listeners run, so OnSelect does not scroll during the
            // callback.
            _insideScrollChangedHandler = true;
            ScrollChanged?.Invoke(scroll.y, _scrollDirection);
            _insideScrollChangedHandler = false;
        }

        private void HandleScreenSizeChanged(int width, int height)
        {
            // Only the height is refreshed here; the viewport bounds wait for the next scroll
            // change.
            ViewportHeight = _scrollRect.viewport.rect.height;
        }

        Transform ISelectionSource.transform => transform;
        GameObject ISelectionSource.gameObject => gameObject;
    }
}

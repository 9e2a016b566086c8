/*
 * Builds and runs the sandbox prop catalog window. On Awake it creates one PropButtonSet per
 * catalog category except Id 0, with a matching top tab and left tab button for each, and fills
 * the sets with pooled PropButtons. Arrow buttons, tab-switch input and tab clicks jump to a
 * category by selecting its first button. Opening and closing slide a moving parent on or off
 * screen, and closing deactivates the object. Each scroll change updates the set OnScreen flags
 * over a tracked visible index range, highlights the current category's tabs and slides the top
 * tab bar to follow the scroll.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using MEC;
using PlantsGame.Achievements;
using PlantsGame.Sandbox;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    public class CatalogUI : MonoBehaviour, IWindow, IVisibilityToggle, ISelectionManager
    {
        /// <summary>
        /// Cached ID of a global shader float. It is set to the viewport height in screen pixels
        /// while the catalog is enabled and to 999999 when disabled.
        /// </summary>
        private static readonly int PropButtonClippingScreenY = Shader.PropertyToID("PropButtonClippingScreenY");

        /// <summary>
        /// Tolerance, in the same units as set Top/Bottom and viewport edges, used when deciding
        /// whether a set edge counts as inside the viewport.
        /// </summary>
        private const float VisibilityMargin = 5f;

        [SerializeField] private NonSelectableButton _closeButton = default;
        [SerializeField] private NonSelectableButton _categoryLeftButton = default;
        [SerializeField] private NonSelectableButton _categoryRightButton = default;

        [SerializeField] private RectTransform _topCategoryGroup = default;
        [SerializeField] private RectTransform _topCategoryButtonParent = default;
        [SerializeField] private NonSelectableButton _topCategoryButtonPrototype = default;

        [SerializeField] private RectTransform _leftCategoryGroup = default;
        [SerializeField] private RectTransform _leftCategoryButtonParent = default;
        [SerializeField] private NonSelectableButton _leftCategoryButtonPrototype = default;

        [FormerlySerializedAs("_buttonsParent")]
        [SerializeField] private RectTransform _propButtonSetParent = default;
        [SerializeField] private PropButtonSet _propButtonSetPrototype = default;

        [SerializeField] private TMP_Text _tooltip = default;
        [SerializeField] private RectTransform _movingParent = default;
        [SerializeField] private Color _overlayColor = default;

        /// <summary>
        /// The three lists are filled in step, one set and then its top and left tab per category,
        /// so one index addresses the same category in all of them.
        /// </summary>
        private readonly List<NonSelectableButton> _topCategoryButtons = new();
        private readonly List<NonSelectableButton> _leftCategoryButtons = new();
        private readonly List<PropButtonSet> _propButtonSets = new();
        /// <summary>
        /// Index of the highlighted tabs. It stays -1 until the first scroll change, so there is no
        /// earlier tab to clear.
        /// </summary>
        private int _activeCategoryIndex = -1;
        /// <summary>
        /// Base for relative navigation by arrows and tab switching. It is -1 until Awake sets it
        /// to 0.
        /// </summary>
        private int _targetCategoryIndex = -1;
        /// <summary>
        /// Time.time until which scroll changes may not overwrite _targetCategoryIndex. A jump sets
        /// it one second ahead, so passing over intermediate categories keeps the chosen target.
        /// </summary>
        private float _allowSetTargetCategoryIndex;

        /// <summary>
        /// Inclusive range of sets currently flagged on screen, moved step by step by
        /// CheckCategoryVisibility. CreateContent starts it spanning every set.
        /// </summary>
        private int _topVisibleCategoryIndex;
        private int _bottomVisibleCategoryIndex;

        private ScrollRectSelectionManager _scrollRectManager;

        public event Action<IWindow> Closed;
        public event Action<IWindow> Opened;

        public bool PointerOverWindow => true;

        GameObject IWindow.gameObject => gameObject;

        public Color OverlayColor => _overlayColor;

        public bool AllowCameraControl => false;
        public TMP_Text Tooltip => _tooltip;

        public bool Visible { get; set; }

        public bool ReopenWhenOtherWindowClosed => false;

        private void Awake()
        {
            _closeButton.Clicked += Close;

            _scrollRectManager = GetComponentInChildren<ScrollRectSelectionManager>();
            _scrollRectManager.ScrollChanged += HandleScrollChanged;

            // The lists are filled here, before any open, enable or scroll callback indexes into
            // them.
            CreateContent();

            _categoryLeftButton.Clicked += () => ScrollToCategory(_targetCategoryIndex - 1);
            _categoryRightButton.Clicked += () => ScrollToCategory(_targetCategoryIndex + 1);
            // The direction is added to the current target. ScrollToCategory clamps the result, so
            // stepping past either end stays on the first or last category.
            GetComponent<TabEvents>().TabSwitched += direction => ScrollToCategory(_targetCategoryIndex + direction);

            _targetCategoryIndex = 0;
        }

        private void OnEnable()
        {
            // Deferred through Timing with zero delay, so the body runs on a later update instead
            // of inside OnEnable.
            Timing.CallDelayed(0, () =>
            {
                foreach (PropButtonSet buttonSet in _propButtonSets)
                {
                    buttonSet.Refresh();
                }

                // Running both directions from the stored indices lets each end of the visible
                // range shrink or grow to fit the current scroll position.
                CheckCategoryVisibility(-1);
                CheckCategoryVisibility(1);

                // Update clipping in shaders
                float canvasScaleFactor = GetComponentInParent<Canvas>().scaleFactor;
                float viewportHeight = _scrollRectManager.ScrollRect.viewport.rect.height;
                // Converts canvas units to screen pixels. For example, a 600-unit viewport at
                // scale factor 1.5 gives 900.
                float viewportHeightInScreenSpace = viewportHeight * canvasScaleFactor;
                Shader.SetGlobalFloat(PropButtonClippingScreenY, viewportHeightInScreenSpace);
                // Bottom padding of three quarters of the viewport (450 for a 600 viewport) adds
                // content below the last set, letting it scroll further up into the viewport.
                _propButtonSetParent.GetComponent<VerticalLayoutGroup>().padding.bottom = Mathf.RoundToInt(viewportHeight * 0.75f);
            });

            // The left tab column is shown for non-gamepad input and the top tab bar for gamepad.
            // This is re-decided on each enable.
            _leftCategoryGroup.gameObject.SetActive(!Main.InputHandler.UsingGamepad);
            _topCategoryGroup.gameObject.SetActive(Main.InputHandler.UsingGamepad);
        }

        private void OnDisable()
        {
            Shader.SetGlobalFloat(PropButtonClippingScreenY, 999999);
        }

        /// <summary>
        /// Passing instant reruns the branch even when Visible already equals value, snapping the
        /// panel to its end position.
        /// </summary>
        public void SetVisible(bool value, bool instant = false)
        {
            // The catalog can only re-open while in sandbox mode. Attempting to close it in play mode is fine though.
            if (!Visible && value && !Main.Game.InSandboxMode)
            {
                return;
            }

            if (instant || Visible != value)
            {
                if (value)
                {
                    gameObject.SetActive(true);
                    Opened?.Invoke(this);

                    // Stops any slide still running, so reversing mid-animation doesn't leave two
                    // tweens fighting over the position.
                    _movingParent.DOKill();
                    if (instant)
                    {
                        SetMovingParentAnchorPosY(0);
                    }
                    else
                    {
                        RuntimeManager.PlayOneShot(Configs.Sound.CatalogOpen);
                        _movingParent.DOAnchorPosY(0, 0.3f).SetEase(Ease.InOutCubic);
                    }
                    // Selection and localized names are refreshed on every open, not only on the
                    // first.
                    DoInitialSelection();

                    RefreshLocalizedCategoryNames();

                    Stats.Increment(Stat.OpenedCatalog);
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(null);

                    _movingParent.DOKill();
                    if (instant)
                    {
                        // An instant close hides immediately. An animated close deactivates only
                        // when the tween completes, so Closed fires while the panel is still
                        // sliding out.
                        gameObject.SetActive(false);
                        SetMovingParentAnchorPosY(GetMovingParentOffscreenY());
                    }
                    else
                    {
                        RuntimeManager.PlayOneShot(Configs.Sound.CatalogClose);
                        // The off-screen target is twice the panel height downward. For example, a
                        // 500-high panel moves to -1000.
                        _movingParent.DOAnchorPosY(GetMovingParentOffscreenY(), 0.4f).SetEase(Ease.InOutCubic)
                            .OnComplete(() => gameObject.SetActive(false));
                    }
                    Closed?.Invoke(this);
                }
                // Set after Opened or Closed fire, so their handlers still read the previous
                // Visible value.
                Visible = value;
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
        /// Each ISelectionManager callback here does nothing and returns false.
        /// </summary>
        public bool OnSelect(ISelectionSource source, BaseEventData eventData)
        {
            return false;
        }

        public bool OnPointerEnter(ISelectionSource source)
        {
            return false;
        }

        public bool OnPointerExit(ISelectionSource source)
        {
            return false;
        }

        public bool OnPointerUp(ISelectionSource source)
        {
            return false;
        }

        public void OnDeactivateSelectedButton()
        {
            // When the selected button is deactivated, selection moves to the scroll rect
            // manager's object instead of being left empty.
            EventSystem.current.SetSelectedGameObject(_scrollRectManager.gameObject);
        }

        /// <summary>
        /// Runs on each open. One async lookup is started per category, and on completion the same
        /// text goes to its left tab, top tab and the set's own text. This relies on the three
        /// lists sharing indices.
        /// </summary>
        private void RefreshLocalizedCategoryNames()
        {
            for (int i = 0; i < _propButtonSets.Count; i++)
            {
                PropButtonSet categoryButtonSet = _propButtonSets[i];
                NonSelectableButton leftButton = _leftCategoryButtons[i];
                NonSelectableButton topButton = _topCategoryButtons[i];
                categoryButtonSet.Category.LocalizedName.GetLocalizedStringAsync().Completed += n =>
                {
                    leftButton.GetComponentInChildren<TMP_Text>().text = n.Result;
                    topButton.GetComponentInChildren<TMP_Text>().text = n.Result;
                    categoryButtonSet.GetComponentInChildren<TMP_Text>().text = n.Result;
                };
            }
        }

        private float GetMovingParentOffscreenY()
        {
            return -_movingParent.rect.size.y * 2;
        }

        private void HandleScrollChanged(float scrollValue, int scrollDirection)
        {
            // Visibility is updated first, because the fallback below reads
            // _topVisibleCategoryIndex.
            CheckCategoryVisibility(scrollDirection);

            float verticalNormalizedPos = _scrollRectManager.ScrollRect.verticalNormalizedPosition;
            float topButtonBarContentWidth = _topCategoryButtonParent.sizeDelta.x;
            float topButtonBarGroupWidth = ((RectTransform)_topCategoryButtonParent.parent).rect.width;

            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            int currentCategoryIndex;
            // A selected prop button decides the current category by the set it sits in.
            if (selectedObject != null && selectedObject.TryGetComponent(out PropButton prop))
            {
                currentCategoryIndex = _propButtonSets.IndexOf(prop.GetComponentInParent<PropButtonSet>());
            }
            else
            {
                currentCategoryIndex = _topVisibleCategoryIndex;
                // Otherwise the top visible set is used, unless its top is more than the margin
                // above the viewport top; then the next set counts. For example, with ViewportTop
                // 100 and Top 110, 110 > 105, so the index advances.
                if (_propButtonSets[currentCategoryIndex].Top > _scrollRectManager.ViewportTop + VisibilityMargin)
                {
                    ++currentCategoryIndex;
                }
            }
            // Clamping covers IndexOf returning -1 and advancing past the last set.
            currentCategoryIndex = Mathf.Clamp(currentCategoryIndex, 0, _topCategoryButtons.Count - 1);

            int previousCategoryIndex = Mathf.Max(0, currentCategoryIndex - 1);

            PropButtonSet currentButtonSet = _propButtonSets[currentCategoryIndex];
            PropButtonSet previousButtonSet = _propButtonSets[previousCategoryIndex];

            // Maps a set's Top to the normalized scroll position at which it starts. With a
            // viewport of 600 and content of 2000 the divisor is -1400, so a Top of -700 gives 1 -
            // 0.5 = 0.5.
            float currStart = 1 - currentButtonSet.Top / (_scrollRectManager.ViewportHeight - _scrollRectManager.ContentHeight);
            float prevStart = 1 - previousButtonSet.Top / (_scrollRectManager.ViewportHeight - _scrollRectManager.ContentHeight);

            // InverseLerp clamps blend to 0..1: 0 at the previous set's start, 1 at the current
            // one's. For index 0 both starts are equal and blend is 0.
            float blend = Mathf.InverseLerp(prevStart, currStart, verticalNormalizedPos);

            NonSelectableButton currentCategoryButton = _topCategoryButtons[currentCategoryIndex];
            NonSelectableButton previousCategoryButton = _topCategoryButtons[previousCategoryIndex];
            float currCenter = currentCategoryButton.transform.localPosition.x;
            float prevCenter = previousCategoryButton.transform.localPosition.x;
            // Interpolates between the two tab centers. Subtracting half the group width places
            // that point at the middle of the visible bar.
            float pos = Mathf.Lerp(prevCenter, currCenter, blend) - topButtonBarGroupWidth * 0.5f;
            // Negated and clamped so the bar never scrolls past its ends. For example, a group of
            // 800 and content of 1500 allow offsets from -700 to 0.
            pos = Mathf.Clamp(-pos, topButtonBarGroupWidth - topButtonBarContentWidth, 0);

            Vector2 position = _topCategoryButtonParent.anchoredPosition;
            position.x = pos;
            _topCategoryButtonParent.anchoredPosition = position;

            // Tab highlights change only when the category changes, clearing the old pair before
            // setting the new one.
            if (currentCategoryIndex != _activeCategoryIndex)
            {
                if (_activeCategoryIndex > -1)
                {
                    _topCategoryButtons[_activeCategoryIndex].Active = false;
                    _leftCategoryButtons[_activeCategoryIndex].Active = false;
                }
                _activeCategoryIndex = currentCategoryIndex;
                _topCategoryButtons[_activeCategoryIndex].Active = true;
                _leftCategoryButtons[_activeCategoryIndex].Active = true;

                // The target follows scrolling only after the hold set by ScrollToCategory has
                // passed.
                if (Time.time > _allowSetTargetCategoryIndex)
                {
                    _targetCategoryIndex = _activeCategoryIndex;
                }
            }
        }

        private void CreateContent()
        {
            foreach (SandboxPropCategory category in Configs.SandboxCatalog.Categories)
            {
                // Category Id 0 gets no set or tabs, so props with that CategoryId find no set
                // below and are not shown.
                if (category.Id != 0)
                {
                    PropButtonSet categoryButtonSet = CreateCategoryButtonSet(category);
                    CreateCategoryButton(_topCategoryButtonParent, categoryButtonSet, _topCategoryButtonPrototype);
                    CreateCategoryButton(_leftCategoryButtonParent, categoryButtonSet, _leftCategoryButtonPrototype);
                }
            }

            // The prototypes are hidden only after all cloning, so the clones made above stay
            // active.
            _topCategoryButtonPrototype.gameObject.SetActive(false);
            _leftCategoryButtonPrototype.gameObject.SetActive(false);
            _propButtonSetPrototype.gameObject.SetActive(false);

            foreach (SandboxProp prop in Configs.SandboxCatalog.Items)
            {
                // Props whose CategoryId matches no set are not shown.
                if (prop.IsValid && (TryFindCategoryButtonSet(prop.CategoryId, out PropButtonSet buttonSet)))
                {
                    PropButton button = Pools.PropButton.Get(null);
                    // The second argument is the inverse of IsUnlockedNow, evaluated once while
                    // building.
                    button.SetItem(prop, !prop.IsUnlockedNow);
                    buttonSet.AddButton(button);
                }
            }

            // The set whose InternalName is "Random" gets one extra button, added after its props
            // so it comes last.
            if (TryFindCategoryButtonSet("Random", out PropButtonSet randomCategoryButtonSet))
            {
                PropButton randomButton = Pools.PropButton.Get(null);
                randomButton.SetRandomButton();
                randomCategoryButtonSet.AddButton(randomButton);
            }

            // Finalized only after every button, including the random one, has been added.
            foreach (PropButtonSet categoryButtonSet in _propButtonSets)
            {
                categoryButtonSet.FinalizeButtons();
            }

            _topVisibleCategoryIndex = 0;
            _bottomVisibleCategoryIndex = _propButtonSets.Count - 1;
        }

        private bool TryFindCategoryButtonSet(int categoryId, out PropButtonSet buttonSet)
        {
            // Find returns the first match or null, so with duplicate ids only the first set is
            // used.
            buttonSet = _propButtonSets.Find(c => c.Category.Id == categoryId);
            return buttonSet != null;
        }

        private bool TryFindCategoryButtonSet(string categoryName, out PropButtonSet buttonSet)
        {
            // Matches on InternalName, not the localized name, so renaming a translation doesn't
            // affect the lookup.
            buttonSet = _propButtonSets.Find(c => c.Category.InternalName == categoryName);
            return buttonSet != null;
        }

        private PropButtonSet CreateCategoryButtonSet(SandboxPropCategory category)
        {
            PropButtonSet instance = Instantiate(_propButtonSetPrototype, _propButtonSetParent, false);
            instance.SetCategory(category);
            _propButtonSets.Add(instance);
            return instance;
        }

        /// <summary>
        /// Any parent other than the top bar parent puts the button in the left list. Callers must
        /// pass matching prototypes and parents to keep the lists in step.
        /// </summary>
        private void CreateCategoryButton(RectTransform parent, PropButtonSet buttonSet, NonSelectableButton prototype)
        {
            NonSelectableButton instance = Instantiate(prototype, parent, false);
            instance.name = "Button " + buttonSet.Category.InternalName;
            instance.Clicked += () => ScrollToCategory(buttonSet);

            // Without localization the internal name is shown and a warning is logged.
            if (buttonSet.Category.LocalizedName.IsEmpty)
            {
                instance.GetComponentInChildren<TMP_Text>().text = buttonSet.Category.InternalName;
                Debug.LogWarning("No localization set for Sandbox Prop Category '" + buttonSet.Category.InternalName + "'");
            }

            if (parent == _topCategoryButtonParent)
            {
                _topCategoryButtons.Add(instance);
            }
            else
            {
                _leftCategoryButtons.Add(instance);
            }
        }

        private void SetMovingParentAnchorPosY(float y)
        {
            Vector2 anchoredPosition = _movingParent.anchoredPosition;
            anchoredPosition.y = y;
            _movingParent.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// Direction 1 first drops sets at the bottom whose top falls below the viewport bottom,
        /// then adds sets above whose bottom reaches the viewport top. Direction -1 mirrors this
        /// from the top. Any other value does nothing. The Min and Max keep top ≤ bottom, and the
        /// loops stop at 0 and Count - 1.
        /// </summary>
        private void CheckCategoryVisibility(int scrollDirection)
        {
            if (scrollDirection == 1)
            {
                while (_bottomVisibleCategoryIndex > 0 && _propButtonSets[_bottomVisibleCategoryIndex].Top - VisibilityMargin < _scrollRectManager.ViewportBottom)
                {
                    _propButtonSets[_bottomVisibleCategoryIndex].OnScreen = false;
                    --_bottomVisibleCategoryIndex;
                }
                _topVisibleCategoryIndex = Mathf.Min(_topVisibleCategoryIndex, _bottomVisibleCategoryIndex);

                while (_topVisibleCategoryIndex > 0 && _propButtonSets[_topVisibleCategoryIndex - 1].Bottom + VisibilityMargin <= _scrollRectManager.ViewportTop)
                {
                    _propButtonSets[_topVisibleCategoryIndex - 1].OnScreen = true;
                    --_topVisibleCategoryIndex;
                }
            }
            else if (scrollDirection == -1)
            {
                while (_topVisibleCategoryIndex < _propButtonSets.Count - 1 && _propButtonSets[_topVisibleCategoryIndex].Bottom + VisibilityMargin > _scrollRectManager.ViewportTop)
                {
                    _propButtonSets[_topVisibleCategoryIndex].OnScreen = false;
                    ++_topVisibleCategoryIndex;
                }
                _bottomVisibleCategoryIndex = Mathf.Max(_bottomVisibleCategoryIndex, _topVisibleCategoryIndex);

                while (_bottomVisibleCategoryIndex < _propButtonSets.Count - 1 && _propButtonSets[_bottomVisibleCategoryIndex + 1].Top - VisibilityMargin >= _scrollRectManager.ViewportBottom)
                {
                    _propButtonSets[_bottomVisibleCategoryIndex + 1].OnScreen = true;
                    ++_bottomVisibleCategoryIndex;
                }
            }
        }

        private void ScrollToCategory(PropButtonSet itemCategory)
        {
            // A set with no buttons has nothing to select, so the jump is ignored.
            if (itemCategory.Buttons.Count == 0)
            {
                return;
            }

            // The set is flagged on screen before its first button is selected, and scroll updates
            // cannot change the target for the next second.
            itemCategory.OnScreen = true;
            EventSystem.current.SetSelectedGameObject(itemCategory.Buttons[0].gameObject);
            _allowSetTargetCategoryIndex = Time.time + 1f;
        }

        private void ScrollToCategory(int index)
        {
            // Clamped so relative steps past either end land on the first or last set.
            _targetCategoryIndex = Mathf.Clamp(index, 0, _propButtonSets.Count - 1);
            ScrollToCategory(_propButtonSets[_targetCategoryIndex]);
        }

        private void DoInitialSelection()
        {
            // Gamepad input lets the scroll rect manager choose the first selection. Other input
            // selects the manager object itself, leaving no prop button highlighted.
            if (Main.InputHandler.UsingGamepad)
            {
                _scrollRectManager.DoInitialSelection();
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(_scrollRectManager.gameObject);
            }
        }
    }
}

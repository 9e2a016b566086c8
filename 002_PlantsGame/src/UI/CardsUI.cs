/*
 * A card-collection window that keeps one pooled CardButton per unlocked seed id, slides its list
 * panel on and off screen, and shows one chosen card enlarged in a separate reveal area.
 * SetUnlockedSeeds and GetOrCreateCardFor build and sort the shared _cards list. Pointer,
 * selection and submit events move the highlight or end a reveal. Each frame Update tilts the
 * revealed card, or else the highlighted one, toward the pointer. While _revealAnimationInProgress
 * is set, click, submit, cancel and the revealed card's tilt are all ignored until the card's
 * Reveal callback clears it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using MEC;
using Ixbelor.Utils;
using PlantsGame.Throwables;
using PlantsGame.UIObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace PlantsGame.UI
{
    public class CardsUI : MonoBehaviour, IWindow, IVisibilityToggle, ISelectionManager,
        IPointerClickHandler, ISubmitHandler
    {
        /// <summary>
        /// Awake subscribes Close to this button's Clicked event.
        /// </summary>
        [SerializeField] private NonSelectableButton _closeButton = null!;

        /// <summary>
        /// Panel that slides vertically: anchored Y 0 is the on-screen position, and
        /// GetMovingParentOffscreenY gives the hidden one.
        /// </summary>
        [SerializeField] private RectTransform _movingParent = null!;
        /// <summary>
        /// Holds the pooled list buttons; GetOrCreateCardFor keeps their sibling order equal to the
        /// sorted order of _cards.
        /// </summary>
        [SerializeField] private RectTransform CardsParent = null!;
        /// <summary>
        /// The revealed card is reparented here and scaled to fit it; CardLookAt also uses its size
        /// as the tilt area.
        /// </summary>
        [SerializeField] private RectTransform RevealingCardParent = null!;
        /// <summary>
        /// Start position and fit size for a card revealed for the first time.
        /// </summary>
        [SerializeField] private RectTransform RevealingCardSpawnIn = null!;

        /// <summary>
        /// Checked with IsPressed when a card is clicked: held means reveal the card, released
        /// means pick it and close.
        /// </summary>
        public InputAction DoReveal = null!;

        [SerializeField] private Color _overlayColor;

        private ScrollRectSelectionManager _scrollRectManager = null!;
        private Canvas _canvas = null!;

        public event Action<IWindow>? Closed;
        public event Action<IWindow>? Opened;

        public bool PointerOverWindow => true;
        public Color OverlayColor => _overlayColor;

        public bool Visible { get; private set; }
        public bool ReopenWhenOtherWindowClosed => false;

        /// <summary>
        /// Null until the first GetOrCreateCardFor call creates it.
        /// </summary>
        private List<CardButton> _cards = null!;
        /// <summary>
        /// While set, Update tilts this card instead of the highlighted one, and click, submit or
        /// cancel send it back to the list.
        /// </summary>
        private CardButton? _revealingCard;
        private CardButton? _highlightedCard;
        private bool _revealAnimationInProgress;

        private void Awake()
        {
            _canvas = GetComponentInParent<Canvas>();
            _scrollRectManager = GetComponentInChildren<ScrollRectSelectionManager>();

            _closeButton.Clicked += Close;

            DoReveal.Enable();

            // Clears CardsParent so that it only holds buttons taken from the pool.
            CardsParent.DestroyAllChildren();
        }

        private void OnEnable()
        {
            // Scheduled through MEC with zero delay instead of being run directly in OnEnable; the
            // null check covers a window that never created a card.
            Timing.CallDelayed(0f, () =>
            {
                if (_cards != null)
                {
                    foreach (CardButton cardButton in _cards)
                    {
                        cardButton.SetCardPosition();
                    }
                }
            });
        }

        private void Update()
        {
            if (Visible)
            {
                if (_revealingCard != null)
                {
                    // Skipped during the reveal, so CardLookAt does not overwrite the rotation the
                    // reveal tweens are animating.
                    if (!_revealAnimationInProgress)
                    {
                        CardLookAt(_revealingCard.Card, Main.InputHandler.MousePosition, RevealingCardParent, true);
                    }
                }
                else if (_highlightedCard != null)
                {
                    // The idle wobble is added only for gamepad use; with a mouse, the pointer
                    // offset alone drives the tilt.
                    CardLookAt(_highlightedCard.Card, Main.InputHandler.MousePosition,
                        (RectTransform)_highlightedCard.transform,
                        Main.InputHandler.UsingGamepad);
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_revealingCard && !_revealAnimationInProgress)
            {
                // With other cards present the revealed card goes back to the list; if it is the
                // only card, the whole window closes instead.
                if (_cards.Count > 1)
                {
                    ReturnRevealingCard();
                }
                else
                {
                    Close();
                }
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (_revealingCard && !_revealAnimationInProgress)
            {
                // Same rule as a pointer click, for submit input sent to this selected window.
                if (_cards.Count > 1)
                {
                    ReturnRevealingCard();
                }
                else
                {
                    Close();
                }
            }
        }

        public void SetVisible(bool value, bool instant = false)
        {
            // Passing instant runs the branch even when the state does not change, which snaps the
            // panel into place.
            if (instant || Visible != value)
            {
                if (value)
                {
                    gameObject.SetActive(true);
                    Opened?.Invoke(this);

                    // Kills any slide still running on the panel, so a slide-out's OnComplete
                    // cannot deactivate a window that has just reopened.
                    DOTween.Kill(_movingParent);
                    if (instant)
                    {
                        SetMovingParentAnchorPosY(0f);
                    }
                    else
                    {
                        RuntimeManager.PlayOneShot(Configs.Sound.CardsOpenOrClose);
                        _movingParent.DOAnchorPosY(0f, 0.3f).SetEase(Ease.InOutCubic);
                    }

                    // Runs while the slide-in is still going, so focus lands at once.
                    DoInitialSelection();
                }
                else
                {
                    // Clears selection first so no card keeps focus in a hidden window.
                    EventSystem.current.SetSelectedGameObject(null);
                    ReturnRevealingCard(instant);
                    _scrollRectManager.ScrollToTop(instant);

                    DOTween.Kill(_movingParent);
                    if (instant)
                    {
                        gameObject.SetActive(false);
                        SetMovingParentAnchorPosY(GetMovingParentOffscreenY());
                    }
                    else
                    {
                        RuntimeManager.PlayOneShot(Configs.Sound.CardsOpenOrClose);
                        // Deactivation waits for the 0.4 s slide to end, so the panel stays
                        // visible while it moves.
                        _movingParent.DOAnchorPosY(GetMovingParentOffscreenY(), 0.4f).SetEase(Ease.InOutCubic)
                            .OnComplete(() => gameObject.SetActive(false));
                    }

                    // Raised when the slide-out starts, not when it ends.
                    Closed?.Invoke(this);
                }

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

        GameObject IWindow.gameObject => gameObject;

        public bool OnSelect(ISelectionSource source, BaseEventData eventData)
        {
            SetHighlightedCard(source.gameObject.GetComponent<CardButton>());
            return false;
        }

        /// <summary>
        /// Unlike click and submit, cancel returns the revealed card even when it is the only one.
        /// </summary>
        public void ProcessCancel()
        {
            if (!_revealAnimationInProgress)
            {
                if (_revealingCard)
                {
                    ReturnRevealingCard();
                }
                else
                {
                    Close();
                }
            }
        }

        public bool OnPointerEnter(ISelectionSource source)
        {
            SetHighlightedCard(source.gameObject.GetComponent<CardButton>());
            return false;
        }

        public bool OnPointerExit(ISelectionSource source)
        {
            SetHighlightedCard(null);
            return false;
        }

        public bool OnPointerUp(ISelectionSource source)
        {
            SetHighlightedCard(null);
            return false;
        }

        /// <summary>
        /// Makes the list match seedIds: each id gets a button, and any earlier button whose id is
        /// absent goes back to the pool. On the first call _cards is null, so nothing is removed;
        /// repeated ids find the same button.
        /// </summary>
        public void SetUnlockedSeeds(IEnumerable<uint> seedIds)
        {
            var cardsToRemove = _cards?.ToList();

            foreach (var seedId in seedIds)
            {
                var cardButton = GetOrCreateCardFor(seedId);
                cardsToRemove?.Remove(cardButton!);
            }

            if (cardsToRemove != null)
            {
                foreach (var cardToRemove in cardsToRemove)
                {
                    _cards.Remove(cardToRemove);
                    Pools.CardButton.Release(cardToRemove);
                }
            }
        }

        /// <summary>
        /// Returns the uniform scale that fits the whole card inside the rect minus padding on each
        /// side. Example: a 100×150 card (ratio 0.67) in a 300×300 rect (ratio 1) is limited by
        /// height, 300/150 = 2; a 200×100 card (ratio 2) is limited by width, 300/200 = 1.5.
        /// </summary>
        public static float ScaleToRectTransform(Card card, RectTransform rectTransform, float padding = 0f)
        {
            var cardSize = card.Size;
            var transformSize = rectTransform.sizeDelta;

            var allowedWidth = transformSize.x - 2 * padding;
            var allowedHeight = transformSize.y - 2 * padding;

            var cardSizeRatio = cardSize.x / cardSize.y;
            var transformSizeRatio = allowedWidth / allowedHeight;

            if (cardSizeRatio > transformSizeRatio)
            {
                return allowedWidth / cardSize.x;
            }
            else
            {
                return allowedHeight / cardSize.y;
            }
        }

        public void OnCardClicked(CardButton cardButton)
        {
            // Both paths clear the highlight at once and make the card's definition the incubating
            // one; they differ only in revealing the card or closing.
            if (DoReveal.IsPressed())
            {
                SetHighlightedCard(null, true);
                Main.Incubator.SetIncubating(cardButton.Card.Item.Definition);
                RevealCard(cardButton, false);
            }
            else
            {
                SetHighlightedCard(null, true);
                Main.Incubator.SetIncubating(cardButton.Card.Item.Definition);
                SetVisible(false);
            }
        }

        /// <summary>
        /// Reveals from the spawn point with the long fly-in, creating the button if the seed has
        /// none yet.
        /// </summary>
        public void RevealCard(uint seedId)
        {
            var cardButton = GetOrCreateCardFor(seedId);
            RevealCard(cardButton!, true);
        }

        private void RevealCard(CardButton cardButton, bool firstTimeAppear)
        {
            // A card still revealed goes back into the list first.
            ReturnRevealingCard();

            // Selecting the window itself sends later submit input to OnSubmit here.
            EventSystem.current.SetSelectedGameObject(gameObject);
            _revealingCard = cardButton;
            _revealAnimationInProgress = true;

            if (!Visible)
            {
                // A slide-out still running is completed first, so its end neither deactivates
                // the window later nor leaves the list part-way on screen.
                DOTween.Kill(_movingParent, true);
                gameObject.SetActive(true);
                // Set directly instead of through SetVisible, so there is no open sound, no
                // slide-in and no DoInitialSelection to take focus away from this window.
                Visible = true;
                Opened?.Invoke(this);

                _scrollRectManager.ScrollToTop(true);
            }
            else
            {
                DOTween.Kill(_movingParent);
                // The list slides off-screen over 0.3 s so only the revealed card stays visible.
                _movingParent.DOAnchorPosY(GetMovingParentOffscreenY(), 0.3f).SetEase(Ease.InOutCubic);
                _scrollRectManager.ScrollToTop(false);
            }

            var card = _revealingCard.Card;
            var cardTransform = card.transform;

            // The target scale fills RevealingCardParent.
            var scale = ScaleToRectTransform(card, RevealingCardParent);

            // World position is kept, so the local-move tween starts from where the card sat in
            // the list.
            cardTransform.SetParent(RevealingCardParent);

            float duration;
            // First-time cards jump to the spawn point with a fixed tilt and spawn-fitted scale,
            // then fly for 1 s; cards from the list move for 0.3 s.
            if (firstTimeAppear)
            {
                var flyInScale = ScaleToRectTransform(card, RevealingCardSpawnIn);

                cardTransform.position = RevealingCardSpawnIn.position;
                cardTransform.localRotation = Quaternion.Euler(18f, 278f, 97f);
                cardTransform.localScale = Vector3.one * flyInScale;

                duration = 1f;
            }
            else
            {
                duration = 0.3f;
            }

            cardTransform.DOLocalMove(Vector3.zero, duration);
            cardTransform.DOLocalRotate(new Vector3(0f, 180f, 0f), duration);

            // The scale tween runs through the button's base-scale getter and setter.
            DOTween.To(_revealingCard.GetCardBaseScale, _revealingCard.SetCardBaseScale, scale,
                duration);

            RuntimeManager.PlayOneShot(Configs.Sound.CardFlyIn);

            // The flag is cleared only by this callback, so input stays blocked until Reveal calls
            // it.
            card.Reveal(delegate { _revealAnimationInProgress = false; }, true);
        }

        private float GetMovingParentOffscreenY()
        {
            // One full panel height below its on-screen position, for example -600 for a 600-high
            // panel.
            return -_movingParent.rect.size.y;
        }

        /// <summary>
        /// Does nothing when the value is unchanged. The hover sound plays only when an old
        /// highlight is removed: A to B plays it, none to A does not, A to none does.
        /// </summary>
        private void SetHighlightedCard(CardButton? value, bool instant = false)
        {
            if (_highlightedCard != value)
            {
                if (_highlightedCard != null)
                {
                    RuntimeManager.PlayOneShot(Configs.Sound.CardHover);
                    _highlightedCard.SetHighlight(false, instant);
                }

                _highlightedCard = value;

                if (_highlightedCard != null)
                {
                    _highlightedCard.SetHighlight(true, instant);
                }
            }
        }

        private void DoInitialSelection()
        {
            // Focus goes first to the card of the incubating definition, then to the first card
            // when using a gamepad, otherwise to the scroll area.
            if (Main.Incubator.Incubating != null)
            {
                var cardButton = _cards.Find(c => c.Card.Item.Definition == Main.Incubator.Incubating);
                if (cardButton)
                {
                    EventSystem.current.SetSelectedGameObject(cardButton.gameObject);
                    return;
                }
            }

            if (Main.InputHandler.UsingGamepad && _cards.Count > 0)
            {
                EventSystem.current.SetSelectedGameObject(_cards[0].gameObject);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(_scrollRectManager.gameObject);
            }
        }

        private CardButton? GetOrCreateCardFor(uint throwableDatabaseId)
        {
            _cards ??= CreateCardList();

            {
                // Matching is by database id, so a seed never gets a second button.
                var existingCardButton = _cards.Find(cb => cb.Card.Item.DatabaseId == throwableDatabaseId);
                if (existingCardButton)
                {
                    return existingCardButton;
                }
            }

            // Unknown ids and throwables without a card definition produce no button and return
            // null.
            if (GameDBs.Throwables.TryGet(throwableDatabaseId, out var throwable)
                && throwable.Definition.Card != null)
            {
                var cardButton = Pools.CardButton.Get();
                // worldPositionStays is false, so the pooled button takes its layout from
                // CardsParent.
                cardButton.transform.SetParent(CardsParent, false);
                cardButton.Initialize(this, throwable.Definition.Card);

                _cards.Add(cardButton);
                // Sorted with CardButton's default comparer; calling SetAsLastSibling in list
                // order then makes the hierarchy order match the list.
                _cards.Sort();
                foreach (var cardButtonInHierarchy in _cards)
                {
                    cardButtonInHierarchy.transform.SetAsLastSibling();
                }
                
                return cardButton;
            }

            return null;

            List<CardButton> CreateCardList()
            {
                return new List<CardButton>();
            }
        }

        /// <summary>
        /// Does nothing when no card is revealed. Either way focus ends on the returned card's
        /// button and the reference is cleared.
        /// </summary>
        private void ReturnRevealingCard(bool instant = false)
        {
            if (_revealingCard != null)
            {
                _revealingCard.ReturnCard(instant);

                if (!instant)
                {
                    RuntimeManager.PlayOneShot(Configs.Sound.CardFlyOut);
                    DOTween.Kill(_movingParent);
                    _movingParent.DOAnchorPosY(0f, 0.3f).SetEase(Ease.InOutCubic);
                    // Scrolls the list so the returned card is in view while the panel slides back
                    // up.
                    _scrollRectManager.ScrollIntoFocus((RectTransform)_revealingCard.transform, false);
                }
                else
                {
                    SetMovingParentAnchorPosY(0f);
                }

                EventSystem.current.SetSelectedGameObject(_revealingCard.gameObject);
                _revealingCard = null;
            }
        }

        /// <summary>
        /// Changes only Y and keeps the panel's anchored X.
        /// </summary>
        private void SetMovingParentAnchorPosY(float y)
        {
            var anchoredPos = _movingParent.anchoredPosition;
            anchoredPos.y = y;
            _movingParent.anchoredPosition = anchoredPos;
        }

        private void CardLookAt(Card card, Vector2 mousePosition, RectTransform insideTransform,
            bool autoRotate = false)
        {
            var cardPos = card.transform.position;
            // Base rotation faces the UI camera.
            var lookRotation = Quaternion.LookRotation(Main.UICamera.transform.position - cardPos);

            if (autoRotate)
            {
                var time = Time.time;
                // Adds a ±4 degree wobble that circles once every 2π seconds.
                lookRotation *= Quaternion.Euler(4f * Mathf.Sin(time), 4f * Mathf.Cos(time), 0f);
            }

            var cardScreenPoint = (Vector2)Main.UICamera.WorldToScreenPoint(cardPos);
            // The area size is multiplied by the canvas scale factor so it is in screen pixels,
            // the same units as the pointer offset.
            var areaSize = insideTransform.sizeDelta * _canvas.scaleFactor;

            var mouseRelativeScreenPos = mousePosition - cardScreenPoint;

            const float maxAngle = 12f;
            const float innerCoverage = 0.6f;

            // Tilt applies only while the pointer is within 0.6 of the area size from the card
            // centre on both axes, which reaches slightly past the area's edge.
            if (Mathf.Abs(mouseRelativeScreenPos.x) < innerCoverage * areaSize.x &&
                Mathf.Abs(mouseRelativeScreenPos.y) < innerCoverage * areaSize.y)
            {
                // Offset/size + 0.5 maps to -12…12 degrees, with Lerp clamping t to 0…1. Example:
                // width 400, offset +100 gives 0.75 and 6 degrees; offset +220 gives 1.05, clamped
                // to 12.
                mouseRelativeScreenPos.x = Mathf.Lerp(-maxAngle, maxAngle, 0.5f + mouseRelativeScreenPos.x / areaSize.x);
                mouseRelativeScreenPos.y = Mathf.Lerp(-maxAngle, maxAngle, 0.5f + mouseRelativeScreenPos.y / areaSize.y);

                // Vertical offset becomes the X (pitch) angle and horizontal offset the Y (yaw)
                // angle.
                lookRotation *= Quaternion.Euler(mouseRelativeScreenPos.y, mouseRelativeScreenPos.x, 0f);
            }

            // Moves 20% of the way toward the target each frame, so the tilt eases in at a rate
            // tied to frame rate.
            card.transform.localRotation =
                Quaternion.SlerpUnclamped(card.transform.localRotation, lookRotation, 0.2f);
        }
    }
}

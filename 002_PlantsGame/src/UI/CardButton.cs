/*
 * Wraps a UI button around a child Card, fits that card to the button's rect and reports clicks to
 * the owning CardsUI. Initialize must run first: it stores the CardsUI, keeps or replaces the
 * child card to match the given prefab, and hooks the click handler, and the other methods assume
 * Card is set afterwards. Both scale setters write the card's scale as the product of a base scale
 * fitted to the rect and a highlight multiplier. Each factor has its own getter and setter, so
 * DOTween can animate either one while the other stays applied. Buttons sort by their card's
 * SortingKey.
 */
using System;
using DG.Tweening;
using PlantsGame.UIObjects;
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    /// <summary>
    /// Button to create plants from cards
    /// </summary>
    public class CardButton : MonoBehaviour, IComparable<CardButton>
    {
        /// <summary>
        /// Resting pose of a card under its button; the instant and the tweened paths both use
        /// these two values.
        /// </summary>
        private static readonly Vector3 DefaultRotation = new Vector3(0, 180, 0);
        /// <summary>
        /// Local offset of a resting card: 100 units along negative Z from the button.
        /// </summary>
        private static readonly Vector3 DefaultPosition = new Vector3(0, 0, -100);
        
        public Card Card { get; private set; }

        /// <summary>
        /// Highlight factor: 1 at rest and 1.1 when highlighted. It starts at 1, so the first
        /// base-scale write gives the fitted size unchanged.
        /// </summary>
        private float _scaleMultiplier = 1;
        /// <summary>
        /// Scale fitted by CardsUI.ScaleToRectTransform, multiplied by _scaleMultiplier whenever
        /// either changes; for example, base 0.5 while highlighted gives 0.5 × 1.1 = 0.55.
        /// </summary>
        private float _cardScale;
        private bool _highlighted;
        private Button _button;
        private CardsUI _cardsUI;
        
        public int CompareTo(CardButton other)
        {
            if (this == other) return 0;
            if (other == null) return 1;
            // Ordinal comparison orders by character code, not by culture; a null other sorts
            // before this button.
            return string.Compare(Card.SortingKey, other.Card.SortingKey, StringComparison.Ordinal);
        }

        public void SetHighlight(bool value, bool instant)
        {
            // Repeating the current state does nothing, so a running tween is not restarted.
            if (_highlighted != value)
            {
                _highlighted = value;
                var cardTransform = Card.transform;

                if (value)
                {
                    Card.Highlighted = true;
                    if (instant)
                        SetScaleMultiplier(1.1f);
                    else
                        DOTween.To(GetScaleMultiplier, SetScaleMultiplier, 1.1f, 0.2f);
                }
                else
                {
                    Card.Highlighted = false;
                    // Unhighlighting also puts the rotation back to the default, while
                    // highlighting leaves the rotation alone here.
                    if (instant)
                    {
                        SetScaleMultiplier(1f);
                        cardTransform.localEulerAngles = DefaultRotation;
                    }
                    else
                    {
                        DOTween.To(GetScaleMultiplier, SetScaleMultiplier, 1f, 0.2f);
                        cardTransform.DOLocalRotate(DefaultRotation, 0.1f);
                    }
                }
            }
        }

        /// <summary>
        /// With a prefab, an existing child card is kept only if its item definition points at that
        /// same prefab; otherwise a new copy is made, then fitted and wired to the click. With
        /// null, any child card is removed and the name is reset.
        /// </summary>
        public void Initialize(CardsUI cardsUI, Card cardPrefab)
        {
            _cardsUI = cardsUI;
            
            if (cardPrefab != null)
            {
                FindCard();
                
                if (Card != null && Card.Item.Definition.Card != cardPrefab)
                {
                    // Destroy only takes effect at the end of the frame, so Card is cleared by
                    // hand to force the new instance below.
                    Destroy(Card.gameObject);
                    Card = null;
                }

                if (Card == null)
                {
                    // The pose this keeps is overwritten right after by SetCardPosition.
                    Card = Instantiate(cardPrefab, transform, true);
                    Card.name = cardPrefab.name;
                }

                SetCardPosition();

                name = "Button " + cardPrefab.name;
                _button = GetComponent<Button>();
                // Removed first, so a reused button still calls OnCardClicked once per click.
                _button.onClick.RemoveListener(HandleClicked);
                _button.onClick.AddListener(HandleClicked);
            }
            else
            {
                FindCard();
                if (Card != null)
                {
                    // DestroyImmediate removes the card at once, unlike the deferred Destroy
                    // above.
                    DestroyImmediate(Card.gameObject);
                }
                
                name = "CardButton";
            }
        }

        /// <summary>
        /// SetParent keeps the card's world pose, so the tweened path starts from wherever the card
        /// is now and glides into the rest pose over 0.3 s. Card must not be null.
        /// </summary>
        public void ReturnCard(bool instant)
        {
            var cardTransform = Card.transform;
            var myRect = (RectTransform) transform;
            cardTransform.SetParent(myRect);
            // The fitted scale is computed after re-parenting, against this button's rect.
            var scale = CardsUI.ScaleToRectTransform(Card, myRect);

            if (instant)
            {
                cardTransform.localPosition = DefaultPosition;
                cardTransform.localRotation = Quaternion.Euler(DefaultRotation);
                SetCardBaseScale(scale);
            }
            else
            {
                cardTransform.DOLocalMove(DefaultPosition, 0.3f).SetEase(Ease.InOutCubic);
                cardTransform.DOLocalRotate(DefaultRotation, 0.3f);
                // Only the base scale is tweened, so a highlight multiplier stays applied
                // throughout.
                DOTween.To(GetCardBaseScale, SetCardBaseScale, scale, 0.3f);
            }
        }

        /// <summary>
        /// Instantly fits and places the card; does nothing when there is no card.
        /// </summary>
        public void SetCardPosition()
        {
            if (Card != null)
            {
                var myRect = (RectTransform) transform;

                SetCardBaseScale(CardsUI.ScaleToRectTransform(Card, myRect));

                var cardTransform = Card.transform;
                cardTransform.localPosition = DefaultPosition;
                cardTransform.localRotation = Quaternion.Euler(DefaultRotation);
            }
        }

        public float GetCardBaseScale()
        {
            return _cardScale;
        }

        public void SetCardBaseScale(float value)
        {
            _cardScale = value;
            var finalScale = _cardScale * _scaleMultiplier;
            var scale = new Vector3(finalScale, finalScale, finalScale);
            Card.transform.localScale = scale;
        }

        private float GetScaleMultiplier()
        {
            return _scaleMultiplier;
        }

        private void SetScaleMultiplier(float value)
        {
            _scaleMultiplier = value;
            var finalScale = _cardScale * _scaleMultiplier;
            var scale = new Vector3(finalScale, finalScale, finalScale);
            Card.transform.localScale = scale;
        }

        private void HandleClicked()
        {
            _cardsUI.OnCardClicked(this);
        }

        private void FindCard()
        {
            // Searches this object and its children, active ones only by default; null if none is
            // found.
            Card = GetComponentInChildren<Card>();
        }
    }
}

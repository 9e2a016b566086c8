/*
 * Manages a fanned hand of seed info cards. Cards are made per seed id on demand, laid out along
 * an arc, and shown or hidden by staggered move coroutines, while the one selected card is parked
 * at the incubator whenever the hand is hidden. Each card gets a back-reference to this screen and
 * reports clicks, hover and drags to it. A revealed card sits in a foreground stencil layer and
 * blocks interaction for a few seconds; hovering any other card returns it to the hand layer.
 * Interaction locks share one cancellable delayed callback, so only the latest lock ends them.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using MEC;
using Ixbelor.Utils;
using UnityEngine;

namespace PlantsGame
{
    public class InfoCardScreen : MonoBehaviour
    {
        /// <summary>
        /// Only the width is read, to give each card its share of the hand arc.
        /// </summary>
        private static readonly Vector3 CardSize = new(1.25f, 2f, 0.1f);

        /// <summary>
        /// Creation order sets the arc layout, the alternating stencil ids and the stagger order
        /// when showing or hiding.
        /// </summary>
        private readonly List<InfoCard> _cards = new();
        private Incubator _incubator;
        private InfoCard _hoveredCard;
        private InfoCard _selectedCard;
        /// <summary>
        /// While set, this card is left out of hand layout moves and staggered moves; hovering
        /// another card or hiding the hand clears it.
        /// </summary>
        private InfoCard _revealingCard;
        private bool _allowCardInteraction;
        private CoroutineHandle _allowCardInteractionHandle;
        /// <summary>
        /// Radius of the circle the hand lies on; an arc position divided by it gives the card's
        /// angle in radians.
        /// </summary>
        public float HandRadius = 10;
        public float HandOverlapAngle = 10;
        public float HandCardVerticalTilt = 10;

        public Transform HandTopCardLocation;
        public Transform HandAnimationWaypoint;
        public Transform CardOffscreenLocation;
        public Transform RevealingCardLocation;

        public bool DraggingAnyCard { get; private set; }
        public bool Visible { get; private set; }

        /// <summary>
        /// Setting a new card sends the old one back under this screen at the offscreen spot with
        /// its outline off. The new card is outlined only while the hand is visible; while hidden
        /// it is parented to the incubator's card slot with an identity local transform. The
        /// incubator's seed follows only a non-null card, so assigning null leaves SelectedSeed
        /// unchanged.
        /// </summary>
        private InfoCard SelectedCard
        {
            get => _selectedCard;
            set
            {
                if (value == _selectedCard) return;

                if (_selectedCard != null)
                {
                    _selectedCard.SelectionOutline = false;

                    _selectedCard.transform.SetParent(transform);
                    _selectedCard.transform.localPosition = CardOffscreenPosition;
                    _selectedCard.transform.localScale = Vector3.one;
                }

                _selectedCard = value;
                if (_selectedCard != null)
                {
                    _selectedCard.SelectionOutline = Visible;

                    if (!Visible)
                    {
                        Transform t = _selectedCard.transform;
                        t.SetParent(_incubator.CardLocation);
                        t.localPosition = Vector3.zero;
                        t.localRotation = Quaternion.identity;
                        t.localScale = Vector3.one;
                    }

                    _incubator.SelectedSeed = _selectedCard.SeedPrefab;
                }
            }
        }

        public Vector3 HandTopCardPosition => HandTopCardLocation.localPosition;
        public Vector3 HandAnimationWaypointPosition => HandAnimationWaypoint.localPosition;
        public Vector3 CardOffscreenPosition => CardOffscreenLocation.localPosition;
        public Vector3 RevealingCardPosition => RevealingCardLocation.localPosition;

        private void Awake()
        {
            // Game.Main must already hold its Incubator when this Awake runs, or every later use
            // of _incubator fails.
            _incubator = Game.Main.Incubator;
            _allowCardInteraction = true;
        }

        private void Start()
        {
            // Cards already created by now are deactivated, except the selected one, which stays
            // active.
            foreach (InfoCard card in _cards)
            {
                if (card != _selectedCard) card.gameObject.SetActive(false);
            }
        }

        public void RevealCard(uint seedId)
        {
            // The order matters: ShowCards sets a 0.5 s lock, and the 3 s lock below replaces it,
            // because DisallowInteraction kills the earlier handle.
            InfoCard card = FindOrCreateCard(seedId);
            _revealingCard = card;
            SetForegroundStencilId(card);

            card.MoveAndReveal();
            ShowCards();
            DisallowInteraction(3f);
        }

        public void OnCardBeginDrag(InfoCard infoCard)
        {
            RuntimeManager.PlayOneShot(Configs.Sound.CardFlyIn);
            DraggingAnyCard = true;
        }

        public void OnCardDrag(InfoCard card)
        {
        }

        public void OnCardEndDrag(InfoCard card)
        {
            RuntimeManager.PlayOneShot(Configs.Sound.CardFlyOut);
            DraggingAnyCard = false;
        }

        /// <summary>
        /// While the hand is open, a click on any card selects it and folds the hand; while folded,
        /// only the selected card (at the incubator) opens it.
        /// </summary>
        public void OnCardClicked(InfoCard infoCard)
        {
            if (!_allowCardInteraction) return;

            if (Visible)
            {
                SelectedCard = infoCard;
                HideCards();
            }
            else
            {
                if (infoCard == _selectedCard) ShowCards();
            }
        }

        /// <summary>
        /// Hovering widens that card's arc slot and re-lays every card. If a different card is
        /// hovered during a reveal, the revealing card drops back to its hand stencil and rejoins
        /// normal layout.
        /// </summary>
        public void OnCardPointerEnter(InfoCard infoCard)
        {
            if (Visible == false || !_allowCardInteraction) return;

            _hoveredCard = infoCard;
            RuntimeManager.PlayOneShot(Configs.Sound.CardHover);
            SetCardHandPositions();
            MoveAllCardsToHandPosition();

            if (_hoveredCard != _revealingCard && _revealingCard != null)
            {
                SetHandStencilId(_revealingCard);
                _revealingCard = null;
            }
        }

        public void OnCardPointerExit(InfoCard infoCard)
        {
            if (Visible == false || !_allowCardInteraction) return;

            // Clears only when the exiting card is the hovered one, so an exit from the previous
            // card that arrives after the enter on the next one does not undo the new hover.
            if (_hoveredCard == infoCard) _hoveredCard = null;
            SetCardHandPositions();
            MoveAllCardsToHandPosition();
        }

        public void HideCards()
        {
            // Reveal state is cleared before the coroutine starts, so the former revealing card is
            // included in the offscreen sweep, one card every 0.1 s in list order.
            Visible = false;
            _hoveredCard = null;
            _revealingCard = null;

            RuntimeManager.PlayOneShot(Configs.Sound.CardsClose);
            if (_selectedCard)
            {
                _selectedCard.MoveToIncubator(_incubator);
                _selectedCard.SelectionOutline = false;
            }

            Timing.RunCoroutine(DoSequentially(0.1f, card => card.MoveOffscreen()));
        }

        public void SetUnlockedSeeds(IEnumerable<uint> unlockedSeeds)
        {
            // Creates only the cards that are missing; if nothing is selected yet, the first card
            // found or created becomes the selection.
            foreach (uint seedId in unlockedSeeds)
            {
                FindOrCreateCard(seedId);
            }
        }

        private void DisallowInteraction(float delay)
        {
            _allowCardInteraction = false;
            // Only the latest lock ends it, so an earlier shorter one cannot unlock it early.
            Timing.KillCoroutines(_allowCardInteractionHandle);
            _allowCardInteractionHandle = Timing.CallDelayed(delay, () => { _allowCardInteraction = true; });
        }

        private void ShowCards()
        {
            // Visible and the incubator flag are set even when there are no cards, so the screen
            // counts as open with an empty hand.
            RuntimeManager.PlayOneShot(Configs.Sound.CardsClose);
            if (_cards.Count > 0)
            {
                // Visible is still false at this point, so the setter parks this first card at the
                // incubator, and the other cards are not animated in on this call.
                if (SelectedCard == null)
                {
                    SelectedCard = _cards[0];
                }
                else
                {
                    SetCardHandPositions();

                    // If revealing card, keep it on hand
                    if (_selectedCard != _revealingCard)
                    {
                        _selectedCard.MoveFromIncubator();
                        _selectedCard.SelectionOutline = true;
                    }

                    // The remaining cards fly in from the last to the first, 0.1 s apart, which is
                    // the reverse of the hide order.
                    Timing.RunCoroutine(DoSequentially(0.1f, card => card.MoveOnscreen(), true));
                }

                DisallowInteraction(0.5f);
            }

            Visible = true;
            _incubator.Visible = true;
        }

        /// <summary>
        /// Example with three cards, middle one hovered: the slots are 0.9375, 1.875 and 0.9375
        /// wide, with centres at 0.46875, 1.875 and 3.28125. The total is 3.75, and subtracting
        /// half of it gives -1.40625, 0 and 1.40625. With HandRadius 10, the outer cards sit at
        /// ±0.1406 rad, so x is about ±1.402 and y is about -0.099.
        /// </summary>
        private void SetCardHandPositions()
        {
            var cumulativeArc = 0f;
            foreach (InfoCard card in _cards)
            {
                float thisArcLength = card == _hoveredCard ? CardSize.x * 1.5f : CardSize.x * 0.75f;

                card.HandArcPosition = cumulativeArc + 0.5f * thisArcLength;
                cumulativeArc += thisArcLength;
            }

            // Half the total width is subtracted below, so the hand is centred on arc position 0,
            // which is HandTopCardPosition.
            cumulativeArc *= 0.5f;

            foreach (InfoCard card in _cards)
            {
                bool isHovered = card == _hoveredCard;
                card.HandArcPosition -= cumulativeArc;
                float arcAngle = card.HandArcPosition / HandRadius;

                Vector3 position = HandTopCardPosition;
                position.x += Mathf.Sin(arcAngle) * HandRadius;
                // cos·R − R is zero at the centre and goes negative away from it, so the top of
                // the circle sits at the top card location.
                position.y += Mathf.Cos(arcAngle) * HandRadius - HandRadius;
                if (isHovered) position.z -= 2;
                card.HandPosition = position;
                // The hovered card stands upright at yaw 180; the others are tilted, turned by the
                // overlap angle and rolled by their arc angle in degrees.
                card.HandRotation = isHovered
                    ? new Vector3(0, 180, 0)
                    : new Vector3(HandCardVerticalTilt, 180 - HandOverlapAngle, arcAngle * Mathf.Rad2Deg);
            }
        }

        private void MoveAllCardsToHandPosition()
        {
            foreach (InfoCard card in _cards)
            {
                // The revealing card is skipped so the hand layout does not override its reveal
                // move.
                if (card != _revealingCard) card.MoveToHandPosition();
            }
        }

        /// <summary>
        /// Runs as an MEC coroutine that waits interval seconds after each card it acts on. The
        /// skip test reads the current fields at every step, so a selection or reveal that changes
        /// mid-run applies to the cards still left.
        /// </summary>
        private IEnumerator<float> DoSequentially(float interval, Action<InfoCard> cardAction, bool reverse = false)
        {
            if (!reverse)
            {
                foreach (InfoCard card in _cards)
                {
                    if (card != _selectedCard && card != _revealingCard)
                    {
                        cardAction.Invoke(card);
                        yield return Timing.WaitForSeconds(interval);
                    }
                }
            }
            else
            {
                for (int i = _cards.Count - 1; i >= 0; i--)
                {
                    InfoCard card = _cards[i];
                    if (card != _selectedCard && card != _revealingCard)
                    {
                        cardAction.Invoke(card);
                        yield return Timing.WaitForSeconds(interval);
                    }
                }
            }
        }

        private InfoCard FindOrCreateCard(uint seedId)
        {
            // Matches on the seed's DatabaseId; an id that is neither present nor found in
            // GameDBs.Seeds returns null.
            InfoCard card = _cards.Find(c => c.SeedPrefab.DatabaseId == seedId);

            if (card == null && GameDBs.Seeds.TryGet(seedId, out Seed seedPrefab))
            {
                Transform t = transform;
                // The card prefab comes from the seed definition and is made a child of this
                // screen at its position, rotated by MathUtils.BackToForward.
                card = Instantiate(seedPrefab.Definition.Card, t.position, t.rotation * MathUtils.BackToForward, t);
                card.SeedPrefab = seedPrefab;
                card.CardScreen = this;
                _cards.Add(card);

                SetHandStencilId(card);
            }

            if (SelectedCard == null) SelectedCard = card;

            return card;
        }

        private void SetHandStencilId(InfoCard card)
        {
            // Alternates by list index: index 0 gets 1<<3 = 8, index 1 gets 1<<4 = 16, index 2
            // gets 8 again, so neighbouring cards never share a stencil bit.
            card.StencilId = 1 << (3 + _cards.IndexOf(card) % 2);
        }

        private void SetForegroundStencilId(InfoCard card)
        {
            // 1<<5 = 32 is a separate bit from both hand values.
            card.StencilId = 1 << 5;
        }
    }
}

using System;
using DG.Tweening;
using PlantsGame.Throwables;
using UnityEngine;

namespace PlantsGame.UIObjects
{
    /// <summary>
    /// The 3D card of a seed, a prefab named by ThrowableDefinition.Card. CardsUI shows one per
    /// unlocked seed; the incubator keeps one instance and switches it to the seed it incubates.
    /// RevealProgress runs from 0 (covered) to 1 (seed shown) during a reveal.
    /// </summary>
    public class Card : MonoBehaviour
    {
        [Tooltip("The seed this card stands for.")]
        [SerializeField] private Throwable _item;
        [SerializeField] private string _sortingKey;
        [Tooltip("Width and height in canvas units, used to fit the card into a rect.")]
        [SerializeField] private Vector2 _size = new Vector2(63f, 88f);
        [SerializeField] private MeshRenderer _seedMesh;
        [SerializeField] private MeshRenderer _glow;
        [SerializeField] private PulseRenderer _pulse;

        public Throwable Item => _item;
        public string SortingKey => _sortingKey;
        public Vector2 Size => _size;
        public float RevealProgress { get; private set; } = 1f;

        private void Awake()
        {
            _glow.enabled = false;
        }

        /// <summary>
        /// The incubator hides the card's seed, since it shows the real seed next to the card.
        /// </summary>
        public bool ShowSeed
        {
            get => _seedMesh.gameObject.activeSelf;
            set => _seedMesh.gameObject.SetActive(value);
        }

        public bool Highlighted
        {
            get => _glow.enabled;
            set => _glow.enabled = value;
        }

        /// <summary>
        /// Makes this instance show the seed of another card prefab.
        /// </summary>
        public void SwitchType(Card other)
        {
            _item = other._item;
            _sortingKey = other._sortingKey;
            _size = other._size;
            name = other.name;
        }

        /// <summary>
        /// Covers the card and uncovers it over 0.95 s; with pulse, two ring pulses come first.
        /// onRevealed runs when the reveal ends, and not if a later reveal replaces it.
        /// </summary>
        public void Reveal(Action onRevealed = null, bool pulse = false)
        {
            DOTween.Kill(this);
            RevealProgress = 0f;

            var sequence = DOTween.Sequence().SetTarget(this);
            if (pulse)
            {
                sequence.AppendCallback(() => _pulse.Pulse(0.4f, false));
                sequence.AppendInterval(0.4f);
                sequence.AppendCallback(() => _pulse.Pulse(0.3f, false));
                sequence.AppendInterval(0.3f);
            }

            sequence.Append(DOTween.To(() => RevealProgress, p => RevealProgress = p, 1f, 0.95f).SetEase(Ease.Linear));
            sequence.OnComplete(() => onRevealed?.Invoke());
        }
    }
}

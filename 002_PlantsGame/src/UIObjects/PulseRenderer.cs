using DG.Tweening;
using Shapes;
using UnityEngine;

namespace PlantsGame.UIObjects
{
    /// <summary>
    /// A ring that flashes out from its owner: each pulse shows the ring at its resting radius and
    /// colour and fades it out, hiding it again when the pulse ends.
    /// </summary>
    public class PulseRenderer : MonoBehaviour
    {
        [SerializeField] private Disc _ring;
        [Tooltip("How much the radius grows over a pulse, as a share of the resting radius.")]
        [SerializeField] private float _growth = 0.5f;

        private float _radius;
        private Color _color;

        private void Awake()
        {
            _radius = _ring.Radius;
            _color = _ring.Color;
            _ring.enabled = false;
        }

        /// <summary>
        /// A new pulse replaces a running one. With grow false the ring only fades, in place.
        /// </summary>
        public void Pulse(float duration, bool grow = true)
        {
            DOTween.Kill(this);
            _ring.enabled = true;
            _ring.Radius = _radius;
            _ring.Color = _color;

            if (grow)
            {
                DOTween.To(() => _ring.Radius, r => _ring.Radius = r, _radius * (1f + _growth), duration)
                    .SetEase(Ease.OutCubic).SetTarget(this);
            }

            var clear = _color;
            clear.a = 0f;
            DOTween.To(() => _ring.Color, c => _ring.Color = c, clear, duration)
                .SetTarget(this)
                .OnComplete(() => _ring.enabled = false);
        }
    }
}

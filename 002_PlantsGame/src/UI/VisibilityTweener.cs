using System;
using DG.Tweening;
using UnityEngine;

namespace PlantsGame
{
    /// <summary>
    /// Tweens a visibility value of its owner between 0 (hidden) and 1 (shown) through the getter
    /// and setter it is given. Each tween runs a linear 0..1 progress through BlendIn or BlendOut,
    /// so an easing that overshoots (Back.Out) carries the value past 1 before it settles.
    /// </summary>
    public class VisibilityTweener
    {
        private readonly MonoBehaviour _self;
        private readonly Func<float> _getter;
        private readonly Action<float> _setter;

        private bool _visible;
        private bool _temporarilyHidden;
        private Tween _tween;

        public VisibilityTweener(MonoBehaviour self, Func<float> getter, Action<float> setter,
            bool initialVisible = true)
        {
            _self = self;
            _getter = getter;
            _setter = setter;
            _visible = initialVisible;
        }

        public float DurationIn { get; set; } = 0.3f;
        public float DurationOut { get; set; } = 0.3f;
        public Func<float, float> BlendIn { get; set; } = t => t;
        public Func<float, float> BlendOut { get; set; } = t => t;

        /// <summary>
        /// The requested visibility. While TemporarilyHidden is set the value is driven to 0, but
        /// this stays as requested and is restored when the flag clears.
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set => SetVisible(value);
        }

        public bool TemporarilyHidden
        {
            get => _temporarilyHidden;
            set
            {
                if (_temporarilyHidden != value)
                {
                    _temporarilyHidden = value;
                    Apply(false);
                }
            }
        }

        /// <summary>
        /// instant re-applies the end value even when the visibility is unchanged.
        /// </summary>
        public void SetVisible(bool visible, bool instant = false)
        {
            if (_visible != visible || instant)
            {
                _visible = visible;
                Apply(instant);
            }
        }

        public void SetVisibilityImmediate(bool visible) => SetVisible(visible, true);

        private void Apply(bool instant)
        {
            // The running tween is killed first, so the new one starts from the value reached.
            _tween?.Kill();
            _tween = null;

            var show = _visible && !_temporarilyHidden;
            var target = show ? 1f : 0f;

            if (instant)
            {
                _setter(target);
                return;
            }

            var from = _getter();
            var blend = show ? BlendIn : BlendOut;
            var progress = 0f;
            _tween = DOTween.To(() => progress, p =>
                {
                    progress = p;
                    _setter(Mathf.LerpUnclamped(from, target, blend(p)));
                }, 1f, show ? DurationIn : DurationOut)
                .SetEase(Ease.Linear)
                .SetTarget(_self)
                .OnComplete(() => _tween = null);
        }
    }
}

// Stand-in for DOTween (DG.Tweening): tweens and sequences that move values over the frames of the Engine loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// DOTween's LoopType also has Incremental; this stub offers only Restart and Yoyo.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>
    /// Timeline: Delay, then Loops cycles of Duration (a Yoyo cycle with an odd index runs backwards).
    /// Completion fires OnComplete, then the auto-kill fires OnKill; Kill fires only OnKill.
    /// </summary>
    public abstract class Tween
    {
        public object target;

        internal float Delay;
        internal float DelayElapsed;
        internal float Duration;
        internal float Elapsed;
        internal int Loops = 1;
        internal LoopType LoopType;
        internal Ease EaseType;
        internal TweenCallback OnCompleteCallback;
        internal TweenCallback OnKillCallback;
        internal bool Active = true;
        internal bool Started;
        internal bool Completed;
        internal Sequence Owner;

        internal float FullDuration => Loops < 0 ? float.PositiveInfinity : Duration * Loops;

        internal virtual void Startup()
        {
        }

        /// <summary>Applies the position inside one cycle, 0..Duration, before easing.</summary>
        internal abstract void Apply(float position);

        internal void Goto(float elapsed)
        {
            if (!Started)
            {
                Started = true;
                Startup();
            }
            // Frame times summed in float fall just short of round durations: within 1e-4 s counts as the end.
            Elapsed = elapsed >= FullDuration - 0.0001f ? FullDuration : elapsed;
            if (Duration <= 0f)
            {
                Apply(0f);
                return;
            }
            var cycle = (int)Math.Floor(Elapsed / Duration);
            var local = Elapsed - cycle * Duration;
            if (Elapsed >= FullDuration)
            {
                cycle = Loops - 1;
                local = Duration;
            }
            if (LoopType == LoopType.Yoyo && cycle % 2 == 1) local = Duration - local;
            Apply(local);
        }

        internal float EasedRatio(float position)
        {
            return Duration > 0f ? EaseMath.Evaluate(EaseType, position / Duration) : 1f;
        }

        internal void Update(float deltaTime)
        {
            if (Delay > DelayElapsed)
            {
                DelayElapsed += deltaTime;
                if (DelayElapsed < Delay) return;
                deltaTime = DelayElapsed - Delay;
            }
            Goto(Elapsed + deltaTime);
            if (Active && !Completed && Elapsed >= FullDuration) Finish();
        }

        internal void Finish()
        {
            Completed = true;
            OnCompleteCallback?.Invoke();
            // Completion always kills the tween here; DOTween keeps a completed tween alive under
            // SetAutoKill(false), which this stub does not offer.
            DoKill();
        }

        internal void DoKill()
        {
            if (!Active) return;
            Active = false;
            OnKillCallback?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
        internal bool IsFrom;
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private T _start;
        private T _end;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter;
            _setter = setter;
            _end = endValue;
            _lerp = lerp;
            Duration = Mathf.Max(0f, duration);
            EaseType = Ease.OutQuad;
            DOTween.Add(this);
        }

        /// <summary>The start value is read when the tween starts (after its delay, or when its sequence reaches it).</summary>
        internal override void Startup()
        {
            var current = _getter();
            if (IsFrom)
            {
                _start = _end;
                _end = current;
            }
            else
            {
                _start = current;
            }
        }

        internal override void Apply(float position)
        {
            _setter(_lerp(_start, _end, EasedRatio(position)));
        }
    }

    /// <summary>Items run in insertion order at their positions; nested tweens are owned and driven by the sequence.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float Time;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Done;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _lastInsertTime;
        private float _lastPosition;

        internal Sequence()
        {
            EaseType = Ease.Linear;
            DOTween.Add(this);
        }

        public Sequence Append(Tween t)
        {
            return Insert(Duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(_lastInsertTime, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null) return this;
            t.Owner = this;
            _items.Add(new Item { Time = atPosition, Tween = t });
            _lastInsertTime = atPosition;
            Duration = Mathf.Max(Duration, atPosition + t.Delay + t.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            Duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(Duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            _items.Add(new Item { Time = atPosition, Callback = callback });
            Duration = Mathf.Max(Duration, atPosition);
            return this;
        }

        internal override void Apply(float position)
        {
            var pos = Duration * EasedRatio(position);
            if (pos < _lastPosition)
            {
                foreach (var item in _items)
                {
                    if (item.Time > pos) item.Done = false;
                }
            }
            _lastPosition = pos;
            foreach (var item in _items)
            {
                if (!Active) return;
                if (pos < item.Time) continue;
                if (item.Callback != null)
                {
                    if (item.Done) continue;
                    item.Done = true;
                    item.Callback();
                    continue;
                }
                var t = item.Tween;
                var local = pos - item.Time - t.Delay;
                if (local < 0f || item.Done) continue;
                t.Goto(local);
                if (t.Elapsed >= t.FullDuration)
                {
                    item.Done = true;
                    t.OnCompleteCallback?.Invoke();
                }
            }
        }

        internal void KillChildren()
        {
            foreach (var item in _items)
            {
                if (item.Tween != null) item.Tween.Active = false;
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> Tweens = new List<Tween>();

        static DOTween()
        {
            // Tweens advance once per frame after the Engine's update, always by Time.deltaTime;
            // DOTween's SetUpdate choices (late, fixed, independent of time scale) do not exist
            // here.
            Engine.AfterUpdate += UpdateAll;
            Engine.Resetting += () =>
            {
                foreach (var t in Tweens) t.Active = false;
                Tweens.Clear();
            };
        }

        internal static void Add(Tween t)
        {
            Tweens.Add(t);
        }

        private static void UpdateAll()
        {
            var dt = Time.deltaTime;
            foreach (var t in Tweens.ToArray())
            {
                if (!t.Active || t.Owner != null) continue;
                try
                {
                    t.Update(dt);
                }
                catch (Exception e)
                {
                    // Like DOTween's safe mode: a tween whose target is gone is dropped with a warning.
                    Debug.LogWarning("DOTween: tween killed after an error in its update: " + e);
                    t.Active = false;
                }
            }
            Tweens.RemoveAll(t => !t.Active || t.Owner != null);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new ValueTweener<Color>(getter, setter, endValue, duration, Color.LerpUnclamped);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new ValueTweener<Vector2>(getter, setter, endValue, duration, Vector2.LerpUnclamped);
        }

        /// <summary>Kills the running (not nested) tweens whose target is targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var count = 0;
            foreach (var t in Tweens.ToArray())
            {
                // DOTween's Kill also matches ids set with SetId; this stub compares only the
                // target.
                if (!t.Active || t.Owner != null || !Equals(t.target, targetOrId)) continue;
                t.Kill(complete);
                count++;
            }
            return count;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Kill fires OnKill, not OnComplete; with complete, the tween is completed first (OnComplete, then OnKill).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.Active) return;
            if (complete && !t.Completed && !float.IsInfinity(t.FullDuration))
            {
                t.Goto(t.FullDuration);
                if (t.Active) t.Finish();
            }
            (t as Sequence)?.KillChildren();
            t.DoKill();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.Delay = delay;
            return t;
        }

        /// <summary>loops -1 = infinite.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.Loops = loops == 0 ? 1 : loops;
            t.LoopType = loopType;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnCompleteCallback = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnKillCallback = action;
            return t;
        }

        /// <summary>Tweens from the given end value back to the value the target has when the tween starts.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            t.IsFrom = true;
            return t;
        }
    }
}

// Stand-in for More Effective Coroutines (MEC): a scheduler that steps IEnumerator<float> coroutines each frame by segment.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public enum Segment
    {
        Invalid = -1,
        Update,
        FixedUpdate,
        LateUpdate,
        SlowUpdate,
        RealtimeUpdate,
        EditorUpdate,
        EditorSlowUpdate,
        EndOfFrame
    }

    public enum SingletonBehavior
    {
        Abort,
        Overwrite
    }

    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        internal readonly int Id;

        internal CoroutineHandle(int id)
        {
            Id = id;
        }

        public bool IsValid => Id != 0;

        public bool Equals(CoroutineHandle other) => Id == other.Id;
        public override bool Equals(object obj) => obj is CoroutineHandle other && Equals(other);
        public override int GetHashCode() => Id;
        public static bool operator ==(CoroutineHandle a, CoroutineHandle b) => a.Id == b.Id;
        public static bool operator !=(CoroutineHandle a, CoroutineHandle b) => a.Id != b.Id;
    }

    /// <summary>
    /// Coroutines yield the local time to resume at; NegativeInfinity (or any past time) means the next
    /// frame; NaN means "wait for the condition installed by WaitUntilTrue/WaitUntilDone".
    /// </summary>
    public static class Timing
    {
        public const float WaitForOneFrame = float.NegativeInfinity;
        private const float SlowUpdatePeriod = 1f / 7f;

        private sealed class Routine
        {
            public int Id;
            public IEnumerator<float> Enumerator;
            public Segment Segment;
            public float ResumeAt = float.NegativeInfinity;
            public Func<bool> Condition;
            public bool Done;
            public int LastFrame = -1;
        }

        private static readonly Dictionary<int, Routine> Running = new Dictionary<int, Routine>();
        private static readonly List<Routine> Order = new List<Routine>();
        private static int _nextId;
        private static Func<bool> _pendingCondition;
        private static float _lastSlowTime;
        private static float _slowDelta;
        private static bool _inSlow;

        static Timing()
        {
            Engine.AfterFixedUpdate += () => StepSegment(Segment.FixedUpdate);
            Engine.AfterUpdate += OnAfterUpdate;
            Engine.AfterLateUpdate += () => StepSegment(Segment.LateUpdate);
            Engine.EndOfFrame += () => StepSegment(Segment.EndOfFrame);
            Engine.Resetting += () =>
            {
                foreach (var r in Order) r.Done = true;
                Order.Clear();
                Running.Clear();
                _pendingCondition = null;
                _lastSlowTime = 0f;
            };
        }

        public static float LocalTime => Time.time;

        /// <summary>The time step of the segment being run (SlowUpdate steps are ~1/7 s apart).</summary>
        public static float DeltaTime => _inSlow ? _slowDelta : Time.deltaTime;

        private static void OnAfterUpdate()
        {
            StepSegment(Segment.Update);
            // RealtimeUpdate coroutines here wait on Time.time like Update ones, so time scale
            // affects them. In MEC that segment uses unscaled real time. The editor segments also
            // run in the game loop here, while MEC drives them from the editor's own update
            // callback.
            StepSegment(Segment.RealtimeUpdate);
            StepSegment(Segment.EditorUpdate);
            if (Time.time - _lastSlowTime >= SlowUpdatePeriod || Time.time < _lastSlowTime)
            {
                _slowDelta = Mathf.Max(0f, Time.time - _lastSlowTime);
                _lastSlowTime = Time.time;
                _inSlow = true;
                try
                {
                    StepSegment(Segment.SlowUpdate);
                    StepSegment(Segment.EditorSlowUpdate);
                }
                finally
                {
                    _inSlow = false;
                }
            }
        }

        private static void StepSegment(Segment segment)
        {
            var snapshot = Order.ToArray();
            foreach (var r in snapshot)
            {
                if (r.Done || r.Segment != segment || r.LastFrame == Time.frameCount) continue;
                if (r.Condition != null)
                {
                    bool ready;
                    try
                    {
                        ready = r.Condition();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Kill(r);
                        continue;
                    }
                    if (!ready) continue;
                    r.Condition = null;
                }
                else if (LocalTime < r.ResumeAt)
                {
                    continue;
                }
                Step(r);
            }
            Order.RemoveAll(r => r.Done);
        }

        private static void Step(Routine r)
        {
            var saved = _pendingCondition;
            _pendingCondition = null;
            r.LastFrame = Time.frameCount;
            try
            {
                if (!r.Enumerator.MoveNext())
                {
                    Kill(r);
                    return;
                }
                if (r.Done) return;
                var value = r.Enumerator.Current;
                if (float.IsNaN(value))
                {
                    r.Condition = _pendingCondition ?? (() => true);
                }
                else
                {
                    r.ResumeAt = value;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Kill(r);
            }
            finally
            {
                _pendingCondition = saved;
            }
        }

        private static int Kill(Routine r)
        {
            if (r.Done) return 0;
            r.Done = true;
            Running.Remove(r.Id);
            return 1;
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            return RunCoroutine(coroutine, Segment.Update);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment)
        {
            if (coroutine == null) return default;
            var r = new Routine { Id = ++_nextId, Enumerator = coroutine, Segment = segment };
            Running[r.Id] = r;
            Order.Add(r);
            Step(r);
            return new CoroutineHandle(r.Id);
        }

        public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, CoroutineHandle handle,
            SingletonBehavior behavior)
        {
            return RunCoroutineSingleton(coroutine, handle, Segment.Update, behavior);
        }

        public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, CoroutineHandle handle,
            Segment segment, SingletonBehavior behavior)
        {
            if (IsRunning(handle))
            {
                if (behavior == SingletonBehavior.Abort) return handle;
                KillCoroutines(handle);
            }
            return RunCoroutine(coroutine, segment);
        }

        /// <summary>Returns 1 if a running coroutine was killed, else 0.</summary>
        public static int KillCoroutines(CoroutineHandle handle)
        {
            return Running.TryGetValue(handle.Id, out var r) ? Kill(r) : 0;
        }

        public static bool IsRunning(CoroutineHandle handle)
        {
            return Running.ContainsKey(handle.Id);
        }

        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime)) waitTime = 0f;
            return LocalTime + waitTime;
        }

        /// <summary>Yield the result: the coroutine resumes in the first frame in which the evaluator returns true.</summary>
        public static float WaitUntilTrue(Func<bool> evaluatorFunc)
        {
            if (evaluatorFunc == null || evaluatorFunc()) return 0f;
            _pendingCondition = evaluatorFunc;
            return float.NaN;
        }

        public static float WaitUntilFalse(Func<bool> evaluatorFunc)
        {
            return evaluatorFunc == null ? 0f : WaitUntilTrue(() => !evaluatorFunc());
        }

        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            return WaitUntilTrue(() => !IsRunning(otherCoroutine));
        }

        /// <summary>Runs the nested coroutine (its first step now) and waits until it is done.</summary>
        public static float WaitUntilDone(IEnumerator<float> newCoroutine)
        {
            var saved = _pendingCondition;
            var handle = RunCoroutine(newCoroutine, CurrentSegment());
            _pendingCondition = saved;
            return WaitUntilDone(handle);
        }

        private static Segment CurrentSegment()
        {
            // Only Update or SlowUpdate. A nested coroutine started from FixedUpdate, LateUpdate
            // or EndOfFrame runs in Update here, while MEC starts it in the segment of the
            // coroutine that waits on it.
            return _inSlow ? Segment.SlowUpdate : Segment.Update;
        }

        public static CoroutineHandle CallDelayed(float delay, Action action)
        {
            return RunCoroutine(DelayedCall(delay, action, null, false));
        }

        /// <summary>The action is skipped if the GameObject is destroyed or inactive by then.</summary>
        public static CoroutineHandle CallDelayed(float delay, Action action, GameObject gameObject)
        {
            return RunCoroutine(DelayedCall(delay, action, gameObject, true));
        }

        private static IEnumerator<float> DelayedCall(float delay, Action action, GameObject gameObject, bool linked)
        {
            yield return WaitForSeconds(delay);
            if (linked && !Alive(gameObject)) yield break;
            action?.Invoke();
        }

        /// <summary>Calls the action every period seconds for timeframe seconds; stops when the GameObject is destroyed or inactive.</summary>
        public static CoroutineHandle CallPeriodically<T>(T reference, float timeframe, float period, Action<T> action,
            Segment segment, GameObject gameObject)
        {
            return RunCoroutine(PeriodicCall(reference, timeframe, period, action, gameObject), segment);
        }

        private static IEnumerator<float> PeriodicCall<T>(T reference, float timeframe, float period, Action<T> action,
            GameObject gameObject)
        {
            var end = LocalTime + timeframe;
            while (true)
            {
                yield return WaitForSeconds(period);
                if (!Alive(gameObject) || LocalTime > end) yield break;
                action?.Invoke(reference);
            }
        }

        internal static bool Alive(GameObject gameObject)
        {
            return gameObject != null && gameObject.activeInHierarchy;
        }
    }

    public static class MECExtensionMethods
    {
        /// <summary>The coroutine ends when the GameObject is destroyed or inactive.</summary>
        public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
        {
            while (Timing.Alive(gameObject) && coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }
    }
}

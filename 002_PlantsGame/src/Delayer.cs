/*
 * Runs a stored action once after a delay using a MEC coroutine, keeping at most one pending wait
 * per instance.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace PlantsGame
{
    public class Delayer
    {
        private readonly Action _action;
        private CoroutineHandle _handle;

        public Delayer(Action action)
        {
            _action = action;
        }

        public void DoAfter(float seconds)
        {
            // Overwrite replaces any pending wait, so a repeated call restarts the countdown; the
            // editor segment lets this run outside play mode.
            _handle = Timing.RunCoroutineSingleton(DelayCoroutine(seconds), _handle,
                Application.isPlaying ? Segment.SlowUpdate : Segment.EditorSlowUpdate, SingletonBehavior.Overwrite);
        }

        public void AbortDelayAndDoNow()
        {
            // The action runs only if a pending wait was killed, so it does not also fire later
            // from the coroutine.
            if (Timing.KillCoroutines(_handle) > 0) _action();
        }

        private IEnumerator<float> DelayCoroutine(float delay)
        {
            yield return Timing.WaitForSeconds(delay);
            _action();
        }
    }
}

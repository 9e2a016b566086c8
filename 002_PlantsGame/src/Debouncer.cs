/*
 * Collapses repeated requests into one run of the action, after the delay given by the latest
 * request.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace PlantsGame
{
    public class Debouncer
    {
        readonly Action _action;
        CoroutineHandle _handle;

        public Debouncer(Action action)
        {
            _action = action;
        }

        public void DoAfter(float seconds)
        {
            // Overwrite replaces any coroutine still pending under the stored handle, restarting
            // the countdown.
            _handle = Timing.RunCoroutineSingleton(
                DelayCoroutine(seconds),
                _handle,
                Application.isPlaying ? Segment.SlowUpdate : Segment.EditorSlowUpdate,
                SingletonBehavior.Overwrite
            );
        }

        public void DoImmediately()
        {
            // Acts only if a delayed run was pending and got cancelled.
            if (Timing.KillCoroutines(_handle) > 0) _action();
        }

        IEnumerator<float> DelayCoroutine(float delay)
        {
            yield return Timing.WaitForSeconds(delay);
            _action();
        }
    }
}

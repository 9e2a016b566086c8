/*
 * Reports progress through an assignable callback and completes once: Complete calls OnDone when
 * it is set, otherwise it reports 1, and later calls do nothing. Do animates progress over a
 * duration on the MEC LateUpdate segment, then completes.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace PlantsGame.Tutorial
{
	public class ProgressControl
	{
		public Action<float> OnSetProgress { private get; set; }
		public Action OnDone { private get; set; }

		private bool _done;
		
		public void Dispose()
		{
			Complete();
		}

		public void SetProgress(float progress)
		{
			OnSetProgress?.Invoke(progress);
		}

		public void Complete()
		{
			if (_done)
				return;
			
			if (OnDone == null)
				SetProgress(1f);
			else
				OnDone();

			_done = true;
		}

		public void Do(float duration)
		{
			Timing.RunCoroutine(DoInternal(duration), Segment.LateUpdate);
		}

		private IEnumerator<float> DoInternal(float duration)
		{
			float t = 0f;
			while (t < duration)
			{
				yield return Timing.WaitForOneFrame;
				t += Time.deltaTime;
				// Clamped so that an overshooting final frame still reports exactly 1, e.g. t of
				// 1.02 with a duration of 1.
				float progress = Mathf.Clamp01(t / duration);
				SetProgress(progress);
			}
			Complete();
		}
	}
}

/*
 * Waits for a Seed to appear under the level. After Delay, it points a tap hint at the seed and
 * holds until the seed is gone or leaves its Seed state.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace PlantsGame.Tutorial {
	public class TutorialStepCollectSeed : TutorialStepBase {
		Seed _seed;

		public override IEnumerator<float> Do (Tutorial tutorial, Game game, Level level) {
			// This polls every half second, so the step never advances while the level has no
			// Seed.
			while (_seed == null) {
				yield return Timing.WaitForSeconds (0.5f);
				_seed = level.GetComponentInChildren<Seed>();
			}

			yield return Timing.WaitForSeconds (Delay);

			if (_seed != null && _seed.State == Seed.States.Seed) {
				tutorial.ShowTapTargetHint (_seed.transform);
				yield return Timing.WaitUntilTrue (() => _seed == null || _seed.State != Seed.States.Seed);
			}
		}
		public override string ToString () => $"Tap ProgressIndicator to complete level";
	}
}

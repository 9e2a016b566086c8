/*
 * Waits until the game has a first block on its pile. After Delay, it shows a drag hint from that
 * block to Target and holds until the block is placed.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace PlantsGame.Tutorial {
	public class TutorialStepDragBlockToTarget : TutorialStepBase {
		public Transform Target;
		Block _block;

		public override IEnumerator<float> Do (Tutorial tutorial, Game game, Level level) {
			while (_block == null) {
				yield return Timing.WaitForSeconds (0.5f);
				_block = game.FirstBlockOnPile;
			}

			yield return Timing.WaitForSeconds (Delay);

			// If the block was placed or destroyed during the delay, no hint is shown and the step
			// ends at once.
			if (_block != null && !_block.IsPlaced) {
				tutorial.ShowDragHint (_block.transform, Target);
				// Also ends if the block is destroyed.
				yield return Timing.WaitUntilTrue (() => _block == null || _block.IsPlaced);
			}
		}
		public override string ToString () => $"Drag Block ({_block?.name}) to {Target}";
	}
}

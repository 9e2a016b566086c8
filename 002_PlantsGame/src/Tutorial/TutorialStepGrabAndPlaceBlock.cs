/*
 * Waits for a block to appear on the clump, then alternates between a grab hint on the block and a
 * place hint at the configured target. This repeats until the block is placed or destroyed. If no
 * block shows up in time, the step ends silently.
 */
using System.Collections.Generic;
using MEC;
using JetBrains.Annotations;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepGrabAndPlaceBlock : TutorialStepBase
    {
        [SerializeField] private LocalizedString _hintTextPlace;
        [SerializeField] private IconSelector _hintIconPlace;
        [SerializeField] private Transform _target;

        private Block _block;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            var attempts = 0;
            while (_block == null)
            {
                yield return Timing.WaitForSeconds(.5f);
                _block = game.FirstBlockOnClump;
                // Post-increment compares before counting, so the step gives up on the eighth
                // empty poll, about four seconds in.
                if (_block == null && attempts++ > 6)
                {
                    yield break;
                }
            }
            
            yield return Timing.WaitForSeconds(Delay);

            while (_block != null && !_block.IsPlaced)
            {
                tutorial.ShowHintAtTarget(_block.transform, HintIcon, HintText);
                // Any held block satisfies this, not only the one being highlighted.
                yield return Timing.WaitUntilTrue(() => Main.InputHandler.ActiveItem is Block block && block.Held);

                // Follows whichever block the player actually grabbed, so the place hint and the
                // loop check track that block.
                _block = Main.InputHandler.ActiveItem as Block;
                tutorial.HideHint();

                yield return Timing.WaitForSeconds(.5f);
                tutorial.ShowHintAtTarget(_target, _hintIconPlace, _hintTextPlace);
                // Also ends if the block is destroyed.
                yield return Timing.WaitUntilTrue(() => _block == null || _block.Held == false);

                tutorial.HideHint();
            }
        }

        public override string ToString()
        {
            return $"Drag Block ({_block?.name}) to {_target}";
        }
    }
}

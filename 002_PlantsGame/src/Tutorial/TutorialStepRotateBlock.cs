/*
 * Finds a held block on the clump and, if it is still held after Delay, shows a screen-left hint.
 * The step completes once that block's placer reports more than 10 degrees of accumulated rotation
 * in either direction.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MEC;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepRotateBlock : TutorialStepBase
    {
        private Block _block;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            while (true)
            {
                foreach (var block in Main.Clump.GetItems<Block>())
                {
                    if (block.Held)
                    {
                        _block = block;
                        break;
                    }
                }

                yield return Timing.WaitForSeconds(.5f);

                while (_block != null)
                {
                    yield return Timing.WaitForSeconds(Delay);
                    if (_block != null && _block.Held)
                    {
                        tutorial.ShowHint(TutorialIconLocation.ScreenLeft, HintIcon, HintText);
                        while (_block != null && !_block.IsPlaced)
                        {
                            // Checks the absolute angle, so rotating in either direction counts.
                            if (_block.Placer && Mathf.Abs(_block.Placer.AccumulatedAngle) > 10f) yield break;
                            yield return float.NegativeInfinity;
                        }
                    }

                    // Clearing _block means the outer loop must find a held block again before the
                    // next round.
                    _block = null;
                }
            }
        }

        public override string ToString()
        {
            return "Rotate a block: (" + _block?.name + ")";
        }
    }
}

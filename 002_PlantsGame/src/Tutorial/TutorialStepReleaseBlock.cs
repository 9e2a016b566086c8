/*
 * Watches the clump for a held block and, if it is still held after Delay, shows a screen-left
 * hint. The outer loop only ends through yield break, which happens when the held block is
 * released before being placed.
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
    public class TutorialStepReleaseBlock : TutorialStepBase
    {
        private Block _block;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            while (true)
            {
                // Picks the first held block. If none is held, _block keeps its previous value.
                foreach (var block in Main.Clump.GetItems<Block>())
                {
                    if (block.Held)
                    {
                        _block = block;
                        break;
                    }
                }

                yield return Timing.WaitForSeconds(.5f);

                // Each round waits Delay, so the hint appears only if the block is still held and
                // unplaced by then.
                while (_block != null && !_block.IsPlaced)
                {
                    yield return Timing.WaitForSeconds(Delay);
                    if (_block != null)
                    {
                        if (_block.Held)
                        {
                            tutorial.ShowHint(TutorialIconLocation.ScreenLeft, HintIcon, HintText);
                            while (_block != null && !_block.IsPlaced)
                            {
                                // A release before placement completes the step. Placing while
                                // held leaves the inner loop, hides the hint, and sends the search
                                // back to the clump.
                                if (!_block.Held) yield break;
                                yield return float.NegativeInfinity;
                            }

                            tutorial.HideHint();
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return "Grab Item (" + _block?.name + ") from Clump";
        }
    }
}

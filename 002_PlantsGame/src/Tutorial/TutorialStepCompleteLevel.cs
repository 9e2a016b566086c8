/*
 * Polls every half second until the game reports that the level can advance. After Delay it points
 * at the progress meter and keeps the hint up while the level has focus. The step ends when focus
 * is lost, and Tutorial then fades the hint out.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MEC;
using PlantsGame.Levels;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepCompleteLevel : TutorialStepBase
    {
        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            while (game.WinState != LevelWinState.CanAdvance)
            {
                yield return Timing.WaitForSeconds(.5f);
            }

            yield return Timing.WaitForSeconds(Delay);

            tutorial.ShowHintAtTarget(Main.ProgressMeter.transform, HintIcon, HintText);

            while (level.HasFocus)
            {
                // Yielding float.NegativeInfinity waits a single frame in MEC.
                yield return float.NegativeInfinity;
            }
        }

        public override string ToString()
        {
            return $"Tap ProgressIndicator to complete level";
        }
    }
}

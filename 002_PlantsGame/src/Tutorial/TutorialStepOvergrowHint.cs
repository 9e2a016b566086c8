/*
 * Once level progress reaches _showAtLevelProgress, and after Delay, highlights the progress
 * meter's first child. The step ends when progress reaches _completedAtLevelProgress, polled every
 * 0.2 seconds. Tutorial then fades the hint out, because this step never hides it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MEC;
using PlantsGame.Levels;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepOvergrowHint : TutorialStepBase
    {
        [FormerlySerializedAs("ShowAtLevelProgress"), SerializeField, Percentage]
        private float _showAtLevelProgress = .1f;

        [FormerlySerializedAs("CompletedAtLevelProgress"), SerializeField, Percentage]
        private float _completedAtLevelProgress = .8f;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            while (game.LevelProgress < _showAtLevelProgress)
            {
                yield return Timing.WaitForSeconds(1f);
            }

            yield return Timing.WaitForSeconds(Delay);

            // GetChild(0) requires the progress meter to have at least one child transform.
            tutorial.ShowHintAtTarget(Main.ProgressMeter.transform.GetChild(0), HintIcon, HintText);

            while (game.LevelProgress < _completedAtLevelProgress)
            {
                yield return Timing.WaitForSeconds(.2f);
            }
        }

        public override string ToString()
        {
            return $"Tap ProgressIndicator to complete level";
        }
    }
}

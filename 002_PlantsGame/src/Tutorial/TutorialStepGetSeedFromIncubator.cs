/*
 * Waits until the incubator is ready, polling once per second, and records how many seeds had been
 * taken by then. If no more were taken during Delay, it points at the incubator's item until the
 * count rises. If one was taken during the delay, the step ends without showing a hint.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MEC;
using PlantsGame.Levels;
using PlantsGame.UIObjects;
using UnityEngine;

namespace PlantsGame.Tutorial
{

    [PublicAPI]
    public class TutorialStepGetSeedFromIncubator : TutorialStepBase
    {
        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            Incubator incubator = Main.Incubator;
            while (!Main.Incubator.IsReady)
            {
                yield return Timing.WaitForSeconds(1f);
            }

            var seedsTakenBefore = incubator.NumberOfSeedsTaken;
            yield return Timing.WaitForSeconds(Delay);

            // Comparing against the snapshot taken before the delay skips the hint for players who
            // already took a seed.
            if (seedsTakenBefore == incubator.NumberOfSeedsTaken)
            {
                tutorial.ShowHintAtTarget(incubator.Item.transform, HintIcon, HintText);
                yield return Timing.WaitUntilTrue(() => incubator.NumberOfSeedsTaken > seedsTakenBefore);
            }
        }
    }
}

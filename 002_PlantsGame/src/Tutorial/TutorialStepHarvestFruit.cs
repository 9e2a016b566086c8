/*
 * Polls once per second for an EnergyFruit under the level; the step waits indefinitely until one
 * exists. After Delay it highlights that fruit until the fruit is destroyed.
 */
using System.Collections.Generic;
using MEC;
using JetBrains.Annotations;
using PlantsGame.Levels;
using PlantsGame.Plants;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepHarvestFruit : TutorialStepBase
    {
        private EnergyFruit _fruit;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            while (_fruit == null)
            {
                yield return Timing.WaitForSeconds(1f);
                _fruit = level.GetComponentInChildren<EnergyFruit>();
            }
            
            yield return Timing.WaitForSeconds(Delay);

            // Covers a fruit that was destroyed during the delay, in which case the step ends
            // without a hint.
            if (_fruit != null)
            {
                tutorial.ShowHintAtTarget(_fruit.transform, HintIcon, HintText);
                yield return Timing.WaitUntilTrue(() => _fruit == null);
            }
        }
    }
}

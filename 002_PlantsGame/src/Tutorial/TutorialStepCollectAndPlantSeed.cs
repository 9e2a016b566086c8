/*
 * Guides the player through opening a seed container, grabbing the seed from the clump and
 * planting it on a block. If no container is assigned, it falls back to the first SeedContainer
 * under the level. The grab and plant hints then repeat until the seed is consumed or destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using MEC;
using JetBrains.Annotations;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using PlantsGame.Throwables;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepCollectAndPlantSeed : TutorialStepBase
    {
        [SerializeField] private LocalizedString _hintTextPlant;
        [SerializeField] private IconSelector _hintIconGrabFromClump;
        [SerializeField] private LocalizedString _hintTextGrabFromClump;
        [SerializeField] private SeedContainer CollectFrom;
        [SerializeField] private Block PlantOn;

        private Seed _seed;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            if (CollectFrom == null)
            {
                CollectFrom = level.GetComponentInChildren<SeedContainer>();
            }

            if (CollectFrom != null)
            {
                // The seed is looked up among the container's children before the delay.
                _seed = CollectFrom.GetComponentInChildren<Seed>();
            }
            yield return Timing.WaitForSeconds(Delay);

            // The open hint is skipped when there is no container or when the player already
            // opened it during the delay.
            if (CollectFrom != null && CollectFrom.State == SeedContainerState.Closed)
            {
                tutorial.ShowHintAtTarget(CollectFrom.transform, HintIcon, HintText);
                yield return Timing.WaitUntilTrue(() => CollectFrom == null || CollectFrom.State != SeedContainerState.Closed);

                tutorial.HideHint();
                yield return Timing.WaitForSeconds(0.3f);
            }

            // we got the seed, let player plant it
            while (_seed != null && _seed.State != ThrowableState.Consumed)
            {
                if (!_seed.Held)
                {
                    tutorial.ShowHintAtTarget(_seed.transform, _hintIconGrabFromClump, _hintTextGrabFromClump);

                    // Also ends if the seed is destroyed.
                    yield return Timing.WaitUntilTrue(() => _seed == null || _seed.Held);

                    tutorial.HideHint();
                }

                yield return Timing.WaitForSeconds(.5f);

                // Without a PlantOn block, the step ends after the grab hint.
                if (PlantOn == null)
                    yield break;

                tutorial.ShowHintAtTarget(PlantOn.transform, HintIcon, _hintTextPlant);

                // Completes when the seed is released or destroyed, whether or not it landed on
                // the target.
                yield return Timing.WaitUntilTrue(() => _seed == null || !_seed.Held);

                tutorial.HideHint();

                // The loop checks the seed's state again only after SeedTimeout plus one second.
                // If the seed is still unconsumed, the grab hint is shown again.
                yield return Timing.WaitForSeconds(Configs.Game.SeedTimeout + 1f);
            }
        }

        public override string ToString()
        {
            // Null-conditional access makes missing references print as empty names.
            return $"Collect Seed from {CollectFrom?.name} and plant on {PlantOn?.name}";
        }
    }
}

/*
 * Tutorial step that polls every half second for the first seed on the pile, waits Delay, shows a
 * drag hint from that seed to Target, and finishes once the _seed reference compares equal to
 * null.
 */
using System.Collections.Generic;
using MEC;

namespace PlantsGame.Tutorial
{
    public class TutorialStepDragSeedToTarget : TutorialStepBase
    {
        public UnityEngine.Transform Target;

        /// <summary>
        /// Kept as a field, so a later run that still holds a seed skips the polling loop.
        /// </summary>
        private Seed _seed;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            while (_seed == null)
            {
                yield return Timing.WaitForSeconds(0.5f);
                _seed = game.FirstSeedOnPile;
            }
            yield return Timing.WaitForSeconds(Delay);

            if (_seed != null)
            {
                tutorial.ShowDragHint(_seed.transform, Target);
                yield return Timing.WaitUntilTrue(() => _seed == null);
            }
        }

        public override string ToString()
        {
            // A null seed name formats as empty text, as string.Format does for null arguments.
            return string.Format("Drag Seed ({0}) to {1}", _seed?.name, Target);
        }
    }
}

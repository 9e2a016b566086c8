/*
 * Tutorial step that polls every half second for a SeedCrate under the level, waits Delay, and
 * only if the crate is still closed shows a tap hint on it; an already opened crate ends the step
 * with no hint.
 */
using System.Collections.Generic;
using MEC;

namespace PlantsGame.Tutorial
{
    public class TutorialStepOpenCrate : TutorialStepBase
    {
        /// <summary>
        /// Kept as a field, so a later run that still holds a crate skips the search.
        /// </summary>
        private SeedCrate _crate;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            while (_crate == null)
            {
                yield return Timing.WaitForSeconds(0.5f);
                _crate = level.GetComponentInChildren<SeedCrate>();
            }
            yield return Timing.WaitForSeconds(Delay);

            if (_crate != null && _crate.State == CrateBase.CrateState.Closed)
            {
                tutorial.ShowTapTargetHint(_crate.transform);
                // Ends if the crate goes away or leaves Closed, whichever comes first.
                yield return Timing.WaitUntilTrue(() => _crate == null || _crate.State != CrateBase.CrateState.Closed);
            }
        }

        public override string ToString()
        {
            return "Tap ProgressIndicator to complete level";
        }
    }
}

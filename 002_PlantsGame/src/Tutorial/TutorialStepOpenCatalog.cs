/*
 * Shows a screen-left hint only if the catalog statistic is below 2, and holds it until the
 * catalog becomes visible. Otherwise the step ends at once.
 */
using System.Collections.Generic;
using MEC;
using JetBrains.Annotations;
using PlantsGame.Achievements;
using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepOpenCatalog : TutorialStepBase
    {
        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            if (Stats.Get(Stat.OpenedCatalog) < 2)
            {
                tutorial.ShowHint(TutorialIconLocation.ScreenLeft, HintIcon, HintText);
                yield return Timing.WaitUntilTrue(() => Main.UI.Catalog.Visible);
            }
        }
    }
}

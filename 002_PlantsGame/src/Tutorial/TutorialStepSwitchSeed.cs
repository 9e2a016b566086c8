/*
 * After Delay, highlights the incubator's card and polls every half second until the card UI
 * becomes visible.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MEC;
using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepSwitchSeed : TutorialStepBase
    {
        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            yield return Timing.WaitForSeconds(Delay);
            tutorial.ShowHintAtTarget(Main.Incubator.Card.transform, HintIcon, HintText);
            while (!Main.UI.Cards.Visible)
            {
                yield return Timing.WaitForSeconds(.5f);
            }
        }
    }
}

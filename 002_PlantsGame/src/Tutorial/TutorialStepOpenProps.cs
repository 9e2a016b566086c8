using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.Tutorial
{
    public class TutorialStepOpenProps : TutorialStepBase
    {
        /// <summary>
        /// Points a tap hint at the props button and ends once the props window reports Visible,
        /// reading both from Game.Main rather than the game argument and without waiting Delay.
        /// </summary>
        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            Button button = Game.Main.UI.PropsButton;
            tutorial.ShowTapTargetHint(button.transform);
            yield return Timing.WaitUntilTrue(() => Game.Main.UI.PropsWindow.Visible);
        }
    }
}

/*
 * Polls once per second until level progress reaches _showAtLevelProgress (default one half).
 * After Delay it shows a screen-left hint until photo mode becomes visible.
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
    public class TutorialStepOpenPhotoMode : TutorialStepBase
    {
        [FormerlySerializedAs("ShowAtLevelProgress"), SerializeField, Percentage]
        private float _showAtLevelProgress = .5f;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            while (game.LevelProgress < _showAtLevelProgress)
            {
                yield return Timing.WaitForSeconds(1f);
            }

            yield return Timing.WaitForSeconds(Delay);

            tutorial.ShowHint(TutorialIconLocation.ScreenLeft, HintIcon, HintText);

            yield return Timing.WaitUntilTrue(() => Main.PhotoMode.Visible);
        }
    }
}

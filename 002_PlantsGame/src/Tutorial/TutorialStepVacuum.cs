/*
 * Waits until the current level's playable area holds at least _showWhenNumFruits fruits, polled
 * every two seconds. It then highlights the vacuum, first with a grab hint until it is held, then
 * with a use hint until it is in use.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MEC;
using PlantsGame.Levels;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepVacuum : TutorialStepBase
    {
        [SerializeField] private int _showWhenNumFruits = 3;
        [SerializeField] private LocalizedString _hintTextUse;
        [SerializeField] private IconSelector _hintIconUse;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            // Reads the count from Main.Game.CurrentLevel rather than from the level parameter.
            while (Main.Game.CurrentLevel.NumFruitsInPlayableArea() < _showWhenNumFruits)
            {
                yield return Timing.WaitForSeconds(2f);
            }

            tutorial.ShowHintAtTarget(Main.ToolShelf.Vacuum.transform, HintIcon, HintText);
            while (!Main.ToolShelf.Vacuum.Held)
            {
                yield return Timing.WaitForSeconds(.3f);
            }
            
            // Swaps the icon and text without hiding in between, so the circle stays on the
            // vacuum.
            tutorial.ShowHintAtTarget(Main.ToolShelf.Vacuum.transform, _hintIconUse, _hintTextUse);
            while (!Main.ToolShelf.Vacuum.Using)
            {
                yield return Timing.WaitForSeconds(.3f);
            }
        }
    }
}

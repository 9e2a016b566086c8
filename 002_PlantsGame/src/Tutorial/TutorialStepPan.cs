/*
 * Tutorial step that after Delay shows a pan hint, records the camera orbit angle and polls every
 * 0.2 seconds until the camera has orbited at least MinPanAngle degrees from it.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace PlantsGame.Tutorial
{
    public class TutorialStepPan : TutorialStepBase
    {
        /// <summary>
        /// In degrees of shortest signed difference; e.g. starting at 350 and reaching 80 gives 90,
        /// meeting the default.
        /// </summary>
        public float MinPanAngle = 90;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            yield return Timing.WaitForSeconds(Delay);
            tutorial.ShowPanHint();
            float initialPan = game.CameraController.OrbitAngle;
            // DeltaAngle lies in [-180, 180], so rotation either way advances; a value above 180
            // could never be reached.
            while (Mathf.Abs(Mathf.DeltaAngle(initialPan, game.CameraController.OrbitAngle)) < MinPanAngle)
                yield return Timing.WaitForSeconds(0.2f);
        }

        public override string ToString()
        {
            return "Drag to pan";
        }
    }
}

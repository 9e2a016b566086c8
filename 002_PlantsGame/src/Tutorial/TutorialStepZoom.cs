/*
 * After Delay, shows a screen-left hint and waits until the camera's orbit distance has changed by
 * at least _minZoomAmount, checked every 0.2 seconds.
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
    public class TutorialStepZoom : TutorialStepBase
    {
        [FormerlySerializedAs("MinZoomAmount"), SerializeField]
        private float _minZoomAmount = 1f;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            yield return Timing.WaitForSeconds(Delay);

            tutorial.ShowHint(TutorialIconLocation.ScreenLeft, HintIcon, HintText);
            // The starting distance is taken after the delay, so zooming during Delay does not
            // count. With a starting distance of 10 and the default of 1, the step ends at 9 or
            // below, or at 11 or above.
            var initialZoom = Main.CameraController.OrbitDistance;
            while (Mathf.Abs(Main.CameraController.OrbitDistance - initialZoom) < _minZoomAmount)
            {
                yield return Timing.WaitForSeconds(.2f);
            }
        }

        public override string ToString()
        {
            return $"Pinch to zoom";
        }
    }
}

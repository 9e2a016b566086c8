/*
 * Records the camera's orbit angle, waits Delay, then shows a screen-left hint. The hint stays
 * until the orbit has turned at least _minRotateAngle from that recorded angle, checked every 0.2
 * seconds.
 */
using System.Collections.Generic;
using MEC;
using JetBrains.Annotations;
using PlantsGame.Levels;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.Tutorial
{
    [PublicAPI]
    public class TutorialStepMoveCamera : TutorialStepBase
    {
        [FormerlySerializedAs("MinRotateAngle"), FormerlySerializedAs("MinPanAngle"), SerializeField]
        private float _minRotateAngle = 90f;

        public override IEnumerator<float> Do(Tutorial tutorial, Game game, Level level)
        {
            var initialAngle = Main.CameraController.OrbitAngle;
            yield return Timing.WaitForSeconds(Delay);

            tutorial.ShowHint(TutorialIconLocation.ScreenLeft, HintIcon, HintText);
            var deltaAngle = 0f;
            do
            {
                yield return Timing.WaitForSeconds(.2f);
                // DeltaAngle returns the shortest signed difference, wrapped to ±180, so its
                // absolute value lies between 0 and 180. For example, turning from 350 to 80 gives
                // 90, which meets the default threshold.
                deltaAngle = Mathf.Abs(Mathf.DeltaAngle(initialAngle, Main.CameraController.OrbitAngle));
            } while (deltaAngle < _minRotateAngle);
        }

        public override string ToString()
        {
            return $"Drag to Move Camera";
        }
    }
}

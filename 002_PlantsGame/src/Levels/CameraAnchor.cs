/*
 * Marks the point a level's camera frames and works out how far the camera must sit for the
 * initial view area to fit a given field of view and aspect. It can also slide the anchor across
 * the horizontal plane with a three-second tween. MoveTo stores the position from before the first
 * tween so that ResetToOriginalPosition can snap back to it. The tween's kill callback clears the
 * field, which lets the next move start, and OnDisable kills any running tween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.Levels
{
    public class CameraAnchor : MonoBehaviour
    {
        public const float CameraAnchorViewportY = 1 / 3f;
        public readonly static Color Color = new Color(1f, 0.37f, 0.22f);

        [Range(10, 360f)] public float OrbitRange = 360;

        public bool ModifySunDirection;
        public float SunDirection;

        [FormerlySerializedAs("InitialViewAreaHeight")] [SerializeField, HideInInspector]
        private float _initialViewHeight = 3;
        [FormerlySerializedAs("_initialViewAreaRadius")] [SerializeField, HideInInspector]
        private float _initialViewAreaWidth = 4;
        public bool IsDeparented => GetComponentInParent<LevelContainer>() == null && transform.parent.TryGetComponent(out Level level);

        public float InitialViewHeight { get => _initialViewHeight; set => _initialViewHeight = value; }
        /// <summary>
        /// Half of one third of the view height, so the default height of 3 gives an offset of 0.5.
        /// </summary>
        public float InitialViewHeightOffset => InitialViewHeight * CameraAnchorViewportY / 2 ;
        public float InitialViewAreaWidth { get => _initialViewAreaWidth; set => _initialViewAreaWidth = value; }

        private Vector3? _originalPosition;
        private Tweener _moveAnchorTween;

        private void OnDisable()
        {
            _moveAnchorTween?.Kill();
        }

        public float GetInitialCameraDistance(float fov, float aspect)
        {
            float distance;
            // Picks the limiting side: if the view area is wider for its height than the screen,
            // the width must fit, otherwise the height. For width 4 and height 3 the ratio is
            // 1.33, so at aspect 1.78 the height branch runs, and with fov 60 that gives 1.5 /
            // tan(30°) ≈ 2.6.
            if (InitialViewAreaWidth / InitialViewHeight > aspect) 
                distance = InitialViewAreaWidth  / 2 / Mathf.Tan(fov * aspect / 2 *Mathf.Deg2Rad);
            else
                distance = InitialViewHeight  / 2 / Mathf.Tan(fov / 2 * Mathf.Deg2Rad);

            return distance;
        }

        public float GetMinimumCameraDistance(float fov, float aspect)
        {
            // Like the width branch above, but only a third of the area's width has to fit, so
            // this distance is shorter.
            return CameraAnchor.CameraAnchorViewportY /2*  InitialViewAreaWidth / Mathf.Tan(fov * aspect/ 2 * Mathf.Deg2Rad);
        }

        public void MoveTo(Vector3 targetPos)
        {
            var pos = transform.position;
            // The current height is kept, so the anchor only ever moves horizontally.
            targetPos.y = pos.y;
            // When the object is inactive in the hierarchy, the position jumps at once and no
            // original position is recorded.
            if (!gameObject.activeInHierarchy)
            {
                transform.position = targetPos;
                return;
            }

            // A move starts only when no tween is running and the target is more than 0.5 units
            // away, so a call made during a running tween is ignored, not queued.
            if (_moveAnchorTween == null && Vector3.Distance(pos, targetPos) > 0.5f)
            {
                // Only the start of the first move is stored, so later moves keep the first reset
                // point.
                if (!_originalPosition.HasValue)
                    _originalPosition = pos;
                _moveAnchorTween?.Kill();

                // OnKill sets the field back to null when the tween is killed, which reopens the
                // check above for the next MoveTo.
                _moveAnchorTween = transform.DOMove(targetPos, 3).SetEase(Ease.InOutCubic).OnKill(() => _moveAnchorTween = null);
            }
        }

        public void ResetToOriginalPosition()
        {
            if (_originalPosition.HasValue)
                transform.position = _originalPosition.Value;
        }

        private void SunDirectionChanged()
        {
            var ls = FindObjectOfType<Lighting.LightingSystem>();
            ls.SunDirection = SunDirection;
        }
    }
}

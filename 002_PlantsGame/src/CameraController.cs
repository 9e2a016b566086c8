/*
 * Keeps a camera rig orbiting an anchor: the rig's own transform follows the anchor, the child
 * focus transform carries the orbit yaw, pitch and height, and the virtual camera sits behind the
 * focus along local -Z at a smoothed distance. SetCameraAnchor snaps every orbit setting from an
 * anchor. TransitionToAnchor tweens position, rotation, height and distance through a
 * ProgressControl and then snaps with SetCameraAnchor; DoUpdate returns early while InTransition
 * is set. The owner must call DoUpdate each frame to apply orbit speed, speed decay and distance
 * easing. The aspect ratio is set only by screen-size events, so it stays zero until the first one
 * arrives.
 */
using Cinemachine;
using Ixbelor.Utils;
using PlantsGame.Levels;
using PlantsGame.Tutorial;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame
{
    public class CameraController : MonoBehaviour, IDebugPanel
    {
        /// <summary>
        /// Pivot holding pitch (set in Awake), yaw (OrbitAngle) and height (HeightOffset).
        /// </summary>
        [FormerlySerializedAs("Focus")] [SerializeField]
        public Transform _focus;

        [FormerlySerializedAs("GameplayCamera")] [SerializeField]
        CinemachineVirtualCamera _gameplayCamera;

        GameConfig _gameConfig;

        Camera _camera;

        /// <summary>
        /// Changed only by SetCameraAnchor, so during a transition it still holds the previous
        /// anchor.
        /// </summary>
        CameraAnchor _cameraAnchor;
        public CameraAnchor CameraAnchor => _cameraAnchor;

        /// <summary>
        /// The distance limits are assigned before OrbitDistance, and OrbitRange before OrbitAngle,
        /// because those setters clamp against them.
        /// </summary>
        void SetCameraAnchor(CameraAnchor anchor)
        {
            anchor.ResetToOriginalPosition();
            transform.position = anchor.transform.position;
            transform.rotation = anchor.transform.rotation;
            OrbitDistanceMin = anchor.GetMinimumCameraDistance(_gameplayCamera.m_Lens.FieldOfView, _aspectRatio);
            OrbitDistanceMax = 60;
            OrbitRange = anchor.OrbitRange;
            OrbitAngle = 0;
            OrbitDistance = anchor.GetInitialCameraDistance(_fov, _aspectRatio);
            // Matching the eased value to the target makes the camera jump there instead of easing
            // in DoUpdate.
            OrbitDistanceCurrent = OrbitDistance;
            HeightOffset = anchor.InitialViewHeightOffset;

            _cameraAnchor = anchor;
        }

        public float OrbitSpeed { get; set; }

        /// <summary>
        /// When false, DoUpdate clears OrbitSpeed after applying it once, so the spin lasts one
        /// call.
        /// </summary>
        public bool DecayOrbitSpeed { get; set; }

        /// <summary>
        /// Yaw of the focus. The setter normalizes, then clamps to half the range either side; with
        /// OrbitRange 90 it clamps to [-45, 45]. The getter returns Unity's 0..360 form, so the
        /// normalization in the setter is what keeps += working.
        /// </summary>
        public float OrbitAngle
        {
            get => _focus.localEulerAngles.y;
            set
            {
                value = MathUtils.NormalizeAngle(value);
                float limitAngle = OrbitRange * 0.5f;
                value = Mathf.Clamp(value, -limitAngle, limitAngle);
                Vector3 euler = _focus.localEulerAngles;
                euler.y = value;
                _focus.localEulerAngles = euler;
            }
        }

        float _orbitDistance;

        public float OrbitDistance
        {
            get => _orbitDistance;
            set
            {
                // NaN is dropped and the previous target kept; other values clamp, so with limits
                // 10..60 a value of 80 becomes 60.
                if (float.IsNaN(value)) return;
                _orbitDistance = Mathf.Clamp(value, OrbitDistanceMin, OrbitDistanceMax);
            }
        }

        float _orbitDistanceCurrent;

        /// <summary>
        /// Writing this moves the virtual camera back along the focus's local -Z, so distance is
        /// measured from the focus point.
        /// </summary>
        float OrbitDistanceCurrent
        {
            get => _orbitDistanceCurrent;
            set
            {
                _orbitDistanceCurrent = value;
                _gameplayCamera.transform.localPosition = new Vector3(0, 0, -_orbitDistanceCurrent);
            }
        }

        public float OrbitDistanceMin { get; set; }

        public float OrbitDistanceMax { get; set; }

        public float HeightOffset
        {
            get => _focus.localPosition.y;
            set
            {
                // Height is clamped to [-40, 120], and the focus's local X and Z are reset to zero
                // on each set.
                int heightLimitHigh = 120;
                value = Mathf.Clamp(value, -40, heightLimitHigh);
                _focus.localPosition = new Vector3(0, value, 0);
            }
        }

        float _orbitRange;

        public float OrbitRange
        {
            get => _orbitRange;
            set
            {
                // Ranges above 355.99 snap to a full 360, giving OrbitAngle limits of ±180.
                if (value > 355.99f)
                {
                    _orbitRange = 360;
                    return;
                }

                _orbitRange = value;
            }
        }

        public bool InTransition { get; private set; }

        public CinemachineVirtualCamera GameplayCamera => _gameplayCamera;

        void Awake()
        {
            _gameConfig = Configs.Game;
            _camera = Camera.main;
            // Pitch is written in world space, while SetToClosestPosition reads it back as a local
            // angle.
            _focus.eulerAngles = new Vector3(_gameConfig.CameraVerticalAngle, 0, 0);
            Game.ScreenSizeChanged += HandleScreenSizeChanged;
            _fov = _gameplayCamera.m_Lens.FieldOfView;
        }

        public void DrawDebugPanel()
        {
            GUIStyle debugStyle = GUI.skin.GetStyle("smalltext");

            GUILayout.Label($"Distance: {OrbitDistance}", debugStyle);
            GUILayout.Label($"Height: {HeightOffset}", debugStyle);
        }

        public void DoUpdate()
        {
            if (InTransition) return;

            if (!Main.PhotoMode.Visible)
            {
                if (CameraAnchor != null)
                {
                    transform.position = CameraAnchor.transform.position;
                }

                float dt = Time.deltaTime;
                OrbitAngle += dt * OrbitSpeed;

                float absOrbitSpeed = Mathf.Abs(OrbitSpeed);
                // Speed only decays while above CameraOrbitSpeedMax; between 0.01 and that maximum
                // it is kept as is. The decay is per second: with a factor of 0.1, one second of
                // frames shrinks the speed tenfold.
                if (absOrbitSpeed < 0.01f || !DecayOrbitSpeed)
                    OrbitSpeed = 0;
                else if (absOrbitSpeed > _gameConfig.CameraOrbitSpeedMax)
                    OrbitSpeed *= Mathf.Pow(_gameConfig.CameraOrbitSpeedDecay, dt);
            }

            // Runs even in photo mode and closes 5% of the remaining gap per call, e.g. 20 toward
            // 30 gives 20.5.
            OrbitDistanceCurrent = Mathf.LerpUnclamped(_orbitDistanceCurrent, OrbitDistance, 0.05f);
        }
        public void SetCameraAnchorInstant(CameraAnchor nextCameraAnchor)
        {
            SetCameraAnchor(nextCameraAnchor);
        }
        public void TransitionToAnchor(CameraAnchor nextCameraAnchor, float duration, bool fromCurrentPosition = true)
        {
            InTransition = true;

            // The target distance is never below the anchor's minimum distance.
            float toDistance = Mathf.Max(nextCameraAnchor.GetInitialCameraDistance(_fov, _aspectRatio), nextCameraAnchor.GetMinimumCameraDistance(_fov, _aspectRatio));
            float toHeight = nextCameraAnchor.InitialViewHeightOffset;

            Vector3 fromPosition;
            Quaternion fromRotation;
            float fromHeight;
            float fromDistance;

            if (fromCurrentPosition)
            {
                Transform t = transform;

                // Folds the current orbit yaw into the rig's rotation before zeroing OrbitAngle,
                // so the view does not jump when the tween starts.
                Vector3 transformEulerAngles = t.eulerAngles;
                transformEulerAngles.y += OrbitAngle;
                t.eulerAngles = transformEulerAngles;

                OrbitAngle = 0;
                fromPosition = t.position;
                fromRotation = t.rotation;
                fromHeight = HeightOffset;
                fromDistance = OrbitDistanceCurrent;
            }
            else
            {
                // Starts at the anchor's offset point with height and distance already at their
                // targets, so only position and rotation animate.
                OrbitAngle = 0;
                Transform t = nextCameraAnchor.transform;
                fromPosition = t.TransformPoint(_gameConfig.InitialCameraOffset);
                fromRotation = t.rotation;
                fromHeight = toHeight;
                fromDistance = toDistance;
            }

            new ProgressControl
            {
                OnSetProgress = f =>
                {
                    float easedHorizontal = _gameConfig.CameraTransitionHorizontalEasing.Evaluate(f);
                    float verticalOffset = _gameConfig.CameraTransitionVerticalOffset.Evaluate(f);

                    // The anchor transform is read at every step, so an anchor that moves during
                    // the tween is still reached.
                    transform.position = Vector3.LerpUnclamped(fromPosition, nextCameraAnchor.transform.position, easedHorizontal);
                    transform.rotation = Quaternion.SlerpUnclamped(fromRotation, nextCameraAnchor.transform.rotation, easedHorizontal);
                    // Height follows f linearly plus the vertical offset curve; any offset left at
                    // the end is overwritten by SetCameraAnchor in OnDone.
                    HeightOffset = Mathf.LerpUnclamped(fromHeight, toHeight, f) + verticalOffset;
                    OrbitDistanceCurrent = Mathf.LerpUnclamped(fromDistance, toDistance, f);
                },
                OnDone = () =>
                {
                    SetCameraAnchor(nextCameraAnchor);
                    InTransition = false;
                }
            }.Do(duration);
        }

        float _aspectRatio;

        void HandleScreenSizeChanged(int width, int height)
        {
            // Feeds the anchor distance calculations in SetCameraAnchor and TransitionToAnchor.
            _aspectRatio = (float)width / height;
        }

        float _fov;

        /// <summary>
        /// Requires CameraAnchor to be set. Picks the orbit yaw and distance that place this camera
        /// nearest another camera's position relative to the anchor; height is left unchanged.
        /// </summary>
        public void SetToClosestPosition(Transform otherCameraTransform)
        {
            Vector3 toCameraPosition = CameraAnchor.transform.InverseTransformPoint(otherCameraTransform.position);
            Vector2 horizontalOffset = toCameraPosition.XZ();

            // The yaw comes from the negated horizontal offset because the camera sits at -Z of
            // the focus; another camera at local (0, y, -10) gives atan2(0, 10) = 0°.
            OrbitAngle = Mathf.Atan2(-horizontalOffset.x, -horizontalOffset.y) * Mathf.Rad2Deg;

            float horizontalDistance = horizontalOffset.magnitude;

            float xRad = _focus.localEulerAngles.x * Mathf.Deg2Rad;
            // Horizontal distance divided by the cosine of the pitch gives the distance along the
            // tilted axis: 10 at 60° gives 20. The current value receives the unclamped result and
            // OrbitDistance the clamped one, so DoUpdate eases any gap away.
            OrbitDistance = OrbitDistanceCurrent = horizontalDistance / Mathf.Cos(xRad);
        }

        /// <summary>
        /// X becomes the orbit speed in degrees per second, applied in the next DoUpdate; Y changes
        /// height directly, scaled by frame time.
        /// </summary>
        public void MoveCamera(Vector2 velocity)
        {
            OrbitSpeed = velocity.x;
            HeightOffset += velocity.y * Time.deltaTime;
        }
    }
}

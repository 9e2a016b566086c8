/*
 * Runs a free-flying photo camera that takes over from the main camera, driven by a seven-value
 * state enum that changes only through SetState. SetState keeps the photo window, cursor lock,
 * floating widgets, input mode, recording indicator and the camera's active flag in step with the
 * state. Look, Move and Zoom steer the Cinemachine camera, and Look and Move only do so while
 * CanLook allows. Three viewpoint slots store and restore the camera's position, rotation and
 * field of view, and SetViewpoints can fill them from saved data. Screenshots and recordings run
 * as MEC coroutines that create a capture backend on demand, switch to a temporary state, and set
 * the state they started from again when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using MEC;
using Ixbelor.Utils;
using PlantsGame.Levels;
using PlantsGame.Platforms;
using PlantsGame.Plants;
using PlantsGame.PlayerOptions;
using PlantsGame.Saving;
using PlantsGame.Tutorial;
using UnityEngine;
using UnityEngine.InputSystem;

namespace PlantsGame.UI
{
    public class PhotoMode : MonoBehaviour, IVisibilityToggle
    {
        /// <summary>
        /// Fixed number of viewpoint slots; StoreViewpoint clamps into this range and SetViewpoints
        /// ignores entries beyond it.
        /// </summary>
        private const int NumViewpoints = 3;
        
        /// <summary>
        /// Instantiated under this object by InitCaptureBackend, only when a capture starts and
        /// Main.CaptureBackend is still null.
        /// </summary>
        [SerializeField] private GameObject _captureBackendPrefab;
        [SerializeField] private CinemachineVirtualCamera _photoModeCamera;
        /// <summary>
        /// Bound in Awake to store into and load from slot 0; enabled by SetVisible(true) and
        /// disabled by SetVisible(false).
        /// </summary>
        [SerializeField] private InputAction _storeAngle, _loadAngle;

        /// <summary>
        /// Starts as Off, the enum's first value; changed only through SetState, which applies the
        /// side effects of the new state.
        /// </summary>
        private PhotoModeState _state;
        /// <summary>
        /// Entries stay null until stored or loaded; a null slot makes SetViewpoint do nothing.
        /// </summary>
        private readonly PhotoModeCameraViewpoint[] _viewpoints = new PhotoModeCameraViewpoint[NumViewpoints];
        
        /// <summary>
        /// Pitch in x and yaw in y, in degrees, written to the camera's euler angles by Look; Look
        /// keeps x within -80 to 80.
        /// </summary>
        private Vector2 _lookAngles;
        /// <summary>
        /// Number of Look calls to skip; LockCursor sets it to 8 on locking and Look counts it
        /// down.
        /// </summary>
        private int _ignoreMouseDeltaForFrames;
        /// <summary>
        /// Smoothed move input kept between Move calls, so movement eases toward the input instead
        /// of jumping to it.
        /// </summary>
        private Vector3 _moveSpeed;
        
        /// <summary>
        /// Raised on every set of LockCursor, even when the lock mode stays the same.
        /// </summary>
        public event Action CursorLockStateChanged;
        public bool Visible => _state != PhotoModeState.Off;
        
        public bool LockCursor
        {
            get => Cursor.lockState == CursorLockMode.Locked;
            set
            {
                if (value)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    _ignoreMouseDeltaForFrames = 8;
                }
                else
                {
                    Cursor.lockState = CursorLockMode.None;
                }
                CursorLockStateChanged?.Invoke();
            }
        }
        
        /// <summary>
        /// Seconds a recording lasts unless aborted; plant regrowth is spread over half of it when
        /// that option is on.
        /// </summary>
        private float RecordingDuration => 20;
        private bool FreeCam => Option.RecordingCameraMotion.Value == RecordingCameraOption.FreeCam;
        /// <summary>
        /// Only the three interactive states allow a new screenshot or recording, so a capture
        /// cannot start while Off or while another capture runs.
        /// </summary>
        private bool ReadyToRecord => _state is PhotoModeState.HiddenUI or PhotoModeState.UINoCursor or PhotoModeState.UIWithCursor;
        /// <summary>
        /// UIWithCursor is left out, so moving the mouse over the photo window does not turn the
        /// camera.
        /// </summary>
        private bool CanLook => _state is PhotoModeState.UINoCursor or PhotoModeState.HiddenUI ||
                                (_state is PhotoModeState.Recording && FreeCam);

        /// <summary>
        /// Keeps the photo camera off until SetState opens the mode; both bindings ignore the
        /// callback context and always use slot 0.
        /// </summary>
        private void Awake()
        {
            _photoModeCamera.gameObject.SetActive(false);
            _storeAngle.performed += _ => StoreViewpoint(0);
            _loadAngle.performed += _ => SetViewpoint(0);
        }

        // interface implementations
        public void SetVisible(bool value, bool instant = false)
        {
            if (value)
            {
                _storeAngle.Enable();
                _loadAngle.Enable();
                
                // Opening picks the cursor-less UI state on gamepad and the cursor state
                // otherwise; when already open only the actions are re-enabled.
                if (_state == PhotoModeState.Off)
                {
                    SetState(Main.InputHandler.UsingGamepad ? PhotoModeState.UINoCursor : PhotoModeState.UIWithCursor);
                }
            }
            else
            {
                _storeAngle.Disable();
                _loadAngle.Disable();
                // Interactive states close at once; the capture states are handed to the state
                // their coroutine watches.
                switch (_state)
                {
                    case PhotoModeState.UIWithCursor:
                    case PhotoModeState.UINoCursor:
                    case PhotoModeState.HiddenUI:
                        SetState(PhotoModeState.Off);
                        break;
                    // We want to go through these states in the correct way so they have time to finish
                    case PhotoModeState.TakingScreenshot:
                        SetState(PhotoModeState.TakingScreenshot);
                        break;
                    case PhotoModeState.Recording:
                    case PhotoModeState.RecordingAborted:
                        SetState(PhotoModeState.RecordingAborted);
                        break;
                }
            }
        }

        /// <summary>
        /// Cancel backs out one layer per call: the colour picker first, then a recording, then
        /// hidden UI back to the visible UI, and otherwise closes photo mode.
        /// </summary>
        public void ProcessCancel()
        {
            if (Main.UI.ColorPicker.Window.Visible)
            {
                Main.UI.ColorPicker.Window.ProcessCancel();
                return;
            }
            if (_state is PhotoModeState.Recording or PhotoModeState.RecordingAborted)
            {
                // Don't stop right away, only go to the state that will let us exit Photo Mode safely
                SetState(PhotoModeState.RecordingAborted);
            }
            else if (_state is PhotoModeState.HiddenUI)
            {
                SetState(Main.InputHandler.UsingGamepad ? PhotoModeState.UINoCursor : PhotoModeState.UIWithCursor);
            }
            else
            {
                SetVisible(false);
            }
        }

        // public interface
        public void StoreOrSetViewpoint(int slot, bool store)
        {
            if (store)
            {
                StoreViewpoint(slot);
            }
            else
            {
                SetViewpoint(slot);
            }
        }

        /// <summary>
        /// Does nothing while photo mode is closed; an out-of-range slot is clamped, e.g. slot 5
        /// writes into slot 2.
        /// </summary>
        private void StoreViewpoint(int slot)
        {
            if (Visible)
            {
                var vp = new PhotoModeCameraViewpoint
                {
                    Position = _photoModeCamera.transform.position,
                    Rotation = _photoModeCamera.transform.rotation,
                    FieldOfView = _photoModeCamera.m_Lens.FieldOfView
                };
                slot = Mathf.Clamp(slot, 0, _viewpoints.Length-1);
                _viewpoints[slot] = vp;
            }
        }

        /// <summary>
        /// The slot is not clamped here, so callers must pass 0 to 2; loading opens photo mode
        /// first if it is closed.
        /// </summary>
        private void SetViewpoint(int slot)
        {
            if (_viewpoints[slot] != null)
            {
                var vp = _viewpoints[slot];
                // if there is a viewpoint in that slot, we should go into PhotoMode
                if (!Visible)
                {
                    SetVisible(true, true);
                }
                
                var photoCamTr = _photoModeCamera.transform;
                // Stops any running tween on the camera so a new load does not fight an earlier
                // one.
                photoCamTr.DOKill();

                photoCamTr.DOMove(vp.Position, 2);
                photoCamTr.DORotateQuaternion(vp.Rotation, 2);
                // Later looks start from the stored orientation, with the pitch read as -180 to 180
                // for the clamp.
                _lookAngles = new Vector2(Mathf.DeltaAngle(0, vp.Rotation.eulerAngles.x), vp.Rotation.eulerAngles.y);
                // The field of view is applied at once, while position and rotation tween over two
                // seconds.
                _photoModeCamera.m_Lens.FieldOfView = vp.FieldOfView;
            }
        }

        /// <summary>
        /// Every slot is cleared first, so a null or short sequence leaves the remaining slots
        /// empty; entries are copied into new viewpoint objects.
        /// </summary>
        public void SetViewpoints(IEnumerable<ICameraViewpointData> viewpoints)
        {
            for (var i = 0; i < _viewpoints.Length; i++)
            {
                _viewpoints[i] = null;
            }

            if (viewpoints != null)
            {
                var index = 0;
                foreach (var vp in viewpoints)
                {
                    // A null entry leaves its slot empty. Entries past the third are ignored.
                    if (vp != null) _viewpoints[index] = new PhotoModeCameraViewpoint(vp);
                    index++;
                    // The check follows the increment, so the loop stops after filling the last
                    // slot without reading a further entry.
                    if (index >= _viewpoints.Length) break;
                }
            }
        }

        /// <summary>
        /// Returns early when the state is unchanged, so opening and closing work runs once per
        /// transition.
        /// </summary>
        private void SetState(PhotoModeState newState)
        {
            var oldState = _state;
            if (newState == oldState) return;
            
            if (oldState == PhotoModeState.Off)
            {
                // We're opening the mode
                _lookAngles = _photoModeCamera.transform.eulerAngles = Main.MainCamera.transform.eulerAngles;
                _photoModeCamera.m_Lens.FieldOfView = Main.MainCamera.fieldOfView;
                Main.UI.PhotoModeWindow.Tabs.ShowFirstTab();
            }
            else if (newState == PhotoModeState.Off)
            {
                // We're closing the mode
                Main.CameraController.SetToClosestPosition(_photoModeCamera.transform);
                Main.UI.PhotoModeWindow.SaveCustomPresets();
            }
            
            _state = newState;
            // The photo window shows only in the two UI states and stays hidden in HiddenUI and
            // during captures.
            Main.UI.PhotoModeWindow.Window.SetVisible(newState is PhotoModeState.UIWithCursor or PhotoModeState.UINoCursor);
            // The cursor is free only in UIWithCursor and Off; every other state locks it.
            LockCursor = newState is not (PhotoModeState.UIWithCursor or PhotoModeState.Off);
            
            bool photoMode = newState != PhotoModeState.Off;
            Main.Game.HideFloatingWidgets(photoMode);
            _photoModeCamera.gameObject.SetActive(photoMode);
            Main.InputHandler.InPhotoMode = photoMode;
            Main.UI.PhotoModeUI.Active = photoMode;
            // The indicator shows only in Recording and when the backend asks for it, so
            // RecordingAborted already hides it.
            Main.UI.PhotoModeUI.RecordingIndicator.SetActive(Main.CaptureBackend is {ShowRecordingIndicator: true} && _state is PhotoModeState.Recording);
        }

        /// <summary>
        /// Resets every plant in the playable area, then releases them one by one, evenly spaced;
        /// e.g. 10 plants over 10 seconds start at 0, 1, … 9 seconds. With no plants the loop never
        /// runs.
        /// </summary>
        private static void RestartPlantGrowAnimations(float startGrowthWithinSeconds)
        {
            var plants = Main.Game.CurrentLevel.PlayableArea
                .Where(p => p.Plants != null)
                .SelectMany(p => p.Plants)
                .ToList();

            for (var i = 0; i < plants.Count; i++)
            {
                var plant = plants[i];
                plant.ResetGrowAnimationProgress();
                plant.AllowGrowAnimation = false;
                Timing.CallDelayed(i * (startGrowthWithinSeconds / plants.Count), () =>
                {
                    plant.AllowGrowAnimation = true;
                });
            }
        }

        /// <summary>
        /// Saves the camera pose before capturing and tweens back to it afterwards; the state read
        /// here is set again at the end.
        /// </summary>
        private IEnumerator<float> RecordCoroutine()
        {
            InitCaptureBackend();
            
            var camtr = _photoModeCamera.transform;
            var originalCamPos = camtr.position;
            var originalCamRot = camtr.rotation;
            
            var prevState = _state;
            SetState(PhotoModeState.Recording);
            
            yield return Timing.WaitForOneFrame;
            if (Option.GrowPlantsWhileRecording.Value)
            {
                RestartPlantGrowAnimations(RecordingDuration * 0.5f);
            }
            
            if (Option.RecordingCameraMotion.Value == RecordingCameraOption.TurnToIsland)
            {
                var dirToIsland = MathUtils.XZ(Main.CameraController.CameraAnchor.transform.position) - MathUtils.XZ(camtr.position);
                var camRot = camtr.eulerAngles;
                // The formula maps direction (1, 0) to yaw 90 and (0, 1) to yaw 0.
                camRot.y = 90 - Mathf.Atan2(dirToIsland.y, dirToIsland.x) * Mathf.Rad2Deg;
                const float rotateTime = 0.5f;
                camtr.DORotate(camRot, rotateTime);
                // Capture starts only after the turn finishes, so the recording begins already
                // facing the anchor.
                yield return Timing.WaitForSeconds(rotateTime);
            }
            
            Main.CaptureBackend?.StartCapture();

            ProgressControl cameraMotion = null;
            if (Option.RecordingCameraMotion.Value == RecordingCameraOption.TurnToIsland)
            {
                // The spin starts from the yaw the turn just reached, so the orbit continues
                // without a jump.
                cameraMotion = CameraSpinMotion(_photoModeCamera.transform, camtr.eulerAngles.y, Main.CameraController.CameraAnchor.transform.position);
            }
            
            // Stops after RecordingDuration seconds of frame time, or as soon as the state leaves
            // Recording, as on abort; progress runs from 0 to about 1.
            for (var t = 0f; t <= RecordingDuration && _state == PhotoModeState.Recording; t += Time.deltaTime)
            {
                var progress = t / RecordingDuration;
                cameraMotion?.SetProgress(progress);
                yield return Timing.WaitForOneFrame;
            }
            
            // Reached both when the loop ends on time and when it stops early, so the motion is
            // completed and capture stopped either way.
            cameraMotion?.Complete();
            Main.CaptureBackend?.StopCapture();
            
            const float returnTime = 0.3f;
            camtr.DOMove(originalCamPos, returnTime);
            camtr.DORotateQuaternion(originalCamRot, returnTime);
            yield return Timing.WaitForSeconds(returnTime);
            
            // Sets the state from before the recording, also after an abort.
            SetState(prevState);
        }
        
        /// <summary>
        /// Orbits the camera around center at its current horizontal distance and height; progress
        /// 0 to 1 maps to startAngle through startAngle + arc. The camera sits at center minus its
        /// facing direction times the distance, so it keeps facing center.
        /// </summary>
        private static ProgressControl CameraSpinMotion(Transform camera, float startAngle, Vector3 center, float arc = 360f)
        {
            var xzDistance = Vector3.Distance(camera.transform.position.XZ(), center.XZ());
            return new ProgressControl
            {
                OnSetProgress = (float progress) =>
                {
                    var angle = startAngle + progress * arc;
                    var camRot = camera.eulerAngles;
                    camRot.y = angle;
                    camera.eulerAngles = camRot;

                    angle *= Mathf.Deg2Rad;
                    var camPos = camera.position;
                    camPos.x = center.x - Mathf.Sin(angle) * xzDistance;
                    camPos.z = center.z - Mathf.Cos(angle) * xzDistance;
                    camera.position = camPos;
                }
            };
        }

        /// <summary>
        /// Turns UI rendering off for one frame before the capture, then fades the white overlay in
        /// over 0.07 s and out over 0.8 s before setting the previous state again.
        /// </summary>
        private IEnumerator<float> TakeScreenshotCoroutine()
        {
            InitCaptureBackend();
            var prevState = _state;
            SetState(PhotoModeState.TakingScreenshot);
            Main.UI.RenderingEnabled = false;
            yield return Timing.WaitForOneFrame;
            Main.CaptureBackend?.TakeScreenshot(IScreenCaptureBackend.ScreenshotFormat.JPEG);
            Main.UI.RenderingEnabled = true;
            Main.UI.PhotoModeUI.FadeFlash(1f, 0.07f);
            yield return Timing.WaitForSeconds(0.07f);
            yield return Timing.WaitForOneFrame;
            Main.UI.PhotoModeUI.FadeFlash(0f, 0.8f);
            SetState(prevState);
        }

        /// <summary>
        /// Creates the backend only when none is set; if none results, a warning is logged and the
        /// null-conditional capture calls skip it.
        /// </summary>
        private void InitCaptureBackend()
        {
            if (Main.CaptureBackend == null)
            {
                Main.CaptureBackend = Instantiate(_captureBackendPrefab, transform).GetComponent<StandaloneCaptureBackend>();
            }
            if (Main.CaptureBackend == null)
            {
                Debug.LogWarning($"F{Time.frameCount} No Capture Backend was initialized");
            }
        }

        // UI interface callers
        public void Record()
        {
            // The ReadyToRecord guard keeps a second recording from starting while one runs.
            if (ReadyToRecord)
            {
                Timing.RunCoroutine(RecordCoroutine());
            }
        }

        public void TakeScreenshot()
        {
            if (ReadyToRecord)
            {
                Timing.RunCoroutine(TakeScreenshotCoroutine());
            }
        }

        /// <summary>
        /// Clicks over a UI window are ignored, so only clicks on the scene toggle the UI; capture
        /// states are left unchanged.
        /// </summary>
        public void ToggleHideUI()
        {
            if (Main.UI.IsPointerOverWindow)
            {
                return;
            }
            
            switch (_state)
            {
                case PhotoModeState.UINoCursor:
                case PhotoModeState.UIWithCursor:
                    // Hide the UI when you click outside it
                    SetState(PhotoModeState.HiddenUI);
                    break;
                case PhotoModeState.HiddenUI:
                    SetState(Main.InputHandler.UsingGamepad ? PhotoModeState.UINoCursor : PhotoModeState.UIWithCursor);
                    break;
            }
        }

        /// <summary>
        /// First switches the cursor mode to match the device that sent input, then applies the
        /// delta if looking is allowed.
        /// </summary>
        public void Look(Vector2 lookDelta, bool usingGamepad = false)
        {
            // If mouse input while in mode without cursor
            if (_state == PhotoModeState.UINoCursor && !usingGamepad)
            {
                SetState(PhotoModeState.UIWithCursor);
            }
            // If gamepad input while in mode with cursor
            else if (_state == PhotoModeState.UIWithCursor && usingGamepad)
            {
                SetState(PhotoModeState.UINoCursor);
            }
            // Do nothing if cursor is visible
            if (!CanLook) return;
            
            if (_ignoreMouseDeltaForFrames > 0)
            {
                _ignoreMouseDeltaForFrames--;
                return;
            }

            // A positive delta.y lowers pitch; e.g. pitch 75 with delta.y -10 gives 85, clamped to
            // 80. Yaw is not wrapped.
            _lookAngles.x = Mathf.Clamp(_lookAngles.x - lookDelta.y, -80, 80);
            _lookAngles.y = (_lookAngles.y + lookDelta.x);

            _photoModeCamera.transform.eulerAngles = _lookAngles;
        }

        public void Move(Vector2 move, float upDown)
        {
            if (!CanLook) return;
            var delta = new Vector3(move.x, upDown, move.y);
            
            // From ExpDecay
            var t = 1 - Mathf.Pow(0.0009999871f, Time.deltaTime);
            _moveSpeed = Vector3.LerpUnclamped(_moveSpeed, delta, t);
            
            delta = _moveSpeed * (Time.deltaTime * Option.FlySpeed.Value);
            
            // Horizontal movement follows the camera's own axes, so a tilted camera flies along
            // its view; vertical movement uses world up.
            _photoModeCamera.transform.Translate(delta.x, 0, delta.z, Space.Self);
            _photoModeCamera.transform.Translate(0, delta.y, 0, Space.World);
        }

        /// <summary>
        /// Positive zoom narrows the field of view, clamped to 15 to 60; it is not limited by
        /// CanLook.
        /// </summary>
        public void Zoom(float zoom)
        {
            var fov = _photoModeCamera.m_Lens.FieldOfView;
            fov = Mathf.Clamp(fov - zoom * Configs.Game.PhotoModeScrollZoomSpeed, 15, 60);
            _photoModeCamera.m_Lens.FieldOfView = fov;
        }

        /// <summary>
        /// Null when every slot is empty; otherwise the array itself, with any empty slots as null
        /// entries.
        /// </summary>
        public IEnumerable<ICameraViewpointData> Viewpoints => !_viewpoints.Any(vp => vp != null) ? null : _viewpoints;
        
        /// <summary>
        /// The copy constructor gives SetViewpoints its own instances holding copies of the three
        /// values.
        /// </summary>
        public class PhotoModeCameraViewpoint : ICameraViewpointData
        {
            public PhotoModeCameraViewpoint()
            {
                
            }

            public PhotoModeCameraViewpoint(ICameraViewpointData vp)
            {
                Position = vp.Position;
                Rotation = vp.Rotation;
                FieldOfView = vp.FieldOfView;
            }
            
            public Vector3 Position { get; set; }
            public Quaternion Rotation { get; set; }
            public float FieldOfView { get; set; }
        }

        /// <summary>
        /// Off must stay first so the default field value means closed.
        /// </summary>
        private enum PhotoModeState
        {
            Off,
            UIWithCursor,
            UINoCursor,
            HiddenUI,
            TakingScreenshot,
            Recording,
            RecordingAborted
        }
    }
}

/*
 * A grabbable tool that follows the cursor on a fixed plane in front of the UI camera and tilts
 * with the cursor's movement. OnGrab resets the tilt state and starts in easing mode, OnMove eases
 * the tool until MathUtils.MoveTowards reports it has reached the cursor and then places it
 * directly, and OnRelease tweens it back to its local rest pose. OnStartUse and OnStopUse run a
 * looping FMOD sound and set the Using flag; the shown subclasses add their effects in OnUse.
 */
using DG.Tweening;
using Ixbelor.Utils;
using PlantsGame.Input;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.UIObjects
{
    [SelectionBase]
    public class CursorTool : InteractableItem
    {
        /// <summary>
        /// Distance from the UI camera at which the cursor is projected, separate from the clump's
        /// plane.
        /// </summary>
        [SerializeField] private float PlaneDistance;
        [FormerlySerializedAs("Handle")] [SerializeField] private Transform _handle;
        [SerializeField] protected MeshRenderer _body;
        /// <summary>
        /// Child point that OnMove aligns with the cursor instead of the tool's pivot.
        /// </summary>
        [SerializeField] private Transform _cursorPoint;
        /// <summary>
        /// Euler offset applied after the facing rotation and the tilt.
        /// </summary>
        [SerializeField] private Vector3 _viewingAngle;

        [SerializeField, FMODUnity.EventRef] private string _usingSoundLoop;
        /// <summary>
        /// The current use loop; OnStartUse and OnStopUse stop and release it.
        /// </summary>
        private FMOD.Studio.EventInstance _usingSound;

        private Camera _uiCamera;
        protected Camera WorldCamera;
        private Outline _outline = null!;

        /// <summary>
        /// Accumulated cursor speed that tilts the tool.
        /// </summary>
        private Vector2 _cursorSpeed;
        private Vector2 _previousCursorPosition;

        public override bool CanGrab => true;
        public override Transform Handle => _handle;

        protected virtual void Awake()
        {
            _outline = GetComponentInChildren<Outline>();
            _outline.enabled = false;

            _uiCamera = Main.UICamera;
            WorldCamera = Main.MainCamera;
        }

        public override void SetHighlighted(bool value)
        {
            // The hover sound plays only on the change from not highlighted to highlighted.
            if (!_outline.enabled && value)
            {
                FMODUnity.RuntimeManager.PlayOneShot(Configs.Sound.ToolHover);
            }
            _outline.enabled = value;
        }

        public override CursorHoldMode OnGrab()
        {
            FMODUnity.RuntimeManager.PlayOneShot(Configs.Sound.ToolGrab);
            // Kills the return tweens from OnRelease so they don't fight the drag.
            transform.DOKill();
            // Starting the speed at zero means the tool begins untilted on each grab.
            _cursorSpeed = Vector2.zero;
            _previousCursorPosition = Main.InputHandler.MousePosition;
            return CursorHoldMode.MoveItemTowardsCursor;
        }

        /// <summary>
        /// Sealed, so every tool follows the cursor the same way.
        /// </summary>
        public sealed override CursorHoldMode OnMove(CursorHoldMode holdMode, Vector2 cursorPosition)
        {
            var itemTransform = transform;
            
            // Compute world position based on cursor world distance
            var position = (Vector3)cursorPosition;
            position.z = PlaneDistance;
            position = Main.UICamera.ScreenToWorldPoint(position);

            // Rotate to face cursor, with <_viewingAngle>
            var deltaTime = Time.deltaTime;
            // Adds this frame's cursor movement divided by frame time and screen height, so the
            // tilt doesn't depend on resolution and faster movement tilts more.
            _cursorSpeed += (cursorPosition - _previousCursorPosition) * 400f / (deltaTime * Screen.height);
            // One minus a constant below 1 raised to the frame time, so the factor lies between 0
            // and 1 and grows with longer frames; it both scales the speed down and sets how far
            // the rotation moves toward its target this frame.
            var cursorSpeedFriction = 1f - Mathf.Pow(0.0009999871f, deltaTime);
            _cursorSpeed *= cursorSpeedFriction;
            
            // Faces along the ray from the UI camera to the cursor point, tilts by the speed
            // (vertical speed as pitch, horizontal as yaw, in degrees), then applies the viewing
            // angle.
            var desiredRotation = Quaternion.LookRotation(position - _uiCamera.transform.position)
                                  * Quaternion.Euler(-_cursorSpeed.y, _cursorSpeed.x, 0)
                                  * Quaternion.Euler(_viewingAngle);
            itemTransform.rotation = Quaternion.SlerpUnclamped(itemTransform.rotation, desiredRotation, cursorSpeedFriction);

            // Adjust position of the item so that it matches with <_cursorPoint>
            position -= itemTransform.TransformVector(_cursorPoint.localPosition);

            // Position item, with acceleration
            if (holdMode == CursorHoldMode.MoveItemTowardsCursor)
            {
                var itemPosition = itemTransform.position;
                var velocity = Main.InputHandler.HeldItemVelocity;

                var reached = MathUtils.MoveTowards(ref itemPosition, position, ref velocity);

                position = itemPosition;
                Main.InputHandler.HeldItemVelocity = velocity;
                
                if (reached)
                {
                    // Unlike ClumpItem, which switches to ItemLockedToCursor, the tool switches to
                    // CursorLockedToItem once it reaches the cursor.
                    holdMode = CursorHoldMode.CursorLockedToItem;
                }
            }
            
            itemTransform.position = position;
            // Must be set after the speed update, otherwise the next frame's delta is wrong. The
            // first move after a grab measures its delta from the cursor position at the grab.
            _previousCursorPosition = cursorPosition;

            return holdMode;
        }

        public override void OnStartUse()
        {
            // Stops and releases any earlier loop so a repeated start doesn't leave it playing.
            if (_usingSound.isValid())
            {
                _usingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _usingSound.release();
            }

            _usingSound = FMODUnity.RuntimeManager.CreateInstance(_usingSoundLoop);
            _usingSound.start();
            Using = true;
        }

        public override void OnStopUse()
        {
            if (_usingSound.isValid())
            {
                _usingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _usingSound.release();
            }
            Using = false;
        }

        public override void OnRelease()
        {
            FMODUnity.RuntimeManager.PlayOneShot(Configs.Sound.ToolRelease);
            transform.DOKill();
            // Returns to the parent's local origin and rotation over 0.3 seconds.
            transform.DOLocalMove(Vector3.zero, 0.3f).SetEase(Ease.InOutCubic);
            transform.DOLocalRotate(Vector3.zero, 0.3f).SetEase(Ease.InOutCubic);
        }
    }
}

/*
 * Drives an on-screen hand model that follows the pointer or a held tool and plays an animator
 * gesture matching what it is doing. Callers report state through the point, hold, tool and
 * camera-drag methods; each stores its part and calls Refresh, which chooses one gesture by fixed
 * priority. Position changes only when UpdatePosition runs, using the screen position last stored
 * by SetScreenPosition, or the tool handle's pose while one is held. Visibility is recomputed from
 * input device, window, overworld and photo-mode state whenever one of the subscribed events
 * fires.
 */
using JetBrains.Annotations;
using PlantsGame.Input;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.UIObjects {
	public class Glove : MonoBehaviour {
		public enum Gesture {
			Idle,
			PointBasic,
			PointGrab,
			HoldBasic,
			HoldToolHandle,
			HoldSeed,
			HoldBlock,
			/// <summary>
			/// These aliases share integer values with PointGrab and PointBasic, so the animator
			/// only ever receives seven distinct values.
			/// </summary>
			PointerActivated = PointGrab,
			Pointing = PointBasic
		}
		
		private Gesture Animation {
			// The gesture is carried as the animator's integer parameter Anim, cast to and from
			// the enum.
			get => (Gesture)_animator.GetInteger(Anim);
			set => _animator.SetInteger(Anim, (int)value);
		}

		[UsedImplicitly]
		public bool Visible => gameObject.activeSelf;

		private static readonly int Anim = Animator.StringToHash("Anim");
		private static readonly int Throw = Animator.StringToHash("Throw");
		private static readonly int Place = Animator.StringToHash("Place");

		[SerializeField]
		private float PlaneDistance;

		[FormerlySerializedAs("_screenSize")]
		[SerializeField]
		private float ScreenSize;

		private Camera _camera;
		private Animator _animator;
		private Vector3 _screenPosition;
		private float _boundsHeight;
		private Transform _toolHandle;
		private GameObject _pointingAt;
		private Gesture _pointType;
		private GameObject _holding;
		private Gesture _holdType;
		private bool _draggingCamera;

		private void Awake() {
			_camera = GetComponentInParent<Camera>();
			_animator = GetComponentInChildren<Animator>();
			Main.UI.AnyWindowOpened += CheckSetVisible;
			Main.UI.AllWindowsClosed += CheckSetVisible;
			Main.InputHandler.InputDeviceChanged += CheckSetVisible;
			Main.PhotoMode.CursorLockStateChanged += CheckSetVisible;
			Main.Overworld.Opened += CheckSetVisible;
			Main.Overworld.Closed += CheckSetVisible;
		}

		private void Start() {
			// Read once from the mesh's unscaled bounds; it is the divisor in both scale
			// calculations.
			_boundsHeight = GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bounds.size.y;
			SetDefaultScale();
		}

		/// <summary>
		/// Needs to be called from the script that processes mouse movement X/Y updates.
		/// </summary>
		[UsedImplicitly]
		public void UpdatePosition() {
			if (_toolHandle != null) {
				transform.position = _toolHandle.position;
				transform.rotation = _toolHandle.rotation;
			} else {
				// SetScreenPosition supplies only x and y, so the depth always comes from
				// PlaneDistance.
				_screenPosition.z = PlaneDistance;
				var t = transform;
				t.position = _camera.ScreenToWorldPoint(_screenPosition);
				// Turns the glove to face along the line from its parent's origin through its own
				// local position.
				t.localRotation = Quaternion.LookRotation(t.localPosition);
			}
		}

		[UsedImplicitly]
		public void SetScreenPosition(Vector2 value) {
			_screenPosition = value;
		}

		[UsedImplicitly]
		public void PointAtObject(GameObject button, Gesture pointType = Gesture.PointBasic) {
			_pointType = pointType;
			_pointingAt = button;
			Refresh();
		}

		[UsedImplicitly]
		public void UnPointAtObject(GameObject button) {
			// A release from an object other than the current target is ignored, so a late exit
			// from an earlier button does not clear a newer target.
			if (_pointingAt == button) {
				_pointingAt = null;
			}
			Refresh();
		}

		public void HoldObject(GameObject heldObject, Gesture holdType = Gesture.HoldBasic) {
			_holdType = holdType;
			_holding = heldObject;
			Refresh();
		}
		
		[UsedImplicitly]
		public void UnHoldObject(GameObject heldObject) {
			// Same guard for holds. Releasing the held tool also drops the handle and returns to
			// the scale used at PlaneDistance.
			if (_holding == heldObject) {
				_holding = null;
				if (_toolHandle != null) {
					_toolHandle = null;
					SetDefaultScale();
				}
			}
			Refresh();
		}

		public void HoldTool(InteractableItem tool) {
			_holding = tool.gameObject;
			_toolHandle = tool.Handle;

			var pos = _toolHandle.position;
			var zOffset = _camera.transform.InverseTransformPoint(pos).z;

			// Calculate the height of the glove's mesh that is supposed to be visible on screen. Then
			// determine how much to scale the glove so that size is correct. 
			// Assumes the bounds are centered around the model's origin
			var visibleHeight = 2.0f * zOffset * Mathf.Tan (_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			// The scale makes the mesh span ScreenSize of the visible height at the handle's
			// depth. For example, field of view 60° and depth 2 give 2·2·tan 30° ≈ 2.31, and
			// ScreenSize 0.2 with bounds 0.5 gives a scale of about 0.92.
			var newScale = ScreenSize * visibleHeight / _boundsHeight;
			var t = transform;
			t.localScale = newScale * Vector3.one;

			// It's important to adjust position/rotation after 
			// setting the scale, otherwise the new size will also
			// determine the positioning in world space. 
			
			t.position = pos;
			t.rotation = _toolHandle.rotation;

			Refresh();
		}

		public void SetDragCamera(bool value) {
			_draggingCamera = value;
			Refresh();
		}

		[UsedImplicitly]
		public void DoThrow() {
			_animator.SetTrigger(Throw);
		}
		
		[UsedImplicitly]
		public void DoPlace() {
			_animator.SetTrigger(Place);
		}
		
		private void SetVisible(bool value) {
			gameObject.SetActive(value);
			Refresh();
		}
		
		private void CheckSetVisible() {
			// && binds tighter than ||: the glove hides when a gamepad is in use while a window is
			// open or the overworld is active, or when photo mode is visible with the cursor
			// locked.
			var hidden = Main.InputHandler.UsingGamepad
				&& (Main.UI.AnyWindowOpen || Main.Overworld.Active)
			 || Main.PhotoMode.Visible
				&& Main.PhotoMode.LockCursor;
			
			SetVisible(!hidden);
		}
		
		private void Refresh() {
			// An inactive glove skips the animator update; SetVisible calls Refresh after
			// reactivating, so the gesture catches up then.
			if (Visible) {
				// Priority runs camera drag, then tool handle, then held object, then point
				// target, else Idle. HoldTool never sets _holdType because the tool branch is
				// checked first.
				if (_draggingCamera) {
					Animation = Gesture.HoldBasic;
				}
				else if (_toolHandle != null) {
					Animation = Gesture.HoldToolHandle;
				}
				else if (_holding != null) {
					Animation = _holdType;
				}
				else if (_pointingAt != null) {
					Animation = _pointType;
				}
				else {
					Animation = Gesture.Idle;
				}
			}
		}

		private void SetDefaultScale() {
			// Same formula as in HoldTool, but at PlaneDistance, so the free-moving glove keeps a
			// constant size on screen.
			var visibleHeight = 2f * PlaneDistance * Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			var newScale = ScreenSize * visibleHeight / _boundsHeight;
			transform.localScale = newScale * Vector3.one;
		}
	}
}

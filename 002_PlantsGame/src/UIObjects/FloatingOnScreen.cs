/*
 * Places this object in front of its parent camera by blending between two viewport anchors, one
 * off screen and one on screen, at a fixed depth. A visibility tweener created in Awake drives the
 * OnScreen blend through the property's getter and setter. Every change to the blend or to either
 * anchor reapplies the position at once. Screen size changes reapply it too, but only while the
 * object is enabled and subscribed.
 */
using JetBrains.Annotations;
using Ixbelor.Utils.Easing;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.UIObjects {
	public class FloatingOnScreen : MonoBehaviour, IVisibilityToggle {
		/// <summary>
		/// This is a way of interpolating between AnchorOnScreen and AnchorOffScreen.
		/// Generally you should prefer using the Visibility interface to toggle visibility,
		/// which will control this property via a tweener. 
		/// </summary>
		[UsedImplicitly]
		public float OnScreen {
			get => _onScreen;
			set {
				_onScreen = value;
				SetPosition();
			}
		}

		[Tooltip("Similar to Canvas.PlaneDistance")]
		public float PlaneDistance;

		public Vector2 AnchorOnScreen {
			get => _anchorOnScreen;
			set {
				_anchorOnScreen = value;
				SetPosition();
			}
		}

		[FormerlySerializedAs("_anchor")]
		[SerializeField, HideInInspector]
		private Vector2 _anchorOnScreen;

		public Vector2 AnchorOffScreen {
			get => _anchorOffScreen;
			set {
				_anchorOffScreen = value;
				SetPosition();
			}
		}

		[FormerlySerializedAs("OffscreenAnchor")]
		[SerializeField, HideInInspector]
		private Vector2 _anchorOffScreen;

		public bool DeactivateWhenOffScreen;

		[SerializeField, HideInInspector]
		private float _onScreen;

		private Camera _camera;
		private VisibilityTweener _visibilityTweener;

		public bool Visible => _visibilityTweener.Visible;

		public bool TemporarilyHidden {
			get => _visibilityTweener.TemporarilyHidden;
			set => _visibilityTweener.TemporarilyHidden = value;
		}

		private void Awake() {
			_camera = GetComponentInParent<Camera>();
			_visibilityTweener = new(
				self: this,
				getter: () => OnScreen,
				setter: f => OnScreen = f,
				initialVisible: false
			) {
				BlendIn = Back.Out,
				BlendOut = Cubic.Out,
				DurationIn = 1.2f,
				DurationOut = 0.6f
			};
			transform.LookAt(Main.UICamera.transform);
		}

		private void OnEnable() {
			SetPosition();
			Game.ScreenSizeChanged += HandleScreenSizeChanged;
		}

		private void OnDisable() {
			Game.ScreenSizeChanged -= HandleScreenSizeChanged;
		}

		public void SetVisible(bool visible, bool instant = false) {
			_visibilityTweener.SetVisible(visible, instant);
		}

		[UsedImplicitly]
		public void MoveTo(Vector3 worldPosition) {
			var screenPoint = _camera.WorldToScreenPoint(worldPosition);
			// Dividing pixel coordinates by the screen size gives the viewport fraction the
			// anchors use, e.g. x 960 on a 1920-wide screen becomes 0.5. The depth component is
			// dropped when the result is stored as a Vector2.
			screenPoint.x /= Screen.width;
			screenPoint.y /= Screen.height;
			AnchorOnScreen = screenPoint;
		}

		private void HandleScreenSizeChanged(int width, int height) {
			SetPosition();
		}

		private Vector3 ViewportToWorldPoint(Vector2 viewportPoint) {
			// Anchors are viewport coordinates (0..1 across the camera view), so the world point
			// depends on the camera's current aspect and is recomputed each time; that is why a
			// resize calls SetPosition again.
			return _camera.ViewportToWorldPoint(new Vector3(viewportPoint.x, viewportPoint.y, PlaneDistance));
		}

		private void SetPosition() {
			// LerpUnclamped lets blend values below 0 or above 1, such as an overshooting ease,
			// carry the object past either anchor. At 0 it sits on AnchorOffScreen, at 1 on
			// AnchorOnScreen.
			var pos = Vector2.LerpUnclamped(AnchorOffScreen, AnchorOnScreen, OnScreen);
			transform.position = ViewportToWorldPoint(pos);
			if (Application.isPlaying) {
				// Only in play mode: with DeactivateWhenOffScreen set, a blend of 0 or less
				// deactivates the object, which also removes its screen-size subscription until it
				// is enabled again.
				gameObject.SetActive(OnScreen > 0 || !DeactivateWhenOffScreen);
			}
		}
	}
}

/*
 * Places an object in front of its parent camera at a viewport point that blends from an
 * off-screen anchor to an on-screen anchor by the OnScreen factor. A VisibilityTweener animates
 * OnScreen when Visible or TemporarilyHidden changes. Every write to OnScreen or to either anchor,
 * every enable and every screen resize recomputes the world position. The point is projected onto
 * ReferencePlane when one is set and the ray hits it; otherwise it sits at PlaneDistance from the
 * camera.
 */
using Ixbelor.Utils;
using UnityEngine;
using UnityEngine.Serialization;
using Rect = UnityEngine.Rect;

namespace PlantsGame
{
    public class FloatingOnScreen : MonoBehaviour, IVisibilityToggle
    {
        /// <summary>
        /// Fallback distance from the camera, used when there is no ReferencePlane or the view ray
        /// misses it.
        /// </summary>
        [Tooltip("Similar to Canvas.PlaneDistance")]
        public float PlaneDistance;
        public Transform ReferencePlane;
        /// <summary>
        /// In play mode, the object is deactivated whenever OnScreen is at or below zero.
        /// </summary>
        public bool DeactivateWhenOffScreen;

        #region Anchors
        [FormerlySerializedAs("_anchor")] [SerializeField, HideInInspector] 
        Vector2 _anchorOnScreen;
        
        /// <summary>
        /// 0 puts the object at AnchorOffScreen and 1 at AnchorOnScreen; other values extrapolate,
        /// because SetPosition lerps unclamped. With anchor y values of -0.2 and 0.3, OnScreen 1.1
        /// gives y 0.35, the kind of overshoot a Back.Out ease produces.
        /// </summary>
        public float OnScreen
        {
            get => _onScreen;
            set
            {
                _onScreen = value;
                SetPosition();
            }
        }
        
        public Vector2 AnchorOnScreen
        { 
            set
            {
                _anchorOnScreen = value;
                SetPosition();
            }
            get => _anchorOnScreen;
        }
        
        [FormerlySerializedAs("OffscreenAnchor")] [SerializeField, HideInInspector] 
        Vector2 _anchorOffScreen;
        
        public Vector2 AnchorOffScreen
        { 
            set
            {
                _anchorOffScreen = value;
                SetPosition();
            }
            get => _anchorOffScreen;
        }
        
        #endregion

        #region Visibility

        public bool Visible
        {
            get => _visibilityTweener.Visible;
            set => _visibilityTweener.Visible = value;
        }

        public bool TemporarilyHidden
        {
            get => _visibilityTweener.TemporarilyHidden;
            set => _visibilityTweener.TemporarilyHidden = value;
        }
        
        #endregion

        #region Event functions

        Camera _camera;
        VisibilityTweener _visibilityTweener;
        
        void Awake()
        {
            _camera = GetComponentInParent<Camera>();
            
            // The tweener reads and writes OnScreen through these delegates, so each tween step
            // moves the object. Showing takes 1.2 s with an overshooting ease, and hiding takes
            // 0.6 s.
            _visibilityTweener = new VisibilityTweener(this, () => OnScreen, f => OnScreen = f, false)
            {
                BlendIn = Ixbelor.Utils.Easing.Back.Out,
                BlendOut = Ixbelor.Utils.Easing.Cubic.Out,
                DurationIn = 1.2f,
                DurationOut = 0.6f,
            };
        }

        void OnEnable()
        {
            // Repositions on enable, since the screen size may have changed while no resize events
            // were received.
            SetPosition();
            Game.ScreenSizeChanged += HandleScreenSizeChanged;
        }

        void OnDisable()
        {
            // Unsubscribing keeps the static event from calling into a disabled or destroyed
            // object.
            Game.ScreenSizeChanged -= HandleScreenSizeChanged;
        }

        #endregion

        public void SetVisibilityImmediate(bool visible)
        {
            _visibilityTweener.SetVisibilityImmediate(visible);
        }
        
        void HandleScreenSizeChanged(int width, int height)
        {
            SetPosition();
        }

        /// <summary>
        /// Converts a world position to pixel coordinates and divides by the screen size to get the
        /// viewport anchor; depth is dropped. Pixel (960, 540) on a 1920 by 1080 screen gives (0.5,
        /// 0.5).
        /// </summary>
        public void MoveTo(Vector3 worldPosition)
        {
            var screenPoint = _camera.WorldToScreenPoint(worldPosition);
            screenPoint.x /= Screen.width;
            screenPoint.y /= Screen.height;
            AnchorOnScreen = screenPoint;
        }

        /// <summary>
        /// Casts a ray from the camera through the viewport point onto the plane through
        /// ReferencePlane, facing along its forward axis. Raycast returns false when the ray is
        /// parallel to the plane or points away from it, and then the fixed-distance point is used.
        /// </summary>
        Vector3 ViewportToWorldPoint(Vector2 viewportPoint)
        {
            if (ReferencePlane != null)
            {
                var plane = new Plane(ReferencePlane.forward, ReferencePlane.position);
                var ray = _camera.ViewportPointToRay(viewportPoint);
                if (plane.Raycast(ray, out var intersectDistance))
                {
                    return ray.GetPoint(intersectDistance);
                }
            } 
            return _camera.ViewportToWorldPoint(new Vector3(viewportPoint.x, viewportPoint.y, PlaneDistance));            
        }

        void SetPosition()
        {
            var anchor = Vector2.LerpUnclamped(AnchorOffScreen, AnchorOnScreen, OnScreen);
            transform.position = ViewportToWorldPoint(anchor);

            // Activity is toggled only in play mode, so edit-mode previews stay active at any
            // OnScreen value.
            if (Application.isPlaying)
            {
                gameObject.SetActive(OnScreen > 0 || !DeactivateWhenOffScreen);
            }
        }

        /// <summary>
        /// Serialized so that the last OnScreen value persists with the object.
        /// </summary>
        [SerializeField, HideInInspector]
        float _onScreen;
        
        [SerializeField, HideInInspector] 
        Bounds _bounds;
    }
}

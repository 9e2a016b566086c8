// Stand-in for Unity's Camera (UnityEngine): stored settings and the real projection between world, viewport and screen.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public class Camera : Behaviour
    {
        [SerializeField] private float _fieldOfView = 60f;
        [SerializeField] private bool _orthographic;
        [SerializeField] private float _orthographicSize = 5f;
        [SerializeField] private float _nearClipPlane = 0.3f;
        [SerializeField] private float _farClipPlane = 1000f;
        [SerializeField] private int _cullingMask = -1;
        [SerializeField] private CameraClearFlags _clearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color _backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private RenderTexture _targetTexture;
        private float? _aspect;
        private Matrix4x4? _projectionMatrix;
        private Matrix4x4? _worldToCameraMatrix;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

        public float fieldOfView { get => _fieldOfView; set => _fieldOfView = value; }
        public bool orthographic { get => _orthographic; set => _orthographic = value; }
        public float orthographicSize { get => _orthographicSize; set => _orthographicSize = value; }
        public float nearClipPlane { get => _nearClipPlane; set => _nearClipPlane = value; }
        public float farClipPlane { get => _farClipPlane; set => _farClipPlane = value; }
        public int cullingMask { get => _cullingMask; set => _cullingMask = value; }
        public CameraClearFlags clearFlags { get => _clearFlags; set => _clearFlags = value; }
        public Color backgroundColor { get => _backgroundColor; set => _backgroundColor = value; }
        public RenderTexture targetTexture { get => _targetTexture; set => _targetTexture = value; }

        /// <summary>The target texture's size, else the screen's.</summary>
        public int pixelWidth => _targetTexture != null ? _targetTexture.width : Screen.width;
        public int pixelHeight => _targetTexture != null ? _targetTexture.height : Screen.height;
        /// <summary>
        /// Unity derives this rectangle from the camera's normalized viewport rect. This stub has
        /// no such rect, so the result is always the whole target, starting at 0, 0.
        /// </summary>
        public Rect pixelRect => new Rect(0f, 0f, pixelWidth, pixelHeight);

        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            // Unity offers ResetAspect to return to the ratio computed from the pixel size. This
            // stub cannot clear a set value, so a set aspect is kept for good.
            set => _aspect = value;
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (_projectionMatrix.HasValue)
                    return _projectionMatrix.Value;
                if (!_orthographic)
                    return Matrix4x4.Perspective(_fieldOfView, aspect, _nearClipPlane, _farClipPlane);
                float h = _orthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, _nearClipPlane, _farClipPlane);
            }
            set => _projectionMatrix = value;
        }

        public void ResetProjectionMatrix() => _projectionMatrix = null;

        /// <summary>World to camera space; camera space looks down -z, as in Unity.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get => _worldToCameraMatrix ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;
            set => _worldToCameraMatrix = value;
        }

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        /// <summary>Viewport x, y in 0..1 from bottom-left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
            float w = clip.w == 0f ? 1e-7f : clip.w;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -cam.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // Depth z in front of the camera -> normalized device z, then back through the inverse projection.
            Matrix4x4 proj = projectionMatrix;
            Vector4 clipAtDepth = proj * new Vector4(0f, 0f, -position.z, 1f);
            float ndcZ = clipAtDepth.w == 0f ? 0f : clipAtDepth.z / clipAtDepth.w;
            Vector3 cam = proj.inverse.MultiplyPoint(new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, ndcZ));
            return cameraToWorldMatrix.MultiplyPoint3x4(cam);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        /// <summary>A ray from the near plane through the viewport point (z ignored).</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(pos.x, pos.y, _nearClipPlane));
            Vector3 further = ViewportToWorldPoint(new Vector3(pos.x, pos.y, _nearClipPlane + 1f));
            return new Ray(near, further - near);
        }

        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));

        /// <summary>Draws nothing; a target texture is filled with the background colour.</summary>
        public void Render()
        {
            // Unity draws the visible renderers into the target and honours clearFlags and
            // cullingMask. This stub reads neither of them. It paints the background colour over
            // the target even when clearFlags is Depth or Nothing.
            if (_targetTexture != null)
                _targetTexture.FillColor = _backgroundColor;
        }
    }
}

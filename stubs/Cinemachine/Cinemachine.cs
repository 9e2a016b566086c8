// Stand-in for Cinemachine 2.x: virtual cameras as value holders; the brain puts the live virtual camera's pose and lens on its Camera.
using UnityEngine;

namespace Cinemachine
{
    [System.Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    [System.Serializable]
    public struct TransitionParams
    {
        /// <summary>On going live after another camera, this camera first takes the Unity camera's position.</summary>
        public bool m_InheritPosition;
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        private static int s_activations;

        public int m_Priority = 10;
        public Transform m_Follow;
        public Transform m_LookAt;
        public TransitionParams m_Transitions;

        internal int ActivationStamp;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        public Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }

        public Transform LookAt
        {
            get => m_LookAt;
            set => m_LookAt = value;
        }

        protected virtual void OnEnable()
        {
            ActivationStamp = ++s_activations;
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };

        /// <summary>The pipeline component of type T on this camera's GameObject (added on first request).</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var component = GetComponent<T>();
            if (component == null) component = gameObject.AddComponent<T>();
            return component;
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_CameraDistance = 10f;
        public float m_XDamping = 1f;
        public float m_YDamping = 1f;
        public float m_ZDamping = 1f;
    }

    /// <summary>
    /// Each LateUpdate: the active virtual camera with the highest priority (ties: the latest enabled) gives its
    /// pose and field of view to this Camera; a framing transposer first places it m_CameraDistance behind Follow.
    /// A camera that takes over from another with m_InheritPosition set is first moved to this Camera's position.
    /// </summary>
    public class CinemachineBrain : MonoBehaviour
    {
        private CinemachineVirtualCamera _live;

        private void LateUpdate()
        {
            CinemachineVirtualCamera live = null;
            foreach (var vcam in FindObjectsOfType<CinemachineVirtualCamera>())
            {
                if (!vcam.isActiveAndEnabled) continue;
                if (live == null || vcam.m_Priority > live.m_Priority ||
                    vcam.m_Priority == live.m_Priority && vcam.ActivationStamp > live.ActivationStamp)
                    live = vcam;
            }
            if (live == null) return;
            var vt = live.transform;
            if (live != _live && _live != null && live.m_Transitions.m_InheritPosition)
                vt.position = transform.position;
            _live = live;
            var transposer = live.GetComponent<CinemachineFramingTransposer>();
            if (transposer != null && live.Follow != null)
                vt.position = live.Follow.position - vt.forward * transposer.m_CameraDistance;
            transform.position = vt.position;
            transform.rotation = vt.rotation;
            var cam = GetComponent<Camera>();
            if (cam != null) cam.fieldOfView = live.m_Lens.FieldOfView;
        }
    }
}

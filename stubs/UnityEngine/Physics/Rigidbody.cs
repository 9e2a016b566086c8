// Stand-in for Unity's Rigidbody, joints and Collision (UnityEngine): body values; each fixed step moves free bodies by velocity and gravity until their collider box touches another (no bounce, no events).
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float _mass = 1f;
        [SerializeField] private float _drag;
        [SerializeField] private float _angularDrag = 0.05f;
        [SerializeField] private bool _useGravity = true;
        [SerializeField] private bool _isKinematic;
        [SerializeField] private RigidbodyInterpolation _interpolation;
        [SerializeField] private RigidbodyConstraints _constraints;
        [SerializeField] private CollisionDetectionMode _collisionDetectionMode;

        static Rigidbody()
        {
            Engine.AfterFixedUpdate += Simulate;
        }

        public float mass { get => _mass; set => _mass = Math.Max(value, 1e-7f); }
        public float drag { get => _drag; set => _drag = value; }
        public float angularDrag { get => _angularDrag; set => _angularDrag = value; }
        public bool useGravity { get => _useGravity; set => _useGravity = value; }
        public bool isKinematic { get => _isKinematic; set => _isKinematic = value; }
        public RigidbodyInterpolation interpolation { get => _interpolation; set => _interpolation = value; }
        public RigidbodyConstraints constraints { get => _constraints; set => _constraints = value; }
        public CollisionDetectionMode collisionDetectionMode { get => _collisionDetectionMode; set => _collisionDetectionMode = value; }
        public Vector3 velocity { get; set; }
        /// <summary>Radians per second, world space.</summary>
        public Vector3 angularVelocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Sets the transform at once, whereas Unity applies MovePosition during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
        /// <summary>
        /// Empty, since no body in this stub ever sleeps, whereas Unity's WakeUp forces a sleeping
        /// body awake.
        /// </summary>
        public void WakeUp() { }

        /// <summary>
        /// Changes velocity at once, whereas Unity collects the force and applies it in the next
        /// physics step. For example, ForceMode.Force with (10, 0, 0) on mass 2 and a deltaTime of
        /// 0.02 adds (0.1, 0, 0).
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += Change(force, mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += Change(torque, mode);

        private Vector3 Change(Vector3 amount, ForceMode mode) => mode switch
        {
            ForceMode.Force => amount / _mass * Time.deltaTime,
            ForceMode.Acceleration => amount * Time.deltaTime,
            ForceMode.Impulse => amount / _mass,
            _ => amount
        };

        /// <summary>One explicit Euler step for every active non-kinematic body (called after FixedUpdate).</summary>
        private static void Simulate()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f)
                return;
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body._isKinematic || !body.gameObject.activeInHierarchy)
                    continue;
                Vector3 v = body.velocity;
                if (body._useGravity)
                    v += Physics.gravity * dt;
                v *= 1f / (1f + dt * body._drag);
                RigidbodyConstraints c = body._constraints;
                if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                // A FixedJoint only holds the body still here, whatever its connectedBody is,
                // whereas in Unity the joint keeps the body fixed relative to the connected body,
                // or to the world when that body is null.
                if (body.GetComponent<FixedJoint>() != null)
                    v = Vector3.zero;
                Vector3 move = v * dt;
                float free = FreeDistance(body, move);
                if (free < move.magnitude)
                {
                    // Touching something: stop there (no bounce, no sliding).
                    move = move.normalized * free;
                    v = Vector3.zero;
                }
                body.velocity = v;
                body.transform.position += move;

                Vector3 w = body.angularVelocity * (1f / (1f + dt * body._angularDrag));
                if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
                if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
                if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
                body.angularVelocity = w;
                if (w.sqrMagnitude > 0f)
                    body.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * body.transform.rotation;
            }
        }

        /// <summary>How near (in metres) another box counts as touching.</summary>
        private const float Touch = 0.001f;

        /// <summary>How far the body's collider box can move along move before touching another solid collider's box.</summary>
        private static float FreeDistance(Rigidbody body, Vector3 move)
        {
            float length = move.magnitude;
            Collider[] own = body.GetComponentsInChildren<Collider>();
            if (length <= 0f || own.Length == 0)
                return length;
            Bounds box = own[0].bounds;
            foreach (Collider c in own)
                box.Encapsulate(c.bounds);
            float free = length;
            foreach (Collider other in Object.FindObjectsOfType<Collider>())
            {
                if (!other.enabled || other.isTrigger || !other.gameObject.activeInHierarchy || other.attachedRigidbody == body)
                    continue;
                Bounds grown = other.bounds;
                grown.extents += box.extents;
                // The ray starts a touch behind the box, so a box the body already touches still stops it.
                if (grown.IntersectRay(box.center - move / length * Touch, move / length, out float distance, out int axis) && axis >= 0
                    && distance - Touch < free)
                    free = Math.Max(distance - Touch, 0f);
            }
            return free;
        }
    }

    /// <summary>Joints are value holders; nothing is simulated.</summary>
    public class Joint : Component
    {
        [SerializeField] private Rigidbody _connectedBody;
        [SerializeField] private float _breakForce = Mathf.Infinity;
        [SerializeField] private float _breakTorque = Mathf.Infinity;
        [SerializeField] private float _massScale = 1f;
        [SerializeField] private bool _autoConfigureConnectedAnchor = true;

        public Rigidbody connectedBody { get => _connectedBody; set => _connectedBody = value; }
        public float breakForce { get => _breakForce; set => _breakForce = value; }
        public float breakTorque { get => _breakTorque; set => _breakTorque = value; }
        public float massScale { get => _massScale; set => _massScale = value; }
        public bool autoConfigureConnectedAnchor { get => _autoConfigureConnectedAnchor; set => _autoConfigureConnectedAnchor = value; }
    }

    public class FixedJoint : Joint
    {
    }

    public class SpringJoint : Joint
    {
        [SerializeField] private float _spring = 10f;
        [SerializeField] private float _damper = 0.2f;

        public float spring { get => _spring; set => _spring = value; }
        public float damper { get => _damper; set => _damper = value; }
    }

    /// <summary>Contact report value holder (nothing here raises collisions).</summary>
    public class Collision
    {
        public Vector3 relativeVelocity { get; set; }
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }
}

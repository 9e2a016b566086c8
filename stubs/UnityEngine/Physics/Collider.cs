// Stand-in for Unity's Collider family (UnityEngine): shapes whose world bounds the physics queries test.

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private bool _isTrigger;

        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger { get => _isTrigger; set => _isTrigger = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World axis-aligned bounds: the shape's local box through the transform.</summary>
        public virtual Bounds bounds => Bounds.Transform(transform.localToWorldMatrix, LocalBounds);

        /// <summary>The shape's box in local space.</summary>
        protected virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>
        /// Gives the nearest point of the world bounds box, so for a sphere, a capsule or a turned
        /// box the point can lie off the shape, whereas Unity's ClosestPoint returns a point on the
        /// collider itself.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 _center;
        [SerializeField] private Vector3 _size = Vector3.one;

        public Vector3 center { get => _center; set => _center = value; }
        public Vector3 size { get => _size; set => _size = value; }
        protected override Bounds LocalBounds => new Bounds(_center, _size);
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 _center;
        [SerializeField] private float _radius = 0.5f;

        public Vector3 center { get => _center; set => _center = value; }
        public float radius { get => _radius; set => _radius = value; }

        /// <summary>A sphere does not grow when turned: its centre, plus and minus the radius times the largest scale.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float scale = Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(_center), Vector3.one * (_radius * scale * 2f));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 _center;
        [SerializeField] private float _radius = 0.5f;
        [SerializeField] private float _height = 2f;
        [SerializeField] private int _direction = 1;

        public Vector3 center { get => _center; set => _center = value; }
        public float radius { get => _radius; set => _radius = value; }
        public float height { get => _height; set => _height = value; }
        /// <summary>Axis of the capsule: 0 = x, 1 = y, 2 = z.</summary>
        public int direction { get => _direction; set => _direction = value; }

        protected override Bounds LocalBounds
        {
            get
            {
                Vector3 size = Vector3.one * (_radius * 2f);
                size[_direction] = Mathf.Max(_height, _radius * 2f);
                return new Bounds(_center, size);
            }
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh _sharedMesh;
        [SerializeField] private bool _convex;

        public Mesh sharedMesh { get => _sharedMesh; set => _sharedMesh = value; }
        public bool convex { get => _convex; set => _convex = value; }
        protected override Bounds LocalBounds => _sharedMesh != null ? _sharedMesh.bounds : base.LocalBounds;
    }
}

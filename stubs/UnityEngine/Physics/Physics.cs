// Stand-in for Unity's Physics queries (UnityEngine): ray, sphere and box queries against the world bounds of enabled colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    /// <summary>
    /// Queries enumerate the enabled colliders of active objects at each call and test their world
    /// axis-aligned bounds, filtered by the object's layer; colliders that contain the start are not hit,
    /// as in Unity.
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Nearest(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Nearest(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Fills results nearest first and returns how many were written.</summary>
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction);
            // The hits are sorted nearest first here, whereas Unity's NonAlloc queries give their
            // results in no guaranteed order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        /// <summary>True when the oriented box overlaps any collider's world bounds (separating axis test).</summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default,
            int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (orientation.Equals(default(Quaternion)))
                orientation = Quaternion.identity;
            Vector3[] boxAxes = { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
            Vector3[] worldAxes = { Vector3.right, Vector3.up, Vector3.forward };
            var axes = new List<Vector3>(boxAxes);
            axes.AddRange(worldAxes);
            foreach (Vector3 w in worldAxes)
                foreach (Vector3 a in boxAxes)
                    axes.Add(Vector3.Cross(w, a));
            foreach (Collider collider in Candidates(layermask, queryTriggerInteraction))
            {
                Bounds b = collider.bounds;
                Vector3 d = b.center - center, e = b.extents;
                bool separated = false;
                foreach (Vector3 axis in axes)
                {
                    if (axis.sqrMagnitude < 1e-8f)
                        continue;
                    float ra = halfExtents.x * Math.Abs(Vector3.Dot(boxAxes[0], axis)) + halfExtents.y * Math.Abs(Vector3.Dot(boxAxes[1], axis))
                        + halfExtents.z * Math.Abs(Vector3.Dot(boxAxes[2], axis));
                    float rb = e.x * Math.Abs(axis.x) + e.y * Math.Abs(axis.y) + e.z * Math.Abs(axis.z);
                    if (Math.Abs(Vector3.Dot(d, axis)) > ra + rb)
                    {
                        separated = true;
                        break;
                    }
                }
                if (!separated)
                    return true;
            }
            return false;
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool hitTriggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider.enabled && collider.gameObject.activeInHierarchy && (layerMask & (1 << collider.gameObject.layer)) != 0
                    && (hitTriggers || !collider.isTrigger))
                    yield return collider;
            }
        }

        /// <summary>Sweeps a sphere (radius 0: a ray) against each candidate's bounds grown by the radius.</summary>
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
            QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            direction = direction.normalized;
            if (direction == Vector3.zero)
                return hits;
            foreach (Collider collider in Candidates(layerMask, query))
            {
                Bounds shape = collider.bounds, grown = shape;
                grown.extents += Vector3.one * radius;
                if (!grown.IntersectRay(origin, direction, out float distance, out int axis) || axis < 0 || distance > maxDistance)
                    continue;
                var normal = Vector3.zero;
                // The normal is the world axis of the box face that was entered, not the surface
                // normal of the shape, as Unity reports it: for example, a direction of (0, -1, 0)
                // that enters through the top face (axis 1) gives (0, 1, 0), even on a sphere.
                normal[axis] = direction[axis] > 0f ? -1f : 1f;
                Vector3 sweptCenter = origin + direction * distance;
                hits.Add(new RaycastHit { m_Collider = collider, distance = distance, normal = normal, point = shape.ClosestPoint(sweptCenter) });
            }
            return hits;
        }

        private static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (hits.Count == 0)
                return false;
            hitInfo = hits[0];
            foreach (RaycastHit hit in hits)
                if (hit.distance < hitInfo.distance)
                    hitInfo = hit;
            return true;
        }
    }
}

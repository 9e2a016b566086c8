using UnityEngine;

namespace Ixbelor.Utils
{
    /// <summary>
    /// Vector, angle and ray helpers. XZ, NotZero and Snap also work as extension methods.
    /// </summary>
    public static class MathUtils
    {
        /// <summary>
        /// Turns local up into local forward, so LookRotation(normal, up) * UpToForward points up
        /// along the normal.
        /// </summary>
        public static readonly Quaternion UpToForward = Quaternion.Euler(90f, 0f, 0f);

        public static Vector2 XZ(this Vector3 v) => new Vector2(v.x, v.z);

        public static bool NotZero(this float value) => value != 0f;

        public static bool NotZero(this Vector2 value) => value.x != 0f || value.y != 0f;

        /// <summary>
        /// Rounds x, y and z in place to the nearest multiple of gridSize.
        /// </summary>
        public static void Snap(ref this Vector3 v, float gridSize)
        {
            v.x = Mathf.Round(v.x / gridSize) * gridSize;
            v.y = Mathf.Round(v.y / gridSize) * gridSize;
            v.z = Mathf.Round(v.z / gridSize) * gridSize;
        }

        /// <summary>
        /// Maps value linearly so fromA gives toA and fromB gives toB, without clamping.
        /// </summary>
        public static float Remap(this float value, float fromA, float fromB, float toA, float toB) =>
            toA + (value - fromA) / (fromB - fromA) * (toB - toA);

        public static Vector2 Multiply(Vector2 v, float x, float y) => new Vector2(v.x * x, v.y * y);

        /// <summary>
        /// Angle in radians and radius to a point on the circle around the origin.
        /// </summary>
        public static Vector2 FromPolar(float angle, float radius) =>
            new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);

        /// <summary>
        /// Maps any angle in degrees into -180..180, so 350 becomes -10.
        /// </summary>
        public static float NormalizeAngle(float angle)
        {
            angle %= 360f;
            if (angle > 180f) angle -= 360f;
            else if (angle < -180f) angle += 360f;
            return angle;
        }

        /// <summary>
        /// Distance along ray a to the point closest to ray b. Parallel rays give 0.
        /// </summary>
        public static float ClosestPointOnRay(Ray a, Ray b)
        {
            var d1 = a.direction;
            var d2 = b.direction;
            var r = a.origin - b.origin;
            float dd = Vector3.Dot(d1, d2);
            float denominator = 1f - dd * dd;
            if (Mathf.Abs(denominator) < 1e-6f) return 0f;
            return (dd * Vector3.Dot(d2, r) - Vector3.Dot(d1, r)) / denominator;
        }

        /// <summary>
        /// True when the ray enters the sphere in front of its origin; distance is to the nearer
        /// hit, or 0 when the origin is inside.
        /// </summary>
        public static bool RaySphereIntersection(Vector3 center, float radius, Ray ray, out float distance)
        {
            var toCenter = center - ray.origin;
            float along = Vector3.Dot(toCenter, ray.direction);
            float missSquared = toCenter.sqrMagnitude - along * along;
            distance = 0f;
            if (missSquared > radius * radius) return false;
            float half = Mathf.Sqrt(radius * radius - missSquared);
            if (along + half < 0f) return false;
            distance = Mathf.Max(0f, along - half);
            return true;
        }

        /// <summary>
        /// Moves position towards target on a critically damped spring. Returns true once it is
        /// within a hundredth of a unit, which callers take as caught up.
        /// </summary>
        public static bool MoveTowards(ref Vector3 position, Vector3 target, ref Vector3 velocity, float smoothTime = 0.08f)
        {
            float omega = 2f / smoothTime;
            float x = omega * Time.deltaTime;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            var offset = position - target;
            var temp = (velocity + omega * offset) * Time.deltaTime;
            velocity = (velocity - omega * temp) * decay;
            position = target + (offset + temp) * decay;
            return (position - target).sqrMagnitude < 0.0001f;
        }
    }
}

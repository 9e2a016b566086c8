using UnityEngine;

namespace Ixbelor.Utils
{
    public static class DebugUtils
    {
        /// <summary>
        /// Draws the local x, y and z axes in red, green and blue for a few seconds.
        /// </summary>
        public static void DrawAxes(Vector3 position, Quaternion rotation, float size)
        {
            const float duration = 5f;
            Debug.DrawLine(position, position + rotation * Vector3.right * size, Color.red, duration);
            Debug.DrawLine(position, position + rotation * Vector3.up * size, Color.green, duration);
            Debug.DrawLine(position, position + rotation * Vector3.forward * size, Color.blue, duration);
        }
    }
}

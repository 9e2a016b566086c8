/*
 * Draws a text label above the object on screen, centred and scaled with the screen size.
 */
using UnityEngine;

namespace PlantsGame
{
    [ExecuteAlways]
    public class DebugObjectLabel : MonoBehaviour
    {
        public int Width = 300;
        public string Label = "Object";

        void OnGUI()
        {
            var wp = transform.position;
            var renderer = GetComponent<Renderer>();
            if (renderer)
            {
                var bounds = renderer.bounds;
                // Anchors at the top centre of the renderer's bounds instead of the pivot.
                wp = bounds.center + new Vector3(0, bounds.extents.y, 0);
            }

            var sp = Camera.main.WorldToScreenPoint(wp);
            // Screen points count y from the bottom, GUI rects from the top.
            sp.y = Screen.height - sp.y;

            // A 1024x576 screen gives scale 1.0.
            var scale = ((float)Screen.width + Screen.height) / 1600;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scale);
            sp.x -= Width / 2f * scale;
            sp.y -= 40 * scale;

            sp /= scale;

            GUI.Label(new Rect(sp, new Vector2(Width, 200)), Label);
        }
    }
}

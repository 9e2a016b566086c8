// Stand-in for the Shapes vector-drawing library: shape components as value holders with the fields the game sets.
using UnityEngine;

namespace Shapes
{
    public enum DiscType
    {
        Disc,
        Pie,
        Ring,
        Arc
    }

    /// <summary>
    /// Draws nothing: the fields only hold values, unlike Shapes, whose components render the
    /// shape.
    /// </summary>
    public class ShapeRenderer : MonoBehaviour
    {
        public Color Color = Color.white;
    }

    public class Disc : ShapeRenderer
    {
        public enum DiscColorMode
        {
            Solid,
            GradientRadial
        }

        public DiscType Type = DiscType.Disc;
        public DiscColorMode ColorMode = DiscColorMode.Solid;
        public Color ColorInner = Color.white;
        public Color ColorOuter = Color.white;
        public float Radius = 1f;
        public float Thickness = 0.5f;
        public float AngRadiansStart;
        public float AngRadiansEnd = Mathf.PI * 2f;
        public bool Dashed;
        public float DashSize = 1f;
        public float DashSpacing = 1f;
        public float DashOffset;
    }

    public class Line : ShapeRenderer
    {
        public Vector3 Start;
        public Vector3 End = Vector3.right;
        public float Thickness = 0.125f;
    }
}

// Stand-in for Unity's Light, RenderSettings, ReflectionProbe, Graphics and GL (UnityEngine): stored values; drawing does nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        [SerializeField] private float _intensity = 1f;
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private float _colorTemperature = 6570f;

        public float intensity { get => _intensity; set => _intensity = value; }
        public Color color { get => _color; set => _color = value; }
        public float colorTemperature { get => _colorTemperature; set => _colorTemperature = value; }
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
    }

    public class ReflectionProbe : Behaviour
    {
        private static int _lastRenderId;

        /// <summary>Renders nothing; returns a new render id.</summary>
        public int RenderProbe() => ++_lastRenderId;
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder,
            int topBorder, int bottomBorder, Material mat = null, int pass = -1) { }
    }

    public static class GL
    {
        /// <summary>The matrix unchanged (the stand-in has no GPU conventions).</summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
    }
}

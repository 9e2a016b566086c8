namespace Ixbelor.Utils.Easing
{
    /// <summary>
    /// Cubic easing of a 0..1 progress.
    /// </summary>
    public static class Cubic
    {
        public static float In(float t) => t * t * t;

        public static float Out(float t)
        {
            t -= 1f;
            return t * t * t + 1f;
        }
    }

    /// <summary>
    /// Easing that overshoots the end a little before settling.
    /// </summary>
    public static class Back
    {
        private const float Overshoot = 1.70158f;

        public static float Out(float t)
        {
            t -= 1f;
            return t * t * ((Overshoot + 1f) * t + Overshoot) + 1f;
        }
    }
}

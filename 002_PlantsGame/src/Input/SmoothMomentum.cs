using UnityEngine;

namespace PlantsGame.Input
{
    /// <summary>
    /// Remembers the last few pointer positions and gives the average velocity over them, so a
    /// drag keeps a steady speed despite uneven frames.
    /// </summary>
    public class SmoothMomentum
    {
        private readonly Vector2[] _positions;
        private readonly float[] _times;
        private int _count;
        private int _next;

        public SmoothMomentum(int frames)
        {
            _positions = new Vector2[Mathf.Max(2, frames)];
            _times = new float[_positions.Length];
        }

        public void Record(Vector2 position, float time)
        {
            _positions[_next] = position;
            _times[_next] = time;
            _next = (_next + 1) % _positions.Length;
            _count = Mathf.Min(_count + 1, _positions.Length);
        }

        /// <summary>
        /// Units of the recorded positions per second; zero until two samples at different
        /// times exist.
        /// </summary>
        public Vector2 GetSmoothVelocity()
        {
            if (_count < 2) return Vector2.zero;
            int newest = (_next - 1 + _positions.Length) % _positions.Length;
            int oldest = (_next - _count + _positions.Length) % _positions.Length;
            float duration = _times[newest] - _times[oldest];
            return duration > 0f ? (_positions[newest] - _positions[oldest]) / duration : Vector2.zero;
        }

        public void Reset()
        {
            _count = 0;
            _next = 0;
        }
    }
}

// Stand-in for Unity's AnimationCurve, Keyframe, Gradient and its keys (UnityEngine): Hermite curves and colour gradients.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Curves and gradients keep their keys sorted by time, because each keys setter reorders what
    /// it is given and each getter hands out a copy. AnimationCurve.Evaluate interpolates with a
    /// cubic Hermite that uses each key's tangents scaled by the time gap between the two keys.
    /// Gradient.Evaluate samples the colour keys and the alpha keys separately and writes the
    /// sampled alpha into the colour.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
        public AnimationCurve() => m_Keys = new Keyframe[0];

        /// <summary>A copy of the keys, sorted by time.</summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set => m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
        }

        public int length => m_Keys.Length;
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        /// <summary>Cubic Hermite between the keys around time; clamped to the first and last key outside them.</summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
                return 0f;
            Keyframe first = m_Keys[0], last = m_Keys[m_Keys.Length - 1];
            if (time <= first.time)
                return first.value;
            if (time >= last.time)
                return last.value;
            int i = 1;
            while (m_Keys[i].time < time)
                i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) || dt <= 0f)
                return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }

    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys =
            { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; } = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = value.OrderBy(k => k.time).ToArray();
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = value.OrderBy(k => k.time).ToArray();
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Sample(m_ColorKeys, k => k.time, k => (Vector4)k.color, time);
            c.a = Sample(m_AlphaKeys, k => k.time, k => new Vector4(k.alpha, 0f, 0f, 0f), time).x;
            return c;
        }

        private Vector4 Sample<T>(T[] keys, Func<T, float> timeOf, Func<T, Vector4> valueOf, float time)
        {
            if (keys.Length == 0)
                return Vector4.one;
            if (time <= timeOf(keys[0]))
                return valueOf(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                float t1 = timeOf(keys[i]);
                if (time > t1)
                    continue;
                if (mode == GradientMode.Fixed)
                    return valueOf(keys[i]);
                float t0 = timeOf(keys[i - 1]);
                float s = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                return Vector4.Lerp(valueOf(keys[i - 1]), valueOf(keys[i]), s);
            }
            return valueOf(keys[keys.Length - 1]);
        }
    }
}

/*
 * A preset blended from two others, computing every value on read by unclamped interpolation from
 * A to B at weight WeightB. WeightB is itself interpolated by Mix between a left and a right
 * weight. That lets a mixer built from two blends of the same pair run from one blend to the other
 * without nesting. Create returns a plain input when blending is pointless, and the lighting
 * system drives Mix over time during fades.
 */
using UnityEngine;

namespace PlantsGame.Lighting
{
    public class LightingPresetMix : ILightingPreset
    {
        /// <summary>
        /// With the defaults of 0 and 1, a fresh mixer's WeightB equals Mix.
        /// </summary>
        private float _leftWeightB;
        private Texture2D _previewTexture;
        private float _rightWeightB = 1;

        private LightingPresetMix(ILightingPreset a, ILightingPreset b)
        {
            A = a;
            B = b;
        }


        public float Mix { get; set; }


        /// <summary>
        /// For example, a left weight of 0.3, a right weight of 1 and Mix 0.5 give 0.3 + 0.7 × 0.5
        /// = 0.65.
        /// </summary>
        public float WeightB => Mathf.Lerp(_leftWeightB, _rightWeightB, Mix);

        public ILightingPreset A { get; set; }
        public ILightingPreset B { get; set; }
        public string Name => A.Name + " + " + B.Name;

        /// <summary>
        /// No clamping is applied here or below, so the weight is used exactly as computed.
        /// </summary>
        public Color SunLightColorFilter => Color.LerpUnclamped(A.SunLightColorFilter, B.SunLightColorFilter, WeightB);

        public float SunAngle => Mathf.LerpUnclamped(A.SunAngle, B.SunAngle, WeightB);

        public float SunIntensity => Mathf.LerpUnclamped(A.SunIntensity, B.SunIntensity, WeightB);


        public Color AmbientGroundColor => Color.LerpUnclamped(A.AmbientGroundColor, B.AmbientGroundColor, WeightB);

        public Color AmbientEquatorColor =>
            Color.LerpUnclamped(A.AmbientEquatorColor, B.AmbientEquatorColor, WeightB);

        public Color AmbientSkyColor => Color.LerpUnclamped(A.AmbientSkyColor, B.AmbientSkyColor, WeightB);

        public Color FogColor => Color.LerpUnclamped(A.FogColor, B.FogColor, WeightB);

        public float FogHeight => Mathf.LerpUnclamped(A.FogHeight, B.FogHeight, WeightB);

        public Texture2D PreviewTexture
        {
            get
            {
                // Drawn once from the weight at first read; later changes to Mix do not redraw it.
                if (_previewTexture == null)
                {
                    _previewTexture = new Texture2D(32, 4)
                    {
                        wrapMode = TextureWrapMode.Clamp,
                        name = Name,
                        hideFlags= HideFlags.HideAndDontSave,
                    };
                    this.DrawTexture(_previewTexture);
                }

                return _previewTexture;
            }
        }

        public Color SkyColor(float f) => Color.LerpUnclamped(A.SkyColor(f), B.SkyColor(f), WeightB);


        public static ILightingPreset Create(ILightingPreset a, ILightingPreset b, float mix)
        {
            // A null input yields the other, so two nulls yield null; a preset mixed with itself
            // comes back unwrapped.
            if (a == null) return b;
            if (b == null) return a;
            if (b == a) return a;
            var mixer = CreateMixer(a, b);
            mixer.Mix = mix;
            return mixer;
        }

        public static LightingPresetMix CreateMixer(ILightingPreset a, ILightingPreset b)
        {
            if (a is LightingPresetMix mix1 && b is LightingPresetMix mix2)
            {
                // Same pair in the same order: the new mixer runs from mix1's current weight to
                // mix2's, so mix1 at 0.4 and mix2 at 1 give a span of 0.4 to 1.
                if (mix1.A == mix2.A && mix1.B == mix2.B)
                {
                    return new LightingPresetMix(mix1.A, mix1.B)
                    {
                        _leftWeightB = mix1.WeightB,
                        _rightWeightB = mix2.WeightB
                    };
                }

                // Same pair reversed: mix2's weight toward its B is a weight toward mix1's A, so 1
                // − WeightB converts it; mix2 at 0.25 means 0.75 toward mix1.B.
                if (mix1.A == mix2.B && mix1.B == mix2.A)
                {
                    return new LightingPresetMix(mix1.A, mix1.B)
                    {
                        _leftWeightB = mix1.WeightB,
                        _rightWeightB = 1 - mix2.WeightB
                    };
                }
            }

            // Any other pair is wrapped as is, so a and b may themselves be mixers.
            return new LightingPresetMix(a, b);
        }
    }
}

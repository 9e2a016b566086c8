/*
 * Blends two lighting presets into one. Every colour, angle and intensity getter interpolates from
 * A to B by WeightB. WeightB maps Mix, taken as 0 to 1, onto a sub-range of B's weight. Create
 * returns one of the inputs when the other is null or when both are the same object. CreateMixer
 * flattens a blend of two mixers over the same pair into a single mixer, so fading away from a
 * half-finished fade does not nest mixers.
 */
using UnityEngine;

namespace PlantsGame
{
  public class LightingPresetMix : ILightingPreset
  {
    private float _leftWeightB = 0f;
    private float _rightWeightB = 1f;

    private LightingPresetMix(ILightingPreset a, ILightingPreset b)
    {
      A = a;
      B = b;
    }

    public float Mix { get; set; }

    /// <summary>
    /// Mathf.Lerp clamps Mix to 0..1. For a fresh mixer the two weights are 0 and 1, so WeightB
    /// equals the clamped Mix.
    /// </summary>
    public float WeightB => Mathf.Lerp(_leftWeightB, _rightWeightB, Mix);

    public ILightingPreset A { get; set; }

    public ILightingPreset B { get; set; }

    /// <summary>
    /// The unclamped lerp is fine here because WeightB already lies between the two stored weights.
    /// </summary>
    public Color SunLightColorFilter => Color.LerpUnclamped(A.SunLightColorFilter, B.SunLightColorFilter, WeightB);

    public float SunLightColorTemperature =>
      Mathf.LerpUnclamped(A.SunLightColorTemperature, B.SunLightColorTemperature, WeightB);

    public float SunAngle => Mathf.LerpUnclamped(A.SunAngle, B.SunAngle, WeightB);

    public float SunIntensity => Mathf.LerpUnclamped(A.SunIntensity, B.SunIntensity, WeightB);

    public Color AmbientGroundColor =>
      Color.LerpUnclamped(A.AmbientGroundColor, B.AmbientGroundColor, WeightB);

    public Color AmbientEquatorColor =>
      Color.LerpUnclamped(A.AmbientEquatorColor, B.AmbientEquatorColor, WeightB);

    public Color AmbientSkyColor =>
      Color.LerpUnclamped(A.AmbientSkyColor, B.AmbientSkyColor, WeightB);

    public Color FogColor => Color.LerpUnclamped(A.FogColor, B.FogColor, WeightB);

    public Color SkyColor(float f) => Color.LerpUnclamped(A.SkyColor(f), B.SkyColor(f), WeightB);

    /// <summary> mix=0 is a, mix=1 is b </summary>
    public static ILightingPreset Create(ILightingPreset a, ILightingPreset b, float mix)
    {
      if (a is null) return b;
      if (b is null) return a;
      // This is a reference comparison, so equal but distinct presets still get a mixer.
      if (b == a) return a;

      var mixer = CreateMixer(a, b);
      mixer.Mix = mix;
      return mixer;
    }

    public static LightingPresetMix CreateMixer(ILightingPreset a, ILightingPreset b)
    {
      var presetMixA = a as LightingPresetMix;
      var presetMixB = b as LightingPresetMix;

      if (presetMixA != null && presetMixB != null)
      {
        // Same pair in the same order: the new mixer runs from the first mixer's current weight to
        // the second's. Example: weights 0.3 and 0.8 with Mix 0.5 give WeightB 0.55.
        if (presetMixA.A == presetMixB.A && presetMixA.B == presetMixB.B)
        {
          return new LightingPresetMix(presetMixA.A, presetMixA.B)
          {
            _leftWeightB = presetMixA.WeightB,
            _rightWeightB = presetMixB.WeightB,
          };
        }

        // The pair is swapped, so the second mixer's weight is flipped into this orientation.
        // Example: 0.8 toward presetMixA.A becomes 0.2 toward presetMixA.B.
        if (presetMixA.A == presetMixB.B && presetMixA.B == presetMixB.A)
        {
          return new LightingPresetMix(presetMixA.A, presetMixA.B)
          {
            _leftWeightB = presetMixA.WeightB,
            _rightWeightB = 1f - presetMixB.WeightB,
          };
        }
      }

      return new LightingPresetMix(a, b);
    }
  }
}

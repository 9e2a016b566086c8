/*
 * Drives the scene's sun light, ambient colours, fog material and sky colour texture from an
 * ILightingPreset. SetTo applies a preset at once. FadeTo wraps the current and target presets in
 * a LightingPresetMix, and a MEC coroutine advances its Mix each frame, reapplying every value. At
 * the end it settles on the target and re-renders the reflection probe. During a fade
 * _activePreset holds the mixer, so a new FadeTo blends from the state in progress. Awake must
 * have run first, since it fetches the config and the probe.
 */
using System;
using System.Collections.Generic;
using DataTypes;
using JetBrains.Annotations;
using MEC;
using PlantsGame.UI;
using UnityEngine;

namespace PlantsGame
{
  [ExecuteAlways]
  public class LightingSystem : MonoBehaviour
  {
    [Header("Lighting Components")] public Light SunLight;
    public Texture2D SkyColorTexture;
    public Material FogMaterial;
    public float SunDirection;
    public float SunHorizontalAngle = 30f;
    private GameConfig _gameConfig;
    private ReflectionProbe _reflectionProbe;
    private float _sunHorizontalAngleVelocity;
    private float _sunVerticalAngle;

    private Color _originalCloudMaterialColor;

    private Color32[] _skyColorCache;

    private ILightingPreset _activePreset;

    private CoroutineHandle _mixRoutineHandle;

    private void Awake()
    {
      _gameConfig = GameConfig.Get();
      _reflectionProbe = GetComponent<ReflectionProbe>();
    }

    public void SetTo(ILightingPreset preset)
    {
      // A running fade is stopped, or its next step would overwrite the preset set here.
      Timing.KillCoroutines(_mixRoutineHandle);
      _activePreset = preset;
      ApplyToGame(_activePreset);
      UpdateReflections();
    }

    public void FadeTo(ILightingPreset target)
    {
      FadeTo(target, _gameConfig.DefaultLightingTransitionDuration);
    }

    public void FadeTo(ILightingPreset target, float duration)
    {
      if (_activePreset == target) return;
      // With no preset to blend from, the target is set at once.
      if (_activePreset == null)
      {
        SetTo(target);
        return;
      }

      // If the active preset is the mixer of an interrupted fade, CreateMixer may merge it into
      // one flat mixer over the same pair.
      var mix = LightingPresetMix.CreateMixer(_activePreset, target);
      _activePreset = mix;

      // Overwrite replaces any fade still running under the same handle. Fades under 2 seconds
      // tick in Update and longer ones in SlowUpdate.
      _mixRoutineHandle = Timing.RunCoroutineSingleton(
        Fade(mix, duration),
        _mixRoutineHandle,
        duration < 2f ? Segment.Update : Segment.SlowUpdate,
        SingletonBehavior.Overwrite
      );
    }

    private IEnumerator<float> Fade(LightingPresetMix mixer, float duration)
    {
      // Mix runs from 0 up to just below 1. With a duration of 0 the loop is skipped and the final
      // state is applied at once.
      for (var t = 0f; t < duration; t += Timing.DeltaTime)
      {
        var f = t / duration;
        mixer.Mix = f;
        ApplyToGame(mixer);
        yield return Timing.WaitForOneFrame;
      }

      mixer.Mix = 1;
      // If the mixer ends fully on B, the mixer is dropped and B itself becomes the active preset.
      // Otherwise the mixer stays active at its end weight.
      if (Math.Abs(mixer.WeightB - 1f) < 0.001f)
        _activePreset = mixer.B;

      ApplyToGame(_activePreset);
      UpdateReflections();
    }
    
    private void ApplyToGame(ILightingPreset preset)
    {
      SunLight.color = preset.SunLightColorFilter;
      SunLight.colorTemperature = preset.SunLightColorTemperature;
      _sunVerticalAngle = preset.SunAngle;
      // Only the vertical angle comes from the preset; the horizontal angle comes from the
      // SunHorizontalAngle field.
      transform.rotation = Quaternion.Euler(_sunVerticalAngle, SunHorizontalAngle, 0f);

      SunLight.intensity = preset.SunIntensity;

      FillTextureWithGradient(preset.SkyColor, SkyColorTexture, ref _skyColorCache);
      
      FogMaterial.SetColor(FogColor, preset.FogColor);
      FogMaterial.SetTexture(SkyColors, SkyColorTexture);

      // The fog shader gets this object's world position as its anchor.
      FogMaterial.SetVector(FogAnchor, transform.position);

      RenderSettings.ambientGroundColor = preset.AmbientGroundColor;
      RenderSettings.ambientEquatorColor = preset.AmbientEquatorColor;
      RenderSettings.ambientSkyColor = preset.AmbientSkyColor;
    }

    /// <summary>
    /// Shader property IDs are looked up once and shared by all instances.
    /// </summary>
    private static readonly int SkyColors = Shader.PropertyToID("_SkyColors");
    private static readonly int FogAnchor = Shader.PropertyToID("_FogAnchor");
    private static readonly int FogColor = Shader.PropertyToID("_FogColor");

    private void UpdateReflections()
    {
      _reflectionProbe.RenderProbe();
    }
    
    private static void FillTextureWithGradient(
      [NotNull] Func<float, Color> gradient, Texture2D texture, ref Color32[] cache)
    {
      // Each texture row is filled with one colour. Row i samples the gradient at i/(rows-1).
      // Example: 5 rows sample 0, 0.25, 0.5, 0.75 and 1.
      int rows = texture.height, width = texture.width;
      // The pixel buffer is allocated on first use from the texture's size at that moment and
      // reused afterwards.
      if (cache == null || cache.Length == 0)
        cache = new Color32[width * rows];
      
      for (var i = 0; i < rows; i++)
      {
        var f = (float)i / (rows - 1);
        var c = gradient(f);

        for (var u = 0; u < width; u++)
        {
          cache[i * width + u] = c;
        }
      }

      texture.SetPixels32(cache);
      // Apply uploads the new pixels so the fog material sees them.
      texture.Apply();
    }
    
  }
}

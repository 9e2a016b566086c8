/*
 * Applies lighting presets to the scene: sun colour, intensity and rotation, fog shader globals,
 * ambient colours, and a sky colour texture filled row by row from the preset's sky. SetTo
 * switches at once and refreshes the reflection cubemap. FadeTo wraps the current and target
 * presets in a mixer and runs a MEC coroutine that advances the mix each frame, keeping one handle
 * so that a new fade or a SetTo replaces the running one. The component also runs in edit mode; in
 * play mode Awake sets the cubemap to update only on demand.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace PlantsGame.Lighting
{
    [ExecuteAlways]
    public class LightingSystem : MonoBehaviour
    {
        [SerializeField] private float _sunDirection = 30f;
        [SerializeField] private Light SunLight;
        [SerializeField] private ReflectionProbe _reflectionProbe;
        [SerializeField] private Texture2D SkyColorTexture;

        [SerializeField]
        private CustomRenderTexture _customCubemap;

        [SerializeField] private Material _customCubemapMaterial;
        public float SunDirection { get => _sunDirection; set => _sunDirection = value; }

        public ILightingPreset Current { get; private set; }
        private GameConfig _gameConfig;
        private float _sunVerticalAngle;

        private static readonly int FogColor = Shader.PropertyToID("FogColor");
        private static readonly int FogVerticalFadeRange = Shader.PropertyToID("FogVerticalFadeRange");
        private static readonly int MainLightColor = Shader.PropertyToID("_MainLightColor");

        private void Awake()
        {
            _gameConfig = Configs.Game;
            // The cache matches the texture's pixel count so the whole texture is written in one
            // SetPixels32 call; it is sized only here.
            _skyColorCache = new Color32[SkyColorTexture.width * SkyColorTexture.height];
            if (Application.isPlaying)
                _customCubemap.updateMode = CustomRenderTextureUpdateMode.OnDemand;
        }

        public void SetTo(ILightingPreset preset)
        {
            // Stops a running fade so it cannot overwrite this preset on its next step.
            Timing.KillCoroutines(_mixRoutineHandle);
            Current = preset;
            ApplyToGame(Current);
            UpdateReflections();
        }

        public void FadeTo(ILightingPreset target) => FadeTo(target, _gameConfig.DefaultLightingTransitionDuration);


        public void Refresh()
        {
            if (Current != null)
                ApplyToGame(Current);
        }

        public void FadeTo(ILightingPreset target, float duration)
        {
            // A reference match with the current preset does nothing; with no current preset the
            // target is applied instantly.
            if (Current == target)
                return;
            if (Current == null)
            {
                SetTo(target);
                return;
            }

            var mixer = LightingPresetMix.CreateMixer(Current, target);
            // Current becomes the mixer at once, so a fade started mid-fade blends from the
            // mixer's present state.
            Current = mixer;
            // Fades under two seconds step on the Update segment and longer ones on SlowUpdate;
            // Overwrite ends the previous fade's coroutine.
            _mixRoutineHandle = Timing.RunCoroutineSingleton(Fade(mixer, duration), _mixRoutineHandle,
                duration < 2 ? Segment.Update : Segment.SlowUpdate,
                SingletonBehavior.Overwrite);
        }

        private IEnumerator<float> Fade(LightingPresetMix mixer, float duration)
        {
            // Mix follows elapsed time, so for a two-second fade it is 0.25 at t = 0.5; each
            // NegativeInfinity yield waits for the segment's next step.
            for (var t = 0f; t < duration; t += Timing.DeltaTime)
            {
                var normalizedTime = (t / duration);
                mixer.Mix = normalizedTime;
                ApplyToGame(mixer);
                yield return float.NegativeInfinity;
            }

            // Mix is forced to exactly 1 after the loop; only if B then carries the full weight
            // does Current collapse to plain B, otherwise the mixer stays current.
            mixer.Mix = 1;
            if (Mathf.Abs(mixer.WeightB - 1) < 0.001f)
                Current = mixer.B;
            ApplyToGame(Current);
            UpdateReflections();
        }

        private void ApplyToGame(ILightingPreset preset)
        {
            SunLight.color = preset.SunLightColorFilter;
            _sunVerticalAngle = (preset.SunAngle);
            // Pitch comes from the preset and yaw from SunDirection, so the sun's heading belongs
            // to the system and survives preset changes.
            transform.rotation = Quaternion.Euler(_sunVerticalAngle, SunDirection, 0f);
            SunLight.intensity = preset.SunIntensity;
            FillSkyColorTexture(preset);
            Shader.SetGlobalColor(FogColor, preset.FogColor);
            // The fade range keeps its x fixed at −3.25, while y takes the preset's fog height.
            var fogVerticalFadeRange = new Vector4(-3.25f, preset.FogHeight);
            Shader.SetGlobalVector(FogVerticalFadeRange, fogVerticalFadeRange);
            RenderSettings.ambientGroundColor = preset.AmbientGroundColor;
            RenderSettings.ambientEquatorColor = preset.AmbientEquatorColor;
            RenderSettings.ambientSkyColor = preset.AmbientSkyColor;
        }


        private void UpdateReflections()
        {
            // The colour is scaled by intensity × 1.5, its saturation is set to 0.8 with hue and
            // value kept, and then it is scaled again; intensity 2 gives a factor of 3 both times.
            var sunColor = SunLight.color * SunLight.intensity * 1.5f;
            Color.RGBToHSV(sunColor, out var h, out var s, out var v);
            s = 0.8f;
            sunColor = Color.HSVToRGB(h, s, v);
            sunColor *= SunLight.intensity * 1.5f;
            _customCubemapMaterial.SetColor(MainLightColor, sunColor);
            // Requests a render of the cubemap, which in play mode is the only way it refreshes.
            _customCubemap.Update();
        }


        private void FillSkyColorTexture(ILightingPreset preset)
        {
            var h = SkyColorTexture.height;
            var w = SkyColorTexture.width;
            for (var i = 0; i < h; i++)
            {
                // Row 0 samples the sky at 0 and the top row at 1, and each row is filled with one
                // flat colour across its width.
                var f = i / (float)(h - 1);
                var c = preset.SkyColor(f);
                for (int j = 0; j < w; j++)
                    _skyColorCache[i * w + j] = c;
            }

            SkyColorTexture.SetPixels32(_skyColorCache);
            SkyColorTexture.Apply();
        }

        private Color32[] _skyColorCache;
        private CoroutineHandle _mixRoutineHandle;
    }
}

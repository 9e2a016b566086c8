/*
 * A lighting preset stored as an asset, holding sun, ambient and fog values plus a sky gradient,
 * set through serialized fields and read through ILightingPreset. SetFrom copies any other preset,
 * mixes included, and turns its sky into an eight-key gradient. SetNow pushes this preset to the
 * scene's lighting system. A small preview strip is built on first read and drawn by the shared
 * extension, which remaps positions through a configured skew curve before sampling the sky.
 */
using Ixbelor.Utils;
using UnityEngine;

namespace PlantsGame.Lighting
{
    public class LightingPresetBuiltIn : ScriptableObject, ILightingPreset
    {
        public string Name => name;
        /// <summary>
        /// Setters are private, so outside the inspector only SetFrom and the ambient helpers below
        /// write these values.
        /// </summary>
        public Color SunLightColorFilter { get => _sunLightColorFilter; private set => _sunLightColorFilter = value; }
        public float SunAngle { get => _sunAngle; private set => _sunAngle = value; }
        public float SunIntensity { get => _sunIntensity; private set => _sunIntensity = value; }

        public Color AmbientGroundColor { get => _ambientGroundColor; private set => _ambientGroundColor = value; }
        public Color AmbientEquatorColor { get => _ambientEquatorColor; private set => _ambientEquatorColor = value; }
        public Color AmbientSkyColor { get => _ambientSkyColor; private set => _ambientSkyColor = value; }
        public Color FogColor { get => _fogColor; private set => _fogColor = value; }
        public float FogHeight { get => _fogHeight; private set => _fogHeight = value; }

        public Texture2D PreviewTexture
        {
            get
            {
                // Made on first read and then reused; the hide flags keep the texture out of the
                // hierarchy and out of saved data.
                if (_previewTexture == null)
                {
                    _previewTexture = new Texture2D(32, 4)
                    {
                        wrapMode = TextureWrapMode.Clamp,
                        name = Name,
                        hideFlags= HideFlags.HideAndDontSave
                    };
                    this.DrawTexture(_previewTexture);
                }

                return _previewTexture;
            }
        }

        [SerializeField, Range(0, 2)] private float _sunIntensity = 2;
        [SerializeField, ColorUsage(false)] private Color _sunLightColorFilter = Color.white;
        [SerializeField, Range(10, 90)] private float _sunAngle = 50;


        [ColorUsage(true)]
        [SerializeField]
        private Color _fogColor = Color.white;

        [SerializeField, Range(0, 10)] private float _fogHeight;


        [ColorUsage(false, true), SerializeField]
        private Color _ambientSkyColor;

        [ColorUsage(false, true), SerializeField]
        private Color _ambientEquatorColor;

        [ColorUsage(false, true), SerializeField]
        private Color _ambientGroundColor;


        public Gradient SkyColors;

        /// <summary>
        /// Takes a position from 0 at the bottom to 1 at the top; the ambient helpers below read 0,
        /// 0.5 and 1.
        /// </summary>
        public Color SkyColor(float f) => SkyColors.Evaluate(f);

        private Texture2D _previewTexture;

        public int Index { get; set; }

        public void SetNow()
        {
            var lightingSystem = GameObject.FindObjectOfType<LightingSystem>();
            // Nothing happens when the scene has no lighting system.
            lightingSystem?.SetTo(this);
        }

        public void SetFrom(ILightingPreset input)
        {
            SunLightColorFilter = input.SunLightColorFilter;
            SunAngle = input.SunAngle;
            SunIntensity = input.SunIntensity;
            AmbientGroundColor = input.AmbientGroundColor;
            AmbientEquatorColor = input.AmbientEquatorColor;
            AmbientSkyColor = input.AmbientSkyColor;
            FogColor = input.FogColor;
            FogHeight = input.FogHeight;
            // Eight evenly spaced samples at 0, 1/7 ≈ 0.143, … 1, so the copied sky is linear
            // between those points even when the source is a blend.
            var colorKeys = new GradientColorKey[8];
            for (var i = 0; i < 8; i++)
            {
                var t = i / 7f;
                colorKeys[i].time = t;
                colorKeys[i].color = input.SkyColor(t);
            }

            SkyColors = new  Gradient();
            // One alpha key at time 0 with alpha 1 makes the whole gradient opaque.
            SkyColors.SetKeys(colorKeys , new []{new GradientAlphaKey(1, 0)});
            // A preview already built is drawn again from the new sky.
            if (_previewTexture != null)
                this.DrawTexture(_previewTexture);
        }


        /// <summary>
        /// Ambient sky is taken from the top of the gradient, equator from the middle and ground
        /// from the bottom.
        /// </summary>
        private void SetAmbientSky()
        {
            AmbientSkyColor = SkyColors.Evaluate(1);
        }

        private void SetAmbientEquator()
        {
            AmbientEquatorColor = SkyColors.Evaluate(0.5f);
        }

        private void SetAmbientGround()
        {
            AmbientGroundColor = SkyColors.Evaluate(0f);
        }
    }

    public static class LightingPresetExtensions
    {
        /// <summary>
        /// Each position that FillTextureHorizontal hands to the lambda is remapped by the skew
        /// curve before the sky is sampled.
        /// </summary>
        public static void DrawTexture(this ILightingPreset preset, Texture2D texture)
        {
            var skewCurve = Configs.Game.LightingPresetPreviewGradientSkew;
            texture.FillTextureHorizontal(f => preset.SkyColor(skewCurve.Evaluate(f)));
        }
    }
}

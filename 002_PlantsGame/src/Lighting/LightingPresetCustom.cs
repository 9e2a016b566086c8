/*
 * A player-editable lighting preset whose sky is a five-key color gradient, with sun color, sun
 * angle and fog color held as plain fields. Instances are built either by copying another preset
 * or from saved data, and both paths first run the private constructor, which fills every key with
 * light grey. Sky edits through SetFrom or SetSkyColor re-key the cached gradient, which the
 * ambient colors and SkyColor sample, then redraw the preview texture. The setters, SetFrom and
 * SetSkyColor raise Changed. The preview texture is created lazily, on first read or on the first
 * copy or sky edit.
 */
using System;
using System.Collections.Generic;
using PlantsGame.Saving;
using UnityEngine;

namespace PlantsGame.Lighting
{
    public class LightingPresetCustom : ILightingPreset, ILightingPresetCustomData
    {
        /// <summary>
        /// Gradient positions of the five sky keys. The same index pairs a key color with its
        /// position, so this array's length fixes how many sky colors are stored, saved and read.
        /// </summary>
        public static readonly float[] SkyColorKeyLocs = {0f, .25f, .5f, .6f, 1};
        /// <summary>
        /// One alpha key of 1 at time 0 keeps the gradient fully opaque along its whole length.
        /// </summary>
        private static readonly GradientAlphaKey[] SingleAlphaKey = { new(1, 0) };
        
        private readonly GradientColorKey[] _skyColorKeys;
        private readonly Gradient _gradientCache;
        private Texture2D _previewTexture;

        private Color _sunLightColorFilter = new(.85f, .71f, .44f);
        private float _sunAngle = 60;
        private Color _fogColor = new(.8f, .8f, .8f, .2f);

        public LightingPresetSource Source { get; }

        private LightingPresetCustom()
        {
            _skyColorKeys = new GradientColorKey[SkyColorKeyLocs.Length];
            _gradientCache = new Gradient();
            for (int i = 0; i < SkyColorKeyLocs.Length; i++)
            {
                _skyColorKeys[i] = new GradientColorKey(new Color(.8f, .8f, .8f), SkyColorKeyLocs[i]);
            }
            _gradientCache.SetKeys(_skyColorKeys, SingleAlphaKey);
        }
        
        public LightingPresetCustom(ILightingPreset setFrom, LightingPresetSource source = LightingPresetSource.Unknown) : this()
        {
            SetFrom(setFrom);
            Source = source;
        }
        
        public LightingPresetCustom(ILightingPresetCustomData data, LightingPresetSource source) : this()
        {
            // These setters raise Changed, but no handler can be attached yet during construction.
            SunLightColorFilter = data.SunLightColorFilter;
            FogColor = data.FogColor;
            SunAngle = data.SunAngle;
            var i = 0;
            // Colors are copied in order up to five. Extra colors are dropped and missing ones
            // keep the grey default, e.g. three saved colors leave keys 3 and 4 grey.
            foreach (var col in data.SkyColors)
            {
                if (i >= SkyColorKeyLocs.Length)
                    break;
                _skyColorKeys[i].color = col;
                i += 1;
            }
            // No preview is drawn here; the PreviewTexture getter creates it on first read.
            _gradientCache.SetKeys(_skyColorKeys, SingleAlphaKey);
            Source = source;
        }
        
        public event Action Changed;

        public string Name => "Player Created Lighting";
        public Color SunLightColorFilter
        {
            get => _sunLightColorFilter;
            set
            {
                _sunLightColorFilter = value;
                Changed?.Invoke();
            }
        }

        public IEnumerable<Color> SkyColors
        {
            get
            {
                for (int i = 0; i < SkyColorKeyLocs.Length; i++)
                    yield return _skyColorKeys[i].color;
            }
        }

        public float SunAngle 
        {
            get => _sunAngle;
            set
            {
                _sunAngle = value;
                Changed?.Invoke();
            }
        }
        
        public float SunIntensity => 2.2f;
        /// <summary>
        /// Ground, equator and sky sample the gradient at its ends and middle. Position 0.5 sits
        /// exactly on the third key, so the equator color equals that key's color.
        /// </summary>
        public Color AmbientGroundColor => SkyColor(0);
        public Color AmbientEquatorColor => SkyColor(.5f);
        public Color AmbientSkyColor => SkyColor(1);
        public Color FogColor
        {
            get => _fogColor;
            set
            {
                _fogColor = value;
                Changed?.Invoke();
            }
        }

        public float FogHeight => 0;

        public Texture2D PreviewTexture
        {
            get
            {
                if (_previewTexture == null)
                    RefreshPreviewTexture();
                
                return _previewTexture;
            }
        }
        public Color SkyColor(float f) => _gradientCache.Evaluate(f);
        public void SetFrom(ILightingPreset other)
        {
            // The sun color is rescaled so that color times intensity matches the source under
            // this preset's fixed intensity of 2.2, e.g. a source intensity of 1.1 halves each
            // channel.
            SunLightColorFilter = other.SunLightColorFilter * (other.SunIntensity / SunIntensity);
            SunAngle = other.SunAngle;
            FogColor = other.FogColor;
            for (int i = 0; i < SkyColorKeyLocs.Length; i++)
            {
                var keyLocation = SkyColorKeyLocs[i];
                // The source is sampled at this preset's key positions, so a source with
                // differently placed keys is approximated by these five samples.
                _skyColorKeys[i].color = other.SkyColor(keyLocation);
            }
            _gradientCache.SetKeys(_skyColorKeys, SingleAlphaKey);
            RefreshPreviewTexture();
            Changed?.Invoke();
        }
        public int Index { get; set; }
        public Color GetSkyColor(int i) => _skyColorKeys[i].color;
        /// <summary>
        /// i must be 0 to 4; any other index throws from the array access.
        /// </summary>
        public void SetSkyColor(int i, Color color)
        {
            _skyColorKeys[i].color = color;
            _gradientCache.SetKeys(_skyColorKeys, SingleAlphaKey);
            RefreshPreviewTexture();
            Changed?.Invoke();
        }

        private void RefreshPreviewTexture()
        {
            if (_previewTexture == null)
            {
                // The texture is 32 by 4 pixels, hidden, and not saved with scenes. It is created
                // once and redrawn in place afterwards.
                _previewTexture = new Texture2D(32, 4)
                {
                    hideFlags = HideFlags.HideAndDontSave
                };
                _previewTexture.wrapMode = TextureWrapMode.Clamp;
                _previewTexture.name = Name;
            }
            
            this.DrawTexture(_previewTexture);
        }
    }
}

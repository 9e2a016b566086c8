/*
 * Stores a lighting setup as an asset: fog colour, sun intensity, colour filter, temperature and
 * angle, three ambient colours and a sky gradient. SetNow hands this preset to a LightingSystem
 * found in the scene, and SetFrom copies every value from another ILightingPreset, rebuilding the
 * gradient from eight samples. PreviewTexture lazily draws the gradient into a 32 by 4 strip.
 */
using UnityEngine;

namespace PlantsGame
{
	[CreateAssetMenu]
	public class LightingPreset : ScriptableObject, ILightingPreset
	{
		[ColorUsage(true)]
		[SerializeField]
		private Color _fogColor = Color.white;

		[Range(0, 2.5f)]
		[SerializeField]
		private float _sunIntensity = 2f;

		[ColorUsage(false)]
		[SerializeField]
		private Color _sunLightColorFilter = Color.white;

		[Range(1000, 20000)]
		[SerializeField]
		private float _sunLightColorTemperature = 6500;

		[Range(10, 90)]
		[SerializeField]
		private float _sunAngle = 50f;

		[ColorUsage(false, true)]
		[SerializeField]
		private Color _ambientSkyColor;

		[ColorUsage(false, true)]
		[SerializeField]
		private Color _ambientEquatorColor;

		[ColorUsage(false, true)]
		[SerializeField]
		private Color _ambientGroundColor;
		private Texture2D _previewTexture;
		/// <summary>
		/// Shared by every preset and reused while its length matches the preview size.
		/// </summary>
		private static Color32[] _textureCache;
		public Gradient SkyColors;

		public Color SunLightColorFilter
		{
			get => _sunLightColorFilter;
			private set => _sunLightColorFilter = value;
		}

		public float SunLightColorTemperature
		{
			get => _sunLightColorTemperature;
			private set => _sunLightColorTemperature = value;
		}

		public float SunAngle
		{
			get => _sunAngle;
			private set => _sunAngle = value;
		}

		public float SunIntensity
		{
			get => _sunIntensity;
			private set => _sunIntensity = value;
		}

		public Color AmbientGroundColor
		{
			get => _ambientGroundColor;
			private set => _ambientGroundColor = value;
		}

		public Color AmbientEquatorColor
		{
			get => _ambientEquatorColor;
			private set => _ambientEquatorColor = value;
		}

		public Color AmbientSkyColor
		{
			get => _ambientSkyColor;
			private set => _ambientSkyColor = value;
		}

		public Color FogColor
		{
			get => _fogColor;
			private set => _fogColor = value;
		}

		public Texture2D PreviewTexture
		{
			get
			{
				if (_previewTexture == null)
				{
					_previewTexture = GeneratePreviewTexture();
				}

				return _previewTexture;
			}
		}


		public Color SkyColor(float f)
		{
			return SkyColors.Evaluate(f);
		}

		/// <summary>
		/// Does nothing when no LightingSystem is found in the scene.
		/// </summary>
		public void SetNow()
		{
			var system = Object.FindObjectOfType<LightingSystem>();
			system?.SetTo(this);
		}

		/// <summary>
		/// The sky, equator and ground ambients sample the gradient at 1, 0.5 and 0 respectively.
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
			AmbientGroundColor = SkyColors.Evaluate(0);
		}

		private Texture2D GeneratePreviewTexture()
		{
			Texture2D tex = new Texture2D(32, 4)
			{
				hideFlags = HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor | HideFlags.HideAndDontSave
			};
			int h = tex.height;
			int w = tex.width;

			// Reallocated only when the length differs from width times height, 32 x 4 = 128
			// pixels.
			if (_textureCache == null || _textureCache.Length == 0 || _textureCache.Length != w * h)
			{
				_textureCache = new Color32[w * h];
			}

			for (int x = 0; x < w; x++)
			{
				// Columns map evenly onto 0..1: x=0 gives 0, x=31 gives 31/31 = 1; each row at
				// column x gets the same colour through index y*w+x.
				var t = (float)x / (w - 1);
				var col = SkyColors.Evaluate(t);
				for (int y = 0; y < h; y++)
				{
					_textureCache[y * w + x] = col;
				}
			}

			tex.SetPixels32(_textureCache);
			tex.Apply();
			return tex;
		}

		public void SetFrom(ILightingPreset input)
		{
			SunLightColorFilter = input.SunLightColorFilter;
			SunLightColorTemperature = input.SunLightColorTemperature;
			SunAngle = input.SunAngle;
			SunIntensity = input.SunIntensity;
			AmbientGroundColor = input.AmbientGroundColor;
			AmbientEquatorColor = input.AmbientEquatorColor;
			AmbientSkyColor = input.AmbientSkyColor;
			FogColor = input.FogColor;

			// Create sky colors gradient
			var keys = new GradientColorKey[8];
			// Eight keys at i/7 (0, about 0.143, ..., 1) match Unity's limit of eight gradient
			// colour keys.
			for (int i = 0; i < 8; i++)
			{
				var t = i / 7f;
				keys[i].time = t;
				keys[i].color = input.SkyColor(t);
			}

			SkyColors = new Gradient();
			// One alpha key of 1 at time 0 keeps the whole gradient opaque.
			SkyColors.SetKeys(keys, new GradientAlphaKey[]
			{
				new(1, 0)
			});

			// The preview is built again from the new sky on its next read.
			if (_previewTexture != null)
			{
				DestroyImmediate(_previewTexture);
				_previewTexture = null;
			}
		}
	}
}

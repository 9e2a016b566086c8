/*
 * Asset holding the bird count and lighting settings. Lighting returns LightingBase unless
 * MixLighting is set; in that case, every read calls LightingPresetMix.Create with both presets
 * and MixAmount.
 */
using Plugins.CameraFollower;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame {
	public class VisualSettings : ScriptableObject {
		[Range(0, 20)]
		public int BirdCount;

		[FormerlySerializedAs("Lighting")]
		public LightingPreset LightingBase;

		public bool MixLighting;
		public LightingPreset LightingMix;

		[Tooltip("A mix amount of 0 corresponds to the Lighting Base, a mix amount of 1is equal to the Lighting Mix field.")]
		[Range(0, 1)]
		public float MixAmount;

		#region Lighting

		public ILightingPreset Lighting => MixLighting ? LightingPresetMix.Create (LightingBase, LightingMix, MixAmount) : (ILightingPreset) LightingBase;

		#endregion
	}
}

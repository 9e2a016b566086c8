using UnityEngine;

namespace PlantsGame
{
    public interface ILightingPreset
    {
        Color SunLightColorFilter { get; }

        float SunLightColorTemperature { get; }

        float SunAngle { get; }

        float SunIntensity { get; }

        Color AmbientGroundColor { get; }

        Color AmbientEquatorColor { get; }

        Color AmbientSkyColor { get; }

        Color FogColor { get; }

        /// <summary>
        /// Takes a float parameter that selects a sky color.
        /// </summary>
        Color SkyColor(float f);
    }
}

/*
 * Describes a named lighting setup: sun colour filter, angle and intensity, three ambient colours,
 * fog colour and height, a preview texture, and a sky colour computed from a float argument.
 */
using UnityEngine;

namespace PlantsGame
{
    public interface ILightingPreset
    {
        string Name { get; }

        Color SunLightColorFilter { get; }

        float SunAngle { get; }

        float SunIntensity { get; }

        Color AmbientGroundColor { get; }

        Color AmbientEquatorColor { get; }

        Color AmbientSkyColor { get; }

        Color FogColor { get; }

        float FogHeight { get; }

        Texture2D PreviewTexture { get; }

        Color SkyColor(float f);
    }
}

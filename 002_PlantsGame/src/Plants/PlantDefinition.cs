using System;
using FMODUnity;
using UnityEngine;

namespace PlantsGame.Plants
{
    /// <summary>
    /// What a seed needs to know about the plant it grows into: the leaf colours of its particles,
    /// the surface tilts it can sprout on, and its sprout sound.
    /// </summary>
    [Serializable]
    public class PlantDefinition
    {
        public Color ColorA = Color.green;
        public Color ColorB = Color.green;

        /// <summary>
        /// Angle in degrees between the hit surface's normal and world up; a seed sprouts only
        /// between the two limits, so 0..45 allows flat and gently sloped surfaces.
        /// </summary>
        public float MinPlantTilt;
        public float MaxPlantTilt = 45f;

        [EventRef] public string SproutSound;
    }
}

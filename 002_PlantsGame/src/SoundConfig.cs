/*
 * Holds the game's sound settings as one asset edited in the Unity inspector and read at run time:
 * string fields that each name an FMOD event, grouped under headers by the part of the game that
 * uses them, and two collision speed factors. It has no methods or logic, so callers read the
 * public fields directly.
 */
using FMODUnity;
using UnityEngine;

namespace PlantsGame
{
    /// <summary>
    /// The FMOD event paths ("event:/...") the game plays, and the impact speeds that count as a
    /// full-strength collision sound. Reached through Configs.Sound.
    /// </summary>
    [CreateAssetMenu(menuName = "Ixbelor/Create SoundConfig", fileName = "SoundConfig")]
    public class SoundConfig : ScriptableObject
    {
        /// <summary>
        /// Header only groups the fields in the inspector and has no effect at run time. EventRef
        /// lets the inspector pick each string from FMOD's event list, but the stored value is
        /// still a plain path string.
        /// </summary>
        [Header("UI")]
        [EventRef] public string ButtonClickSound;
        [EventRef] public string ButtonHoverSound;
        [EventRef] public string SplashScreenSound;
        [EventRef] public string CardFlyIn;
        [EventRef] public string CardFlyOut;
        [EventRef] public string CardHover;
        [EventRef] public string CardsOpenOrClose;
        [EventRef] public string CatalogOpen;
        [EventRef] public string CatalogClose;

        [Header("Overworld and levels")]
        [EventRef] public string OverworldNavigate;
        [EventRef] public string OverworldSelect;
        [EventRef] public string OverworldEnterLevel;
        /// <summary>
        /// The first stage rise and any later stage rises have separate events, so the first rise
        /// of a level can sound different from the rest.
        /// </summary>
        [EventRef] public string LevelFirstStageRises;
        [EventRef] public string LevelAdditionalStageRises;
        [EventRef] public string LevelStageRiseComplete;
        [EventRef] public string LightOn;

        [Header("Progress meter")]
        [EventRef] public string ProgressMeterHovered;
        [EventRef] public string ProgressMeterClicked;
        [EventRef] public string ProgressMeterFull;
        [EventRef] public string ProgressMeterShowCompleted;
        /// <summary>
        /// A progress meter failure has two events, one for when it starts and one for when it
        /// ends.
        /// </summary>
        [EventRef] public string ProgressMeterFailTriggered;
        [EventRef] public string ProgressMeterFailComplete;

        [Header("Blocks and tools")]
        [EventRef] public string BlockPreviewEngaged;
        [EventRef] public string BlockPreviewDisengaged;
        [EventRef] public string GizmoEngaged;
        [EventRef] public string GizmoDisengaged;
        [EventRef] public string ToolHover;
        [EventRef] public string ToolGrab;
        [EventRef] public string ToolRelease;

        [Header("Seeds, incubator and rain")]
        [EventRef] public string SeedObtain;
        [EventRef] public string SeedAimEngaged;
        [EventRef] public string SeedAimDisengaged;
        [EventRef] public string SeedSprout;
        [EventRef] public string IncubatorHoverSeed;
        [EventRef] public string IncubatorHoverCard;
        [EventRef] public string IncubatorCreateSeed;
        [EventRef] public string IncubatorFullyCharged;
        [EventRef] public string IncubatorHarvestFruit;
        /// <summary>
        /// The rain orb has two events, one for its cloud phase and one for its rain phase.
        /// </summary>
        [EventRef] public string RainOrbCloud;
        [EventRef] public string RainOrbRain;

        /// <summary>
        /// The three bird events are independent, so each one can be changed or left empty without
        /// affecting the others.
        /// </summary>
        [Header("Birds")]
        [EventRef] public string BirdFlap;
        [EventRef] public string BirdCaw;
        [EventRef] public string BirdStartle;

        /// <summary>
        /// Impact speed of a placed block that plays its collide sound at full strength.
        /// </summary>
        [Header("Collisions")]
        public float CollisionVelocitySoundNormalizationFactor = 1f;
        /// <summary>
        /// The same for items bumping into each other in the clump.
        /// </summary>
        public float ClumpCollisionVelocitySoundNormalizationFactor = 1f;
    }
}

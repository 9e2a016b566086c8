/*
 * Holds the game's tuning values in a ScriptableObject asset. Its public fields are edited in the
 * Unity inspector and saved with the asset. The class has no logic of its own; other code reads
 * the values, as MaterialCache does with PlantEnergyGainHighlightColor when it builds its
 * highlight series. Renaming a field drops its saved value unless a FormerlySerializedAs attribute
 * maps the old name to the new one.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame {
    public class GameConfig : ScriptableObject {
        #region Inspetor

        public float BlockPlaceMinY;
        public float BlockSnapAngle;
        public float BlockSnapIncrement;
        public float BlockSnapIncrementLarge;
        public float BlockSnapIncrementSizeThreshold;
        public float BlockPreviewDropWobbleMin;
        public float BlockPreviewDropWobbleAmount;
        /// <summary>
        /// Chooses a member of the nested BlockOffsetDirection enum and is stored as that member's
        /// integer value.
        /// </summary>
        public BlockOffsetDirection BlockObstacleAvoidDirection;
        public int BlockObstacleAvoidMaxSteps;
        public float BlockObstacleAvoidMinStepSize;
        public float BlockObstacleAvoidStepSizeIncrease;
        public float SeedThrowSpeed;
        public float SeedThrowGravity;
        public float SeedTimeout;
        public float ClumpTeleportDistance;
        public float ClumpOuterRadius;
        public float ClumpSpringRadius;
        public float ClumpMaxVelocity;
        public float ClumpDamping;
        public float ClumpBlockMass;
        public float ClumpSpringForce;
        public int IncubatorEnergyPerBlip;
        public int IncubatorMaxDisplayedSurplus;
        public float RainOrbEnergyInterval;
        public float InteractiveBlockUpdateInterval;
        public float CameraRotationDragSpeedDesktop;
        public int PointerSmoothingFrames;
        public float CameraVerticalAngle;
        public float CameraOrbitSpeedDecay;
        public float CameraOrbitSpeedMax;
        public Vector3 InitialCameraOffset;
        public AnimationCurve CameraTransitionHorizontalEasing;
        public AnimationCurve CameraTransitionVerticalOffset;
        public float GamepadCursorSpeed;
        public float GamepadCameraRotateSpeed;
        public float GamepadCameraVerticalSpeed;
        public float GamepadZoomSpeed;
        public float GamepadRotatePropSpeed;
        public float GamepadLookSpeed;
        public float GamepadMoveOverworldSpeed;
        public float ScrollZoomSpeed;
        public float PhotoModeScrollZoomSpeed;
        public float AimAssistMaxDistance;
        public float TotalGrowAttemptsPerFrame;
        public int MaxGrowAttemptsPerPlant;
        public int FailedGrowAttemptsBeforeBlocking;
        public float BlockUpdateInterval;
        public float CoverageRenderInterval;
        public int CoverageCameraAngles;
        public int MaxPlantsLimit;
        public int MaxBlocksLimit;
        public Vector3 MaxLevelExtents;
        public float LevelTransitionDuration;
        public float WidgetParticlesPerEnergyPoint;
        /// <summary>
        /// The attribute lets Unity load values saved under the older field name into this renamed
        /// field, so existing assets keep their data. The next two fields use the same mapping.
        /// </summary>
        [FormerlySerializedAs("PlantEnergyGainOverlayOpacity")]
        public AnimationCurve PlantEnergyGainHighlightOpacity;
        [FormerlySerializedAs("PlantEnergyGainOverlaySpeed")]
        public float PlantEnergyGainHighlightSpeed;
        [FormerlySerializedAs("PlantEnergyGainOverlayColor")]
        public Color PlantEnergyGainHighlightColor;
        public float DefaultLightingTransitionDuration;
        public float ProgressIndicatorClickDelay;
        /// <summary>
        /// Percentage is a marker attribute with no members, so any effect on how this value is
        /// shown or checked comes from code that looks for the attribute.
        /// </summary>
        [Percentage]
        public float ProgressIndicatorShowUpAtMinProgress;
        public float BlockOutlineThickness;
        public AnimationCurve MiniBlockScaleCurve;
        public Color PreviewValidColor;
        public Color PreviewInvalidColor;
        public AnimationCurve LightingPresetPreviewGradientSkew;
        public string DiscordInviteLink;
        /// <summary>
        /// The initializer only sets the value for a newly created or reset asset. An existing
        /// asset keeps the value it has serialized.
        /// </summary>
        public float FailedTimeout = 10f;

        #endregion

        /// <summary>
        /// Unity serializes enum fields by their integer value. The explicit numbers keep saved
        /// choices, such as BlockObstacleAvoidDirection, pointing at the same member even if the
        /// members are reordered.
        /// </summary>
        public enum BlockOffsetDirection {
            /// <summary>
            /// UsedImplicitly stops JetBrains analysis from flagging the member as unused, since it
            /// can be chosen in the inspector without any code naming it.
            /// </summary>
            [UsedImplicitly]
            TowardsCamera = 0,
            Up = 1,
        }

        /// <summary>
        /// Uses the same fixed integer layout as BlockOffsetDirection, and both of its members
        /// carry UsedImplicitly.
        /// </summary>
        public enum RaiseDirection {
            [UsedImplicitly]
            StraightUp = 0,
            [UsedImplicitly]
            TowardsCamera = 1,
        }
    }
}

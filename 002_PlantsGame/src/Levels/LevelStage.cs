/*
 * Holds the serializable settings for one stage of a level. These cover the camera anchor, the
 * animated container and how far it rises, the playable containers, how the stage advances and is
 * measured, tools, items, plant energy, birds and lighting. Setting AnimProgress moves the
 * animated container by blending between the start and end Y offsets. Lighting returns the base
 * preset, or builds a blend of the base and mix presets when mixing is on.
 */
using System.Collections.Generic;
using PlantsGame.Lighting;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.Levels {
    [System.Serializable]
    public class LevelStage {
        public enum RaiseAmount { RaiseFully, RaiseToRevealCameraAnchor }

        /// <summary>
        /// Index is zero-based, so Index 2 reads "Stage 3".
        /// </summary>
        public string Name => $"Stage {Index + 1}";

        public CameraAnchor CameraAnchor;
        public LevelContainer AnimatedLevelContainer;
        /// <summary>If set to true: take into account the size of the level when moving the camera anchor. For example, if the level moves upwards, then so should the camera.</summary>
        public bool CameraAnchorFollowsLevelBounds;
        public RaiseAmount AnimRaiseAmount;

        [Space(4f)]

        [FormerlySerializedAs("PlayableArea1")]
        public List<LevelContainer> PlayableArea;
        /// <summary>
        /// Zero-based position of this stage, hidden from the Inspector and not set by this class.
        /// </summary>
        [HideInInspector] public int Index;
        
        public float AnimStartOffsetY;
        public float AnimEndOffsetY;

        public float AnimProgress {
            get => _animProgress;
            set {
                // The value is stored even when there is no container to move.
                _animProgress = value;
                
                if (AnimatedLevelContainer != null) {
                    // LerpUnclamped extrapolates outside 0 to 1. With a start of 0 and an end of
                    // 10, a progress of 1.2 gives an offset of 12.
                    AnimatedLevelContainer.OffsetY = Mathf.LerpUnclamped(AnimStartOffsetY, AnimEndOffsetY, _animProgress);
                }
            }
        }

        public AdvanceCondition AdvanceCondition;
        public ProgressMeasure ProgressMeasure;

        [Tooltip("The required score is the ratio of plant pixels / object pixels on the screen.\n" +
                 "A score of 2 means there are twice as many plant pixels as object pixels on the screen. A score of .5 means that there are twice as many object pixels.")]
        [Range(0f, 5f)]
        public float RequiredCoverage;

        public KeepThings KeepAfterCompletion;

        public int RequiredBranches = 6;

        public bool ShowTools = true;

        [FormerlySerializedAs("StartWithFullIncubator")]
        public bool InfiniteIncubatorEnergy;
        public bool GiveItemsBeforeCollectingSeeds;
        [Tooltip("Give this much energy to every plant when it first starts growing.")]
        public int PlantInitialEnergyInt = 30;
        [Tooltip("Should blocks recharge the 'fruit energy' of a plant? If disabled: fruits will not grow.")]
        public bool BlocksGiveFruitEnergy = true;
        [Range(0, 40)] public int BirdCount;
        [FormerlySerializedAs("Lighting")] public LightingPresetBuiltIn LightingBase;
        public bool MixLighting;
        public LightingPresetBuiltIn LightingMix;
        public float MixAmount;
        public bool FastLightingTransition;
        
        /// <summary>
        /// To give an error when trying to play a level with no lighting
        /// </summary>
        public bool HasLightingBase => LightingBase != null;
        /// <summary>
        /// When mixing is on, a new mix is created on every read. When it is off, LightingBase is
        /// returned as is, even if it is null.
        /// </summary>
        public ILightingPreset Lighting => MixLighting ? LightingPresetMix.Create(LightingBase, LightingMix, MixAmount) : LightingBase;

        [FormerlySerializedAs("ItemSource")]
        public ItemSource FreeItemSource = new();

        /// <summary>
        /// Writing this field directly skips the container update done by the AnimProgress setter.
        /// </summary>
        float _animProgress;

        /// <summary>
        /// True when there is no free item source or the source reports itself empty.
        /// </summary>
        bool ItemSourceIsEmpty => FreeItemSource == null || FreeItemSource.IsEmpty;
    }
}

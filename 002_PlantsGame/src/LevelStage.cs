/*
 * Serializable data for one level stage: camera anchor, playable containers, linked settings
 * assets and the raise animation of an animated container. Setting AnimProgress moves that
 * container's OffsetY between the start and end offsets. The lerp is unclamped, so progress 1.5
 * with offsets 0 and 4 gives 6. Index and HasOtherStages drive Name and the suffix the DataLink
 * attributes reference by method name.
 */
using System;
using System.Collections.Generic;
using Ixbelor.AssetPipeline;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame
{
    [Serializable]
    public class LevelStage
    {
        public CameraAnchor CameraAnchor;
        public LevelContainer AnimatedLevelContainer;

        public enum RaiseAmount
        {
            RaiseFully,
            RaiseToRevealCameraAnchor,
        }
        
        public RaiseAmount AnimRaiseAmount;

        [FormerlySerializedAs("PlayableArea1"), Space(4)]
        public List<LevelContainer> PlayableArea;

        [Space(4), DataLink(SuggestedNameSuffix = "$" + nameof(LevelSettingsSuffix))]
        public LevelSettings Settings;

        [DataLink(SuggestedNameSuffix = "$" + nameof(LevelSettingsSuffix), CompactCreateButton = true)]
        public VisualSettings VisualSettings;

        [HideInInspector]
        public int Index;

        [HideInInspector]
        public bool HasOtherStages;

        [HideInInspector]
        public float AnimStartOffsetY;

        [HideInInspector]
        public float AnimEndOffsetY;

        private float _animProgress;

        public string Name => $"Stage {Index + 1}";

        public float AnimProgress
        {
            get => _animProgress;
            set
            {
                _animProgress = value;

                if (AnimatedLevelContainer != null)
                {
                    AnimatedLevelContainer.OffsetY = Mathf.LerpUnclamped(AnimStartOffsetY, AnimEndOffsetY, _animProgress);
                }
            }
        }

        /// <summary>
        /// Returns an empty string for a single-stage level, so suggested names carry no stage
        /// label.
        /// </summary>
        public string LevelSettingsSuffix() => HasOtherStages ? $" {Name}" : "";
    }
}

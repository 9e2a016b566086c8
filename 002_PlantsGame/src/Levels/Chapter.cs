/*
 * Holds a chapter's levels, collected from child Level components in sorted order on Awake and
 * hidden straight away. It matches them against level data by id and carries the chapter's data
 * and its sound event references for chapter start and ambience. SetFirstLightingPreset walks
 * levels, then stages in order, and applies only the first stage lighting preset it meets.
 */
using System.Collections.Generic;
using System.Linq;
using Ixbelor.AssetPipeline;
using Ixbelor.Utils;
using PlantsGame.Lighting;
using FMODUnity;
using UnityEngine;

namespace PlantsGame.Levels
{
    public class Chapter : MonoBehaviour
    {
        public List<Level> Levels { get; private set; }
        
        [DataLink(CompactCreateButton = true, SuggestRenaming = false)]
        public ChapterInfo Info;
        public bool FastTransition { get; set; }

        [EventRef]
        public string ChapterStartSound;
        [EventRef]
        public string AmbientSound;
        private void Awake()
        {
            Levels = transform.GetComponentsInChildrenSorted<Level>(false).ToList();
            foreach (var level in Levels)
                level.Hide(true);
        }

        /// <summary>
        /// Linear search comparing each LevelId with the given info's Id; the first match wins, and
        /// the out value is null when nothing matches.
        /// </summary>
        public bool TryFindLevel(LevelInfo levelInfo, out Level level)
        {
            foreach (var l in Levels)
            {
                if (l.LevelId == levelInfo.Id)
                {
                    level = l;
                    return true;
                }
            }

            level = null;
            return false;
        }
        
        
        
        private void SetFirstLightingPreset()
        {
            // Outside play mode the list may not have been filled by Awake, so it is rebuilt here
            // with true instead of false.
            if (!Application.isPlaying)
                Levels = transform.GetComponentsInChildrenSorted<Level>(true).ToList();

            foreach (var level in Levels)
            {
                foreach (var stage in level.Stages)
                {
                    var preset = stage.Lighting;
                    if (preset != null)
                    {
                        // Prefers Main.LightingSystem and falls back to a scene search; both
                        // returns leave the whole method, so at most one preset is applied.
                        var lightingSystem = Main.LightingSystem != null ? Main.LightingSystem : FindObjectOfType<LightingSystem>();
                        if (lightingSystem == null)
                            return;
                        lightingSystem.SetTo(preset);
                        return;
                    }
                }
            }
        }
    }
}

/*
 * Asset describing one chapter: its scene, its display name and its levels, with linear lookups of
 * a level by id or by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame
{
    [Serializable]
    [CreateAssetMenu(menuName = "Ixbelor/Chapter Info")]
    public class ChapterInfo : ScriptableObject
    {
        /// <summary>
        /// Serializable entry stored inline in Levels; Chapter links back to a chapter asset.
        /// </summary>
        [Serializable]
        public class LevelInfo
        {
            public string Name;
            public string Id;
            public ChapterInfo Chapter;
            public int GlobalIndex;
        }
        
        public SceneReference Scene;
        public string DisplayName;
        public List<LevelInfo> Levels;

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name when assets load.
        /// </summary>
        [FormerlySerializedAs("ShowBlockSpawner")] public bool IsSandbox;

        public string ScenePath => Scene.ScenePath;

        /// <summary>
        /// Uses string ==, a case-sensitive ordinal comparison. The first level with a matching id
        /// wins, and levelInfo is null when none matches.
        /// </summary>
        public bool TryFindLevel(string levelId, out LevelInfo levelInfo)
        {
            foreach (var level in Levels)
            {
                if (level.Id == levelId)
                {
                    levelInfo = level;
                    return true;
                }
            }

            levelInfo = null;
            return false;
        }

        /// <summary>
        /// Same search as TryFindLevel, matching on Name instead of Id.
        /// </summary>
        public bool TryFindLevelByName(string searchName, out LevelInfo levelInfo)
        {
            foreach (var level in Levels)
            {
                if (level.Name == searchName)
                {
                    levelInfo = level;
                    return true;
                }
            }

            levelInfo = null;
            return false;
        }
    }
}

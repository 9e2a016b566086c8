/*
 * An asset that lists the main chapters plus a sandbox and a debug chapter, with fixed indices for
 * those two. TryFindLevelInfo searches the main chapters in list order, then sandbox, then debug,
 * and returns the first level data whose id matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PlantsGame.Levels
{
    [CreateAssetMenu(menuName = "Ixbelor/ChapterConfig")]
    public class ChapterConfig : ScriptableObject
    {
        public List<ChapterInfo> MainChapters;
        public ChapterInfo SandboxChapter;
        public ChapterInfo DebugChapter;
        public const int DebugChapterIndex = 87;
        public const int SandboxChapterIndex = 98;
   


        public bool TryFindLevelInfo(string levelId, out LevelInfo levelInfo)
        {
            foreach (var c in MainChapters)
            {
                if (c.TryFindLevel(levelId, out levelInfo))
                    return true;
            }

            if (SandboxChapter.TryFindLevel(levelId, out levelInfo))
                return true;


            if (DebugChapter.TryFindLevel(levelId, out levelInfo))
                return true;

            // Reached only when no chapter knows the id, so callers get null with false.
            levelInfo = null;
            return false;
        }
    }
}

/*
 * Asset listing every chapter, split into ordered main chapters plus one sandbox chapter and one
 * debug chapter, and resolving a level id to the chapter that contains it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PlantsGame
{ 
    [CreateAssetMenu(menuName = "Ixbelor/ChapterConfig")]
    public class ChapterConfig : ScriptableObject
    {
        public List<ChapterInfo> MainChapters;
        public ChapterInfo SandboxChapter;
        public ChapterInfo DebugChapter;

        Dictionary<string, ChapterInfo.LevelInfo> _chaptersByLevel;

        /// <summary>
        /// Searches the main chapters in list order, then the sandbox chapter, then the debug
        /// chapter, and returns the first match. An id shared by two chapters therefore resolves to
        /// the earlier one. On failure, both outputs are null.
        /// </summary>
        public bool TryFindChapterForLevelId(string levelId, out ChapterInfo chapterInfo, out ChapterInfo.LevelInfo levelInfo)
        {
            foreach (var chapter in MainChapters)
            {
                if (chapter.TryFindLevel(levelId, out levelInfo))
                {
                    chapterInfo = chapter;
                    return true;
                }
            }
            
            if (SandboxChapter.TryFindLevel(levelId, out levelInfo))
            {
                chapterInfo = SandboxChapter;
                return true;   
            }
            
            if (DebugChapter.TryFindLevel(levelId, out levelInfo))
            {
                chapterInfo = DebugChapter;
                return true;   
            }
            
            chapterInfo = null;
            levelInfo = null;
            
            return false;
        }
    }
}

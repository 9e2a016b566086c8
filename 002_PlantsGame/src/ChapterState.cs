/*
 * Serializable save record pairing a chapter's gameplay data with the saved states of its level
 * containers.
 */
using System;
using System.Collections.Generic;

namespace PlantsGame
{
    [Serializable]
    public class ChapterState
    {
        public SavedGameData GameplayState;
        public List<LevelContainerState> LevelContainerStates;
    }
}

/*
 * Holds the authored list of achievements as an asset and exposes it only read-only.
 */
using System.Collections.Generic;
using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Achievements
{
    public class AchievementConfig : ScriptableObject
    {
        [SerializeField] private List<Achievement> _achievements;

        public IReadOnlyList<Achievement> All => _achievements;
    }
}

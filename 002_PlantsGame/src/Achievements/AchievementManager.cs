/*
 * Tracks achievements by the stats they depend on and completes them once their requirements hold.
 * On Awake it subscribes to stat changes and indexes each achievement the profile has not already
 * completed under every stat its requirements read. It also fills the static level values that
 * requirement values read. A stat change only queues the affected achievements, one entry each,
 * and Update drains the queue once per frame. Completing an achievement unlinks it from every stat
 * list and records it in the player profile when one exists.
 */
using System.Collections.Generic;
using System.Linq;
using Plugins.Semver;
using PlantsGame.Levels;
using PlantsGame.Saving;
using UnityEngine;

namespace PlantsGame.Achievements
{
    public class AchievementManager : MonoBehaviour
    {
        /// <summary>
        /// Maps a stat to the achievements whose requirements read it; an achievement that reads
        /// several stats appears in several lists.
        /// </summary>
        private Dictionary<Stat, List<Achievement>> _lookup;
        private readonly Queue<Achievement> _toCheck = new();

        private void Awake()
        {
            Stats.StatChanged += HandleStatChanged;

            _lookup = new Dictionary<Stat, List<Achievement>>();

            foreach (var achievement in Configs.Achievements.All)
            {
                // With no profile every achievement is indexed; achievements the profile already
                // completed are marked and never rechecked.
                if (Main.PlayerProfile is not null)
                {
                    if (Main.PlayerProfile.IsAchievementCompleted(achievement))
                    {
                        achievement.Completed = true;
                        continue;
                    }
                }
                foreach (var dependentStat in achievement.DependentStats())
                {
                    if (_lookup.TryGetValue(dependentStat, out var list))
                    {
                        list.Add(achievement);
                    }
                    else
                    {
                        _lookup[dependentStat] = new List<Achievement>() { achievement };
                    }
                }
            }

            // These statics back the level-based requirement value types, so they are set here
            // before any stat change can trigger a check.
            var lastChapter = Configs.Chapters.MainChapters.Last();
            var lastLevel = lastChapter.Levels.Last();
            AchievementRequirementValue.TotalLevelsInGame = Configs.Chapters.MainChapters.Sum(ch => ch.Levels.Count);
            AchievementRequirementValue.LastLevel = lastLevel.IndexCode;
            AchievementRequirementValue.SandboxLevel = Configs.Chapters.SandboxChapter.Levels.First().IndexCode;
        }

        private void Update()
        {
            // Several stat changes in one frame lead to a single check per queued achievement.
            while (_toCheck.Count > 0)
            {
                var achievement = _toCheck.Dequeue();
                if (achievement.CheckRequirements())
                {
                    CompleteAchievement(achievement);
                }
            }
        }

        private void HandleStatChanged(Stat stat)
        {
            if (_lookup.TryGetValue(stat, out var list))
            {
                foreach (var achievement in list)
                {
                    if(!_toCheck.Contains(achievement))
                        _toCheck.Enqueue(achievement);
                }
            }
        }

        private void CompleteAchievement(Achievement achievement)
        {
            Debug.Log("YAY YOU'VE UNLOCKED AN ACHIEVEMENT:" + achievement.name);
            achievement.Completed = true;
            foreach (var dependentStat in achievement.DependentStats())
            {
                // Each stat from DependentStats became a key in Awake for this achievement, so the
                // lookup finds its list.
                _lookup[dependentStat].Remove(achievement);
            }
            Main.PlayerProfile?.CompleteAchievement(achievement);
        }
    }
}

using System;
using System.Collections.Generic;
using PlantsGame.Achievements;
using UnityEngine;

namespace PlantsGame
{
    /// <summary>
    /// Stand-in for the platform sign-in service on a plain desktop build: ready at once, no button
    /// wait, no one signed in. Achievements are kept locally, by asset name, in a file of the
    /// storage backend.
    /// </summary>
    public class StandalonePlayerProfile : IPlayerProfile
    {
        private const string AchievementsFilename = "achievements.txt";

        private HashSet<string> _completed;

        public bool IsReady => true;
        public bool WaitForButtonPressToStart => false;
        public bool SignedIn => false;
        public bool ProgressIsLostIfNoPlayerSignedIn => false;
        public string PlayerName => null;
        public bool ShowProfileInMenu => false;

        /// <summary>
        /// The name never changes, so this never fires.
        /// </summary>
        public event Action PlayerNameChanged;

        /// <summary>
        /// Read on first use, because the profile exists before the storage backend does.
        /// </summary>
        private HashSet<string> Completed
        {
            get
            {
                if (_completed == null)
                {
                    _completed = new HashSet<string>();
                    if (Main.StorageBackend.Exists(AchievementsFilename))
                        _completed.UnionWith(Main.StorageBackend.ReadAllText(AchievementsFilename)
                            .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                }

                return _completed;
            }
        }

        public void SwitchProfile()
        {
        }

        public bool IsAchievementCompleted(Achievement achievement) => Completed.Contains(achievement.name);

        public void CompleteAchievement(Achievement achievement)
        {
            if (Completed.Add(achievement.name))
                Main.StorageBackend.Save(AchievementsFilename, string.Join("\n", Completed));
        }

        public void SetAchievementPartialProgress(Achievement achievement, float current, float total)
        {
            Debug.Log($"Achievement {achievement.name}: {current} of {total}");
        }
    }
}

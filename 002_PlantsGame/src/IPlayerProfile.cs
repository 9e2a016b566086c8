using System;
using PlantsGame.Achievements;

namespace PlantsGame
{
    /// <summary>
    /// The platform's signed-in player (Main.PlayerProfile): readiness at start-up, the player's
    /// name, and where achievements are recorded.
    /// </summary>
    public interface IPlayerProfile
    {
        bool IsReady { get; }

        /// <summary>
        /// True when the start screen must wait for a button press, which on some platforms picks
        /// the player.
        /// </summary>
        bool WaitForButtonPressToStart { get; }
        bool SignedIn { get; }
        bool ProgressIsLostIfNoPlayerSignedIn { get; }

        /// <summary>
        /// Null or empty when no one is signed in.
        /// </summary>
        string PlayerName { get; }
        event Action PlayerNameChanged;

        /// <summary>
        /// Whether the main menu shows the player and a switch-profile button.
        /// </summary>
        bool ShowProfileInMenu { get; }
        void SwitchProfile();

        bool IsAchievementCompleted(Achievement achievement);
        void CompleteAchievement(Achievement achievement);
        void SetAchievementPartialProgress(Achievement achievement, float current, float total);
    }
}

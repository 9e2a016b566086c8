/*
 * Drives the main menu and the windows opened from it with scripted input from a fresh start. It
 * checks which window is visible, whether game input is blocked, which buttons can be pressed, and
 * what ends up in the progress and prefs files. Several tests rely on a newly opened window
 * closing the current one, and on a flagged window coming back when the newer one closes. Two
 * tests quit and start again on the same data folder to see what persists, and one starts from a
 * progress file written into a new temporary folder. A small IPlayerProfile class counts profile
 * switches.
 */
using System;
using System.IO;
using System.Linq;
using PlantsGame.Achievements;
using PlantsGame.Plants;
using PlantsGame.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// The main menu, the settings window and the other windows, as a player opens them from the
    /// start; GameUI opens one window at a time and restores the ones flagged to reopen.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Reads the Window's Visible flag; throws if the object is inactive, because Find only
        /// returns active objects.
        /// </summary>
        private static bool Visible(string path) => GameObject.Find(path).GetComponent<Window>().Visible;

        /// <summary>
        /// Reads the Button's interactable flag, e.g. false for Restart in the overworld and for
        /// Sandbox inside the sandbox.
        /// </summary>
        private static bool Interactable(string path) => GameObject.Find(path).GetComponent<Button>().interactable;

        /// <summary>
        /// The full-screen overlay used for transitions: black during a switch, disabled once it
        /// ends.
        /// </summary>
        private static RawImage Overlay => GameObject.Find("UI/Overlay").GetComponent<RawImage>();

        /// <summary>
        /// Reads the whole progress file on every call, so each assert sees the latest write.
        /// </summary>
        private static string Progress() => File.ReadAllText(GameRun.DataFile("game_v2"));

        [Fact]
        public void MenuActionOpensTheMenuOverPausedGameInputAndContinueOrCancelCloseIt()
        {
            GameRun.Start();
            // Cancel with no window open opens nothing.
            GameRun.Run("tap UI/Cancel", "wait 1");
            Assert.False(Main.UI.AnyWindowOpen);

            GameRun.Run("tap UI/Menu", "wait 1");
            Assert.True(Main.UI.MainMenu.Visible);
            // An open menu blocks game input, and both Continue and Cancel give it back.
            Assert.False(Main.InputHandler.CanInteractWithGame);

            GameRun.Run("click UI/MainMenu/Continue", "wait 1");
            Assert.False(Main.UI.AnyWindowOpen);
            Assert.True(Main.InputHandler.CanInteractWithGame);

            GameRun.Run("tap UI/Menu", "wait 1", "tap UI/Cancel", "wait 1");
            Assert.False(Main.UI.MainMenu.Visible);
            Assert.True(Main.InputHandler.CanInteractWithGame);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void LevelSelectOpensTheOverworldWhereTheHudButtonOpensTheMenuWithoutRestart()
        {
            // The HUD is not shown while the game loads its first level.
            var hudWhileLoading = false;
            // Runs at the end of every frame during start-up and latches true if the HUD is active
            // in any frame while the game is Loading; the Main.UI null check covers frames before
            // the UI exists.
            Action check = () => hudWhileLoading |= Main.UI != null && Main.Game.State == GameState.Loading && Main.UI.HUD.gameObject.activeSelf;
            Engine.EndOfFrame += check;
            // The handler is removed in finally, so it does not outlive this test even if start-up
            // throws.
            try
            {
                GameRun.Start();
            }
            finally
            {
                Engine.EndOfFrame -= check;
            }
            Assert.False(hudWhileLoading);
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/LevelSelect", "wait 0.5");
            // Half a second into level select the overlay is black; after 2.5 more seconds it is
            // disabled and the overworld is active with no window open.
            Assert.Equal(Color.black, Overlay.color);
            GameRun.Run("wait 2.5");
            Assert.False(Overlay.enabled);
            Assert.Equal(GameState.Overworld, Main.Game.State);
            Assert.True(Main.Overworld.Active);
            Assert.False(Main.UI.AnyWindowOpen);

            GameRun.Run("tap UI/Menu", "wait 1");
            Assert.True(Main.UI.MainMenu.Visible);
            // Restart cannot be pressed from the overworld.
            Assert.False(Interactable("UI/MainMenu/Restart"));

            // The HUD Menu button opens the same main menu that the Menu action opens.
            GameRun.Run("tap UI/Cancel", "wait 1", "click UI/HUD/Menu", "wait 1");
            Assert.True(Main.UI.MainMenu.Visible);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void RestartLevelStartsTheLevelAgain()
        {
            GameRun.Start();
            var items = Main.Clump.Count;
            // GrabNextFromClump takes the next item and throws it at screen centre, so the clump
            // shrinks by one and a Plant appears.
            GameRun.Run("tap Game/GrabNextFromClump", "pointer 960 540", "tap Game/GrabUse", "wait 2");
            Assert.Equal(items - 1, Main.Clump.Count);
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Plant>());

            // Restart brings back the full clump and removes every Plant, staying on 1-1.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Restart", "wait 3");
            Assert.False(Main.UI.AnyWindowOpen);
            Assert.Equal("1-1", Main.Game.CurrentLevel.LevelId);
            Assert.Equal(items, Main.Clump.Count);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Plant>());
        }

        [Fact]
        public void SandboxButtonGoesToTheSandboxAndIsDisabledThere()
        {
            GameRun.Start();
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 3");
            Assert.Equal(GameState.Sandbox, Main.Game.State);
            Assert.False(Main.UI.AnyWindowOpen);

            GameRun.Run("tap UI/Menu", "wait 1");
            // Inside the sandbox the Sandbox button cannot be pressed.
            Assert.False(Interactable("UI/MainMenu/Sandbox"));
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void SettingsOpenOnTheFirstTabAndTabActionsSwitchTabs()
        {
            GameRun.Start();
            // NextTab moves from General to Controls, and PreviousTab moves back.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "tap UI/NextTab", "wait 1");
            Assert.True(GameObject.Find("UI/Settings/Tabs/Controls").GetComponent<TabButton>().Active);
            GameRun.Run("tap UI/PreviousTab", "wait 1");
            Assert.True(GameObject.Find("UI/Settings/Tabs/General").GetComponent<TabButton>().Active);

            // Settings left on the Controls tab and opened again starts on General, and the
            // Controls page is inactive, so Find returns null for it.
            GameRun.Run("click UI/Settings/Tabs/Controls", "click UI/Settings/Back", "wait 1", "click UI/MainMenu/Settings", "wait 1");
            Assert.True(GameObject.Find("UI/Settings/Tabs/General").GetComponent<TabButton>().Active);
            Assert.Null(GameObject.Find("UI/Settings/Controls"));
        }

        /// <summary>
        /// The menu and the settings are flagged to reopen: each comes back when the window opened
        /// over it closes, and cancel closes only the top window.
        /// </summary>
        [Fact]
        public void OpeningAWindowClosesTheOpenOneWhichReturnsWhenTheNewOneCloses()
        {
            GameRun.Start();
            // Three windows stacked in turn: menu, then Settings, then ChangeResolution. Only the
            // newest stays visible.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "click UI/Settings/ChangeResolution", "wait 1");
            Assert.True(Main.UI.ChangeResolutionWindow.Visible);
            Assert.False(Main.UI.SettingsWindow.Visible);
            Assert.False(Main.UI.MainMenu.Visible);

            // Cancel closes only ChangeResolution, and Settings comes back.
            GameRun.Run("tap UI/Cancel", "wait 1");
            Assert.False(Main.UI.ChangeResolutionWindow.Visible);
            Assert.True(Main.UI.SettingsWindow.Visible);

            // Back from Settings brings the menu back; one more Cancel closes it and gives game
            // input back.
            GameRun.Run("click UI/Settings/Back", "wait 1");
            Assert.True(Main.UI.MainMenu.Visible);
            GameRun.Run("tap UI/Cancel", "wait 1");
            Assert.False(Main.UI.AnyWindowOpen);
            Assert.True(Main.InputHandler.CanInteractWithGame);
        }

        [Fact]
        public void UnlockEverythingAndResetProgressAskFirstAndActOnOkOnly()
        {
            GameRun.Start();
            // UnlockEverything only opens a confirmation; Cancel returns to Settings and leaves
            // unlocked_levels empty in the file.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "click UI/Settings/UnlockEverything", "wait 1");
            Assert.True(Visible("UI/Confirm"));
            GameRun.Run("click UI/Confirm/Cancel", "wait 1");
            Assert.True(Main.UI.SettingsWindow.Visible);
            Assert.Contains("\"unlocked_levels\":[]", Progress());

            // OK logs the unlock, writes both levels to the file and closes every window.
            GameRun.Run("click UI/Settings/UnlockEverything", "wait 1", "click UI/Confirm/OK", "wait 1");
            Assert.Contains("Unlocking everything", GameRun.Log);
            Assert.Contains("\"unlocked_levels\":[\"1-1\",\"1-2\"]", Progress());
            Assert.False(Main.UI.AnyWindowOpen);

            // Cancel on the reset confirmation leaves the unlocked levels as they were.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "click UI/Settings/ResetProgress", "wait 1", "tap UI/Cancel", "wait 1");
            Assert.Contains("\"unlocked_levels\":[\"1-1\",\"1-2\"]", Progress());
            // OK resets seeds to none and levels to only 1-1, and the game moves to 1-1; three
            // seconds cover the switch.
            GameRun.Run("click UI/Settings/ResetProgress", "wait 1", "click UI/Confirm/OK", "wait 3");
            Assert.Contains("\"unlocked_seeds\":[]", Progress());
            Assert.Contains("\"unlocked_levels\":[\"1-1\"]", Progress());
            Assert.Equal("1-1", Main.Game.CurrentLevel.LevelId);
        }

        [Fact]
        public void SkipLevelCompletesTheLevelAndGoesToTheNext()
        {
            GameRun.Start();
            // Skip completes 1-1, moves to 1-2 and writes 1-1 as completed.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "click UI/Settings/SkipLevel", "wait 3");
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);
            Assert.Contains("\"completed_levels\":[\"1-1\"]", Progress());
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void AfterARestartTheGameOpensTheLevelItQuitInAndNeverALockedOne()
        {
            GameRun.Start();
            // quit ends the run, and Start on the same DataFolder reads the saved data again, so
            // the level comes from the file: 1-2 after the skip.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "click UI/Settings/SkipLevel", "wait 3", "quit");
            GameRun.Start(GameRun.DataFolder);
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);

            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "click UI/Settings/ResetProgress", "wait 1",
                "click UI/Confirm/OK", "wait 3", "quit");
            // After a reset and quit the game opens 1-1, even though 1-2 was the level it quit in,
            // because 1-2 is locked again.
            GameRun.Start(GameRun.DataFolder);
            Assert.Equal("1-1", Main.Game.CurrentLevel.LevelId);
        }

        [Fact]
        public void ResetAllBindingsRemovesTheOverrides()
        {
            GameRun.Start();
            // Rebinding GrabUse to the G key writes BindingOverrides into prefs.json.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "tap UI/NextTab", "wait 1",
                "click UI/Settings/Controls/GrabUse/Binding", "wait 1", "tap <Keyboard>/g", "wait 1");
            Assert.Contains("BindingOverrides", File.ReadAllText(GameRun.DataFile("prefs.json")));

            // ResetBindings brings the label back to LMB and removes BindingOverrides from the
            // file.
            GameRun.Run("click UI/Settings/ResetBindings", "wait 1");
            Assert.Equal("LMB", GameObject.Find("UI/Settings/Controls/GrabUse/Binding/Label").GetComponent<TMPro.TMP_Text>().text);
            Assert.DoesNotContain("BindingOverrides", File.ReadAllText(GameRun.DataFile("prefs.json")));
        }

        [Fact]
        public void SwitchProfileIsShownOnlyWhenTheProfileAsksAndSwitchesAfterOk()
        {
            GameRun.Start();
            GameRun.Run("tap UI/Menu", "wait 1");
            // The default profile hides the SwitchProfile button, and Find returns null for
            // inactive objects.
            Assert.Null(GameObject.Find("UI/MainMenu/SwitchProfile"));

            var profile = new SwitchingProfile();
            // The profile is set while the menu is open; the menu is closed and opened again
            // before the button is clicked.
            Main.PlayerProfile = profile;
            GameRun.Run("tap UI/Cancel", "wait 1", "tap UI/Menu", "wait 1", "click UI/MainMenu/SwitchProfile", "wait 1");
            Assert.True(Visible("UI/Confirm"));
            // The click only asks; Switches becomes 1 only after OK, and then every window is
            // closed.
            Assert.Equal(0, profile.Switches);

            GameRun.Run("click UI/Confirm/OK", "wait 1");
            Assert.Equal(1, profile.Switches);
            Assert.False(Main.UI.AnyWindowOpen);
        }

        [Fact]
        public void JoinDiscordOpensTheInviteLinkOrWithAGamepadTheQRCodeWindow()
        {
            GameRun.Start();
            // With the mouse the button logs an OpenURL for the game's invite link and shows no QR
            // code window.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Discord", "wait 1");
            Assert.Contains("OpenURL: " + Game.DiscordInviteLink, GameRun.Log);
            Assert.False(Main.UI.DiscordQRCodeWindow.Visible);

            // Gamepad start opens the menu and submit presses the button, which now opens the QR
            // code window; the east button closes it and the menu returns.
            GameRun.Run("tap UI/Cancel", "wait 1", "tap <Gamepad>/start", "wait 1", "submit UI/MainMenu/Discord", "wait 1");
            Assert.True(Main.UI.DiscordQRCodeWindow.Visible);
            GameRun.Run("tap <Gamepad>/buttonEast", "wait 1");
            Assert.True(Main.UI.MainMenu.Visible);
        }

        [Fact]
        public void SendFeedbackOpensItsWindowAndWritesNothing()
        {
            GameRun.Start();
            // Counts every file under the data folder, so any file the feedback window writes
            // would change the count checked after it closes.
            var files = Directory.GetFiles(GameRun.DataFolder, "*", SearchOption.AllDirectories).Length;
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Feedback", "wait 1");
            Assert.True(Main.UI.FeedbackWindow.Visible);
            Assert.False(Main.UI.MainMenu.Visible);

            // Cancel closes the feedback window and the menu it replaced comes back.
            GameRun.Run("tap UI/Cancel", "wait 1");
            Assert.True(Main.UI.MainMenu.Visible);
            Assert.Equal(files, Directory.GetFiles(GameRun.DataFolder, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void PatchNotesShowAfterAnUpdateAndCloseOnTheirButton()
        {
            // A new temporary folder gets a handwritten progress file with an older game_version
            // and 1-2 as last played level; starting on it shows patch notes and loads 1-2.
            var folder = Directory.CreateTempSubdirectory("plantsgame").FullName;
            File.WriteAllText(Path.Combine(folder, "game_v2"), "2\n{\"game_version\":\"0.9.0\",\"last_played_level\":\"1-2\"}\n");
            GameRun.Start(folder);
            Assert.True(Main.UI.PatchNotesWindow.Visible);
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);

            // StartPlaying closes the patch notes and gives game input back.
            GameRun.Run("click UI/PatchNotes/StartPlaying", "wait 1");
            Assert.False(Main.UI.AnyWindowOpen);
            Assert.True(Main.InputHandler.CanInteractWithGame);
        }

        /// <summary>
        /// A platform whose profile is shown in the menu.
        /// </summary>
        private class SwitchingProfile : IPlayerProfile
        {
            public int Switches;
            public bool IsReady => true;
            public bool WaitForButtonPressToStart => false;
            public bool SignedIn => true;
            public bool ProgressIsLostIfNoPlayerSignedIn => false;
            public string PlayerName => "Player";
            public bool ShowProfileInMenu => true;
            /// <summary>
            /// Empty accessors drop every handler, so the event never fires.
            /// </summary>
            public event Action PlayerNameChanged { add { } remove { } }
            public void SwitchProfile() => Switches++;
            public bool IsAchievementCompleted(Achievement achievement) => false;
            public void CompleteAchievement(Achievement achievement) { }
            public void SetAchievementPartialProgress(Achievement achievement, float current, float total) { }
        }
    }
}

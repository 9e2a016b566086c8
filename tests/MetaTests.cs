/*
 * Plays the first level from a fresh start to check the tutorial hint steps, achievements reported
 * in the log and in the achievements file, the debug panel buttons, the credits label fade, and
 * stats kept in the progress file. Hint and HintAlpha read the tutorial's label text and canvas
 * alpha, and PlantFromClump throws a clump item toward a chosen screen height. One test extends an
 * achievement's requirements through reflection before playing. The stats test starts twice on the
 * same data folder, so the second run reads what the first wrote.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PlantsGame.Achievements;
using PlantsGame.Saving;
using TMPro;
using UnityEngine;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// The tutorial, achievements, debug tools, credits text and the kept stats, from the start.
    /// </summary>
    public class MetaTests
    {
        /// <summary>
        /// Scene path of the first level's seed crate, clicked to open it and to take the seed it
        /// holds.
        /// </summary>
        private const string Crate = "Chapter1/Level 1-1/Island/SeedCrate";

        private static string Hint => GameObject.Find("UI/Tutorial/Hint/Label").GetComponent<TMP_Text>().text;

        /// <summary>
        /// 1 while the hint is shown, 0 while an open card hides it.
        /// </summary>
        private static float HintAlpha => Main.Tutorial.GetComponent<CanvasGroup>().alpha;

        /// <summary>
        /// Throws the item onto the soil: the island's in the first stage, the terrace's (nearer,
        /// lower on the screen) in the second.
        /// </summary>
        private static void PlantFromClump(string item, int pointerY = 540) =>
            GameRun.Run($"click UICamera/UISpace/Clump/{item}", "wait 1", $"pointer 960 {pointerY}", "tap Game/GrabUse", "wait 2");

        [Fact]
        public void TheFirstLevelsTutorialStepsRunInTurnAsThePlayerDoesWhatEachAsks()
        {
            GameRun.Start();
            GameRun.Run("wait 1");
            // Each step's hint names its action with a sprite tag for the bound control.
            Assert.Contains("Click the crate", Hint);
            Assert.Contains("<sprite=\"Mouse\" name=\"LeftClick\"", Hint);
            Assert.Equal(1f, HintAlpha);

            // The new seed's card opens and hides the hint until two seconds after it closes.
            GameRun.Run($"click {Crate}", $"click {Crate}/Sprout(Clone)", "wait 1");
            Assert.True(Main.UI.Cards.Visible);
            Assert.Equal(0f, HintAlpha);
            // Closing the card and waiting three seconds, past the two-second delay, brings back
            // the hint at full alpha with the next step.
            GameRun.Run("click UI/Cards/Close", "wait 3");
            Assert.Contains("Grab the seed", Hint);
            Assert.Equal(1f, HintAlpha);

            GameRun.Run("click UICamera/UISpace/Clump/Sprout(Clone)", "wait 1");
            Assert.Contains("Throw the seed", Hint);
            // Eight seconds let the thrown seed land and grow before the block step shows.
            GameRun.Run("pointer 960 540", "tap Game/GrabUse", "wait 1", "tap Game/ReleaseItem", "wait 8");
            Assert.Contains("Grab a block", Hint);
            GameRun.Run("click UICamera/UISpace/Clump/Cube", "wait 1");
            Assert.Contains("Place the block", Hint);
            GameRun.Run("pointer 960 540", "tap Game/GrabUse", "wait 5");
            Assert.Contains("Turn the camera", Hint);
            Assert.Contains("<sprite=\"Keyboard\" name=\"D\"", Hint);
            // Holding D for three seconds turns the camera, and the next step shows ENTER.
            GameRun.Run("press <Keyboard>/d", "wait 3", "release <Keyboard>/d", "wait 2");
            Assert.Contains("Click the meter", Hint);
            Assert.Contains("<sprite=\"Keyboard\" name=\"ENTER\"", Hint);

            // The last step lasts until the level is left: both stages completed.
            GameRun.Run("tap Game/AdvanceToNext", "wait 2");
            PlantFromClump("Vine", 400);
            // After both stages are completed the game is on 1-2, and the hint moves on to
            // zooming.
            GameRun.Run("wait 2", "tap Game/AdvanceToNext", "wait 2");
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);
            Assert.Contains("Zoom the camera", Hint);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void TheSeedAndBlockStepsEndWhenTheirItemIsClearedFromTheClump()
        {
            GameRun.Start();
            // Opens the crate, takes its seed into the clump and closes the card, which leaves the
            // seed step showing.
            GameRun.Run($"click {Crate}", $"click {Crate}/Sprout(Clone)", "wait 1", "click UI/Cards/Close", "wait 3");
            Assert.Contains("Grab the seed", Hint);
            // Clearing the clump removes the seed, ending its steps, and spawning a Cube starts
            // the block step.
            GameRun.Run("tap UI/Debug", "gui GameControlsPanel", "gui BlockSpawnPanel", "gui Clear Clump", "gui (None) Cube",
                "tap UI/Debug", "wait 8");
            Assert.Contains("Grab a block", Hint);

            // The held block is cleared too: the camera step follows.
            GameRun.Run("click UICamera/UISpace/Clump/Cube", "wait 1");
            Assert.Contains("Place the block", Hint);
            // Clearing the clump while the Cube is held moves the hint on to the camera step.
            GameRun.Run("tap UI/Debug", "gui Clear Clump", "tap UI/Debug", "wait 6");
            Assert.Contains("Turn the camera", Hint);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void TheHintIconFollowsARebindingAndTheControlHintsOptionTurnsHintsOff()
        {
            GameRun.Start();
            // Rebinding GrabUse to the G key changes the hint's sprite while its text stays the
            // same.
            GameRun.Run("wait 1", "tap UI/Menu", "click UI/MainMenu/Settings", "click UI/Settings/Tabs/Controls",
                "click UI/Settings/Controls/GrabUse/Binding", "wait 1", "tap <Keyboard>/g", "wait 1");
            Assert.Contains("<sprite=\"Keyboard\" name=\"G\"", Hint);
            Assert.Contains("Click the crate", Hint);

            // Turning ControlHints off empties the hint, and turning it back on restores the same
            // step.
            GameRun.Run("click UI/Settings/Tabs/General", "click UI/Settings/General/ControlHints", "wait 1");
            Assert.Equal("", Hint);
            GameRun.Run("click UI/Settings/General/ControlHints", "wait 1");
            Assert.Contains("Click the crate", Hint);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void AnAchievementCompletesThroughTheProfileOnceAndReportsPartialProgress()
        {
            GameRun.Start();
            // Gardener gets a second requirement (a copy of FirstSprout's), met by the first
            // plant: its percentage is reported only once the second has been checked.
            var all = Configs.Achievements.All;
            // Reflection pulls Gardener's private requirement list and appends a shallow copy of
            // FirstSprout's only requirement, made by invoking object.MemberwiseClone; the copy
            // shares its references with the original.
            var requirements = (List<AchievementRequirement>)typeof(Achievement).GetField("_requirements", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(all.Single(a => a.name == "Gardener"));
            requirements.Add((AchievementRequirement)typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(all.Single(a => a.name == "FirstSprout").Requirements.Single(), null));
            // One Sprout completes FirstSprout, reports Gardener at 1 of 5, and writes FirstSprout
            // to achievements.txt.
            PlantFromClump("Sprout");
            Assert.Contains("YAY YOU'VE UNLOCKED AN ACHIEVEMENT:FirstSprout", GameRun.Log);
            Assert.Contains("Achievement Gardener: 1 of 5", GameRun.Log);
            Assert.Contains("FirstSprout", File.ReadAllText(GameRun.DataFile("achievements.txt")));

            // A completed achievement is checked no more; the partial one goes on.
            GameRun.Run("tap Game/AdvanceToNext", "wait 2");
            PlantFromClump("Vine", 400);
            Assert.Contains("Achievement Gardener: 2 of 5", GameRun.Log);
            // FirstSprout's unlock line still appears exactly once after the second plant.
            Assert.Single(GameRun.Log, l => l.EndsWith(":FirstSprout"));
            GameRun.Run("wait 2", "tap Game/AdvanceToNext", "wait 1");
            Assert.Contains("YAY YOU'VE UNLOCKED AN ACHIEVEMENT:LevelComplete", GameRun.Log);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void TheDebugToolsToggleAndTheirPanelButtonsAct()
        {
            GameRun.Start();
            // Charge Incub. sets the incubator to 700 energy; Empty then sets it to 0, and Unlock
            // All Levels writes both levels.
            GameRun.Run("tap UI/Debug", "gui GameControlsPanel", "gui Charge Incub.", "wait 1");
            Assert.True(Main.DebugTools.enabled);
            Assert.Equal(700, Main.Incubator.TotalEnergy);
            GameRun.Run("gui Empty", "gui Clear Clump", "gui Unlock All Levels", "wait 1");
            Assert.Equal(0, Main.Incubator.TotalEnergy);
            Assert.DoesNotContain(Main.Clump.Items, i => i.name == "Cube");
            Assert.Contains("\"unlocked_levels\":[\"1-1\",\"1-2\"]", File.ReadAllText(GameRun.DataFile("game_v2")));

            // Opens three more panels, then spawns a Cube, unlocks the seed id 366 with Sprout,
            // and halves Time.timeScale with 0.5x.
            GameRun.Run("gui BlockSpawnPanel", "gui PlantsPanel", "gui RecordingPanel", "wait 1",
                "gui (None) Cube", "gui Sprout", "gui 0.5x", "wait 1");
            Assert.Contains(Main.Clump.Items, i => i.name == "Cube");
            Assert.Contains(366u, GlobalProgress.UnlockedSeeds);
            Assert.Equal(0.5f, Time.timeScale);
            // 1x restores the time scale, Lock All Seeds empties the seed list, and Skip completes
            // 1-1 and moves on to 1-2.
            GameRun.Run("gui 1x", "gui Lock All Seeds", "gui Skip", "wait 2");
            Assert.Empty(GlobalProgress.UnlockedSeeds);
            Assert.Contains("1-1", GlobalProgress.CompletedLevels);
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);

            // The debug overlay logs a gamepad d-pad value with two decimals; tapping Debug again
            // turns the tools off.
            GameRun.Run("value <Gamepad>/dpad 0 1", "value <Gamepad>/dpad 0 0", "tap UI/Debug");
            Assert.Contains(GameRun.Log, l => l.EndsWith("D-Pad: (0.00, 1.00)"));
            Assert.False(Main.DebugTools.enabled);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void TheCreditsTextFadesInWithItsContainerAndOutWhenTheLevelIsLeft()
        {
            GameRun.Start();
            // The terrace's credits label starts disabled.
            var label = GameObject.Find("Chapter1/Level 1-1/Terrace/Credits").GetComponent<TMP_Text>();
            Assert.Equal("Thanks for playing", label.text);
            Assert.False(label.enabled);

            // The terrace joins the playable area in the second stage.
            PlantFromClump("Sprout");
            // Thirty frames after the advance the label is enabled and partway through its fade;
            // one second later its alpha is exactly 1.
            GameRun.Run("tap Game/AdvanceToNext", "frames 30");
            Assert.True(label.enabled);
            Assert.InRange(label.color.a, 0.1f, 0.9f);
            GameRun.Run("wait 1");
            Assert.Equal(1f, label.color.a);

            // Leaving for the overworld disables the label and sets its alpha to 0.
            GameRun.Run("tap UI/Menu", "click UI/MainMenu/LevelSelect", "wait 3");
            Assert.False(label.enabled);
            Assert.Equal(0f, label.color.a);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void KeptStatsAreWrittenToTheProgressFileAndCountOnAfterTheNextStart()
        {
            GameRun.Start();
            // One plant makes PlantsGrownTotal 1, written into the stats map of the progress file
            // under the stat's key as 1.0.
            PlantFromClump("Sprout");
            Assert.Equal(1f, Stats.Get(Stat.PlantsGrownTotal));
            Assert.Contains("\"stats\":{\"5\":1.0}", File.ReadAllText(GameRun.DataFile("game_v2")));

            // Starting again on the same folder keeps the count at 1, so one more plant makes it
            // 2.
            GameRun.Start(GameRun.DataFolder);
            Assert.Equal(1f, Stats.Get(Stat.PlantsGrownTotal));
            PlantFromClump("Sprout");
            Assert.Equal(2f, Stats.Get(Stat.PlantsGrownTotal));
            Assert.Contains("\"stats\":{\"5\":2.0}", File.ReadAllText(GameRun.DataFile("game_v2")));
            Assert.Empty(GameRun.Errors);
        }
    }
}

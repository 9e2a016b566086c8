/*
 * Drives the game from a fresh start with scripted input and checks how levels flow: which
 * overworld nodes can be selected and started, how growing plants fills the meter and completes a
 * level, how a stage fails and restarts, how a level left mid-rise hides, and how undo works. Each
 * test calls GameRun.Start, then passes command strings to GameRun.Run, whose waits let animations
 * and physics settle before the asserts read state from Main or from scene objects found by path.
 * The private helpers wrap repeated input sequences and expect the named item to be in the clump.
 * Most tests end by asserting that GameRun.Errors stayed empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FMODUnity;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using TMPro;
using UnityEngine;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// The overworld, playing a level through its stages to completion, a failed stage's restart
    /// and undo, from the start.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// Text of the overworld label, which names the selected node, e.g. "The Garden 1-1";
        /// GameObject.Find skips inactive objects, so this throws a NullReferenceException while
        /// the overworld is hidden.
        /// </summary>
        private static string OverworldLabel => GameObject.Find("Overworld/Label").GetComponent<TMP_Text>().text;

        /// <summary>
        /// Text of the progress meter's first TMP_Text child: a percentage while a stage fills,
        /// then "Continue", "Next" or "Restart" as the tests below expect.
        /// </summary>
        private static string MeterLabel => Main.ProgressMeter.GetComponentInChildren<TMP_Text>().text;

        /// <summary>
        /// Finds an overworld node by its level id under Overworld/Graph, e.g. Node("1-2"), so a
        /// test can read its Completion or Selected state.
        /// </summary>
        private static OverworldNode Node(string id) => GameObject.Find("Overworld/Graph/" + id).GetComponent<OverworldNode>();

        /// <summary>
        /// Holds a scroll value for one frame, then sets it back to zero so later frames read no
        /// scroll, then waits two seconds; Scroll(-1) takes ZoomLevelControl to 1 and Scroll(1)
        /// back to 0 in the first test.
        /// </summary>
        private static void Scroll(int direction) =>
            GameRun.Run($"value <Mouse>/scroll 0 {direction}", "frames 1", "value <Mouse>/scroll 0 0", "wait 2");

        /// <summary>
        /// Grabs the item from the clump and throws it onto the world point (aimed 7% of the
        /// screen below it, as a held seed aims above the pointer).
        /// </summary>
        private static void ThrowAt(string item, Vector3 target)
        {
            // WorldToScreenPoint gives pixel coordinates with y growing upward, so subtracting 7%
            // of Screen.height moves the pointer down; on a 1080-pixel screen that is 75.6 pixels
            // below the target.
            var screen = Main.MainCamera.WorldToScreenPoint(target);
            GameRun.Run($"click UICamera/UISpace/Clump/{item}", $"pointer {screen.x} {screen.y - Screen.height * 0.07f}",
                "wait 0.5", "tap Game/GrabUse");
        }

        /// <summary>
        /// Grabs a Cube from the clump, aims it at screen point (960, 540), uses it and releases
        /// the hand, with short waits between steps; the result is the block the game now offers
        /// for undo.
        /// </summary>
        private static Block PlaceCube()
        {
            GameRun.Run("click UICamera/UISpace/Clump/Cube", "pointer 960 540", "wait 1", "tap Game/GrabUse", "wait 0.5",
                "tap Game/ReleaseItem", "wait 0.5");
            return Main.Game.UndoableBlock;
        }

        [Fact]
        public void TheOverworldOpensAtTheLastPlayedLevelSelectsAndStartsUnlockedLevelsOnly()
        {
            GameRun.Start();
            // The three-second wait covers the switch from the main menu into GameState.Overworld.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/LevelSelect", "wait 3");
            Assert.Equal(GameState.Overworld, Main.Game.State);
            // On a fresh start only 1-1 is unlocked and it is the last played level, so the label
            // names it.
            Assert.Equal("The Garden 1-1", OverworldLabel);

            // 1-2 is locked: navigating toward it keeps 1-1.
            GameRun.Run("tap <Keyboard>/rightArrow", "wait 1");
            Assert.Equal(LevelCompletion.Locked, Node("1-2").Completion);
            Assert.Equal("The Garden 1-1", OverworldLabel);
            // GoToLevel starts whichever node is selected, which is still 1-1.
            GameRun.Run("tap Overworld/GoToLevel", "wait 3");
            Assert.Equal("1-1", Main.Game.CurrentLevel.LevelId);

            // Completing 1-1 (debug skip) opens 1-2, where the overworld now opens.
            GameRun.Run("tap UI/Debug", "gui GameControlsPanel", "gui Skip", "tap UI/Debug", "wait 3");
            // Continue closes the notification that the skip opened. The label then reads 1-2
            // because the overworld opens at the last played level, which the skip moved to 1-2.
            GameRun.Run("click UI/UnlockedProps/Continue", "tap UI/Menu", "wait 1", "click UI/MainMenu/LevelSelect", "wait 3");
            Assert.Equal("The Garden 1-2", OverworldLabel);
            // 1-1 is now completed, so the left arrow can move the selection onto it; clicking a
            // node selects it directly.
            GameRun.Run("tap <Keyboard>/leftArrow", "wait 1");
            Assert.Equal("The Garden 1-1", OverworldLabel);
            GameRun.Run("click Overworld/Graph/1-2", "wait 1");
            Assert.Equal("The Garden 1-2", OverworldLabel);

            Scroll(-1);
            Assert.Equal(1f, Main.Overworld.ZoomLevelControl);
            Scroll(1);
            Assert.Equal(0f, Main.Overworld.ZoomLevelControl);
            // The Play label stands beside the selected node, and is hidden once the overworld closes.
            var play = GameObject.Find("Overworld/PlayButton");
            // The two-second wait lets the Play button settle beside the selected node before its
            // world position is turned into the screen point that gets pressed.
            GameRun.Run("wait 2");
            var screen = Main.MainCamera.WorldToScreenPoint(play.transform.position);
            // A raw press and release at that point starts the selected level 1-2; the Play object
            // is then inactive.
            GameRun.Run($"down {screen.x} {screen.y}", $"up {screen.x} {screen.y}", "wait 3");
            Assert.Equal(GameState.Playing, Main.Game.State);
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);
            Assert.False(play.activeSelf);

            // The overworld opened again before the way into a level has finished stays open.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/LevelSelect", "wait 3", "tap Overworld/GoToLevel",
                "wait 0.3", "tap UI/Menu", "wait 0.3", "click UI/MainMenu/LevelSelect", "wait 3");
            // GoToLevel is followed 0.3 seconds later by the menu and level select, while the
            // level is still being entered; the overworld must remain active with 1-2 selected,
            // not 1-1.
            Assert.True(Main.Overworld.gameObject.activeSelf);
            Assert.True(Node("1-2").Selected);
            Assert.False(Node("1-1").Selected);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void GrowingPlantsFillsEachStageAndTheLastOneCompletesTheLevelAndOpensTheNext()
        {
            GameRun.Start();
            // Advancing before the stage is full is refused.
            GameRun.Run("tap Game/AdvanceToNext", "wait 1");
            // Refused means nothing changed: still stage 0, and WinState stays None.
            Assert.Equal(0, Main.Game.CurrentLevel.StageIndex);
            Assert.Equal(LevelWinState.None, Main.Game.WinState);

            // Sprout thrown at the island's soil. Half a second later the meter shows a partial
            // value between 1% and 99%, which the pattern matches as one or two digits with no
            // leading zero.
            ThrowAt("Sprout", new Vector3(0, 0.6f, 2));
            GameRun.Run("wait 0.5");
            Assert.Matches(@"^[1-9]\d?%$", MeterLabel);
            // After three more seconds the plant has filled the stage, so WinState is CanAdvance
            // and the meter offers Continue.
            GameRun.Run("wait 3");
            Assert.Equal(LevelWinState.CanAdvance, Main.Game.WinState);
            Assert.Equal("Continue", MeterLabel);

            // The second stage counts the first plant (6 of 8 branches) and the terrace's.
            GameRun.Run("click UICamera/UISpace/ProgressMeter", "wait 4");
            Assert.Equal(1, Main.Game.CurrentLevel.StageIndex);
            // 6 of the 8 branches counted gives 6 / 8 = 75%.
            Assert.Equal("75%", MeterLabel);
            // Vine thrown at the terrace point; on the last stage a full meter reads Next, not
            // Continue.
            ThrowAt("Vine", new Vector3(0, 2.6f, -6));
            GameRun.Run("wait 4");
            Assert.Equal("Next", MeterLabel);

            // Advancing from the full last stage completes the level. The progress file is read as
            // raw text, so each check matches an exact JSON fragment, with the sandbox item id as
            // written.
            GameRun.Run("tap Game/AdvanceToNext", "wait 2");
            var progress = File.ReadAllText(GameRun.DataFile("game_v2"));
            Assert.Contains("\"completed_levels\":[\"1-1\"]", progress);
            Assert.Contains("\"unlocked_levels\":[\"1-2\"]", progress);
            Assert.Contains("\"unlocked_sandbox_items\":[101]", progress);
            // Completion also writes an autosave archive, moves on to 1-2 and shows the
            // unlocked-props notification.
            Assert.True(File.Exists(GameRun.DataFile("Save/autosave.zip")));
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);
            Assert.True(Main.UI.UnlockedPropsNotificationWindow.Window.Visible);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void TheLampLightsOnceTheProgressReachesItsRequiredProgressAndIsOffAgainAfterRestart()
        {
            // The Light is looked up on every call, so each assert sees its current enabled state.
            static bool LampOn() => GameObject.Find("Chapter1/Level 1-1/Island/Lamp").GetComponent<Light>().enabled;

            GameRun.Start();
            Assert.False(LampOn());
            ThrowAt("Sprout", new Vector3(0, 0.6f, 2));
            GameRun.Run("wait 4");
            // The first plant carries progress to 0.5 or more, enough to light the lamp.
            Assert.True(Main.Game.LevelProgress >= 0.5f);
            Assert.True(LampOn());

            // Restart resets LevelProgress to exactly 0, and the lamp turns off again.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Restart", "wait 3");
            Assert.Equal(0f, Main.Game.LevelProgress);
            Assert.False(LampOn());
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void AStageLeftWithoutItemsFailsAndItsRestartBringsItBackToItsStart()
        {
            GameRun.Start();
            // A placed cube gives the stage a player block, so the restart check further down has
            // one to undo.
            Assert.NotNull(PlaceCube());
            GameRun.Run("tap UI/Debug", "gui GameControlsPanel");
            // Clear Clump is pressed three times, with a second's wait after each press.
            for (var i = 0; i < 3; i++)
            {
                GameRun.Run("gui Clear Clump", "wait 1");
            }

            // Closing the debug tools and waiting four seconds with the crate still sealed must
            // not fail the stage.
            GameRun.Run("tap UI/Debug", "wait 4");
            // Not while the seed crate is sealed.
            Assert.Equal(LevelWinState.None, Main.Game.WinState);
            const string crate = "Chapter1/Level 1-1/Island/SeedCrate";
            // The crate is opened and its Sprout taken, its card is closed, and the clump is
            // cleared once more. After five seconds with nothing left to use, the stage fails and
            // the meter offers Restart.
            GameRun.Run($"click {crate}", "wait 1", $"click {crate}/Sprout(Clone)", "wait 2", "click UI/Cards", "tap UI/Debug",
                "gui Clear Clump", "tap UI/Debug", "wait 5");
            Assert.Equal(LevelWinState.Failed, Main.Game.WinState);
            Assert.Equal("Restart", MeterLabel);

            // AdvanceToNext on a failed stage restarts it: WinState returns to None, the stage to
            // 0, and the clump to its starting items in order.
            GameRun.Run("tap Game/AdvanceToNext", "wait 3");
            Assert.Equal(LevelWinState.None, Main.Game.WinState);
            Assert.Equal(0, Main.Game.CurrentLevel.StageIndex);
            Assert.Equal(new[] { "Sprout", "Cube", "Cube" }, Main.Clump.Items.Select(i => i.name));
            // No Block in the scene may still count as placed after the restart.
            Assert.DoesNotContain(Object.FindObjectsOfType<Block>(), b => b.IsPlaced);
            Assert.Empty(GameRun.Errors);
        }

        /// <summary>
        /// A restart drops the player's blocks from the level's updates; a level left, or a
        /// preview hidden at once, while its stage rises stops the rise and animates the hiding.
        /// </summary>
        [Fact]
        public void ARestartDropsThePlayersBlocksAndALevelLeftMidRiseHidesCleanly()
        {
            GameRun.Start();
            // The island's LevelContainer holds the player's blocks; the checks below read its
            // lists directly.
            var island = GameObject.Find("Chapter1/Level 1-1/Island").GetComponent<LevelContainer>();
            PlaceCube();
            // The second batch brings a planter.
            GameRun.Run("tap UI/Debug", "gui GameControlsPanel", "gui Clear Clump", "tap UI/Debug", "wait 1",
                "click UICamera/UISpace/Clump/Planter", "pointer 700 540", "wait 1", "tap Game/GrabUse", "wait 0.5",
                "tap Game/ReleaseItem", "wait 0.5");
            // The placed planter counts as an interactive player block.
            Assert.Contains(island.PlayerBlocks, b => b.IsInteractive);
            // Reflection returns the private list object itself, so the assert after the restart
            // sees whether the container emptied that same list; a list replaced by a new one
            // would still hold the planter here.
            var interactive = (List<Block>)typeof(LevelContainer)
                .GetField("_interactiveBlocks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(island);
            // Only 0.2 seconds after the restart, so the list must be empty while the level is
            // still rising.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Restart", "wait 0.2");
            Assert.Empty(interactive);

            // Completing 1-1 (debug skip) while it rises: it hides, animated.
            var level = GameObject.Find("Chapter1/Level 1-1").GetComponent<Level>();
            // Skip with no wait lands while 1-1 is rising; InAnimation shows the hiding animation
            // running, and three seconds later it has ended.
            GameRun.Run("tap UI/Debug", "gui Skip", "tap UI/Debug");
            Assert.True(level.InAnimation);
            GameRun.Run("wait 3");
            Assert.False(level.InAnimation);

            // The overworld opens at 1-2 and raises 1-1 beside it; the sandbox is entered while
            // it rises.
            GameRun.Run("click UI/UnlockedProps/Continue", "tap UI/Menu", "wait 1", "click UI/MainMenu/LevelSelect", "wait 1.6",
                "tap UI/Menu", "wait 0.4");
            // 1.6 seconds into the overworld plus 0.4 seconds after the menu opens, 1-1 is still
            // rising.
            Assert.True(level.InAnimation);
            GameRun.Run("click UI/MainMenu/Sandbox", "wait 1");
            // Entering the sandbox mid-rise must leave no log line starting with "DOTween".
            Assert.DoesNotContain(GameRun.Log, l => l.StartsWith("DOTween"));
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void AChapterPlaysItsStartSoundWhenEnteredAndAStageWithoutLightingLogsAnError()
        {
            // OneShots is a static collection, so it is cleared before start; otherwise sounds
            // from earlier tests would break the single-event count.
            RuntimeManager.OneShots.Clear();
            GameRun.Start();
            // The current stage loses its lighting before the restart, which must log the level id
            // and stage index in an error.
            Main.Game.CurrentLevel.Stage.LightingBase = null;
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Restart", "wait 3");
            // Across both the start and the restart, exactly one ChapterStart event is recorded.
            Assert.Single(RuntimeManager.OneShots, "event:/Levels/ChapterStart");
            Assert.Contains("Level 1-1 stage 0 has no lighting", GameRun.Errors);
        }

        [Fact]
        public void UndoReturnsTheLastPlacedBlockToTheClumpByActionAndInTheSandboxByTheHudButton()
        {
            GameRun.Start();
            // Undo with nothing placed leaves the clump at its three starting items.
            GameRun.Run("tap Game/Undo", "wait 0.5");
            Assert.Equal(3, Main.Clump.Count);

            // Placing takes the cube from the clump, leaving 2.
            var cube = PlaceCube();
            Assert.True(cube.IsPlaced);
            Assert.Equal(2, Main.Clump.Count);
            // Undo puts the cube back in the clump as an unplaced block with a Rigidbody, and
            // leaves nothing to undo.
            GameRun.Run("tap Game/Undo", "wait 1");
            Assert.False(cube.IsPlaced);
            Assert.Contains(Main.Clump.Items, i => i == cube);
            Assert.NotNull(cube.Rigidbody);
            Assert.Null(Main.Game.UndoableBlock);

            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4");
            // The sandbox clump size is recorded before placing, since the undo must bring it back
            // to this value.
            var count = Main.Clump.Count;
            cube = PlaceCube();
            // Find skips inactive objects, so null means the HUD Undo button is hidden until a
            // placed block is clicked.
            Assert.Null(GameObject.Find("UI/HUD/Undo"));
            // The placed block is clicked by its own name under the sandbox island, which shows
            // the Undo button; the button returns the block and restores the recorded clump count.
            GameRun.Run($"click Sandbox/Level/Island/{cube.name}", "wait 1", "click UI/HUD/Undo", "wait 1");
            Assert.False(cube.IsPlaced);
            Assert.Equal(count, Main.Clump.Count);
            Assert.Empty(GameRun.Errors);
        }
    }
}

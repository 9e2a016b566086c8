/*
 * Drives the game through the host's input lines and checks the sandbox catalog and the
 * unlocked-props notice against scene objects, the save file game_v2 and the logged errors. Each
 * test boots a fresh game with GameRun.Start, sends tap, click and wait lines through GameRun.Run,
 * and asserts on Main's UI, game state and held item between batches. The waits let animations and
 * scene loads finish before the next assertion, so the order of lines within each Run call is part
 * of what is tested.
 */
using System.IO;
using System.Linq;
using PlantsGame.Achievements;
using PlantsGame.UI;
using PlantsGame.UIObjects;
using TMPro;
using UnityEngine;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// The sandbox catalog and the unlocked-props window, played from the start of level 1-1.
    /// </summary>
    public class CatalogTests
    {
        /// <summary>
        /// Path prefix of the buttons in the catalog's first cloned set, which holds the Blocks
        /// category; each button name is appended to it.
        /// </summary>
        private const string BlockButtons = "UI/Catalog/Panel/Scroll/Viewport/Content/SetPrototype(Clone)/Buttons/";

        [Fact]
        public void SandboxCatalogSpawnsUnlockedPropsAndDropsTheirNewMark()
        {
            GameRun.Start();
            GameRun.Run("tap UI/ToggleCatalog", "wait 1");
            // Inside level 1-1 the catalog toggle leaves the catalog closed; it is opened below
            // through the sandbox button.
            Assert.False(Main.UI.Catalog.Visible);

            // Skipping level 1-1 unlocks the planter; the menu comes back once the notice is closed.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "click UI/Settings/SkipLevel", "wait 3",
                "click UI/UnlockedProps/Continue", "wait 1", "click UI/MainMenu/Sandbox", "wait 4",
                "click UICamera/UISpace/SandboxCatalogButton", "wait 1");
            Assert.True(Main.UI.Catalog.Visible);
            // The opened-catalog stat reads one after this single opening.
            Assert.Equal(1f, Stats.Get(Stat.OpenedCatalog));
            Assert.Equal("Blocks", GameObject.Find("UI/Catalog/LeftCategories/Button Blocks").GetComponentInChildren<TMP_Text>().text);
            var planter = GameObject.Find(BlockButtons + "Spawn Planter Button").GetComponent<PropButton>();
            // The planter, unlocked by the skip, still carries its new mark, and the save file
            // lists its id 101 as a new sandbox item.
            Assert.True(planter.IsNew);
            // The plank stays hidden because only level 1-2 unlocks it.
            Assert.True(GameObject.Find(BlockButtons + "Spawn Plank Button").GetComponent<PropButton>().Hidden);
            Assert.Contains("\"new_sandbox_items\":[101]", File.ReadAllText(GameRun.DataFile("game_v2")));

            // Spawning a prop closes the catalog and puts the prop both in the hand and in the
            // clump; it also clears the new mark on the button and in game_v2.
            GameRun.Run($"click {BlockButtons}Spawn Planter Button", "wait 1");
            Assert.False(Main.UI.Catalog.Visible);
            var held = (ClumpItem)Main.InputHandler.ActiveItem;
            Assert.Equal(101u, held.DatabaseId);
            Assert.Contains(Main.Clump.Items, i => i == held);
            Assert.False(planter.IsNew);
            Assert.Contains("\"new_sandbox_items\":[]", File.ReadAllText(GameRun.DataFile("game_v2")));

            // The dice spawns one of the unlocked props.
            GameRun.Run("tap Game/ReleaseItem", "tap UI/ToggleCatalog", "wait 1",
                "click UI/Catalog/LeftCategories/Button Random", "wait 0.5", "click PropButton(Clone)", "wait 1");
            // With only ids 100 and 101 available at this point, the random category's button has
            // to spawn one of them.
            Assert.Contains(((ClumpItem)Main.InputHandler.ActiveItem).DatabaseId, new[] { 100u, 101u });

            // Opening with the gamepad action and closing with the exit action are checked
            // separately from the mouse path.
            GameRun.Run("tap UI/OpenCatalogGamepad", "wait 1");
            Assert.True(Main.UI.Catalog.Visible);
            GameRun.Run("tap UI/ExitCatalog", "wait 1");
            Assert.False(Main.UI.Catalog.Visible);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void UnlockedPropsWindowShowsTheUnlockedPropsAndGoesOnOrToTheSandbox()
        {
            GameRun.Start();
            // Level 1-1: a sprout fills the first stage, a vine the second; completing it unlocks the planter.
            GameRun.Run("tap Game/GrabNextFromClump", "pointer 960 540", "tap Game/GrabUse", "wait 5", "tap Game/AdvanceToNext", "wait 4",
                "tap Game/GrabNextFromClump", "pointer 960 450", "wait 0.5", "tap Game/GrabUse", "wait 4", "tap Game/AdvanceToNext", "wait 2");
            // Level 1-2 has already loaded while the notice shows, and the notice lists exactly
            // one prop, the planter (101).
            var window = Main.UI.UnlockedPropsNotificationWindow;
            Assert.True(window.Window.Visible);
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);
            Assert.Equal(101u, window.PropButtonsParent.GetComponentsInChildren<PropButton>().Single().Item.DatabaseId);

            GameRun.Run("click UI/UnlockedProps/Continue", "wait 1");
            Assert.False(window.Window.Visible);
            // Continue resumes play in the next level instead of leaving for the sandbox.
            Assert.Equal(GameState.Playing, Main.Game.State);

            // Level 1-2 unlocks the plank.
            GameRun.Run("tap Game/GrabNextFromClump", "pointer 960 540", "tap Game/GrabUse", "wait 5", "tap Game/AdvanceToNext", "wait 2");
            Assert.True(window.Window.Visible);
            Assert.Equal(102u, window.PropButtonsParent.GetComponentsInChildren<PropButton>().Single().Item.DatabaseId);
            GameRun.Run("click UI/UnlockedProps/GoToSandbox", "wait 4");
            Assert.False(window.Window.Visible);
            Assert.Equal(GameState.Sandbox, Main.Game.State);
            Assert.Empty(GameRun.Errors);
        }

        /// <summary>
        /// Button texts are plain scene texts; the set labels show the category names from the string table.
        /// </summary>
        [Fact]
        public void WindowButtonsShowTheirTextsAndSetLabelsTheLocalizedCategoryNames()
        {
            static string Text(string path) => GameObject.Find(path).GetComponent<TMP_Text>().text;
            GameRun.Start();
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1");
            Assert.Equal("General", Text("UI/Settings/Tabs/General/Label"));
            Assert.Equal("Skip level", Text("UI/Settings/SkipLevel/Label"));

            // The language is moved one step on, and the level is skipped without leaving the
            // settings. The scene button texts below stay in English, while the set label switches
            // to the string table's German category name.
            GameRun.Run("click UI/Settings/General/Language/Next", "click UI/Settings/SkipLevel", "wait 3");
            Assert.Equal("Go to sandbox", Text("UI/UnlockedProps/GoToSandbox/Label"));
            GameRun.Run("click UI/UnlockedProps/GoToSandbox", "wait 4", "click UICamera/UISpace/SandboxCatalogButton", "wait 1");
            Assert.Equal("Close", Text("UI/Catalog/Close/Label"));
            Assert.Equal("Blöcke", Text("UI/Catalog/Panel/Scroll/Viewport/Content/SetPrototype(Clone)/Label"));
            Assert.Empty(GameRun.Errors);
        }
    }
}

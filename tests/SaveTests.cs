/*
 * Exercises saved games both through the save/load window and through SavedGames directly:
 * creating, overwriting, renaming, deleting and loading zip saves in the data folder's Save
 * directory. The helpers open the window, list its slot buttons and act on one slot through the
 * confirm dialog. Other helpers write zip files by hand, so tests can place old-format, foreign or
 * damaged files. Snapshot renders the state a save should restore as one string, so a
 * save-then-load round trip is checked by comparing two snapshots.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PlantsGame.Levels;
using PlantsGame.Saving;
using PlantsGame.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// Saved games through the main menu's save/load window (job 7).
    /// </summary>
    public class SaveTests
    {
        /// <summary>
        /// Opens the window from the main menu; the steps after it assume the window is visible.
        /// </summary>
        private static void OpenSaveLoad() => GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/SaveLoad", "wait 1");

        /// <summary>
        /// The window's slots after the new-save slot, newest first.
        /// </summary>
        private static SavedGameButton[] Slots() =>
            GameObject.Find("UI/SaveLoad/SavedGames").GetComponentsInChildren<SavedGameButton>().Skip(1).ToArray();

        /// <summary>
        /// The slot's first text, such as "Just now" or a save's name.
        /// </summary>
        private static string Label(SavedGameButton slot) => slot.GetComponentInChildren<TMP_Text>().text;

        /// <summary>
        /// Clicks the slot (slots share one name, so not by path), types the name if given, then
        /// clicks the window's button and OK.
        /// </summary>
        private static void Act(SavedGameButton slot, string button, string name = null)
        {
            // HostClick sends the click to this exact slot object.
            EventSystem.HostClick(slot.gameObject);
            // Without a given name, the slot's display name is typed back, leaving the name
            // unchanged.
            GameRun.Run("wait 0.5", "type UI/SaveLoad/_nameInput " + (name ?? slot.SavedGame.DisplayName),
                "click UI/SaveLoad/" + button, "wait 0.5", "click UI/Confirm/OK", "wait 3");
        }

        /// <summary>
        /// Path inside the data folder's Save directory; an empty name gives the directory itself.
        /// </summary>
        private static string SaveFile(string name) => GameRun.DataFile(Path.Combine("Save", name));

        private static void WriteZip(string name, params (string entry, string text)[] entries)
        {
            // Creates the Save directory in case no save has been written yet.
            Directory.CreateDirectory(SaveFile(""));
            // In Create mode the entries are written in the order given.
            using var zip = ZipFile.Open(SaveFile(name), ZipArchiveMode.Create);
            foreach (var (entry, text) in entries)
            {
                // Disposing the writer closes each entry before the next is created, since Create
                // mode allows only one open entry at a time.
                using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
                writer.Write(text);
            }
        }

        /// <summary>
        /// The meta entry stores the time as .NET ticks, which the window shows as labels such as
        /// "3 hours ago".
        /// </summary>
        private static (string, string) Meta(DateTime time) => ("meta", "{\"time\":{\"ticks\":" + time.Ticks + "}}");

        [Fact]
        public void ANewSaveIsAVersion3ZipTheWindowListsAndOverwriteRewritesIt()
        {
            GameRun.Start();
            OpenSaveLoad();
            // The first slot button is the new-save slot, and clicking it writes a save at once.
            GameRun.Run("click UI/SaveLoad/SavedGames/SavedGameTemplate(Clone)", "wait 1");

            using (var zip = ZipFile.OpenRead(SaveFile("cloud-gardens.zip")))
            {
                // The entry order is part of the check: version, meta, data, data_bin, then the
                // thumbnail.
                Assert.Equal(new[] { "version", "meta", "data", "data_bin", "thumb.jpg" }, zip.Entries.Select(e => e.FullName));
                Assert.Equal("3", new StreamReader(zip.GetEntry("version").Open()).ReadToEnd().Trim());
                Assert.Contains("\"level_id\":\"1-1\"", new StreamReader(zip.GetEntry("data").Open()).ReadToEnd());
            }

            var slot = Assert.Single(Slots());
            Assert.Equal("Just now", Label(slot));
            // The thumbnail is 300 pixels wide and is the same texture the slot's image shows.
            Assert.Equal(300, slot.SavedGame.Thumbnail.width);
            Assert.Same(slot.SavedGame.Thumbnail, Assert.Single(slot.GetComponentsInChildren<UnityEngine.UI.RawImage>()).texture);
            var firstTime = slot.SavedGame.Timestamp;

            // Overwrite keeps one file: the log shows two saves to the same path, the folder holds
            // one file and the timestamp is later.
            Act(slot, "Overwrite");
            Assert.Equal(2, GameRun.Log.Count(l => l == "Saved to Save/cloud-gardens.zip"));
            Assert.Single(Directory.GetFiles(SaveFile("")));
            Assert.True(Assert.Single(Slots()).SavedGame.Timestamp > firstTime);
            // The window stays open after the overwrite.
            Assert.True(Main.UI.SaveLoadWindow.Visible);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void CompletedLevelsAutosaveAndTheOldestOfFiveIsOverwritten()
        {
            GameRun.Start();
            // Opens the debug controls panel so that each pass of the loop can press Skip.
            GameRun.Run("tap UI/Debug", "gui GameControlsPanel", "wait 0.1");
            // Six level completions; whenever play is back in the overworld, level 1-1 is picked
            // and played again.
            for (var i = 0; i < 6; i++)
            {
                if (Main.Game.State == GameState.Overworld)
                {
                    GameRun.Run("click Overworld/Graph/1-1", "wait 1", "click Overworld/PlayButton", "wait 4");
                }

                GameRun.Run("gui Skip", "wait 4");
                // An unlocked-props window can appear after a completion and must be dismissed
                // before continuing.
                if (Main.UI.UnlockedPropsNotificationWindow.Window.Visible)
                {
                    GameRun.Run("click UI/UnlockedProps/Continue", "wait 1");
                }
            }

            // Six saves are logged, the last to autosave.zip, yet only five autosave files exist,
            // so one file was written over.
            var saved = GameRun.Log.Where(l => l.StartsWith("Saved to ")).ToList();
            Assert.Equal(6, saved.Count);
            Assert.Equal("Saved to Save/autosave.zip", saved.Last());
            Assert.Equal(5, Directory.GetFiles(SaveFile(""), "autosave*.zip").Length);

            OpenSaveLoad();
            Assert.Equal(5, Slots().Length);
            Assert.All(Slots(), s => Assert.True(s.SavedGame.IsAutoSave));
            // Slots list newest first, so the last autosave written heads the list.
            Assert.Equal("autosave.zip", Slots()[0].SavedGame.FileName);
            Assert.Empty(GameRun.Errors);
        }

        /// <summary>
        /// Renders a branch tree as TemplateId(children), with "-" for a null branch and "()" for
        /// no children. For example, root 1 with one leaf 2 gives 1(2()).
        /// </summary>
        private static string Tree(IBranchData branch) =>
            branch == null ? "-" : branch.TemplateId + "(" + string.Join(",", (branch.Children ?? Array.Empty<IBranchData>()).Select(Tree)) + ")";

        /// <summary>
        /// What a saved game holds, as it is in play.
        /// </summary>
        private static string Snapshot()
        {
            var level = Main.Game.CurrentLevel;
            // The cast assumes the lighting in use is a custom preset and throws otherwise.
            var lighting = (ILightingPresetCustomData)Main.LightingSystem.Current;
            var text = $"{level.LevelId} stage {level.StageIndex} clump {string.Join(",", Main.Clump.Items.Select(i => i.name))} " +
                       $"incubator {Main.Incubator.TotalEnergy} sun {(Color32)lighting.SunLightColorFilter} " +
                       $"viewpoint {Main.PhotoMode.Viewpoints.First().Position}";
            // For each container, lists its player blocks with their local positions, then its
            // plants with position, energy and branch tree; a null plant list counts as empty.
            foreach (var container in level.GetComponentsInChildren<LevelContainer>())
            {
                text += $"\n{container.ContainerId}: " + string.Join(" ", container.PlayerBlocks.Select(b => b.name + b.transform.localPosition)) +
                        string.Join(" ", (container.Plants ?? Array.Empty<Plants.Plant>()).Select(p => $" {p.name}{p.transform.localPosition} {p.Energy} {Tree(p.BranchesAsTree())}"));
            }

            return text;
        }

        [Fact]
        public void AGameSavedAndLoadedAgainHasTheSameLevelStageBlocksPlantsClumpIncubatorLightingAndViewpoints()
        {
            GameRun.Start();
            // A sprout grows the first stage full; the second gets a vine and a plank on the terrace.
            GameRun.Run("click UICamera/UISpace/Clump/Sprout", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 6",
                "click UICamera/UISpace/ProgressMeter", "wait 3");
            // Screen point of the terrace; the plank is placed 250 pixels to its left.
            var terrace = Main.MainCamera.WorldToScreenPoint(new Vector3(0, 2.6f, -6));
            GameRun.Run("click UICamera/UISpace/Clump/Vine", $"pointer {terrace.x} {terrace.y}", "wait 0.5", "tap Game/GrabUse", "wait 6",
                "click UICamera/UISpace/Clump/Plank", $"pointer {terrace.x - 250} {terrace.y}", "wait 1", "tap Game/GrabUse", "wait 2",
                "tap UI/Debug", "gui GameControlsPanel", "gui Charge Incub.", "tap UI/Debug",
                // Photo mode: a custom lighting preset and viewpoint A.
                "tap UI/TogglePhotoMode", "wait 1", "click UI/PhotoModeSettings/Lighting/Preset/Next", "click UI/PhotoModeSettings/Lighting/Preset/Next",
                "click UI/PhotoModeSettings/Lighting/Preset/Next", "wait 1", "press PhotoMode/SaveViewpoint", "tap PhotoMode/ViewpointA",
                "release PhotoMode/SaveViewpoint", "tap UI/TogglePhotoMode", "wait 1");
            // State captured before saving, compared with the state after loading.
            var saved = Snapshot();
            Assert.Contains("Vine", saved);
            Assert.Contains("Plank", saved);
            OpenSaveLoad();
            GameRun.Run("click UI/SaveLoad/SavedGames/SavedGameTemplate(Clone)", "wait 1");

            // The game starts again from the same folder, back at the first stage.
            GameRun.Start(GameRun.DataFolder);
            // Stage 0 shows the restart did not keep the progress, so the load has something to
            // restore.
            Assert.Equal(0, Main.Game.CurrentLevel.StageIndex);
            OpenSaveLoad();
            // Slots()[0] is the newest save, the one just written.
            Act(Slots()[0], "Load");

            // After loading, play resumes with every window closed.
            Assert.Equal(GameState.Playing, Main.Game.State);
            Assert.False(Main.UI.AnyWindowOpen);
            Assert.Equal(saved, Snapshot());
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void ASandboxSaveLoadsWithTheIncubatorChargeItWasSavedWith()
        {
            GameRun.Start();
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4");
            var charge = Main.Incubator.TotalEnergy;
            OpenSaveLoad();
            GameRun.Run("click UI/SaveLoad/SavedGames/SavedGameTemplate(Clone)", "wait 1");
            // Loading restores sandbox mode as well as the charge.
            Act(Slots()[0], "Load");

            Assert.Equal(GameState.Sandbox, Main.Game.State);
            Assert.Equal(charge, Main.Incubator.TotalEnergy);
        }

        [Fact]
        public void TheWindowListsSavesWrittenBySavedGamesRenamesToAUniqueNameAndDeletes()
        {
            GameRun.Start();
            // As the window does, the saved games are listed before saving.
            SavedGames.GetSavedGames();
            // A named save, then an unnamed one that lists first as "Just now".
            SavedGames.SaveNew("My Garden");
            SavedGames.SaveNew();
            OpenSaveLoad();
            Assert.Equal(new[] { "Just now", "My Garden" }, Slots().Select(Label));

            // Renaming to a name already taken appends "-1".
            Act(Slots()[0], "Rename", "My Garden");
            Assert.Equal(new[] { "My Garden-1", "My Garden" }, Slots().Select(Label));

            // Deleting "My Garden" removes its file, leaving My Garden-1.zip as the only file.
            Act(Slots()[1], "Delete");
            Assert.False(File.Exists(SaveFile("My Garden.zip")));
            Assert.Equal("My Garden-1", Assert.Single(Slots()).SavedGame.DisplayName);
            Assert.Equal(new[] { SaveFile("My Garden-1.zip") }, Directory.GetFiles(SaveFile("")));
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void AVersion2SaveInTheFolderStillLoads()
        {
            GameRun.Start();
            // The old format: JsonUtility data in the field layout of SavedGameData, no binary part.
            WriteZip("cloud-gardens-7.zip", ("version", "2\n"), Meta(DateTime.Now.AddHours(-3)), ("data",
                "{\"LevelId\":\"1-2\",\"LevelContainerStates\":[{\"Id\":\"island\",\"PlayerBlocks\":[{\"id\":100,\"pos\":{\"x\":1.0,\"y\":1.1,\"z\":0.0}," +
                "\"rot\":{\"x\":0.0,\"y\":0.0,\"z\":0.0,\"w\":1.0},\"var\":0,\"exp\":0}],\"Plants\":[],\"Resettables\":[]}],\"StageIndex\":0," +
                "\"BlocksOnPile\":[101],\"SeedsOnPile\":[531],\"IncubatorEnergy\":40.0,\"FreeItemDispenserState\":{\"SetIndex\":1,\"CurrentRepeat\":0}}"));
            OpenSaveLoad();
            var slot = Assert.Single(Slots());
            // A meta time three hours back gives the label "3 hours ago".
            Assert.Equal("3 hours ago", Label(slot));

            // The asserts check each field from the old data after load: the level id, the single
            // block's position, the clump items from the two piles and the incubator energy.
            Act(slot, "Load");
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);
            var block = Assert.Single(Main.Game.CurrentLevel.GetComponentInChildren<LevelContainer>().PlayerBlocks);
            Assert.Equal(("Cube", new Vector3(1f, 1.1f, 0f)), (block.name, block.transform.localPosition));
            Assert.Equal(new[] { "Planter", "Vine" }, Main.Clump.Items.Select(i => i.name));
            Assert.Equal(40, Main.Incubator.TotalEnergy);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void FilesThatAreNotSavesAreReportedAndADamagedSaveIsReportedOnLoad()
        {
            GameRun.Start();
            // Three bad files: a zip without a version entry, a file that is not a zip, and a
            // version-3 zip whose data JSON stops part way.
            WriteZip("photos.zip", ("readme.txt", "hello"));
            File.WriteAllText(SaveFile("broken.zip"), "not a zip");
            WriteZip("damaged.zip", ("version", "3\n"), Meta(DateTime.Now), ("data", "{\"level_data\":"));
            // Listing logs the first two as unreadable and leaves them out of the slots.
            OpenSaveLoad();
            Assert.Contains(GameRun.Log, l => l.StartsWith("Could not read saved game Save/broken.zip"));
            Assert.Contains(GameRun.Log, l => l.StartsWith("Could not read saved game Save/photos.zip: System.Exception: Version file missing"));

            // The damaged save still lists, since its version and meta read fine, and fails only
            // on Load.
            Act(Assert.Single(Slots()), "Load");
            Assert.Equal("This saved game could not be read.", GameObject.Find("UI/Confirm").GetComponentsInChildren<TMP_Text>()[1].text);
            GameRun.Run("click UI/Confirm/OK", "wait 1");
            // The failed load leaves play in level 1-1, and exactly one error is expected.
            Assert.Equal(GameState.Playing, Main.Game.State);
            Assert.Equal("1-1", Main.Game.CurrentLevel.LevelId);
            Assert.Single(GameRun.Errors);
        }
    }
}

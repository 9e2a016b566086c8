/*
 * Plays the game from the start through scripted input commands passed to GameRun.Run, then checks
 * the tutorial hint's text, its icon tags and its canvas group alpha after each player action.
 * StartSandbox and GrowVineOnPlanter are shared setup steps that leave the game in a known state
 * for the sandbox tests. PointAt turns world positions into pointer commands, and PathOf turns
 * transforms into the slash-separated paths that click commands take. Each test ends by asserting
 * that GameRun recorded no errors.
 */
using System.Linq;
using PlantsGame.Blocks;
using PlantsGame.Plants;
using TMPro;
using UnityEngine;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// The tutorial steps of level 1-2 and the sandbox, played from the start (level 1-1's are in
    /// MetaTests).
    /// </summary>
    public class TutorialTests
    {
        private const string Crate = "Chapter1/Level 1-1/Island/SeedCrate";

        /// <summary>
        /// The label is looked up by path on every read, so the text reflects the current step,
        /// including its rich-text sprite tags.
        /// </summary>
        private static string Hint => GameObject.Find("UI/Tutorial/Hint/Label").GetComponent<TMP_Text>().text;

        /// <summary>
        /// An alpha of 1 means the hint is fully shown and 0 means it is hidden.
        /// </summary>
        private static float HintAlpha => Main.Tutorial.GetComponent<CanvasGroup>().alpha;

        /// <summary>
        /// Both checks are substring matches, so the icon is matched by a fragment of its sprite
        /// tag; the alpha must be exactly 1, so a hint still fading in fails.
        /// </summary>
        private static void AssertHint(string text, string icon)
        {
            Assert.Contains(text, Hint);
            Assert.Contains(icon, Hint);
            Assert.Equal(1f, HintAlpha);
        }

        /// <summary>
        /// Recurses to the root and joins names on the way back; a transform C under B under root A
        /// gives "A/B/C".
        /// </summary>
        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>
        /// The offset is a fraction of the screen height taken off y, so a held seed that aims
        /// above the pointer lands on the point itself.
        /// </summary>
        private static string PointAt(Vector3 point, float above = 0f)
        {
            var screen = Main.MainCamera.WorldToScreenPoint(point);
            // On a 1080-pixel-high screen, above = 0.07 lowers the pointer by 75.6 pixels.
            return $"pointer {screen.x} {screen.y - above * Screen.height}";
        }

        /// <summary>
        /// Collects level 1-1's seed (the incubator incubates only unlocked seeds), goes to the
        /// sandbox.
        /// </summary>
        private static void StartSandbox() =>
            GameRun.Run($"click {Crate}", "wait 1", $"click {Crate}/Sprout(Clone)", "wait 2", "click UI/Cards", "wait 1",
                "tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4");

        /// <summary>
        /// A vine on a planter bears its three berries at once (a held seed aims 7% of the screen
        /// above the pointer).
        /// </summary>
        private static Plant GrowVineOnPlanter()
        {
            GameRun.Run("click UICamera/UISpace/Clump/Planter", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 1");
            // Single throws unless exactly one block is named Planter, so this fails loudly if
            // placement went wrong.
            var planter = Object.FindObjectsOfType<Block>().Single(b => b.name == "Planter");
            GameRun.Run("click UICamera/UISpace/Clump/Vine", PointAt(planter.GetPreferredPlantPosition(), 0.07f), "wait 0.5",
                "tap Game/GrabUse", "wait 4");
            // The vine must be the only plant in the sandbox, or Single throws.
            return Object.FindObjectsOfType<Plant>().Single();
        }

        [Fact]
        public void LevelTwosStepsRunInTurnAsThePlayerDoesWhatEachAsks()
        {
            GameRun.Start();
            // The debug panel's Skip finishes level 1-1 so the test starts on 1-2.
            GameRun.Run("tap UI/Debug", "gui GameControlsPanel", "gui Skip", "tap UI/Debug", "wait 3",
                "click UI/UnlockedProps/Continue", "wait 1");
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);
            AssertHint("Zoom the camera", "name=\"WheelMove\"");
            // The scroll is set back to zero so the wheel is not read as still moving on later
            // frames.
            GameRun.Run("value <Mouse>/scroll 0 -300", "value <Mouse>/scroll 0 0", "wait 1");
            Assert.Equal(0f, HintAlpha);

            GameRun.Run("click UICamera/UISpace/Clump/Cube", "wait 3");
            AssertHint("Turn the block", "name=\"WheelMove\"");
            GameRun.Run("value <Mouse>/scroll 0 120", "value <Mouse>/scroll 0 0", "wait 3");
            AssertHint("Put the block back", "name=\"RightClick\"");

            // Placing the block is not putting it back: the hint hides and comes back with the
            // next block held.
            GameRun.Run("pointer 960 540", "tap Game/GrabUse", "wait 0.5");
            Assert.Equal(0f, HintAlpha);
            GameRun.Run("click UICamera/UISpace/Clump/Cube", "wait 3");
            AssertHint("Put the block back", "name=\"RightClick\"");
            GameRun.Run("tap Game/ReleaseItem", "wait 2");
            AssertHint("Grow plants to fill the meter", "name=\"LeftClick\"");

            GameRun.Run("click UICamera/UISpace/Clump/Sprout", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 4");
            // One sprout fills the meter completely, which moves the tutorial to the photo mode
            // step.
            Assert.Equal(1f, Main.Game.LevelProgress);
            AssertHint("Open photo mode", "<sprite=\"Keyboard\" name=\"P\"");
            // The step completes only after photo mode is opened and closed again.
            GameRun.Run("tap UI/TogglePhotoMode", "wait 1", "tap UI/TogglePhotoMode", "wait 3");
            Assert.Equal(0f, HintAlpha);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void TheSandboxsStepsRunInTurnAsThePlayerDoesWhatEachAsks()
        {
            GameRun.Start();
            StartSandbox();
            AssertHint("Open the catalog", "<sprite=\"Keyboard\" name=\"B\"");
            GameRun.Run("click UICamera/UISpace/SandboxCatalogButton", "wait 1", "click UI/Catalog/Close", "wait 1");
            Assert.Equal(0f, HintAlpha);

            var vine = GrowVineOnPlanter();
            AssertHint("Harvest the fruit", "name=\"LeftClick\"");
            var berry = vine.GetComponentInChildren<EnergyFruit>();
            // The berry is clicked through its full scene path, built from its transform.
            GameRun.Run($"click {PathOf(berry.transform)}", "wait 1");
            Assert.Equal(0f, HintAlpha);

            // Rain grows the third berry again: with three the vacuum is shown, then its use.
            GameRun.Run("click UICamera/UISpace/Clump/RainOrb(Clone)", PointAt(vine.transform.position, 0.07f), "wait 0.5",
                "press Game/GrabUse", "wait 3", "release Game/GrabUse", "wait 1");
            AssertHint("Grab the vacuum", "<sprite=\"Keyboard\" name=\"4\"");
            GameRun.Run("tap Game/GrabVacuum", PointAt(vine.transform.position + Vector3.up), "wait 1");
            AssertHint("Hold to suck up the fruit", "name=\"LeftClick\"");
            // After the vacuum is used and put away, the vine must hold no fruit.
            GameRun.Run("press Game/GrabUse", "wait 0.5", "release Game/GrabUse", "tap Game/ReleaseItem", "wait 3");
            Assert.Equal(0, vine.NumFruits);

            AssertHint("Take a seed from the incubator", "<sprite=\"Keyboard\" name=\"1\"");
            GameRun.Run("tap Game/GrabSeedFromIncubator", "wait 1", "tap Game/ReleaseItem", "wait 3");
            AssertHint("Open the cards to switch the seed", "<sprite=\"Keyboard\" name=\"C\"");
            GameRun.Run("tap UI/ToggleCards", "wait 1", "tap UI/ToggleCards", "wait 3");
            Assert.Equal(0f, HintAlpha);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void ThePlayerWhoOpenedTheCatalogTwiceIsNotShownIt()
        {
            GameRun.Start();
            StartSandbox();
            // Opening the catalog twice, then restarting, checks that this progress survives a
            // restart and the catalog step is not shown again.
            GameRun.Run("click UICamera/UISpace/SandboxCatalogButton", "wait 1", "click UI/Catalog/Close", "wait 1",
                "click UICamera/UISpace/SandboxCatalogButton", "wait 1", "click UI/Catalog/Close", "wait 1",
                "tap UI/Menu", "wait 1", "click UI/MainMenu/Restart", "wait 4");
            Assert.Equal(0f, HintAlpha);

            // The next step's hint comes as soon as a fruit grows.
            GrowVineOnPlanter();
            AssertHint("Harvest the fruit", "name=\"LeftClick\"");
            Assert.Empty(GameRun.Errors);
        }
    }
}

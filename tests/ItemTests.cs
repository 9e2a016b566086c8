/*
 * Plays level 1-1 through host input lines to check seed collection, the seed cards, the
 * incubator's energy and the clump. The tests share the crate step list and the helpers at the
 * end. PointerClick turns a world position into screen-space down and up lines, and EffectAt looks
 * for a particle system placed exactly on a container. RipenBerries uses the debug panel to make
 * the vine bear fruit and returns the berries' scene paths for later click lines. Assertions read
 * Main's live objects, the save file and the sound list between batches of input.
 */
using System.IO;
using System.Linq;
using FMODUnity;
using PlantsGame.Blocks;
using PlantsGame.Plants;
using PlantsGame.UIObjects;
using UnityEngine;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// The incubator, the seed cards and the clump, played from the start of level 1-1.
    /// </summary>
    public class ItemTests
    {
        /// <summary>
        /// Scene path of level 1-1's crate; the sprout seed appears as its child once the crate is
        /// opened.
        /// </summary>
        private const string Crate = "Chapter1/Level 1-1/Island/SeedCrate";
        private const string CardButtons = "UI/Cards/Panel/Scroll/Viewport/Content/";

        /// <summary>
        /// Opens the crate and takes its seed, which unlocks the sprout.
        /// </summary>
        private static readonly string[] CollectCrateSeed = { $"click {Crate}", "wait 1", $"click {Crate}/Sprout(Clone)", "wait 2" };

        [Fact]
        public void SeedCardsRevealANewSeedAndChooseWhatTheIncubatorGrows()
        {
            GameRun.Start();
            GameRun.Run(CollectCrateSeed);

            Assert.True(Main.UI.Cards.Visible);
            // A newly collected seed opens the cards with its card already fully revealed, and its
            // id 366 is saved as unlocked.
            Assert.Equal(1f, GameObject.Find("UI/Cards/Panel/Reveal/Sprout").GetComponent<Card>().RevealProgress);
            Assert.Contains("\"unlocked_seeds\":[366]", File.ReadAllText(GameRun.DataFile("game_v2")));

            // With one card, dismissing the reveal closes the cards.
            GameRun.Run("click UI/Cards", "wait 1");
            Assert.False(Main.UI.Cards.Visible);
            GameRun.Run("click UICamera/UISpace/Incubator/CardButton", "wait 1");
            Assert.True(Main.UI.Cards.Visible);
            GameRun.Run("tap UI/ExitCards", "wait 1");
            Assert.False(Main.UI.Cards.Visible);

            // Choosing the sprout card closes the cards and sets the incubator to grow the sprout.
            GameRun.Run("tap UI/ToggleCards", "wait 1", $"click {CardButtons}Button Sprout", "wait 1");
            Assert.False(Main.UI.Cards.Visible);
            Assert.Equal(366u, Main.Incubator.Item.DatabaseId);
            Assert.Equal("Sprout", Main.Incubator.Card.name);

            GameRun.Run("tap UI/OpenCardsGamepad", "wait 1");
            Assert.True(Main.UI.Cards.Visible);
            GameRun.Run("tap UI/Cancel", "wait 1");
            Assert.False(Main.UI.Cards.Visible);

            // Locking the seeds pools the sprout's button; the sprout, taken again as the cards slide out, reuses it.
            GameRun.Run("tap UI/OpenCardsGamepad", "wait 1", "tap UI/Cancel", "tap UI/Debug", "frames 2", "gui GameControlsPanel",
                "frames 2", "gui Lock All Seeds", "gui GameControlsPanel", "gui PlantsPanel", "frames 2", "gui Sprout", "tap UI/Debug", "wait 3");
            // The debug panel locks every seed and then unlocks the sprout again while the cards
            // are closing. The cards therefore show once more, and the reveal card is found under
            // its old path.
            Assert.True(Main.UI.Cards.Visible);
            Assert.True(Main.UI.Cards.gameObject.activeSelf);
            Assert.NotNull(GameObject.Find("UI/Cards/Panel/Reveal/Sprout"));

            // Holding Reveal, a click on the card reveals it once.
            GameRun.Run("click UI/Cards", "wait 1", "tap UI/ToggleCards", "wait 1", "press <Gamepad>/buttonNorth");
            // Sounds from earlier steps are cleared, so the count below sees only what this click
            // and release play.
            RuntimeManager.OneShots.Clear();
            GameRun.Run($"click {CardButtons}Button Sprout", "release <Gamepad>/buttonNorth", "wait 2");
            // Exactly one fly-in sound plays, so the click made while Reveal is held reveals the
            // card once.
            Assert.Single(RuntimeManager.OneShots, Configs.Sound.CardFlyIn);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void HarvestedFruitChargesTheIncubatorWhoseSeedIsTakenOnlyWhenFull()
        {
            GameRun.Start();
            GameRun.Run(CollectCrateSeed);
            GameRun.Run("click UI/Cards", "wait 1",
                "tap Game/GrabNextFromClump", "pointer 960 540", "tap Game/GrabUse", "wait 5", "tap Game/AdvanceToNext", "wait 4",
                "tap Game/GrabNextFromClump", "pointer 960 450", "wait 0.5", "tap Game/GrabUse", "wait 4");

            // The sprout costs 60; each of the vine's berries gives 20.
            var berries = RipenBerries();
            // One berry gives 20 of the sprout's 60, so the incubator shows but is not ready.
            GameRun.Run($"click {berries[0]}", "wait 3");
            Assert.True(Main.Incubator.Visible);
            Assert.Equal(20, Main.Incubator.TotalEnergy);
            Assert.False(Main.Incubator.IsReady);
            // Grabbing the seed before the incubator is full leaves the hand empty.
            GameRun.Run("tap Game/GrabSeedFromIncubator", "click UICamera/UISpace/Incubator/SeedLocation/Sprout", "wait 0.5");
            Assert.Null(Main.InputHandler.ActiveItem);

            // Two more berries bring the charge to 60, which fills the sprout.
            GameRun.Run($"click {berries[1]}", $"click {berries[2]}", "wait 3");
            Assert.True(Main.Incubator.IsReady);

            // Switching to the vine (100) keeps the charge but is not full; back to the sprout it is.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "click UI/Settings/UnlockEverything", "wait 1",
                "click UI/Confirm/OK", "wait 1", "tap UI/ToggleCards", "wait 1", $"click {CardButtons}Button Vine", "wait 1");
            // After everything is unlocked and the vine is picked, the incubator keeps its 60, but
            // the vine needs 100, so it is not ready. Switching back to the sprout makes it ready
            // again without more fruit.
            Assert.Equal(531u, Main.Incubator.Item.DatabaseId);
            Assert.Equal(60, Main.Incubator.TotalEnergy);
            Assert.False(Main.Incubator.IsReady);
            GameRun.Run("tap UI/ToggleCards", "wait 1", $"click {CardButtons}Button Sprout", "wait 1");
            Assert.True(Main.Incubator.IsReady);

            GameRun.Run("click UICamera/UISpace/Incubator/SeedLocation/Sprout", "wait 0.5");
            Assert.Equal(366u, ((ClumpItem)Main.InputHandler.ActiveItem).DatabaseId);
            Assert.Equal(1, Main.Incubator.NumberOfSeedsTaken);
            // Taking the seed counts one seed taken and spends the whole charge, from 60 to 0.
            Assert.Equal(0, Main.Incubator.TotalEnergy);

            GameRun.Run("tap Game/ReleaseItem", "wait 0.5");
            berries = RipenBerries();
            // A fresh set of three berries charges 60 again, and this time the grab-seed input,
            // not a click, takes the second seed.
            GameRun.Run(berries.Select(b => $"click {b}").Append("wait 3").ToArray());
            GameRun.Run("tap Game/GrabSeedFromIncubator", "wait 0.5");
            Assert.Equal(366u, ((ClumpItem)Main.InputHandler.ActiveItem).DatabaseId);
            Assert.Equal(2, Main.Incubator.NumberOfSeedsTaken);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void ClumpGivesItsItemsAutoGrabsTheNextAndIsClearedOnlyInTheSandbox()
        {
            GameRun.Start();
            // Level 1-1 gives three batches; the first is in the clump.
            Assert.Equal(2f, Main.Clump.DisplayedBlips);
            GameRun.Run("tap Game/GrabNextFromClump", "wait 0.5");
            Assert.Equal("Sprout", Main.InputHandler.ActiveItem.name);

            // Releasing the sprout and clicking the clump's cube puts a block in hand at the
            // screen center.
            GameRun.Run("tap Game/ReleaseItem", "click UICamera/UISpace/Clump/Cube", "pointer 960 540", "wait 0.5");
            var first = (Block)Main.InputHandler.ActiveItem;
            // With auto-grab on, placing the block puts a different block straight into the hand.
            GameRun.Run("tap Game/GrabUse", "wait 1");
            Assert.True(first.IsPlaced);
            var second = Main.InputHandler.ActiveItem as Block;
            Assert.NotNull(second);
            Assert.NotSame(first, second);

            // Clicking the AutoGrabNextItem setting switches auto-grab off, so after the next
            // placement the hand stays empty.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1",
                "click UI/Settings/General/AutoGrabNextItem", "click UI/Settings/Back", "wait 1", "tap UI/Menu", "wait 1");
            GameRun.Run("click UICamera/UISpace/Clump/Cube", "pointer 800 600", "wait 0.5", "tap Game/GrabUse", "wait 1");
            Assert.True(second.IsPlaced);
            Assert.Null(Main.InputHandler.ActiveItem);

            var sprout = Main.Clump.Items.Single();
            // Holding x for 1.2 seconds inside a level leaves the clump and its last item
            // untouched.
            GameRun.Run("press <Keyboard>/x", "wait 1.2", "release <Keyboard>/x");
            Assert.Same(sprout, Main.Clump.Items.Single());

            // Throwing the last seed gives the next batch.
            GameRun.Run("tap Game/GrabNextFromClump", "pointer 960 540", "tap Game/GrabUse", "wait 3");
            // Throwing the sprout, the clump's last item, hands over the next batch, a sprout and
            // a planter.
            Assert.Equal(1f, Main.Clump.DisplayedBlips);
            Assert.Equal(new[] { "Sprout", "Planter" }, Main.Clump.Items.Select(i => i.name));

            // The sandbox gives its batch again once the clump is cleared.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4");
            sprout = Main.Clump.Items[0];
            // In the sandbox the same hold clears the clump and destroys the sprout, and the
            // sandbox batch of seven items is given again.
            GameRun.Run("press <Keyboard>/x", "wait 1.2", "release <Keyboard>/x", "wait 0.5");
            // Unity's overloaded equality reports a destroyed object as null, which a reference
            // check on the object would not see.
            Assert.True(sprout == null);
            Assert.Equal(7, Main.Clump.Count);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void APointerClickOpensTheCrateASecondCollectsItsSeedAndOneOpensTheCocoon()
        {
            GameRun.Start();
            var crate = GameObject.Find(Crate).GetComponent<SeedCrate>();
            // A point a quarter unit above the crate's position is clicked to open it; a second
            // click on the spawned sprout collects it.
            PointerClick(crate.transform.position + Vector3.up * 0.25f);
            Assert.Equal(SeedContainerState.Opened, crate.State);
            Assert.True(EffectAt(crate));
            PointerClick(GameObject.Find($"{Crate}/Sprout(Clone)").transform.position);
            Assert.Equal(SeedContainerState.Collected, crate.State);
            Assert.True(Main.UI.Cards.Visible);

            // Level 1-2's cocoon hands its seed over as it opens.
            GameRun.Run("click UI/Cards", "tap UI/Debug", "gui GameControlsPanel", "gui Skip", "tap UI/Debug", "wait 3",
                "click UI/UnlockedProps/Continue", "wait 1");
            var cocoon = GameObject.Find("Chapter1/Level 1-2/Island/SeedCocoon").GetComponent<SeedCocoon>();
            PointerClick(cocoon.transform.position);
            // A single click both opens the cocoon and collects its seed.
            Assert.Equal(SeedContainerState.Collected, cocoon.State);
            Assert.True(EffectAt(cocoon));
            Assert.Empty(GameRun.Errors);
        }

        private static void PointerClick(Vector3 world)
        {
            // The host's down and up lines take screen pixels, so the world point goes through the
            // main camera first.
            var screen = Main.MainCamera.WorldToScreenPoint(world);
            GameRun.Run($"down {screen.x} {screen.y}", $"up {screen.x} {screen.y}", "wait 1");
        }

        /// <summary>
        /// The opening's steam or particles play where the container is.
        /// </summary>
        private static bool EffectAt(Component container) =>
            Object.FindObjectsOfType<ParticleSystem>().Any(p => p.transform.position == container.transform.position);

        /// <summary>
        /// Gives the plants energy through the debug tools, so the vine bears its three berries.
        /// </summary>
        private static string[] RipenBerries()
        {
            // Opens the plants panel in the debug GUI, adds energy, closes the panel again, then
            // waits for the fruit to grow.
            GameRun.Run("tap UI/Debug", "frames 2", "gui PlantsPanel", "frames 2", "gui Add Energy to Plants", "frames 2",
                "gui PlantsPanel", "tap UI/Debug", "wait 2");
            // Scene paths are returned instead of references because the berries are clicked
            // through host lines.
            var berries = Object.FindObjectsOfType<EnergyFruit>().Select(f => PathOf(f.transform)).ToArray();
            // The vine bears three berries, which at 20 each fill the sprout's 60.
            Assert.Equal(3, berries.Length);
            return berries;
        }

        /// <summary>
        /// Builds the path from the root down; for example, a berry under Vine under Island gives
        /// Island/Vine/Berry.
        /// </summary>
        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }
}

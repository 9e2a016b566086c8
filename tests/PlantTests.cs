/*
 * Plays scripted scenes from a fresh start to check seeds, plant growth, fruit harvesting, the
 * vacuum and chainsaw tools, the rain orb, birds, growth blocked by blocks and the saving of
 * plants. Tests aim by converting world points to screen points with the main camera and passing
 * those as pointer steps. They then assert on scene objects found by type or by hierarchy path. A
 * destroyed object is detected with == null, which relies on Unity's overloaded equality for
 * destroyed objects. Most tests end by requiring GameRun.Errors to be empty.
 */
using System.Linq;
using PlantsGame.Achievements;
using PlantsGame.Blocks;
using PlantsGame.Plants;
using PlantsGame.Saving;
using PlantsGame.Throwables;
using UnityEngine;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// Seeds, plants, fruit, the tools, the rain orb and the birds, played from the start.
    /// </summary>
    public class PlantTests
    {
        /// <summary>
        /// Path of level 1-1's seed crate; once opened, its seed appears under it as the child
        /// Sprout(Clone).
        /// </summary>
        private const string Crate = "Chapter1/Level 1-1/Island/SeedCrate";

        /// <summary>
        /// Moves the pointer so a held throwable aims at the point (it aims 7% of the screen above
        /// the pointer).
        /// </summary>
        private static string AimAt(Vector3 point)
        {
            var screen = Main.MainCamera.WorldToScreenPoint(point);
            // Subtracts 7% of the screen height to cancel the aim offset. For example, on a
            // 1080-pixel screen a point at screen y 600 gives pointer y 600 - 75.6 = 524.4.
            return $"pointer {screen.x} {screen.y - 0.07f * Screen.height}";
        }

        /// <summary>
        /// Points straight at the world point, for tools and clicks that have no aim offset.
        /// </summary>
        private static string PointAt(Vector3 point)
        {
            var screen = Main.MainCamera.WorldToScreenPoint(point);
            return $"pointer {screen.x} {screen.y}";
        }

        /// <summary>
        /// Single throws unless exactly one reticle exists, so a held item showing none or several
        /// fails the test.
        /// </summary>
        private static SpinningReticle Reticle() => Object.FindObjectsOfType<SpinningReticle>().Single();

        /// <summary>
        /// Only active plants are found, so a plant counts once it is live in the scene.
        /// </summary>
        private static Plant[] Plants() => Object.FindObjectsOfType<Plant>();

        /// <summary>
        /// Builds the hierarchy path from the root down, so a child B of a root A gives "A/B";
        /// click steps take such paths.
        /// </summary>
        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>
        /// First throws when the plant has no branch with that name.
        /// </summary>
        private static BranchTemplate Branch(Plant plant, string name) =>
            plant.GetComponentsInChildren<BranchTemplate>().First(b => b.name == name);

        /// <summary>
        /// The branch the chainsaw meets with the pointer on the point: the stand-in tests collider
        /// bounds, so a leaf in front of the point may come first.
        /// </summary>
        private static BranchTemplate BranchUnder(Vector3 point)
        {
            var ray = Main.MainCamera.ScreenPointToRay(Main.MainCamera.WorldToScreenPoint(point));
            // Casts up to 200 units against the plant and block layers only; the assert fails the
            // test when nothing is hit.
            Assert.True(Physics.Raycast(ray, out var hit, 200f, LayerMasks.Plants | LayerMasks.Blocks));
            // The hit collider can sit on a child object, so the branch is looked up among its
            // parents.
            return hit.collider.GetComponentInParent<BranchTemplate>();
        }

        [Fact]
        public void AThrownSeedGrowsWhereTheReticleShowsAndOneThatMissesReturnsBelowTheClump()
        {
            GameRun.Start();
            // Zoomed out, the island's front side is in view: too steep to grow on.
            GameRun.Run("value <Mouse>/scroll 0 -1000", "value <Mouse>/scroll 0 0", "wait 2", "click UICamera/UISpace/Clump/Sprout");
            // Aims at a point on the island's front side, where the seed cannot grow.
            GameRun.Run(AimAt(new Vector3(0, 0, -5)), "wait 0.5");
            var seed = (Seed)Main.InputHandler.ActiveItem;
            // The reticle lands at the aimed z, to two decimal places.
            Assert.Equal(-5f, Reticle().TargetPosition.z, 2);
            // Two frames are enough for the seed to be thrown.
            GameRun.Run("tap Game/GrabUse", "frames 2");
            Assert.Equal(ThrowableState.Thrown, seed.State);
            GameRun.Run("wait 4");
            // A missed seed returns to the clump instead of being lost, and no plant grows.
            Assert.Equal(ThrowableState.InClump, seed.State);
            Assert.Contains(Main.Clump.Items, i => i == seed);
            Assert.Empty(Plants());

            // The second throw aims at a point on the island's top.
            GameRun.Run("click UICamera/UISpace/Clump/Sprout", AimAt(new Vector3(1, 0.6f, 1)), "wait 0.5");
            var target = Reticle().TargetPosition;
            GameRun.Run("tap Game/GrabUse", "wait 4");
            // The seed object is destroyed once it grows into a plant.
            Assert.True(seed == null);
            var plant = Assert.Single(Plants());
            Assert.Equal("Island", plant.transform.parent.name);
            // The plant stands within 0.3 units of the reticle's target.
            Assert.InRange(Vector3.Distance(target, plant.transform.position), 0f, 0.3f);
            // The sprout starts with the stage's 30 energy: its 5 branches cost 25.
            Assert.Equal(6, plant.BranchCount);
            Assert.Equal(5, plant.Energy);
            Assert.True(plant.FullyGrown);
            // The grown-plants stat counts this one plant from a fresh start.
            Assert.Equal(1f, Stats.Get(Stat.PlantsGrownTotal));
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void PokingASeedCrateOrCocoonOpensItAndItsSeedIsCollected()
        {
            GameRun.Start();
            var crate = GameObject.Find(Crate).GetComponent<SeedCrate>();
            GameRun.Run($"click {Crate}", "wait 1");
            // The first click opens the crate and disables its collider, so later clicks can reach
            // the seed inside.
            Assert.Equal(SeedContainerState.Opened, crate.State);
            Assert.False(crate.GetComponent<Collider>().enabled);
            // The seed spawns as a child of the crate and stays in the level until it is picked.
            var seed = GameObject.Find($"{Crate}/Sprout(Clone)").GetComponent<Seed>();
            Assert.Equal(ThrowableState.InLevel, seed.State);

            // Clicking the seed moves it into the clump and marks the crate collected.
            GameRun.Run($"click {Crate}/Sprout(Clone)", "wait 1");
            Assert.Equal(SeedContainerState.Collected, crate.State);
            Assert.Contains(Main.Clump.Items, i => i == seed);
            // Collecting also adds the seed's id to the unlocked seeds.
            Assert.Contains(366u, GlobalProgress.UnlockedSeeds);

            // Level 1-2's cocoon gives its seed at once.
            GameRun.Run("click UI/Cards", "wait 1", "tap UI/Debug", "gui GameControlsPanel", "gui Skip", "tap UI/Debug", "wait 3",
                "click UI/UnlockedProps/Continue", "wait 1");
            // Debug Skip finishes level 1-1, and continuing past the unlocked-props window leads
            // to level 1-2.
            const string cocoonPath = "Chapter1/Level 1-2/Island/SeedCocoon";
            var cocoon = GameObject.Find(cocoonPath).GetComponent<SeedCocoon>();
            seed = GameObject.Find($"{cocoonPath}/Vine(Clone)").GetComponent<Seed>();
            // One click takes the cocoon straight to Collected, without the Opened state the crate
            // went through.
            GameRun.Run($"click {cocoonPath}", "wait 1");
            Assert.Equal(SeedContainerState.Collected, cocoon.State);
            Assert.Contains(Main.Clump.Items, i => i == seed);
            Assert.Contains(531u, GlobalProgress.UnlockedSeeds);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void InTheSandboxASeedFromTheIncubatorThatMissesIsGone()
        {
            GameRun.Start();
            // The crate's seed is collected before entering the sandbox, and the asserts below
            // show the incubator is then ready with a seed.
            GameRun.Run($"click {Crate}", "wait 1", $"click {Crate}/Sprout(Clone)", "wait 2", "click UI/Cards", "wait 1",
                "tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4");
            Assert.True(Main.Incubator.IsReady);
            var seed = (Seed)Main.Incubator.Item;
            // Grabbing from the incubator makes its seed the held item, and zooming out brings the
            // aimed point into view.
            GameRun.Run("tap Game/GrabSeedFromIncubator", "value <Mouse>/scroll 0 -2000", "value <Mouse>/scroll 0 0", "wait 2");
            Assert.Same(seed, Main.InputHandler.ActiveItem);
            GameRun.Run(AimAt(new Vector3(0, 0, -8)), "wait 0.5");
            Assert.Equal(-8f, Reticle().TargetPosition.z, 2);
            // Unlike in a level, where the first test shows a missed seed returning to the clump,
            // here it is destroyed.
            GameRun.Run("tap Game/GrabUse", "wait 4");
            Assert.True(seed == null);
            Assert.Empty(Plants());
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void FruitIsHarvestedByClickAndWithTheVacuumAndItsEnergyGoesToTheIncubator()
        {
            GameRun.Start();
            // In the sandbox, a vine on a planter bears its three berries.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4",
                "click UICamera/UISpace/Clump/Planter", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 1");
            // The planter is found by name, and its preferred plant position is where the vine is
            // aimed.
            var planter = Object.FindObjectsOfType<Block>().Single(b => b.name == "Planter");
            GameRun.Run("click UICamera/UISpace/Clump/Vine", AimAt(planter.GetPreferredPlantPosition()), "wait 0.5",
                "tap Game/GrabUse", "wait 5");
            var plant = Assert.Single(Plants());
            // Once grown, the vine bears three fruit.
            Assert.Equal(3, plant.NumFruits);
            // Baseline charge, taken before any harvest.
            var energy = Main.Incubator.TotalEnergy;

            var berry = plant.GetComponentInChildren<EnergyFruit>();
            // Clicking a berry by its path harvests it, adding 20 energy to the incubator.
            GameRun.Run($"click {PathOf(berry.transform)}", "wait 3");
            Assert.True(berry == null);
            Assert.Equal(2, plant.NumFruits);
            Assert.Equal(energy + 20, Main.Incubator.TotalEnergy);

            // Holding the vacuum just above the plant for half a second takes the other two
            // berries, so the total gain is 3 × 20 = 60.
            GameRun.Run("tap Game/GrabVacuum", PointAt(plant.transform.position + Vector3.up), "wait 0.5",
                "press Game/GrabUse", "wait 0.5", "release Game/GrabUse", "wait 3");
            Assert.Equal(0, plant.NumFruits);
            Assert.Equal(energy + 60, Main.Incubator.TotalEnergy);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void TheChainsawCutsTheBranchItHitsWithEverythingAboveIt()
        {
            GameRun.Start();
            GameRun.Run("click UICamera/UISpace/Clump/Sprout", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 4");
            var plant = Assert.Single(Plants());
            // The aim point is the centre of the Tip collider's bounds.
            var point = Branch(plant, "Tip").GetComponent<Collider>().bounds.center;
            // The hit branch and every branch under it in the hierarchy are expected to be cut.
            var above = BranchUnder(point).GetComponentsInChildren<BranchTemplate>();
            // The branches that should survive; requiring some shows the cut is partial.
            var others = plant.GetComponentsInChildren<BranchTemplate>().Except(above).ToArray();
            Assert.NotEmpty(others);

            // Held for one frame: held on, the saw goes on to cut what it meets next.
            GameRun.Run("tap Game/GrabChainsaw", PointAt(point), "wait 0.5", "press Game/GrabUse", "release Game/GrabUse");
            // Cut branches are destroyed, so they compare equal to null.
            Assert.All(above, b => Assert.True(b == null));
            Assert.All(others, b => Assert.True(b != null));
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void RainFromTheOrbsCloudGivesEnergyToThePlantBelowUntilTheOrbIsEmpty()
        {
            GameRun.Start();
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4",
                "click UICamera/UISpace/Clump/Sprout", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 4");
            var plant = Assert.Single(Plants());

            // In the sandbox the chainsaw also empties the plant, which then grows no more.
            GameRun.Run("tap Game/GrabChainsaw", PointAt(Branch(plant, "Tip").GetComponent<Collider>().bounds.center),
                "wait 0.5", "press Game/GrabUse", "release Game/GrabUse", "tap Game/ReleaseItem", "wait 2");
            // ReleaseItem puts the saw down. The emptied plant has 0 energy and keeps between 1
            // and 5 of its branches.
            Assert.Equal(0, plant.Energy);
            Assert.InRange(plant.BranchCount, 1, 5);

            // Aiming the orb at the plant places its cloud above it.
            GameRun.Run("click UICamera/UISpace/Clump/RainOrb(Clone)", AimAt(plant.transform.position), "wait 0.5");
            var orb = (RainOrb)Main.InputHandler.ActiveItem;
            // While the press is held, the cloud shows first and rain starts within the next 0.3
            // seconds.
            GameRun.Run("press Game/GrabUse", "wait 0.5");
            var cloud = Object.FindObjectsOfType<RainCloud>().Single();
            Assert.True(cloud.ShowCloud);
            Assert.False(cloud.Raining);
            GameRun.Run("wait 0.3");
            Assert.True(cloud.Raining);
            // The plant is already gaining energy from the rain.
            Assert.True(plant.Energy > 0);
            // After 1.5 seconds more of rain, the plant has grown back to 6 branches, and the
            // used-up orb is deactivated and taken out of the clump.
            GameRun.Run("wait 1.5", "release Game/GrabUse", "wait 1");
            Assert.Equal(6, plant.BranchCount);
            Assert.False(orb.gameObject.activeSelf);
            Assert.DoesNotContain(orb, Main.Clump.Items);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void RainInALevelFillsThePlantWhenPartOfThePlayableAreaHasNoPlants()
        {
            GameRun.Start();
            // The second stage adds the terrace, where nothing grows, to the playable area; the debug
            // tools give the orb.
            GameRun.Run("click UICamera/UISpace/Clump/Sprout", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 5",
                "tap Game/AdvanceToNext", "wait 4", "tap UI/Debug", "frames 2", "gui PlantsPanel", "frames 2", "gui RainOrb", "frames 2",
                "tap UI/Debug", "click UICamera/UISpace/Clump/RainOrb(Clone)");
            // By now the sprout from the first stage is the only plant.
            var plant = Assert.Single(Plants());
            // Three seconds of rain fill the plant to its maximum stored energy, even though the
            // terrace holds no plants.
            GameRun.Run(AimAt(plant.transform.position), "wait 0.5", "press Game/GrabUse", "wait 3", "release Game/GrabUse");
            Assert.Equal(plant.MaxStoredEnergy, plant.Energy);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void APlantThatGainsEnergyGlows()
        {
            GameRun.Start();
            GameRun.Run("click UICamera/UISpace/Clump/Sprout", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 5",
                "tap UI/Debug", "frames 2", "gui PlantsPanel", "frames 2", "gui Add Energy to Plants", "frames 6");
            // Six frames after adding energy, every renderer of the plant, leaves included, has
            // emission enabled on its shared material.
            var renderers = Assert.Single(Plants()).GetComponentsInChildren<Renderer>();
            Assert.Contains(renderers, r => r.name == "Leaf");
            Assert.All(renderers, r => Assert.True(r.sharedMaterial.IsKeywordEnabled("_EMISSION")));
        }

        [Fact]
        public void ABirdSittingOnTheLevelFliesOffWhenClicked()
        {
            GameRun.Start();
            GameRun.Run("tap UI/Debug", "gui GameControlsPanel", "gui Skip", "tap UI/Debug", "wait 2",
                "click UI/UnlockedProps/Continue");
            // Skip moves play to level 1-2, which is where the bird is looked for.
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);
            Bird bird = null;
            // Polls once a second for up to 30 seconds until some bird is not flying.
            for (var i = 0; i < 30 && bird == null; i++)
            {
                GameRun.Run("wait 1");
                bird = Object.FindObjectsOfType<Bird>().FirstOrDefault(b => !b.IsFlying);
            }

            Assert.NotNull(bird);
            // Targets a point 0.1 units above the bird's position.
            var screen = Main.MainCamera.WorldToScreenPoint(bird.transform.position + 0.1f * Vector3.up);
            // A down and an up at the same spot make a click in the game world.
            GameRun.Run($"down {screen.x} {screen.y}", $"up {screen.x} {screen.y}", "wait 1");
            Assert.True(bird.IsFlying);
            Assert.Empty(GameRun.Errors);
        }

        /// <summary>
        /// A sprout at the island's centre under a (frozen) block that leaves room for its stem.
        /// </summary>
        [Fact]
        public void ABranchABlockWouldCollideWithIsNotGrown()
        {
            GameRun.Start();
            var island = GameObject.Find("Chapter1/Level 1-1/Island").transform;
            // A cube is placed over the island centre at height 2.3 and made kinematic, so physics
            // does not move it.
            var block = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Blocks/Cube"), island);
            block.transform.position = new Vector3(0, 2.3f, 0);
            block.GetComponent<Rigidbody>().isKinematic = true;
            GameDBs.Plants.TryGet(200, out var prefab);
            var plant = Object.Instantiate(prefab, new Vector3(0, 0.6f, 0), Quaternion.identity, island);
            // The plant starts from its root node only and gets 30 energy, so all its growth
            // happens beside the block.
            plant.InitWithRootNodeOnly();
            plant.SetEnergy(30);
            GameRun.Run("wait 2");

            // The tip would reach into the block; the stem's two leaves grow.
            Assert.Equal(new[] { "Leaf", "Leaf", "Stem" }, plant.GetComponentsInChildren<BranchTemplate>().Select(b => b.name).OrderBy(n => n));
            // 10 of the 30 energy is spent on what grew, leaving 20.
            Assert.Equal(20, plant.Energy);
            Assert.True(plant.FullyGrown);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void APlantSavedAndLoadedHasTheSameBranches()
        {
            GameRun.Start();
            GameRun.Run("click UICamera/UISpace/Clump/Sprout", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 4");
            // Lists each branch's name, world position and rotation, so any shift after loading
            // shows up as a different string.
            string Branches() => string.Join("\n", Plants().Single().GetComponentsInChildren<BranchTemplate>()
                .Select(b => $"{b.name} {b.transform.position} {b.transform.rotation.eulerAngles}"));
            var grown = Plants().Single();
            var branches = Branches();
            // The first listing of the saves makes the list a new save joins.
            SavedGames.GetSavedGames();
            // Loading the save just made replaces the grown plant with a new object.
            Main.Game.Load(SavedGames.SaveNew());
            GameRun.Run("wait 3");
            Assert.True(grown == null);
            Assert.Equal(branches, Branches());
            Assert.Empty(GameRun.Errors);
        }
    }
}

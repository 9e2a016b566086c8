/*
 * Drives the game end to end through GameRun scripts of pointer positions, clicks, taps and waits,
 * then checks blocks through Main and the island's LevelContainer. Each test starts a run with
 * GameRun.Start; most then open the sandbox from the main menu, take a block from the clump and
 * place, stack, drop or select it. World spots become pointer lines through the main camera, and a
 * seed is aimed a fixed number of pixels below its target. Each test ends by asserting that
 * GameRun collected no errors.
 */
using System.Linq;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using UnityEngine;
using Xunit;

namespace PlantsGame.Tests
{
    public class BlockTests
    {
        /// <summary>
        /// A held seed aims 7% of the screen height above the pointer.
        /// </summary>
        private const float SeedAim = 0.07f * 1080f;

        /// <summary>
        /// The first LevelContainer under the current level; the tests count its PlayerBlocks and
        /// Plants, so Single() on them also checks that exactly one exists.
        /// </summary>
        private static LevelContainer Island => Main.Game.CurrentLevel.GetComponentInChildren<LevelContainer>();

        /// <summary>
        /// The pointer line that points at a spot in the world (a seed's aim: that far below it).
        /// </summary>
        private static string PointAt(Vector3 world, float below = 0f)
        {
            // Screen y grows upward, so subtracting below moves the pointer down the screen; with
            // below = SeedAim that is 0.07 × 1080 = 75.6 pixels.
            var screen = Main.MainCamera.WorldToScreenPoint(world);
            return $"pointer {screen.x} {screen.y - below}";
        }

        /// <summary>
        /// Compares by straight-line distance under 0.01 world units, and the failure message shows
        /// both vectors.
        /// </summary>
        private static void AssertNear(Vector3 expected, Vector3 actual) =>
            Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"expected {expected}, was {actual}");

        private static void StartSandbox() =>
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4");

        private static Block PlaceAndSelectACubeInTheSandbox()
        {
            GameRun.Start();
            StartSandbox();
            // Takes a cube from the clump, places it under pointer 960 540, lets go of it, then
            // clicks it in the level to select it.
            GameRun.Run("click UICamera/UISpace/Clump/Cube", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 0.5",
                "tap Game/ReleaseItem", "wait 0.5", "click Sandbox/Level/Island/Cube", "wait 0.5");
            // Single() fails the test unless this cube is the only player block.
            return Island.PlayerBlocks.Single();
        }

        /// <summary>
        /// Starts the sandbox and drops a cube on a planter, which takes no connector: the cube
        /// keeps its body.
        /// </summary>
        private static (Block planter, Block cube) DropACubeOnAPlanterInTheSandbox()
        {
            GameRun.Start();
            StartSandbox();
            // The planter is placed first, so it is the only player block when read below.
            GameRun.Run("click UICamera/UISpace/Clump/Planter", "pointer 960 540", "wait 0.5", "tap Game/GrabUse", "wait 0.5");
            var planter = Island.PlayerBlocks.Single();
            GameRun.Run("click UICamera/UISpace/Clump/Cube", PointAt(planter.BoundingBox.bounds.center + Vector3.up * 0.3f),
                "wait 0.5", "tap Game/GrabUse", "wait 1");
            // The cube was aimed 0.3 above the planter's centre so that it lands on it; it is
            // expected to be the last entry of PlayerBlocks.
            return (planter, Island.PlayerBlocks.Last());
        }

        [Fact]
        public void BlockFromTheClumpIsPreviewedRotatedAndPlacedAtTheSnappedSpot()
        {
            GameRun.Start();
            // The seed goes first, so the next item in the clump is a cube.
            GameRun.Run("click UICamera/UISpace/Clump/Sprout", PointAt(new Vector3(2f, 0.6f, -1f), SeedAim), "wait 0.5",
                "tap Game/GrabUse", "wait 2",
                "tap Game/GrabNextFromClump", PointAt(new Vector3(-1.45f, 0.6f, 1.05f)), "wait 0.5");
            // The active item is the cube while it is previewed and not yet placed.
            var block = Assert.IsType<Block>(Main.InputHandler.ActiveItem);
            // On the soil's 0.25 grid, resting on the soil (top at 0.6).
            var spot = new Vector3(-1.5f, 1.1f, 1f);
            Assert.True(block.IsPreviewingForPlacement);
            // Worked example: the pointer aims at x −1.45, z 1.05; on the 0.25 grid −1.45 / 0.25 =
            // −5.8 rounds to −6, giving −1.5, and 1.05 / 0.25 = 4.2 rounds to 4, giving 1; y 1.1
            // is the soil top 0.6 plus half the cube's height of 1.
            AssertNear(spot, block.Placer.PlacePosition);
            // While previewing, the block itself already stands at the place position.
            AssertNear(spot, block.transform.position);

            // One rotate tap turns the preview by one snap angle about the vertical axis;
            // rotations are compared by angle, not component by component.
            GameRun.Run("tap Game/RotateProp", "frames 1");
            var turned = Quaternion.Euler(0f, Configs.Game.BlockSnapAngle, 0f);
            Assert.True(Quaternion.Angle(turned, block.Placer.PlaceRotation) < 0.1f);

            GameRun.Run("tap Game/GrabUse", "wait 0.5");
            Assert.True(block.IsPlaced);
            AssertNear(spot, block.transform.position);
            Assert.True(Quaternion.Angle(turned, block.transform.rotation) < 0.1f);
            // Connected to the soil, which has no body: frozen.
            Assert.Null(block.Rigidbody);
            // Placing moves the block from the clump to the island, counts it once for its
            // database id and makes it Main.Game.UndoableBlock.
            Assert.Contains(Island.PlayerBlocks, i => i == block);
            Assert.DoesNotContain(Main.Clump.Items, i => i == block);
            Assert.Equal(1f, Main.Game.GetCurrentLevelObjectCount(block.DatabaseId));
            Assert.Same(block, Main.Game.UndoableBlock);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void BlockOnABlockConnectsAndCarriesAPlantWhileAnOccupiedSpotIsRefused()
        {
            GameRun.Start();
            GameRun.Run("click UICamera/UISpace/Clump/Cube", PointAt(new Vector3(-1.45f, 0.6f, 1.05f)), "wait 0.5",
                "tap Game/GrabUse", "wait 0.5", "tap Game/ReleaseItem", "wait 0.5");
            // After placing and releasing, exactly one player block exists: the frozen first cube.
            var first = Island.PlayerBlocks.Single();

            // In front of the first cube, the spot overlaps it.
            GameRun.Run("click UICamera/UISpace/Clump/Cube", PointAt(new Vector3(-1.45f, 0.6f, 0.3f)), "wait 0.5");
            var second = Assert.IsType<Block>(Main.InputHandler.ActiveItem);
            Assert.True(second.IsPreviewingForPlacement);
            // Worked example: z 0.3 snaps to 0.25, so the second cube's centre would be 0.75 from
            // the first's at z 1, less than the 1-unit cube, and the spot is invalid.
            Assert.False(second.Placer.PlacementValid);
            // GrabUse on an invalid spot is refused: the cube stays held and unplaced.
            GameRun.Run("tap Game/GrabUse", "wait 0.5");
            Assert.True(second.Held);
            Assert.False(second.IsPlaced);

            // Aiming half a unit above the first cube's centre, at its top face, makes the first
            // cube the placement surface.
            GameRun.Run(PointAt(first.transform.position + Vector3.up * 0.5f), "wait 0.5");
            Assert.Same(first, second.Placer.PlacementSurface);
            Assert.True(second.Placer.ShouldConnectToReferenceBlock);
            GameRun.Run("tap Game/GrabUse", "wait 0.5");
            Assert.True(second.IsPlaced);
            // Stacked exactly one cube height above the first.
            AssertNear(first.transform.position + Vector3.up, second.transform.position);
            // The first cube is frozen (no body to join), so the second freezes onto it.
            Assert.Null(second.Rigidbody);

            // The last item is the seed: thrown onto the top cube, it grows there.
            GameRun.Run("tap Game/GrabNextFromClump", PointAt(second.transform.position + new Vector3(0f, 0.5f, 0.35f), SeedAim),
                "wait 0.5", "tap Game/GrabUse", "wait 3");
            var plant = Assert.Single(Island.Plants);
            // Worked example: the first cube's centre is at y 1.1 and the second's at 2.1, so the
            // top face is at 2.6, where the plant's base is expected, up to 2.7.
            Assert.InRange(plant.transform.position.y, 2.6f, 2.7f);
            Assert.True(plant.BranchCount > 0);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void BlockPutOnABlockWithABodyIsJoinedToIt()
        {
            var (planter, dropped) = DropACubeOnAPlanterInTheSandbox();
            // Dropped but not connected: it has its own Rigidbody and no Joint.
            Assert.NotNull(dropped.Rigidbody);
            Assert.Null(dropped.Joint);
            // It rests on top of the planter.
            Assert.Equal(planter.BoundingBox.bounds.max.y, dropped.BoundingBox.bounds.min.y, 3);

            // The other cube, put on the dropped one.
            GameRun.Run("tap Game/ReleaseItem", "click UICamera/UISpace/Clump/Cube",
                PointAt(dropped.BoundingBox.bounds.center + Vector3.up * 0.5f), "wait 0.5");
            var top = Assert.IsType<Block>(Main.InputHandler.ActiveItem);
            Assert.Same(dropped, top.Placer.PlacementSurface);
            GameRun.Run("tap Game/GrabUse", "wait 0.5");
            Assert.True(top.IsPlaced);
            // A block placed on one that has a body is tied to that body by a FixedJoint instead
            // of being frozen, with a break force of 10000.
            var joint = Assert.IsType<FixedJoint>(top.Joint);
            Assert.Same(dropped.Rigidbody, joint.connectedBody);
            Assert.Equal(10000f, joint.breakForce);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void NextConnectorStandsThePreviewedPlankOnItsEndAndItIsPlacedSo()
        {
            GameRun.Start();
            StartSandbox();
            GameRun.Run("click UICamera/UISpace/Clump/Plank", "pointer 960 540", "wait 0.5");
            var plank = Assert.IsType<Block>(Main.InputHandler.ActiveItem);
            // The flat preview position, before any connector is chosen, is the baseline for the
            // height checks below.
            var flat = plank.Placer.PlacePosition;

            // The right end's connector on the soil: the plank stands up, its centre half its length above.
            GameRun.Run("tap Game/NextConnector", "frames 1");
            // The standing rotation turns the plank's local right axis, along its length, to point
            // down, so its right end rests on the soil.
            var standing = Quaternion.FromToRotation(Vector3.right, Vector3.down);
            Assert.True(Quaternion.Angle(standing, plank.Placer.PlaceRotation) < 0.1f);
            // The centre is expected 0.875 higher than when the plank lies flat, both in the
            // preview and after placing.
            AssertNear(flat + Vector3.up * 0.875f, plank.Placer.PlacePosition);
            GameRun.Run("tap Game/GrabUse", "wait 0.5");
            Assert.True(plank.IsPlaced);
            Assert.True(Quaternion.Angle(standing, plank.transform.rotation) < 0.1f);
            AssertNear(flat + Vector3.up * 0.875f, plank.transform.position);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void BlockDroppedOutsideTheLevelReturnsToTheClump()
        {
            GameRun.Start();
            StartSandbox();
            // Zoomed out, the island's front side shows; a planter goes on it, sticking out.
            GameRun.Run("value <Mouse>/scroll 0 -1500", "frames 1", "value <Mouse>/scroll 0 0", "wait 3");
            GameRun.Run("click UICamera/UISpace/Clump/Planter", PointAt(new Vector3(3f, 0.25f, -8f)), "wait 0.5", "tap Game/GrabUse", "wait 0.5");
            var planter = Island.PlayerBlocks.Single();

            // A cube on the planter's outer side is dropped (a planter takes no connector) over the void.
            var outer = planter.BoundingBox.bounds;
            // Aiming at the middle of the planter's outer face, its smallest z, puts the cube
            // beyond the island's edge.
            GameRun.Run("click UICamera/UISpace/Clump/Cube", PointAt(new Vector3(outer.center.x, outer.center.y, outer.min.z)), "wait 0.5");
            var cube = Assert.IsType<Block>(Main.InputHandler.ActiveItem);
            Assert.True(cube.Placer.PlacementValid);
            // The spot is valid but the cube does not connect, so it is placed loose.
            Assert.False(cube.Placer.ShouldConnectToReferenceBlock);
            // Checked right after the tap, before the cube has had time to fall.
            GameRun.Run("tap Game/GrabUse");
            Assert.True(cube.IsPlaced);
            Assert.Contains(Island.PlayerBlocks, i => i == cube);

            GameRun.Run("wait 2");
            // Two seconds later the fallen cube is no longer placed and is back in the clump, out
            // of the island's blocks.
            Assert.False(cube.IsPlaced);
            Assert.DoesNotContain(Island.PlayerBlocks, i => i == cube);
            Assert.Contains(Main.Clump.Items, i => i == cube);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void SelectedPropIsMovedRotatedAndFrozenWithTheGizmoAndTheCameraAnchorFollows()
        {
            var block = PlaceAndSelectACubeInTheSandbox();
            var start = block.transform.position;
            Assert.True(block.Selected);
            var gizmo = block.Gizmo;
            Assert.NotNull(gizmo);
            var center = gizmo.transform.position;
            // The gizmo's x scale serves as its radius, so the drag offsets below are given in
            // gizmo radii.
            float radius = gizmo.transform.localScale.x;

            // Drag the x arrow two radii to the right.
            GameRun.Run(PointAt(center + new Vector3(0.7f, 0f, 0f) * radius), "frames 2", "press Game/GrabUse", "frames 2",
                PointAt(center + new Vector3(2.7f, 0f, 0f) * radius), "frames 3", "release Game/GrabUse", "frames 2");
            // Dragging from 0.7 to 2.7 radii along x moves the block along x only: more than 1
            // unit, with y and z kept to 3 decimals.
            Assert.True(block.transform.position.x > start.x + 1f);
            Assert.Equal(start.y, block.transform.position.y, 3);
            Assert.Equal(start.z, block.transform.position.z, 3);

            // Drag the flat ring around from its right front to its left front.
            center = gizmo.transform.position;
            // Worked example: (0.6, −0.8) and (−0.6, −0.8) both lie on the unit circle (0.36 +
            // 0.64 = 1), each about 36.9° to either side of −z, so the drag sweeps about 73.7° of
            // yaw, inside the asserted 30° to 90°.
            GameRun.Run(PointAt(center + new Vector3(0.6f, 0f, -0.8f) * radius), "frames 2", "press Game/GrabUse", "frames 2",
                PointAt(center + new Vector3(-0.6f, 0f, -0.8f) * radius), "frames 3", "release Game/GrabUse", "frames 2");
            var euler = block.transform.rotation.eulerAngles;
            Assert.InRange(Mathf.DeltaAngle(0f, euler.y), 30f, 90f);
            // Only yaw changes: pitch stays 0 to 2 decimals.
            Assert.Equal(0f, Mathf.DeltaAngle(0f, euler.x), 2);

            GameRun.Run("tap Camera/FocusCameraOnSelected", "wait 3");
            var anchor = Main.Game.CurrentLevel.Stage.CameraAnchor.transform.position;
            // Focusing puts the stage's camera anchor over the block in x and z; height is not
            // checked.
            Assert.Equal(block.transform.position.x, anchor.x, 2);
            Assert.Equal(block.transform.position.z, anchor.z, 2);

            // Let go: touching the soil, it is frozen where it was moved.
            var moved = block.transform.position;
            GameRun.Run("tap Game/ReleaseItem", "wait 1");
            Assert.False(block.Selected);
            Assert.Null(block.Gizmo);
            Assert.Null(block.Rigidbody);
            // Let go on the soil, it loses its selection, gizmo and body, and stays where it was
            // moved.
            AssertNear(moved, block.transform.position);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void PropSelectedWithoutAKeyboardGetsNoGizmoAndIsLetGoAsWithOne()
        {
            var (_, cube) = DropACubeOnAPlanterInTheSandbox();
            GameRun.Run("tap Game/ReleaseItem", "wait 0.5");
            // Let go after the drop, the cube still has a body, resting on the planter.
            Assert.NotNull(cube.Rigidbody);

            // With the keyboard device removed, selecting the cube by click gives it no gizmo.
            UnityEngine.InputSystem.InputSystem.RemoveDevice(UnityEngine.InputSystem.Keyboard.current);
            GameRun.Run("click Sandbox/Level/Island/Cube", "wait 0.5");
            Assert.True(cube.Selected);
            Assert.Null(cube.Gizmo);

            // Let go: touching the planter, it is frozen as with the gizmo.
            GameRun.Run("tap Game/ReleaseItem", "wait 1");
            Assert.False(cube.Selected);
            Assert.Null(cube.Rigidbody);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void PropLetGoInTheAirIsNotFrozenAndFalls()
        {
            var block = PlaceAndSelectACubeInTheSandbox();
            var start = block.transform.position;
            var center = block.Gizmo.transform.position;
            float radius = block.Gizmo.transform.localScale.x;

            // Drag the up arrow two radii up, then let go.
            GameRun.Run(PointAt(center + new Vector3(0.35f, 0.8f, -0.35f) * radius), "frames 2", "press Game/GrabUse", "frames 2",
                PointAt(center + new Vector3(0.35f, 2.8f, -0.35f) * radius), "frames 3", "release Game/GrabUse", "frames 2");
            // The up arrow is grabbed at 0.8 radii and dragged to 2.8, two radii up, which must
            // lift the block more than 1 unit.
            Assert.True(block.transform.position.y > start.y + 1f);
            GameRun.Run("tap Game/ReleaseItem", "frames 1");
            // Let go in the air, it keeps a body instead of being frozen.
            Assert.NotNull(block.Rigidbody);

            GameRun.Run("wait 1");
            // A second later it has fallen back to its starting spot on the soil, within 0.01.
            AssertNear(start, block.transform.position);
            Assert.Empty(GameRun.Errors);
        }
    }
}

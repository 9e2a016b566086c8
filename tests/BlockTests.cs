using System;
using System.Linq;
using PlantsGame.Achievements;
using PlantsGame.Blocks;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace PlantsGame.Tests
{
    public class BlockTests
    {
        private readonly ITestOutputHelper _out;
        public BlockTests(ITestOutputHelper o) { _out = o; }

        private void Dump(string tag, Block b)
        {
            _out.WriteLine($"{tag}: pos {b.transform.position} rot {b.transform.rotation.eulerAngles} placed {b.IsPlaced} sel {b.Selected} gizmo {(b.Gizmo ? b.Gizmo.transform.position.ToString() : "none")} hovOp {(b.Gizmo ? b.Gizmo.HoveringOperation : false)} using {b.Using} rb {(b.Rigidbody ? "yes" : "no")} active {Main.InputHandler.ActiveItem} anchor {Main.Game.CurrentLevel.Stage.CameraAnchor.transform.position}");
        }

        [Fact]
        public void ProbeSandbox()
        {
            GameRun.Start();
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4");
            _out.WriteLine($"sandbox {Main.Game.InSandboxMode} level {Main.Game.CurrentLevel?.LevelId}");
            foreach (var i in Main.Clump.Items) _out.WriteLine($"clump: {i.name} {i.GetType().Name}");
            GameRun.Run("click UICamera/UISpace/Clump/Cube", "pointer 960 540", "wait 1");
            var block = (Block)Main.InputHandler.ActiveItem;
            GameRun.Run("tap Game/GrabUse", "wait 1");
            Dump("placed", block);
            var c = Main.MainCamera.WorldToScreenPoint(block.transform.position);
            GameRun.Run("tap Game/ReleaseItem", "wait 1", $"pointer {c.x} {c.y}", "wait 0.2", $"click {PathOf(block.transform)}", "wait 0.5");
            Dump("after click", block);
            var g = block.Gizmo;
            if (g != null)
            {
                // move pointer over right-ish part of gizmo sphere
                var gp = g.transform.position;
                var r = g.transform.localScale.x;
                foreach (var off in new[] { new Vector3(0.7f, 0, 0), new Vector3(0, 0.7f, 0), new Vector3(0,0,-0.7f), new Vector3(0.5f,0.02f,-0.3f) })
                {
                    var sp = Main.MainCamera.WorldToScreenPoint(gp + off * r);
                    GameRun.Run($"pointer {sp.x} {sp.y}", "frames 2");
                    _out.WriteLine($"hover at {off}: {g.HoveringOperation}");
                }
                var s0 = Main.MainCamera.WorldToScreenPoint(gp + new Vector3(0.7f, 0, 0) * r);
                var s1 = Main.MainCamera.WorldToScreenPoint(gp + new Vector3(2.7f, 0, 0) * r);
                GameRun.Run($"pointer {s0.x} {s0.y}", "frames 2", "press Game/GrabUse", "frames 2");
                Dump("press", block);
                GameRun.Run($"pointer {s1.x} {s1.y}", "frames 5");
                Dump("dragged", block);
                GameRun.Run("release Game/GrabUse", "frames 2");
                Dump("released", block);
                GameRun.Run("tap <Keyboard>/f", "wait 2");
                Dump("focus", block);
                GameRun.Run("tap Game/ReleaseItem", "wait 1");
                Dump("deselected", block);
            }
            foreach (var e in GameRun.Errors) _out.WriteLine("ERR " + e);
        }

        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        [Fact]
        public void ProbeDrop()
        {
            GameRun.Start();
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Sandbox", "wait 4");
            GameRun.Run("value <Mouse>/scroll 0 -1500", "frames 1", "value <Mouse>/scroll 0 0", "wait 3");
            _out.WriteLine($"cam after orbit {Main.MainCamera.transform.position}");
            foreach (var pt in new[] { new Vector3(8, 0.25f, 0), new Vector3(-8, 0.25f, 0), new Vector3(0, 0.25f, -8) })
            {
                var sp = Main.MainCamera.WorldToScreenPoint(pt);
                Physics.Raycast(Main.MainCamera.ScreenPointToRay(sp), out var hh, 100f, LayerMasks.BlockPlacement);
                _out.WriteLine($"pt {pt} screen {sp} hit {hh.point} {hh.normal} {hh.collider?.name}");
            }
            var p = Main.MainCamera.WorldToScreenPoint(new Vector3(3, 0.25f, -8f));
            GameRun.Run("click UICamera/UISpace/Clump/Planter", $"pointer {p.x} {p.y}", "wait 1");
            var planter = (Block)Main.InputHandler.ActiveItem;
            _out.WriteLine($"p {p} nearclump {Main.Clump.IsPointerNearClump(p)} clumpscreen {Main.UICamera.WorldToScreenPoint(Main.Clump.transform.position)} cam {Main.MainCamera.transform.position}");
            for (int y = 0; y <= 1080; y += 90) { var ray = Main.MainCamera.ScreenPointToRay(new Vector3(960, y)); Physics.Raycast(ray, out var h, 100f, LayerMasks.BlockPlacement); _out.WriteLine($"y {y} -> {h.point} {h.collider?.name} near {Main.Clump.IsPointerNearClump(new Vector2(960, y))}"); }
            _out.WriteLine($"planter preview {planter.IsPreviewingForPlacement} at {planter.Placer?.PlacePosition} valid {planter.Placer?.PlacementValid} conn {planter.Placer?.ShouldConnectToReferenceBlock} surf {planter.Placer?.PlacementSurface}");
            GameRun.Run("tap Game/GrabUse", "wait 1", "tap Game/ReleaseItem", "wait 0.5");
            Dump("planter", planter);
            var bounds = planter.BoundingBox.bounds;
            _out.WriteLine($"planter bounds {bounds.min} {bounds.max}");
            var f = Main.MainCamera.WorldToScreenPoint(new Vector3(bounds.center.x, bounds.center.y, bounds.min.z));
            GameRun.Run("click UICamera/UISpace/Clump/Cube", $"pointer {f.x} {f.y}", "wait 1");
            var cube = (Block)Main.InputHandler.ActiveItem;
            _out.WriteLine($"cube preview {cube.IsPreviewingForPlacement} at {cube.Placer?.PlacePosition} valid {cube.Placer?.PlacementValid} conn {cube.Placer?.ShouldConnectToReferenceBlock} surf {cube.Placer?.PlacementSurface}");
            GameRun.Run("tap Game/GrabUse", "wait 0.1");
            Dump("cube put", cube);
            for (int i = 0; i < 6; i++) { GameRun.Run("wait 0.25"); _out.WriteLine($"cube {cube.transform.position} clump {cube.Clump} placed {cube.IsPlaced}"); }
            foreach (var e in GameRun.Errors) _out.WriteLine("ERR " + e);
        }

        [Fact]
        public void Probe()
        {
            GameRun.Start();
            foreach (var i in Main.Clump.Items) _out.WriteLine($"clump: {i.name} {i.GetType().Name} {i.transform.position}");
            GameRun.Run("click UICamera/UISpace/Clump/Cube", "pointer 960 540", "wait 1");
            var block = Main.InputHandler.ActiveItem as Block;
            _out.WriteLine($"active {Main.InputHandler.ActiveItem} held {block?.Held} preview {block?.IsPreviewingForPlacement} placer {block?.Placer?.PlacePosition} valid {block?.Placer?.PlacementValid} pos {block?.transform.position}");
            GameRun.Run("tap <Keyboard>/e", "wait 0.2");
            _out.WriteLine($"after rotate {block?.Placer?.PlaceRotation.eulerAngles} acc {block?.Placer?.AccumulatedAngle}");
            GameRun.Run("tap Game/GrabUse", "wait 1");
            _out.WriteLine($"after put placed {block?.IsPlaced} pos {block?.transform.position} rot {block?.transform.rotation.eulerAngles} joint {block?.Joint} cont {block?.LevelContainer?.name} undo {Main.Game.UndoableBlock}");
            var top = Main.MainCamera.WorldToScreenPoint(block.transform.position + Vector3.up * 0.5f);
            _out.WriteLine($"top screen {top} stat {Stats.Get(Stat.PlantOrBlockCount)} mode rb {block.Rigidbody}");
            GameRun.Run("click UICamera/UISpace/Clump/Cube", $"pointer {top.x} {top.y}", "wait 1");
            var b2 = Main.InputHandler.ActiveItem as Block;
            _out.WriteLine($"b2 {b2} preview {b2?.IsPreviewingForPlacement} place {b2?.Placer?.PlacePosition} valid {b2?.Placer?.PlacementValid} conn {b2?.Placer?.ShouldConnectToReferenceBlock} surf {b2?.Placer?.PlacementSurface}");
            GameRun.Run("pointer 960 540", "wait 0.5");
            _out.WriteLine($"b2 over first spot: place {b2?.Placer?.PlacePosition} valid {b2?.Placer?.PlacementValid} surf {b2?.Placer?.PlacementSurface}");
            GameRun.Run("tap Game/GrabUse", "wait 0.5");
            _out.WriteLine($"b2 after put: held {b2?.Held} placed {b2?.IsPlaced} pos {b2?.transform.position}");
            GameRun.Run($"pointer {top.x} {top.y}", "wait 0.5");
            _out.WriteLine($"b2 on top: place {b2?.Placer?.PlacePosition} valid {b2?.Placer?.PlacementValid} conn {b2?.Placer?.ShouldConnectToReferenceBlock} surf {b2?.Placer?.PlacementSurface}");
            GameRun.Run("tap Game/GrabUse", "wait 0.5");
            _out.WriteLine($"b2 after put: held {b2?.Held} placed {b2?.IsPlaced} pos {b2?.transform.position} rb {b2.Rigidbody} stat {Stats.Get(Stat.PlantOrBlockCount)} clump {Main.Clump.Count}");
            var top2 = Main.MainCamera.WorldToScreenPoint(b2.transform.position + new Vector3(0, 0.5f, 0.35f));
            GameRun.Run("click UICamera/UISpace/Clump/Sprout", $"pointer {top2.x} {top2.y - 75.6f}", "wait 0.5");
            var seed = Main.InputHandler.ActiveItem;
            _out.WriteLine($"seed {seed} at {seed.transform.position} canput {seed.CanPut} top2 {top2}");
            GameRun.Run("tap Game/GrabUse");
            for (int f = 0; f < 40; f++) { GameRun.Run("frames 1"); _out.WriteLine($"seed f{f} {seed.transform.position}"); }
            GameRun.Run("wait 3");
            var plant = b2.LevelContainer.Plants?.FirstOrDefault();
            _out.WriteLine($"plant {plant} at {plant?.transform.position} branches {plant?.BranchCount}");
            foreach (var e in GameRun.Errors) _out.WriteLine("ERR " + e);
            foreach (var l in GameRun.Log.TakeLast(30)) _out.WriteLine("LOG " + l);
        }
    }
}

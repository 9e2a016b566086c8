/*
 * Draws a runtime debug overlay with IMGUI: a column of panel-name buttons pinned to the right
 * screen edge, each of which toggles that panel open in its own column further left. Awake builds
 * header styles from the assigned skin and registers the built-in panels plus the camera
 * controller and input handler. It also binds an input action that jumps to the overworld. The
 * component disables itself in Awake, so OnGUI draws nothing until something enables it. The panel
 * classes below each implement IDebugPanel and call straight into the game's global services to
 * change state, spawn items or show counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEC;
using Ixbelor.Utils;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using PlantsGame.Saving;
using PlantsGame.Sandbox;
using PlantsGame.Plants;
using PlantsGame.UI;
using PlantsGame.PlayerOptions;
using PlantsGame.Throwables;
using UnityEngine;
using UnityEngine.InputSystem;
using PlantsGame.Achievements;

namespace PlantsGame
{
    public class DebugTools : MonoBehaviour
    {
        /// <summary>
        /// Every registered panel in registration order, which is also the order of the header
        /// buttons.
        /// </summary>
        private readonly List<IDebugPanel> _panels = new();
        /// <summary>
        /// Panels currently open, in the order they were opened; the first one opened is drawn
        /// nearest the header column.
        /// </summary>
        private readonly List<IDebugPanel> _expandedPanels = new();

        public GUISkin GUISkin;
        public Material ScoreTextureMaterial;
        
        /// <summary>
        /// The styles are static so that the separate panel classes can reach them, such as
        /// SmallStyle, without holding a reference to this component.
        /// </summary>
        private static GUIStyle HeaderStyle { get; set; }
        private static GUIStyle HeaderButtonStyle { get; set; }
        public static GUIStyle SmallStyle { get; set; }
        
        private const int Margin = 5;
        public const int ActionsPanelWidth = 220;

        [SerializeField]
        private InputAction _quickOpenOverworld;

        private void Awake()
        {
            // Disabling stops OnGUI from being called, while the rest of Awake still registers
            // panels and enables the input action.
            enabled = false;

            HeaderStyle = new GUIStyle(GUISkin.label)
            {
                alignment = TextAnchor.MiddleLeft,
                fontSize = 15,
                fontStyle = FontStyle.Bold
            };
            
            HeaderButtonStyle = new GUIStyle(GUISkin.button)
            {
                alignment = TextAnchor.MiddleLeft,
                fontSize = 15,
                fontStyle = FontStyle.Bold
            };

            SmallStyle = GUISkin.GetStyle("smalltext");

            RegisterPanel(new GameControlsPanel(ScoreTextureMaterial));
            RegisterPanel(new StatsPanel());
            RegisterPanel(Main.CameraController);
            RegisterPanel(Main.InputHandler);
            RegisterPanel(new RecordingPanel());
            RegisterPanel(new PlantsPanel());
            RegisterPanel(new BlockSpawnPanel());

            // The action has to be enabled before its performed event will fire.
            _quickOpenOverworld.Enable();
            _quickOpenOverworld.performed += ctx => { Main.Game.GoToOverworld(false); };
        }

        private void OnGUI()
        {
            GUI.skin = GUISkin;

            // A scale of 1 leaves the GUI matrix at identity. Screen sizes below are divided by
            // the scale so that the columns stay on screen at any scale.
            var scale = 1f;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scale);
            
            var height = Screen.height / scale - Margin * 2;
            // For example, on a 1920x1080 screen the height is 1080 - 10 = 1070 and the header
            // column starts at 1920 - 220 - 5 = 1695.
            var x = Screen.width / scale - ActionsPanelWidth - Margin;

            GUILayout.BeginArea(new Rect(x, Margin, ActionsPanelWidth, height));
            for (var i = 0; i < _panels.Count; i++)
                using (new GUILayout.VerticalScope("box"))
                {
                    var panel = _panels[i];
                    // Clicking a header toggles the panel: Remove returns false when the panel was
                    // not open, and then the panel is appended instead.
                    if (GUILayout.Button(panel.GetType().Name, HeaderButtonStyle))
                        if (!_expandedPanels.Remove(panel))
                            _expandedPanels.Add(panel);
                }

            GUILayout.EndArea();

            foreach (var debugPanel in _expandedPanels)
            {
                // Each open panel steps one column left of the previous one. With x at 1695, the
                // first open panel sits at 1470 and the second at 1245. With many panels open,
                // columns run past the left edge.
                x -= ActionsPanelWidth + Margin;
                GUILayout.BeginArea(new Rect(x, Margin, ActionsPanelWidth, height));
                using (new GUILayout.VerticalScope("box"))
                {
                    GUILayout.Label(debugPanel.GetType().Name, HeaderStyle);
                    debugPanel.DrawDebugPanel();
                }

                GUILayout.EndArea();
            }

            // Never hide the cursor!
            Cursor.visible = true;
        }

        public void RegisterPanel(IDebugPanel panel)
        {
            _panels.Add(panel);
        }

        /// <summary>
        /// Plant debugging tools, plus one button per throwable that adds it to the clump.
        /// </summary>
        private class PlantsPanel : IDebugPanel
        {
            private readonly List<Throwable> _throwables;

            public PlantsPanel()
            {
                // Throwables are fetched and sorted by name once, when the panel is constructed in
                // Awake, so later database changes do not appear here.
                _throwables = GameDBs.Throwables.GetAll().OrderBy(s => s.name).ToList();
            }

            public void DrawDebugPanel()
            {
                Plant.DebugPlantGrowth = GUILayout.Toggle(Plant.DebugPlantGrowth, "Show Plant Attempts");

                if (GUILayout.Button("Plant Grow Animation"))
                {
                    var plants = FindObjectsOfType<Plant>();
                    for (var index = 0; index < plants.Length; index++)
                    {
                        var plant = plants[index];
                        // Each plant's grow animation is reset and blocked, then re-allowed after
                        // a staggered delay of 2.0 s for the first plant found, 2.3 s for the
                        // second and 2.6 s for the third, so the plants regrow one after another.
                        plant.ResetGrowAnimationProgress();
                        plant.AllowGrowAnimation = false;
                        Timing.CallDelayed(2.0f + index * 0.3f, () => plant.AllowGrowAnimation = true);
                    }
                }

                using (new GUILayout.HorizontalScope())
                {
                    if (GUILayout.Button("Add Energy to Plants"))
                        foreach (var plant in FindObjectsOfType<Plant>())
                            plant.AddEnergy(10000);

                    if (GUILayout.Button("Clear"))
                        foreach (var plant in FindObjectsOfType<Plant>())
                            plant.SetEnergy(0);
                }

                if (GUILayout.Button("Clear Fruit Energy"))
                    foreach (var plant in FindObjectsOfType<Plant>())
                        plant.FruitEnergy = 0;

                if (GUILayout.Button("Collect All Fruits"))
                    foreach (var energyFruit in FindObjectsOfType<EnergyFruit>())
                        energyFruit.Collect();
                
                GUILayout.Label("Get Seed:");
                foreach (var seed in _throwables)
                    if (GUILayout.Button(seed.name.Replace(" Seed", ""), GUILayout.Height(20)))
                    {
                        Main.Game.CreateClumpItem(seed);
                        // Only throwables whose definition has a card also get their type
                        // unlocked; the rest are just added to the clump.
                        if (seed.Definition.Card != null) 
                            Main.Game.UnlockThrowableType(seed.DatabaseId);
                    }
            }
        }
    }

    /// <summary>
    /// Controls for capturing footage: a recording-mode shortcut, time-scale presets, and toggles
    /// for ambient sound, the tutorial and the birds.
    /// </summary>
    internal class RecordingPanel : IDebugPanel
    {
        public void DrawDebugPanel()
        {
            if (GUILayout.Button("Recording Mode"))
            {
                Main.Game.MuteAmbient = true;
                Option.MusicVolume.Value = 0;
                Main.ProgressMeter.TemporarilyHidden = true;
            }

            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Speed");
                if (GUILayout.Button("0.05x")) Time.timeScale = 0.05f;
                if (GUILayout.Button("0.5x")) Time.timeScale = 0.5f;
                if (GUILayout.Button("1x")) Time.timeScale = 1f;
                if (GUILayout.Button("2x")) Time.timeScale = 2f;
            }

            Main.Game.MuteAmbient = GUILayout.Toggle(Main.Game.MuteAmbient, "Mute Ambient");

            // The toggle reads the tutorial object's activeSelf and writes it back on every GUI
            // pass.
            Main.Tutorial.gameObject.SetActive(GUILayout.Toggle(Main.Tutorial.gameObject.activeSelf, "Enable Tutorial"));
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Birds");
                // The slider yields a float from 0 to 20 that is rounded to a whole bird count, so
                // 7.6 becomes 8.
                Main.Birds.TargetBirdAmount = Mathf.RoundToInt(GUILayout.HorizontalSlider(Main.Birds.TargetBirdAmount, 0, 20));
            }

            if (GUILayout.Button("Scare Birds"))
                Timing.CallDelayed(5.0f, () => Main.Birds.StartleBirds(Vector3.zero, float.PositiveInfinity));

            if (GUILayout.Button("Set 1920x1080"))
                Screen.SetResolution(1920, 1080, false);
        }
    }

    /// <summary>
    /// Previews the coverage camera's render texture and offers incubator, level, unlock and
    /// physics controls, along with live game status labels.
    /// </summary>
    internal class GameControlsPanel : IDebugPanel
    {
        private readonly Material _scoreTextureMaterial;

        public GameControlsPanel(Material scoreTextureMaterial) =>
            _scoreTextureMaterial = scoreTextureMaterial;

        public void DrawDebugPanel()
        {
            var coverageTexture = Main.CoverageCamera.targetTexture;
            if (coverageTexture != null)
            {
                // A strip 220 wide and 27.5 tall (110 / 4) shows the whole coverage texture.
                GUI.DrawTexture(GUILayoutUtility.GetRect(220, 110 / 4f), coverageTexture);
                var rect = GUILayoutUtility.GetRect(110, 110);
                // Width is set to the height so the per-angle preview is a 110-unit square.
                rect.width = rect.height;
                var angles = Configs.Game.CoverageCameraAngles;
                // Cycles through the camera angles one step every 10 frames. For example, with 4
                // angles at frame 57, 57 / 10 = 5 and 5 % 4 = 1, so the second slice is shown.
                var angle = Time.frameCount / 10 % angles;
                // Graphics.DrawTexture draws immediately, so it runs only during Repaint; in the
                // other events only the rect is reserved.
                if (Event.current.type == EventType.Repaint)
                    Graphics.DrawTexture(rect, coverageTexture,
                        new Rect((float) angle / angles, 0, 1.0f / angles, 1.0f), 0, 0, 0, 0,
                        _scoreTextureMaterial);
            }

            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Charge Incub."))
                    Main.Incubator.AddEnergy(700);
                if (GUILayout.Button("Empty"))
                    Main.Incubator.ResetEnergy();
                if (GUILayout.Button(Main.Incubator.Visible ? "Hide" : "Show"))
                    Main.Incubator.SetVisible(!Main.Incubator.Visible);
            }

            Main.ProgressMeter.TemporarilyHidden = GUILayout.Toggle(Main.ProgressMeter.TemporarilyHidden, "Hide Progress Meter");

            if (GUILayout.Button("Clear Clump")) Main.Clump.Clear();

            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Continue to Next Level")) Main.Game.SkipLevel(false);
                if (GUILayout.Button("Skip")) Main.Game.SkipLevel(true);
            }
            
            if (GUILayout.Button("Unlock Some Random Props"))
            {
                // Six picks are drawn from the catalog items that are not already unlocked, and
                // then the notification window opens.
                var unlockable = Configs.SandboxCatalog.Items.Where(b => !GlobalProgress.UnlockedSandboxItems.Contains(b.DatabaseId)).ToList();
                for (var i = 0; i < 6; i++)
                    Main.Game.UnlockSandboxItem(unlockable.PickRandom());
                Main.UI.UnlockedPropsNotificationWindow.Open();
            }
            
            if (GUILayout.Button($"Unlock All Except Latest Chapter"))
                GlobalProgress.UnlockEverything(6 - 1);

            if (GUILayout.Button("Unlock All Levels"))
                GlobalProgress.UnlockAllLevels(int.MaxValue);

            if (GUILayout.Button("Lock All Seeds"))
            {
                GlobalProgress.LockAllSeeds();
                // The card UI is refreshed from GlobalProgress straight after locking, so it stops
                // showing the seeds that were previously unlocked.
                Main.UI.Cards.SetUnlockedSeeds(GlobalProgress.UnlockedSeeds);
            }

            if (GUILayout.Button("F up everything"))
                MakeEveryBlockFlyAround();

            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label($"Game: {Main.Game.State} ({Main.Game.WinState})");
            }

            GUILayout.Label($"Can Interact: {Main.InputHandler.CanInteractWithGame}", DebugTools.SmallStyle);
            GUILayout.Label($"Coverage: {Main.Game.Coverage:0.0}", DebugTools.SmallStyle);
            GUILayout.Label($"Progress: {Main.Game.LevelProgress * 100:0.}%", DebugTools.SmallStyle);
            GUILayout.Label("Pile: " + Main.Clump.GetStatusString(), DebugTools.SmallStyle);

            // Internal names of the loaded main chapters, joined into one label.
            var chaptersList = Configs.Chapters.MainChapters.Where(c => c.IsLoaded).Select(c => c.InternalName).StringJoin();
            GUILayout.Label("Loaded Chapters: " + chaptersList);
        }

        /// <summary>
        /// After a 3-second delay, every block whose level container is in the playable area gets a
        /// non-kinematic, gravity-free rigidbody, with one added where it is missing. About one in
        /// ten of those bodies is then linked by a spring to a randomly chosen block.
        /// </summary>
        private void MakeEveryBlockFlyAround()
        {
            Timing.CallDelayed(3.0f, () =>
            {
                var rbs = new List<Rigidbody>();
                var blocks = UnityEngine.Object.FindObjectsOfType<Block>().Where(b => b.LevelContainer.InPlayableArea);
                foreach (var block in blocks)
                {
                    if (!block.TryGetComponent<Rigidbody>(out var rb))
                        rb = block.gameObject.AddComponent<Rigidbody>();
                    // All the bodies are collected first so that the spring pass can choose
                    // partners from the full set.
                    rbs.Add(rb);
                }

                foreach (var rb in rbs)
                {
                    rb.useGravity = false;
                    rb.isKinematic = false;
                    if (UnityEngine.Random.value < 0.1f)
                    {
                        var spring = rb.gameObject.AddComponent<SpringJoint>();
                        spring.autoConfigureConnectedAnchor = true;
                        var randomBody = rbs[UnityEngine.Random.Range(0, rbs.Count)];
                        // The random pick can be the body itself. In that case the spring keeps no
                        // connected body, which anchors it to a fixed point in world space.
                        if (rb != randomBody)
                            spring.connectedBody = randomBody;
                    }
                }
            });
        }
    }

    /// <summary>
    /// Lists every Stat enum value with its current value, then the current level's per-object
    /// counts, but only when a level is loaded.
    /// </summary>
    internal class StatsPanel : IDebugPanel
    {
        public void DrawDebugPanel()
        {
            foreach (Stat stat in Enum.GetValues(typeof(Stat)))
                GUILayout.Label($"{stat}: {Stats.Get(stat)}");

            if (Main.Game.CurrentLevel != null)
            {
                GUILayout.Label("OBJECT COUNTS:");
                foreach (var entry in Main.Game.CurrentLevel.PlantAndBlockCounts)
                    GUILayout.Label($"{entry.Key}: {entry.Value}");
            }
        }
    }

    /// <summary>
    /// A searchable list of every block in the database, where clicking a block adds it to the
    /// clump. Blocks the player can place are tinted green.
    /// </summary>
    internal class BlockSpawnPanel : IDebugPanel
    {
        private static readonly Color PlaceableColor = new Color(0.62f, 1.0f, 0.59f);
        /// <summary>
        /// Matches single spaces, so that Fuzzy strips the spaces after lowercasing.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex FuzzyRx = new System.Text.RegularExpressions.Regex("[ ]");

        private readonly List<Block> _blocks;

        /// <summary>
        /// This is a deferred query, so the filter runs again each time the list is drawn.
        /// </summary>
        private IEnumerable<Block> _visibleBlocks;

        private string _searchText = "";
        private Vector2 _blockSpawnScrollPosition;

        public BlockSpawnPanel()
        {
            _visibleBlocks = _blocks = GameDBs.Blocks.GetAll().OrderBy(b => b.name).ToList();
        }

        public void DrawDebugPanel()
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Search: ");
                var newSearchText = GUILayout.TextField(_searchText);
                if (newSearchText != _searchText)
                {
                    _searchText = newSearchText;
                    // A blank or whitespace-only search shows every block. Otherwise the
                    // lowercased, space-free query must appear inside the lowercased, space-free
                    // block name, so "Red Brick" matches "redbrick wall".
                    if (_searchText.Trim() != string.Empty)
                    {
                        var searchFor = Fuzzy(_searchText);
                        _visibleBlocks = _blocks.Where(b => Fuzzy(b.name).Contains(searchFor));
                    }
                    else
                        _visibleBlocks = _blocks;
                }
                if (GUILayout.Button("Clear"))
                {
                    _searchText = "";
                    _visibleBlocks = _blocks;
                }
            }

            using (new GUILayout.HorizontalScope())
            {
                GUI.color = PlaceableColor;
                GUILayout.Button("(AudioMaterial) Green"); 
                GUILayout.Label("is placeable by player");
                GUI.color = Color.white;
            }
            
            GUILayout.Label("Spawn:");
            // The scroll view is capped at 70% of the screen height, which is 756 on a 1080-high
            // screen. The using declaration closes the scroll view when the method returns.
            using var scroll = new GUILayout.ScrollViewScope(_blockSpawnScrollPosition, GUILayout.Height(Screen.height * 0.7f));
            _blockSpawnScrollPosition = scroll.scrollPosition;
            foreach (var b in _visibleBlocks)
            {
                // The tint is set for each button and reset to white afterwards so that it does
                // not carry over to the next GUI element.
                GUI.color = b.Template.CanBePlacedByPlayer ? PlaceableColor : Color.white;
                if (GUILayout.Button($"({b.Template.AudioMaterial}) {b.name}"))
                    Main.Game.CreateClumpItem(b);
                GUI.color = Color.white;
            }
        }

        private static string Fuzzy(string input) =>
            FuzzyRx.Replace(input.ToLower(), "");
    }
}

/*
 * Keeps one cached reference per game singleton behind static properties. Each scene-object getter
 * goes through Find, which searches only while the cached reference compares equal to null;
 * setters assign directly and skip the search. InputHandler, Loader and the two backends are plain
 * properties that stay null until assigned, and the three cameras are read through Game.
 */
using PlantsGame.Input;
using PlantsGame.Levels;
using PlantsGame.Lighting;
using PlantsGame.Saving;
using PlantsGame.UI;
using PlantsGame.UIObjects;
using UnityEngine;

namespace PlantsGame
{
    /// <summary>
    /// Static registry of the running game's singletons. The Main scene's objects are found on
    /// first read (inactive ones too), so they can read each other in Awake in any order.
    /// </summary>
    public static class Main
    {
        private static Game _game;
        private static GameUI _ui;
        private static Overworld _overworld;
        private static Glove _glove;
        private static PhotoMode _photoMode;
        private static CameraController _cameraController;
        private static Incubator _incubator;
        private static Clump _clump;
        private static BirdFlock _birds;
        private static ToolShelf _toolShelf;
        private static ProgressMeter _progressMeter;
        private static LightingSystem _lightingSystem;
        private static Tutorial.Tutorial _tutorial;
        private static DebugTools _debugTools;
        private static IPlayerProfile _playerProfile;

        public static Game Game { get => Find(ref _game); set => _game = value; }
        public static GameUI UI { get => Find(ref _ui); set => _ui = value; }
        public static Overworld Overworld { get => Find(ref _overworld); set => _overworld = value; }
        public static Glove Glove { get => Find(ref _glove); set => _glove = value; }
        public static PhotoMode PhotoMode { get => Find(ref _photoMode); set => _photoMode = value; }
        public static CameraController CameraController { get => Find(ref _cameraController); set => _cameraController = value; }
        public static Incubator Incubator { get => Find(ref _incubator); set => _incubator = value; }
        public static Clump Clump { get => Find(ref _clump); set => _clump = value; }
        public static BirdFlock Birds { get => Find(ref _birds); set => _birds = value; }
        public static ToolShelf ToolShelf { get => Find(ref _toolShelf); set => _toolShelf = value; }
        public static ProgressMeter ProgressMeter { get => Find(ref _progressMeter); set => _progressMeter = value; }
        public static LightingSystem LightingSystem { get => Find(ref _lightingSystem); set => _lightingSystem = value; }
        public static Tutorial.Tutorial Tutorial { get => Find(ref _tutorial); set => _tutorial = value; }
        public static DebugTools DebugTools { get => Find(ref _debugTools); set => _debugTools = value; }

        /// <summary>
        /// Game's != uses Unity's equality, so a missing or destroyed Game gives null here.
        /// </summary>
        public static Camera MainCamera => Game != null ? Game.MainCamera : null;
        public static Camera UICamera => Game != null ? Game.UICamera : null;
        public static Camera CoverageCamera => Game != null ? Game.CoverageCamera : null;

        public static InputHandler InputHandler { get; set; }
        public static Loader Loader { get; set; }
        public static IStorageBackend StorageBackend { get; set; }
        public static IScreenCaptureBackend CaptureBackend { get; set; }

        /// <summary>
        /// Created on first read with this platform's profile.
        /// </summary>
        public static IPlayerProfile PlayerProfile
        {
            // ??= checks only for a null reference, so an assigned profile is kept, and the
            // default is built at most once unless null is set again.
            get => _playerProfile ??= new StandalonePlayerProfile();
            set => _playerProfile = value;
        }

        /// <summary>
        /// A destroyed object is kept until a live one replaces it, so code that runs while the
        /// scene is torn down still reaches it.
        /// </summary>
        private static T Find<T>(ref T field) where T : Object
        {
            // Unity's == treats a destroyed object as null, so this branch runs both before
            // anything is found and after the cached object is destroyed.
            if (field == null)
            {
                // Passing true includes inactive objects. While nothing is found, this search
                // repeats on every read.
                var found = Object.FindObjectOfType<T>(true);
                // ReferenceEquals is true only for a field holding no reference at all. A
                // destroyed object still holds one, so it is replaced only by a live result.
                if (found != null || ReferenceEquals(field, null))
                {
                    field = found;
                }
            }

            return field;
        }
    }
}

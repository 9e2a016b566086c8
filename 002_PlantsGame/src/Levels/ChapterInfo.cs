/*
 * Describes one chapter as a ScriptableObject asset: its localized title, its scene, its overworld
 * lighting preset and its ordered levels, and it loads that scene additively. Load either answers
 * at once with the cached Chapter component, or adds the callback to a pending event and starts a
 * single MEC coroutine. Load calls made while that coroutine runs only add more callbacks. When
 * the scene is ready, registration finds the Chapter component on a scene root, stores it on the
 * ChapterInfo that component points to, and adds that info to a static list shared by every
 * chapter. Unload undoes both.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using MEC;
using PlantsGame.Lighting;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace PlantsGame.Levels {
    [Serializable]
    [CreateAssetMenu(menuName = "Ixbelor/Chapter Info")]
    public class ChapterInfo : ScriptableObject {
        [SerializeField]
        private LocalizedString _title;

        [SerializeField]
        private SceneReference _scene;

        [SerializeField]
        private LightingPresetBuiltIn _overworldLightingPreset;

        [FormerlySerializedAs("_levels2")] [SerializeField] private List<LevelInfo> _levels;

        public bool IsSandbox;

        /// <summary>
        /// Stays -1 until something assigns it. InternalName shows it one-based, so Index 2 on an
        /// asset named "My_Chapter" gives "C3 MyChapter".
        /// </summary>
        public int Index = -1;

        private Chapter _chapterComponent;

        /// <summary>
        /// Shared by all ChapterInfo assets. TryRegisterLoadedChapter adds an entry without
        /// checking for one already there, and Unload removes it.
        /// </summary>
        private static List<ChapterInfo> _loadedChapters = new();

        private AsyncOperation _loadOperation;

        /// <summary>
        /// Collects every callback passed to Load while a load is running, so all of them fire once
        /// the scene is registered.
        /// </summary>
        private event Action<Chapter> OnLoadComplete;

        /// <summary>
        /// True from the start of ChapterLoadOperation until the scene has been registered.
        /// </summary>
        private bool Loading => _loadOperation != null;

        public static IReadOnlyList<ChapterInfo> LoadedChapters => _loadedChapters;
        public LocalizedString Title => _title;
        public string ScenePath => _scene.ScenePath;
        public string InternalName => $"C{Index + 1} {name.Replace("_", "")}";

        public bool IsLoaded => _chapterComponent != null;

        public IReadOnlyList<LevelInfo> Levels => _levels;
        public LightingPresetBuiltIn OverworldLightingPreset => _overworldLightingPreset;

        public void Load(Action<Chapter> onComplete) {
            if (IsLoaded) {
                onComplete?.Invoke(_chapterComponent);
                return;
            }

            // The callback is subscribed before the coroutine starts, so the first caller is
            // notified as well as any later ones.
            OnLoadComplete += onComplete;

            if (!Loading) {
                Timing.RunCoroutine(ChapterLoadOperation());
            }
        }

        public void Unload() {
            // The unload is not awaited. Clearing the component right away makes IsLoaded false,
            // so the next Load starts a fresh scene load.
            SceneManager.UnloadSceneAsync(ScenePath);

            _chapterComponent = null;

            _loadedChapters.Remove(this);
        }

        public static Chapter RegisterLoadedChapter(Scene scene) {
            if (TryRegisterLoadedChapter(scene, out var chapter)) {
                return chapter;
            }

            throw new Exception(
                $"Chapter Object not found in scene {scene.name}. Is the chapter component on a root gameobject? Is the main scene loaded as the first scene? (Index = 0)");
        }

        public static bool TryRegisterLoadedChapter(Scene scene, out Chapter chapter) {
            // Only root objects are searched, and the first one with a Chapter component wins.
            foreach (GameObject go in scene.GetRootGameObjects()) {
                if (go.TryGetComponent(out chapter)) {
                    ChapterInfo info = chapter.Info;
                    // The component is stored on the asset the Chapter itself references, which is
                    // how that asset's IsLoaded becomes true.
                    info._chapterComponent = chapter;
                    _loadedChapters.Add(info);
                    return true;
                }
            }

            chapter = null;
            return false;
        }

        public bool TryFindLevel(string levelId, out LevelInfo levelInfo) {
            foreach (LevelInfo level in _levels) {
                if (level.Id == levelId) {
                    levelInfo = level;
                    return true;
                }
            }

            levelInfo = null;
            return false;
        }

        private IEnumerator<float> ChapterLoadOperation() {
            _loadOperation = SceneManager.LoadSceneAsync(ScenePath, LoadSceneMode.Additive);
            // While activation is held back, Unity stops progress at 0.9. The loop then allows
            // activation so the scene can finish and isDone turns true.
            _loadOperation!.allowSceneActivation = false;

            while (!_loadOperation.isDone) {
                if (_loadOperation.progress >= .9f) {
                    _loadOperation.allowSceneActivation = true;
                }

                // In MEC, yielding negative infinity waits a single frame.
                yield return float.NegativeInfinity;
            }

            // This throws if no root object has a Chapter component. The coroutine then ends
            // before _loadOperation is cleared and before the callbacks run.
            RegisterLoadedChapter(SceneManager.GetSceneByPath(ScenePath));
            _loadOperation = null;

            // The event is cleared after it fires. A Load made after this point takes the IsLoaded
            // branch instead.
            OnLoadComplete?.Invoke(_chapterComponent);
            OnLoadComplete = null;
        }
    }
}

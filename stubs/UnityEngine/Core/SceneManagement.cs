// Stand-in for Unity's SceneManagement (UnityEngine.SceneManagement): scenes read from Resources/Scenes/<name>.json, loaded and unloaded for real.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    /// <summary>A scene's state; Scene is a handle to it.</summary>
    internal sealed class SceneData
    {
        static int s_nextHandle;
        internal readonly int m_Handle = ++s_nextHandle;
        internal readonly string m_Name;
        internal readonly string m_Path;
        internal bool m_Loaded;
        internal readonly List<GameObject> m_Roots = new List<GameObject>();

        internal SceneData(string name, string path)
        {
            m_Name = name;
            m_Path = path;
        }

        internal static void SetSceneRecursive(GameObject go, SceneData scene)
        {
            go.m_Scene = scene;
            foreach (Transform child in go.transform.m_Children) SetSceneRecursive(child.gameObject, scene);
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data) { m_Data = data; }

        public string name => m_Data?.m_Name;
        public string path => m_Data?.m_Path;
        public bool isLoaded => m_Data != null && m_Data.m_Loaded;
        public int handle => m_Data?.m_Handle ?? 0;
        public int rootCount => m_Data?.m_Roots.Count ?? 0;
        public bool IsValid() => m_Data != null;

        public GameObject[] GetRootGameObjects() => m_Data?.m_Roots.ToArray() ?? new GameObject[0];

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (m_Data != null) rootGameObjects.AddRange(m_Data.m_Roots);
        }

        public bool Equals(Scene other) => m_Data == other.m_Data;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Data == rhs.m_Data;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Data != rhs.m_Data;
    }

    /// <summary>
    /// Scenes by name (or by a path whose file name is the scene name). Async loads and unloads run at the
    /// start of the next Engine.Step (a load waits while allowSceneActivation is false, at progress 0.9).
    /// </summary>
    public static class SceneManager
    {
        static readonly List<SceneData> s_scenes = new List<SceneData>();
        static readonly List<(AsyncOperation op, Action run, bool isLoad)> s_pending = new List<(AsyncOperation, Action, bool)>();
        static SceneData s_active;
        static SceneData s_dontDestroy;
        static SceneData s_loading;

        public static int sceneCount => s_scenes.Count;

        /// <summary>Where a new GameObject goes: the scene being loaded, else the active one.</summary>
        internal static SceneData TargetScene()
        {
            if (s_loading != null) return s_loading;
            if (s_active == null) s_active = NewScene("Untitled", "");
            return s_active;
        }

        static SceneData NewScene(string name, string path)
        {
            var scene = new SceneData(name, path) { m_Loaded = true };
            s_scenes.Add(scene);
            return scene;
        }

        internal static IEnumerable<GameObject> AllRootObjects()
        {
            foreach (SceneData scene in s_scenes.ToArray())
            {
                foreach (GameObject go in scene.m_Roots.ToArray()) yield return go;
            }
            if (s_dontDestroy != null)
            {
                foreach (GameObject go in s_dontDestroy.m_Roots.ToArray()) yield return go;
            }
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.m_Scene == null) return;
            s_dontDestroy ??= new SceneData("DontDestroyOnLoad", "") { m_Loaded = true };
            root.m_Scene.m_Roots.Remove(root);
            SceneData.SetSceneRecursive(root, s_dontDestroy);
            s_dontDestroy.m_Roots.Add(root);
        }

        public static Scene GetActiveScene() => new Scene(TargetScene());

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_Data == null || !s_scenes.Contains(scene.m_Data)) return false;
            s_active = scene.m_Data;
            return true;
        }

        public static Scene GetSceneByName(string name) => new Scene(s_scenes.Find(s => s.m_Name == name));

        public static Scene GetSceneByPath(string scenePath) =>
            new Scene(s_scenes.Find(s => s.m_Path == scenePath) ?? s_scenes.Find(s => s.m_Name == SceneName(scenePath)));

        public static Scene GetSceneAt(int index) => new Scene(s_scenes[index]);

        static string SceneName(string nameOrPath) => Path.GetFileNameWithoutExtension(nameOrPath);

        #region Load

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>Loads at once (the stand-in does not wait for the end of the frame).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadNow(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_pending.Add((op, () => LoadNow(sceneName, mode), true));
            return op;
        }

        static SceneData LoadNow(string sceneName, LoadSceneMode mode)
        {
            string name = SceneName(sceneName);
            string file = Path.Combine(Engine.ResourcesRoot, "Scenes", name + ".json");
            // A missing scene throws here, and for an async load it throws later, when
            // ProcessPending runs the request; Unity instead logs an error that the scene couldn't
            // be loaded, and LoadSceneAsync returns null.
            if (!File.Exists(file)) throw new FileNotFoundException($"Scene '{sceneName}' not found", file);
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in s_scenes.ToArray()) UnloadNow(old, false);
            }
            // The path is the given name if it contains a slash, else Scenes/<name>; Unity's scene
            // path is the full asset path, such as Assets/…/<name>.unity.
            SceneData scene = NewScene(name, sceneName.Contains('/') ? sceneName : "Scenes/" + name);
            if (mode == LoadSceneMode.Single) s_active = scene;
            SceneData outer = s_loading;
            s_loading = scene;
            try
            {
                AssetReader.ReadScene(file, scene);
            }
            finally
            {
                s_loading = outer;
            }
            return scene;
        }

        #endregion

        #region Unload

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unloading the only loaded scene is queued here, and the active scene then becomes
            // null until TargetScene makes an "Untitled" one; Unity rejects this case as not
            // supported and returns null.
            if (scene.m_Data == null || !s_scenes.Contains(scene.m_Data)) return null;
            var op = new AsyncOperation();
            s_pending.Add((op, () => UnloadNow(scene.m_Data, true), false));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = GetSceneByPath(sceneName);
            return scene.IsValid() ? UnloadSceneAsync(scene) : null;
        }

        /// <summary>Destroys the scene's objects at once (OnDisable/OnDestroy run).</summary>
        static void UnloadNow(SceneData scene, bool keepAnActiveScene)
        {
            if (!s_scenes.Remove(scene)) return;
            foreach (GameObject go in scene.m_Roots.ToArray()) Engine.DestroyNow(go);
            scene.m_Loaded = false;
            if (s_active == scene) s_active = keepAnActiveScene && s_scenes.Count > 0 ? s_scenes[0] : null;
        }

        #endregion

        /// <summary>Runs the async loads/unloads requested before this frame (called by Engine.Step).</summary>
        internal static void ProcessPending()
        {
            // Only loads wait on allowSceneActivation, so requests queued after a held-back load
            // still run; in Unity a load held back this way also holds back the async operations
            // queued after it.
            var ready = s_pending.FindAll(p => !p.isLoad || p.op.allowSceneActivation);
            s_pending.RemoveAll(p => !p.isLoad || p.op.allowSceneActivation);
            foreach (var waiting in s_pending) waiting.op.progress = 0.9f;
            foreach ((AsyncOperation op, Action run, bool _) in ready)
            {
                run();
                op.Complete();
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in new List<GameObject>(AllRootObjects())) Engine.DestroyNow(go);
            s_scenes.Clear();
            s_pending.Clear();
            s_active = s_dontDestroy = s_loading = null;
        }
    }
}

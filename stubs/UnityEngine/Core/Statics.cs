// Stand-in for Unity's Time, Debug, Application, Screen, Cursor and LayerMask (UnityEngine): fixed 1/60 s clock, console log, paths.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Frame clock advanced by Engine.Step: fixed 1/60 s frames, scaled by timeScale.</summary>
    public static class Time
    {
        internal const float FrameTime = 1f / 60f;
        internal static double s_time, s_unscaledTime, s_fixedTime;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        internal static int s_frameCount;
        internal static bool s_inFixedStep;

        public static float time => (float)(s_inFixedStep ? s_fixedTime : s_time);
        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : s_deltaTime;
        public static float unscaledTime => (float)s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float fixedTime => (float)s_fixedTime;
        /// <summary>
        /// The default here is 1/60 s, while Unity's default fixed timestep is 0.02 s.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = FrameTime;
        /// <summary>
        /// This is the summed unscaled frame time, not the wall clock that Unity reports, so it
        /// advances by exactly 1/60 s per Step however long a frame really takes.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_unscaledTime;
        public static int frameCount => s_frameCount;
        public static float timeScale { get; set; } = 1f;

        internal static void Reset()
        {
            s_time = s_unscaledTime = s_fixedTime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0;
            s_frameCount = 0;
            s_inFixedStep = false;
            fixedDeltaTime = FrameTime;
            timeScale = 1f;
        }

        internal static void Advance()
        {
            s_frameCount++;
            s_unscaledDeltaTime = FrameTime;
            s_deltaTime = FrameTime * timeScale;
            s_unscaledTime += FrameTime;
            s_time += (double)FrameTime * timeScale;
        }
    }

    /// <summary>Writes to Console.Out and raises Logged (for tests).</summary>
    public static class Debug
    {
        public static event Action<string, LogType> Logged;

        internal static void Write(LogType type, string message)
        {
            string prefix = type switch
            {
                LogType.Warning => "Warning: ",
                LogType.Error => "Error: ",
                LogType.Assert => "Assertion failed: ",
                LogType.Exception => "Exception: ",
                _ => "",
            };
            Console.Out.WriteLine(prefix + message);
            Logged?.Invoke(message, type);
        }

        static string Text(object message) => message?.ToString() ?? "Null";

        public static void Log(object message) => Write(LogType.Log, Text(message));
        public static void Log(object message, Object context) => Write(LogType.Log, Text(message));
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message));
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, Text(message));
        public static void LogError(object message, Object context) => Write(LogType.Error, Text(message));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.ToString());
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception.ToString());

        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, Text(message));
        }

        /// <summary>
        /// These bodies are empty and draw nothing; Unity draws these lines in the editor's Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Application
    {
        /// <summary>$PLANTSGAME_DATA if set, else ~/.local/share/PlantsGame; created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("PLANTSGAME_DATA");
                string path = !string.IsNullOrEmpty(env)
                    ? env
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "PlantsGame");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string productName => "PlantsGame";
        public static string companyName => "DefaultCompany";
        public static string version => "1.0.0";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        /// <summary>
        /// The value is only stored: Time.Advance steps a fixed 1/60 s whatever it holds, whereas
        /// Unity paces frames by it.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Sets Engine.QuitRequested; OnApplicationQuit is sent at the end of the current Step.</summary>
        public static void Quit() => Engine.QuitRequested = true;

        /// <summary>
        /// The URL is only logged, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            fullScreen = true;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size is visible at once; Unity applies a resolution switch only when the
            // current frame has finished.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    /// <summary>Layer table: Unity's built-ins, then the game's layers (002_PlantsGame/src/Layers.cs) from 8 up.</summary>
    public struct LayerMask
    {
        static readonly string[] s_layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Throwables", "ClumpItem", "Blocks", "BlocksUnfocused", "BlocksTiny", "Plants", "PlantsUnfocused", "Fruit",
            "Birds", "Interactable",
        };

        int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_layers, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < s_layers.Length ? s_layers[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}

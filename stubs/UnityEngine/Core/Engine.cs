// Stand-in for Unity's player loop (UnityEngine): the entry for host and tests, messages by reflection, coroutines, deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the engine's part: one Step is one frame of 1/60 s. Frame order: Time advance, EarlyUpdate,
    /// pending scene loads/unloads, Start of newly enabled behaviours, FixedUpdate + AfterFixedUpdate (per
    /// fixed step of fixedDeltaTime in scaled time, so once a frame at timeScale 1), Update, coroutines,
    /// AfterUpdate, LateUpdate, AfterLateUpdate, OnGUI, EndOfFrame, deferred Destroy, then OnApplicationQuit once
    /// after Application.Quit. Exceptions from messages, coroutines and hooks are logged (Debug.LogException)
    /// and the frame goes on, as in Unity.
    /// </summary>
    public static class Engine
    {
        public static bool QuitRequested { get; internal set; }

        static string s_resourcesRoot;

        public static string ResourcesRoot
        {
            get => s_resourcesRoot ??= Path.Combine(AppContext.BaseDirectory, "Resources");
            set => s_resourcesRoot = value;
        }

        public static event Action EarlyUpdate;
        public static event Action AfterFixedUpdate;
        public static event Action AfterUpdate;
        public static event Action AfterLateUpdate;
        public static event Action EndOfFrame;
        public static event Action Resetting;

        internal static int s_assetMode; // > 0: new GameObjects are assets (no scene, no messages)
        internal static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> s_toDestroy = new List<(Object, double)>();
        static readonly List<MethodInfo> s_afterSceneLoad = new List<MethodInfo>();
        static bool s_quitSent;

        #region Entry

        /// <summary>
        /// Runs the static [RuntimeInitializeOnLoadMethod] methods of the assemblies; those of load type
        /// AfterSceneLoad wait for the next LoadScene.
        /// </summary>
        public static void RunRuntimeInitializers(params Assembly[] assemblies)
        {
            var methods = new List<(MethodInfo m, RuntimeInitializeLoadType type)>();
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null) methods.Add((m, attr.loadType));
                    }
                }
            }
            RuntimeInitializeLoadType[] order =
            {
                RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
            };
            foreach (RuntimeInitializeLoadType loadType in order)
            {
                foreach (var (m, type) in methods)
                {
                    if (type == loadType) Invoke(m, null);
                }
            }
            s_afterSceneLoad.AddRange(methods.Where(x => x.type == RuntimeInitializeLoadType.AfterSceneLoad).Select(x => x.m));
        }

        /// <summary>Loads Scenes/&lt;name&gt;.json at once in single mode (Awake/OnEnable run now, Start at the next Step).</summary>
        public static void LoadScene(string name)
        {
            SceneManager.LoadScene(name, LoadSceneMode.Single);
            MethodInfo[] pending = s_afterSceneLoad.ToArray();
            s_afterSceneLoad.Clear();
            foreach (MethodInfo m in pending) Invoke(m, null);
        }

        public static void Step()
        {
            Time.Advance();
            Raise(EarlyUpdate);
            SceneManager.ProcessPending();

            for (int i = 0; i < s_behaviours.Count; i++)
            {
                Behaviour b = s_behaviours[i];
                if (b.m_Running && !b.m_Started)
                {
                    b.m_Started = true;
                    if (Send(b, Msg.Start) is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
            }

            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-7)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixedStep = true;
                try
                {
                    SendToStarted(Msg.FixedUpdate);
                    Raise(AfterFixedUpdate);
                }
                finally
                {
                    Time.s_inFixedStep = false;
                }
            }

            SendToStarted(Msg.Update);
            StepCoroutines();
            Raise(AfterUpdate);
            SendToStarted(Msg.LateUpdate);
            Raise(AfterLateUpdate);
            // OnGUI is sent once a frame here, while Unity sends it once per GUI event, usually at
            // least a layout and a repaint pass each frame.
            SendToStarted(Msg.OnGUI);
            Raise(EndOfFrame);
            DestroyDue();
            s_behaviours.RemoveAll(b => b.m_Destroyed);

            // Only OnApplicationQuit is sent, and the objects stay live afterwards. In Unity,
            // quitting then disables and destroys the scene objects, so OnDisable and OnDestroy
            // follow.
            if (QuitRequested && !s_quitSent)
            {
                s_quitSent = true;
                foreach (Behaviour b in s_behaviours.ToArray())
                {
                    if (b.m_Running) Send(b, Msg.OnApplicationQuit);
                }
            }
        }

        /// <summary>
        /// Destroys every scene object (OnDisable/OnDestroy run) and the cached Resources assets, raises
        /// Resetting, then clears scenes, time, pending work and the quit flag.
        /// </summary>
        public static void Reset()
        {
            SceneManager.Reset();
            AssetReader.Reset();
            Raise(Resetting);
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_toDestroy.Clear();
            s_afterSceneLoad.Clear();
            s_assetMode = 0;
            Time.Reset();
            Screen.Reset();
            QuitRequested = false;
            s_quitSent = false;
        }

        static void Raise(Action hook)
        {
            if (hook == null) return;
            foreach (Action a in hook.GetInvocationList())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        #endregion

        #region Messages

        internal enum Msg { Awake, OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate, OnApplicationQuit, OnDestroy, OnGUI }

        static readonly string[] s_msgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> s_msgCache = new Dictionary<Type, MethodInfo[]>();

        /// <summary>The most derived parameterless method of each message name, private ones included.</summary>
        static MethodInfo[] Messages(Type type)
        {
            if (s_msgCache.TryGetValue(type, out MethodInfo[] found)) return found;
            found = new MethodInfo[s_msgNames.Length];
            for (Type t = type; t != null && t != typeof(Behaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int index = Array.IndexOf(s_msgNames, m.Name);
                    if (index >= 0 && found[index] == null && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) found[index] = m;
                }
            }
            s_msgCache[type] = found;
            return found;
        }

        internal static object Send(Object target, Msg msg)
        {
            MethodInfo m = Messages(target.GetType())[(int)msg];
            return m == null ? null : Invoke(m, target);
        }

        static object Invoke(MethodInfo m, object target)
        {
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        static void SendToStarted(Msg msg)
        {
            int count = s_behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                Behaviour b = s_behaviours[i];
                if (b.m_Running && b.m_Started) Send(b, msg);
            }
        }

        internal static void Register(Behaviour b) => s_behaviours.Add(b);

        /// <summary>Brings the messages of a live object's hierarchy up to date (parents before children).</summary>
        internal static void Refresh(GameObject go)
        {
            if (go == null || go.m_Scene == null) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is Behaviour b) b.Refresh();
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) Refresh(child.gameObject);
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested at once.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0)
                {
                    co.m_Done = true;
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = current;
                co.m_YieldFrame = Time.frameCount;
                if (current is WaitForSeconds w) co.m_ResumeAt = Time.s_time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (co.m_YieldFrame >= Time.frameCount) return false;
            switch (co.m_Wait)
            {
                case WaitForSeconds _: return Time.s_time + 1e-6 >= co.m_ResumeAt;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.m_Done;
                default: return true;
            }
        }

        static void StepCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (!co.m_Done && !co.m_Owner) co.m_Done = true;
                if (!co.m_Done && Ready(co)) Advance(co);
            }
            s_coroutines.RemoveAll(co => co.m_Done);
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_toDestroy.Add((obj, Time.s_time + delay));
        }

        static void DestroyDue()
        {
            while (true)
            {
                int index = s_toDestroy.FindIndex(x => x.due <= Time.s_time + 1e-6);
                if (index < 0) return;
                Object obj = s_toDestroy[index].obj;
                s_toDestroy.RemoveAt(index);
                if (obj) DestroyNow(obj);
            }
        }

        /// <summary>OnDisable and OnDestroy, then detach and mark destroyed (fake null from here on).</summary>
        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    MarkDying(go);
                    Refresh(go);
                    SendOnDestroy(go);
                    Transform t = go.transform;
                    if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
                    else go.m_Scene?.m_Roots.Remove(go);
                    MarkDestroyed(go);
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
                    break;
                case Component c:
                    if (c is Behaviour b)
                    {
                        b.m_Dying = true;
                        b.Refresh();
                        if (b.m_Awoken) Send(b, Msg.OnDestroy);
                        if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                    }
                    c.m_GameObject.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                default:
                    if (obj is ScriptableObject)
                    {
                        Send(obj, Msg.OnDisable);
                        Send(obj, Msg.OnDestroy);
                    }
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void MarkDying(GameObject go)
        {
            go.m_Dying = true;
            foreach (Transform child in go.transform.m_Children) MarkDying(child.gameObject);
        }

        static void SendOnDestroy(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is Behaviour b && b.m_Awoken) Send(b, Msg.OnDestroy);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) SendOnDestroy(child.gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            foreach (Transform child in go.transform.m_Children) MarkDestroyed(child.gameObject);
        }

        #endregion
    }
}

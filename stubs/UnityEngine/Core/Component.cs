// Stand-in for Unity's Component, Behaviour, MonoBehaviour, ScriptableObject and TextAsset (UnityEngine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.tag == tag;

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    }

    /// <summary>A component that can be enabled; gets the messages (Awake, OnEnable, Start, Update ...).</summary>
    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool m_Awoken;
        internal bool m_Running;  // OnEnable sent, OnDisable not yet
        internal bool m_Started;
        internal bool m_Dying;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Refresh();
            }
        }

        internal void SetEnabledRaw(bool value) => _enabled = value;

        public bool isActiveAndEnabled => m_Running;

        /// <summary>
        /// Brings the messages up to date with the state: Awake once the object is live and active in
        /// hierarchy (even if disabled), then OnEnable/OnDisable on changes of "active and enabled".
        /// </summary>
        internal void Refresh()
        {
            GameObject go = m_GameObject;
            if (go == null || go.m_Scene == null) return;
            bool active = !m_Dying && !go.m_Dying && !m_Destroyed && go.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                Engine.Register(this);
                Engine.Send(this, Engine.Msg.Awake);
                active = !m_Dying && !go.m_Dying && !m_Destroyed && go.activeInHierarchy;
            }
            bool want = active && _enabled;
            if (want && !m_Running)
            {
                m_Running = true;
                Engine.Send(this, Engine.Msg.OnEnable);
            }
            else if (!want && m_Running)
            {
                m_Running = false;
                Engine.Send(this, Engine.Msg.OnDisable);
            }
            if (!active && this is MonoBehaviour mb) mb.StopAllCoroutines();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; then once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.m_Done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Engine.s_coroutines)
            {
                if (co.m_Owner == this && co.m_Routine == routine) co.m_Done = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Engine.s_coroutines)
            {
                if (co.m_Owner == (object)this) co.m_Done = true;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Constructs the object and sends Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialized.FillNulls(so);
            Awaken(so);
            return so;
        }

        internal static void Awaken(ScriptableObject so)
        {
            Engine.Send(so, Engine.Msg.Awake);
            Engine.Send(so, Engine.Msg.OnEnable);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
        /// <summary>
        /// bytes is the UTF-8 encoding of text in this stub, so content that is not valid UTF-8
        /// can't come back intact. Unity instead returns the asset's raw file bytes, which may be
        /// binary.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
        public override string ToString() => text;
    }
}

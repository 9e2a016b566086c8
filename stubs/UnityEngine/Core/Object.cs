// Stand-in for Unity's Object (UnityEngine): identity, name, fake null, Destroy, Instantiate, FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null and converts to false
    /// (Unity's "fake null"); Destroy takes effect at the end of the frame.
    /// </summary>
    public class Object
    {
        static int s_nextInstanceId;

        int _instanceId = ++s_nextInstanceId;
        string _name = "";
        internal bool m_Destroyed;

        public string name
        {
            get => this is Component c && c.m_GameObject is GameObject go ? go._name : _name;
            set
            {
                if (this is Component c && c.m_GameObject is GameObject go) go._name = value;
                else _name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _instanceId;

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other) => (other == null || other is Object) && CompareBaseObjects(this, other as Object);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool CompareBaseObjects(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null);
            bool yNull = ReferenceEquals(y, null);
            if (xNull && yNull) return true;
            if (yNull) return x.m_Destroyed;
            if (xNull) return y.m_Destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

        /// <summary>Copy with a fresh identity (used by Instantiate of plain assets).</summary>
        internal Object CloneShallow()
        {
            var copy = (Object)MemberwiseClone();
            copy._instanceId = ++s_nextInstanceId;
            return copy;
        }

        #region Destroy

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj) Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored here, so an asset is destroyed like any other
            // object; Unity refuses to destroy an asset unless this argument is true.
            if (obj) Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Even when called on a child or a component of a child, the whole hierarchy is moved
            // from its root; Unity instead warns that DontDestroyOnLoad only works for root
            // GameObjects and leaves a child in place.
            if (go) SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
        }

        #endregion

        #region Instantiate

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, false, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);

        #endregion

        #region Find

        /// <summary>Components (or GameObjects) of the type on objects in loaded scenes; prefab assets are never found.</summary>
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (GameObject root in SceneManagement.SceneManager.AllRootObjects())
            {
                Collect(root, type, includeInactive, result);
            }
            return result.ToArray();
        }

        static void Collect(GameObject go, Type type, bool includeInactive, List<Object> result)
        {
            if (!includeInactive && !go.activeSelf) return;
            if (type.IsInstanceOfType(go)) result.Add(go);
            foreach (Component c in go.m_Components)
            {
                if (type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                Collect(child.gameObject, type, includeInactive, result);
            }
        }

        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            Object[] all = FindObjectsOfType(type, includeInactive);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T), includeInactive), o => (T)o);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);

        #endregion
    }
}

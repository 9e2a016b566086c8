// Stand-in for Unity's Instantiate (UnityEngine): deep copy of a hierarchy with Unity's serialized-field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Which fields Unity serializes, shared by Instantiate, the asset reader and JsonUtility: public or
    /// [SerializeField] instance fields, not static/readonly/[NonSerialized], of a serializable type. The
    /// stand-ins' own types (this assembly) count all their instance fields of a serializable type, since
    /// they stand for native state that Unity would copy.
    /// </summary>
    internal static class Serialized
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Type[] s_coreTypes =
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject),
            typeof(Transform), typeof(GameObject),
        };

        internal static bool IsStub(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && Array.IndexOf(s_coreTypes, t) < 0; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerializedField(f)) list.Add(f);
                }
            }
            return s_fields[type] = list.ToArray();
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (!IsSerializableType(f.FieldType)) return false;
            if (IsStub(f.DeclaringType)) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized;
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsByRef) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.IsInterface || t.IsAbstract) return false;
            return t.IsValueType || t.IsSerializable || IsStub(t);
        }

        static bool IsElementType(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);

        /// <summary>
        /// As Unity's serializer leaves them: the game's null serialized lists, arrays and [Serializable]
        /// class values become empty ones (nested up to Unity's depth limit).
        /// </summary>
        internal static void FillNulls(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                if (IsStub(f.DeclaringType) || f.GetValue(target) != null || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) continue;
                if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType || !t.IsValueType)
                {
                    object value = New(t);
                    if (!t.IsGenericType) FillNulls(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        /// <summary>A new instance running the field initializers when there is a parameterless constructor.</summary>
        internal static object New(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component) return CloneHierarchy(original, parent, worldPositionStays, position, rotation);
            Object copy;
            if (original is ScriptableObject so)
            {
                copy = (Object)Serialized.New(so.GetType());
                CopyFields(so, copy, new Dictionary<object, object>());
            }
            else
            {
                ConstructorInfo ctor = original.GetType().GetConstructor(new[] { original.GetType() });
                copy = ctor != null ? (Object)ctor.Invoke(new object[] { original }) : original.CloneShallow();
            }
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject created) ScriptableObject.Awaken(created);
            return copy;
        }

        static Object CloneHierarchy(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            Engine.s_assetMode++;
            try
            {
                copy = CloneTree(source, map);
                foreach (KeyValuePair<object, object> pair in map)
                {
                    if (pair.Key is Component c) CopyFields(c, pair.Value, map);
                }
            }
            finally
            {
                Engine.s_assetMode--;
            }
            copy.name = source.name + "(Clone)";
            Transform t = copy.transform;
            if (parent != null)
            {
                t.SetParentInternal(parent, false);
                if (worldPositionStays && position == null)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            else
            {
                SceneData scene = SceneManager.TargetScene();
                SceneData.SetSceneRecursive(copy, scene);
                scene.m_Roots.Add(copy);
                if (position == null)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            if (position != null)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            Engine.Refresh(copy);
            return (Object)map[original];
        }

        /// <summary>Same objects and component types, empty; transforms keep their local values.</summary>
        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name);
            copy.SetActiveRaw(source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            foreach (Component c in source.m_Components)
            {
                Component target = c is Transform ? copy.AddComponent(c.GetType()) : (Component)Serialized.New(c.GetType());
                if (!(c is Transform)) copy.AttachComponent(target);
                if (c is Behaviour b) ((Behaviour)target).SetEnabledRaw(b.enabled);
                target.hideFlags = c.hideFlags;
                map[c] = target;
            }
            Transform st = source.transform, ct = copy.transform;
            ct.m_LocalPosition = st.m_LocalPosition;
            ct.m_LocalRotation = st.m_LocalRotation;
            ct.m_LocalScale = st.m_LocalScale;
            foreach (Transform child in st.m_Children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParentInternal(ct, false);
            }
            return copy;
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Serialized.Fields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
        }

        /// <summary>Objects inside the copied hierarchy map to their copies, other Objects are shared; the rest is deep.</summary>
        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType(), list.Count);
                    foreach (object item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || !Serialized.IsSerializableType(type)) return value;
            // A field holding an instance of a derived [Serializable] class keeps that derived
            // type in this stub, because the copy is built from the value's runtime type. Unity's
            // serializer, without [SerializeReference], stores such a value as the field's
            // declared type, so the same field in a clone made by Unity holds a base-class
            // instance.
            object copy = type.IsValueType ? value : Serialized.New(type);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}

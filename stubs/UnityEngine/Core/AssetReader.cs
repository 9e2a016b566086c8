// Stand-in for Unity's Resources and asset/scene deserialization (UnityEngine): reads JSON files under Engine.ResourcesRoot.
//
// Data format (one JSON file per asset, <ResourcesRoot>/<path>.json; scenes in <ResourcesRoot>/Scenes/<name>.json):
//   ScriptableObject (or other asset):  {"$type": "PlantsGame.GameConfig", "<field>": value, ...}
//   Prefab:  {"$type": "GameObject", "name": "Block", "active": true, "layer": "Blocks" (or int), "tag": "Untagged",
//             "position": [x,y,z], "rotation": [x,y,z] (local euler degrees), "scale": [x,y,z],
//             "components": [ {"$type": "PlantsGame.Blocks.Block", "enabled": true, "<field>": value, ...} ],
//             "children": [ <GameObject without "$type"> ... ] }
//            A component listed whose exact type is already on the object (added by [RequireComponent]) is
//            that same component; {"$type": "RectTransform", ...} turns the Transform into a RectTransform.
//   Scene:   {"objects": [ <GameObject> ... ]}
//   "$type": full type name, or a simple name when only one loaded type of the expected kind has it.
//   Members: a serialized field by name (public or [SerializeField]; the stand-ins' own types: any field),
//            else an auto-property's backing field, else a property with a setter (e.g. "enabled", "size").
//   Values:  numbers, strings, bools; arrays and List<T> as JSON arrays; Vector2/3/4 as [x,y(,z(,w))];
//            Quaternion as euler degrees [x,y,z]; Color as [r,g,b(,a)] or "#RRGGBB(AA)"; enums by name
//            ("A, B" for flags) or number; LayerMask as an array of layer names or an int;
//            AnimationCurve as [[time,value(,inTangent,outTangent)], ...];
//            Gradient as {"colorKeys": [[t,r,g,b], ...], "alphaKeys": [[t,a], ...]};
//            [Serializable] classes/structs as JSON objects of their fields (an optional "$type" picks a subclass).
//   UnityEngine.Object references: a string. "#A/B/C" = the object at that name path inside the same file,
//            starting at a root object's name (for a component-typed field: that component on it; for
//            GameObject/Object fields: the GameObject); any other string = a Resources path (for a component-
//            typed field: that component on the prefab's root). A path with no file, for a field of a plain
//            asset type (Material, Texture2D, Mesh ...), gives a blank asset of that type named after the path.
//            An inline {"$type": ...} object for an asset-typed field (e.g. a ScriptableObject) creates an unnamed
//            asset in place.
//   In a scene only: a serialized field of a concrete Component type (declared by a game type) that the file
//            leaves out and that is still null gets a new child GameObject named after the field with that
//            component (AddComponent, so [RequireComponent] holds), recursively for the components on that
//            child, except for a type already on the chain above it.
// Assets are cached by path (the same instance on each Load until Engine.Reset); prefabs live outside any scene
// and get no messages; a ScriptableObject gets Awake/OnEnable once its fields are set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => AssetReader.Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => AssetReader.Load(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => (T)AssetReader.Load(path, typeof(T));
    }

    internal static class AssetReader
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static Dictionary<string, List<Type>> s_typesByName;
        static int s_assemblyCount;

        /// <summary>Per file: its root objects (for "#path" references) and the members to fill after building.</summary>
        sealed class Context
        {
            public string File;
            public readonly List<GameObject> Roots = new List<GameObject>();
            public readonly List<(Component component, JObject data)> Components = new List<(Component, JObject)>();
        }

        internal static void Reset()
        {
            foreach (Object asset in s_cache.Values)
            {
                if (asset) Engine.DestroyNow(asset);
            }
            s_cache.Clear();
        }

        internal static Object Load(string path, Type type)
        {
            if (!s_cache.TryGetValue(path, out Object asset) || !asset)
            {
                string file = Path.Combine(Engine.ResourcesRoot, path + ".json");
                if (!File.Exists(file)) return null;
                // A type that reads its own data format (e.g. InputActionAsset) declares
                // public static object FromResourceJson(string json).
                MethodInfo reader = type.GetMethod("FromResourceJson", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                asset = reader != null ? (Object)reader.Invoke(null, new object[] { File.ReadAllText(file) }) : ReadAsset(file, path);
                if (reader != null)
                {
                    asset.name = Path.GetFileName(path);
                    s_cache[path] = asset;
                }
            }
            return Pick(asset, type);
        }

        static Object Pick(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) return go.GetComponent(type);
            return null;
        }

        static Object ReadAsset(string file, string path)
        {
            JObject data = JObject.Parse(File.ReadAllText(file));
            var ctx = new Context { File = file };
            string typeName = (string)data["$type"];
            Engine.s_assetMode++;
            try
            {
                if (typeName == null || typeName == "GameObject")
                {
                    GameObject go = BuildObject(data, ctx, null);
                    if (data["name"] == null) go.name = Path.GetFileName(path);
                    ctx.Roots.Add(go);
                    s_cache[path] = go;
                    FillComponents(ctx);
                    return go;
                }
                Object asset = NewAsset(ResolveType(typeName, typeof(Object), ctx));
                Serialized.FillNulls(asset);
                asset.name = Path.GetFileName(path);
                s_cache[path] = asset;
                Fill(asset, data, ctx);
                if (asset is ScriptableObject so) ScriptableObject.Awaken(so);
                return asset;
            }
            finally
            {
                Engine.s_assetMode--;
            }
        }

        /// <summary>Builds the scene's objects outside any scene, then moves them in and sends Awake/OnEnable.</summary>
        internal static void ReadScene(string file, SceneData scene)
        {
            JObject data = JObject.Parse(File.ReadAllText(file));
            var ctx = new Context { File = file };
            Engine.s_assetMode++;
            try
            {
                foreach (JObject o in data["objects"] ?? new JArray()) ctx.Roots.Add(BuildObject(o, ctx, null));
                FillComponents(ctx);
                foreach ((Component c, JObject d) in ctx.Components.ToArray()) AddMissingReferences(c, d, new List<Type> { c.GetType() });
            }
            finally
            {
                Engine.s_assetMode--;
            }
            foreach (GameObject root in ctx.Roots)
            {
                SceneData.SetSceneRecursive(root, scene);
                scene.m_Roots.Add(root);
            }
            foreach (GameObject root in ctx.Roots) Engine.Refresh(root);
        }

        #region Objects

        static GameObject BuildObject(JObject data, Context ctx, Transform parent)
        {
            var go = new GameObject((string)data["name"] ?? "GameObject");
            if (parent != null) go.transform.SetParentInternal(parent, false);
            foreach (JProperty p in data.Properties())
            {
                switch (p.Name)
                {
                    case "$type": case "name": case "components": case "children": break;
                    case "active": go.SetActiveRaw((bool)p.Value); break;
                    case "layer": go.layer = p.Value.Type == JTokenType.String ? Layer((string)p.Value, ctx) : (int)p.Value; break;
                    case "tag": go.tag = (string)p.Value; break;
                    case "position": go.transform.m_LocalPosition = (Vector3)Read(p.Value, typeof(Vector3), ctx); break;
                    case "rotation": go.transform.m_LocalRotation = (Quaternion)Read(p.Value, typeof(Quaternion), ctx); break;
                    case "scale": go.transform.m_LocalScale = (Vector3)Read(p.Value, typeof(Vector3), ctx); break;
                    default: throw Error(ctx, $"GameObject '{go.name}' has no member '{p.Name}'");
                }
            }
            var listed = new List<Component>();
            foreach (JObject c in data["components"] ?? new JArray())
            {
                Type type = ResolveType((string)c["$type"], typeof(Component), ctx);
                Component component = go.m_Components.Find(x => x.GetType() == type && !(x is Transform) && !listed.Contains(x))
                    ?? go.AddComponent(type);
                listed.Add(component);
                ctx.Components.Add((component, c));
            }
            foreach (JObject child in data["children"] ?? new JArray()) BuildObject(child, ctx, go.transform);
            return go;
        }

        static int Layer(string name, Context ctx)
        {
            int layer = LayerMask.NameToLayer(name);
            return layer >= 0 ? layer : throw Error(ctx, $"unknown layer '{name}'");
        }

        static void FillComponents(Context ctx)
        {
            foreach ((Component c, JObject data) in ctx.Components) Fill(c, data, ctx);
        }

        static void AddMissingReferences(Component c, JObject data, List<Type> chain)
        {
            foreach (FieldInfo f in Serialized.Fields(c.GetType()))
            {
                Type type = f.FieldType;
                if (Serialized.IsStub(f.DeclaringType) || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) continue;
                if ((data != null && data.ContainsKey(f.Name)) || (Object)f.GetValue(c) || chain.Any(type.IsAssignableFrom)) continue;
                var child = new GameObject(f.Name);
                child.transform.SetParentInternal(c.transform, false);
                f.SetValue(c, child.AddComponent(type));
                var below = new List<Type>(chain);
                below.AddRange(child.m_Components.Select(x => x.GetType()));
                foreach (Component added in child.m_Components.ToArray()) AddMissingReferences(added, null, below);
            }
        }

        static Object NewAsset(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            ConstructorInfo ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(c => c.GetParameters().All(p => p.ParameterType != type))
                .OrderBy(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (ctor == null) return (Object)Serialized.New(type);
            object[] args = ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            return (Object)ctor.Invoke(args);
        }

        #endregion

        #region Members and values

        static void Fill(object target, JObject data, Context ctx)
        {
            Type type = target.GetType();
            foreach (JProperty p in data.Properties())
            {
                if (p.Name == "$type") continue;
                FieldInfo field = Serialized.Fields(type).FirstOrDefault(f => f.Name == p.Name) ?? BackingField(type, p.Name);
                if (field != null)
                {
                    field.SetValue(target, Read(p.Value, field.FieldType, ctx));
                    continue;
                }
                PropertyInfo prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                MethodInfo setter = prop?.GetSetMethod(true);
                if (setter == null) throw Error(ctx, $"{type.Name} has no serialized field '{p.Name}'");
                setter.Invoke(target, new[] { Read(p.Value, prop.PropertyType, ctx) });
            }
        }

        static FieldInfo BackingField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField("<" + name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        static object Read(JToken token, Type type, Context ctx)
        {
            if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return ReadReference(token, type, ctx);
            if (type == typeof(string)) return (string)token;
            if (type.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, (long)token);
            }
            if (type.IsPrimitive) return token.ToObject(type);
            if (type == typeof(Vector2)) return new Vector2(F(token, 0), F(token, 1));
            if (type == typeof(Vector3)) return new Vector3(F(token, 0), F(token, 1), F(token, 2));
            if (type == typeof(Vector4)) return new Vector4(F(token, 0), F(token, 1), F(token, 2), F(token, 3));
            if (type == typeof(Quaternion)) return Quaternion.Euler(F(token, 0), F(token, 1), F(token, 2));
            if (type == typeof(Color)) return ReadColor(token);
            if (type == typeof(LayerMask))
            {
                if (token.Type == JTokenType.Integer) return (LayerMask)(int)token;
                int mask = 0;
                foreach (JToken name in token) mask |= 1 << Layer((string)name, ctx);
                return (LayerMask)mask;
            }
            if (type == typeof(AnimationCurve))
            {
                return new AnimationCurve(token.Select(k => k.Count() >= 4
                    ? new Keyframe(F(k, 0), F(k, 1), F(k, 2), F(k, 3))
                    : new Keyframe(F(k, 0), F(k, 1))).ToArray());
            }
            if (type == typeof(Gradient))
            {
                var gradient = new Gradient();
                gradient.SetKeys(
                    (token["colorKeys"] ?? new JArray()).Select(k => new GradientColorKey(new Color(F(k, 1), F(k, 2), F(k, 3)), F(k, 0))).ToArray(),
                    (token["alphaKeys"] ?? new JArray()).Select(k => new GradientAlphaKey(F(k, 1), F(k, 0))).ToArray());
                return gradient;
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                JToken[] items = token.ToArray();
                Array array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(Read(items[i], element, ctx), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in token) list.Add(Read(item, element, ctx));
                return list;
            }
            if (token is JObject obj)
            {
                Type actual = obj["$type"] != null ? ResolveType((string)obj["$type"], type, ctx) : type;
                object value = Serialized.New(actual);
                if (!actual.IsValueType) Serialized.FillNulls(value);
                Fill(value, obj, ctx);
                return value;
            }
            return token.ToObject(type);
        }

        static float F(JToken array, int index) => array.Count() > index ? (float)array[index] : 0f;

        static Color ReadColor(JToken token)
        {
            if (token.Type != JTokenType.String) return new Color(F(token, 0), F(token, 1), F(token, 2), token.Count() > 3 ? F(token, 3) : 1f);
            string hex = ((string)token).TrimStart('#');
            float Byte(int i) => int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
            return new Color(Byte(0), Byte(1), Byte(2), hex.Length >= 8 ? Byte(3) : 1f);
        }

        static Object ReadReference(JToken token, Type type, Context ctx)
        {
            if (token is JObject inline)
            {
                Object asset = NewAsset(ResolveType((string)inline["$type"], type, ctx));
                Serialized.FillNulls(asset);
                Fill(asset, inline, ctx);
                if (asset is ScriptableObject so) ScriptableObject.Awaken(so);
                return asset;
            }
            string text = (string)token;
            Object found;
            if (text.StartsWith("#"))
            {
                found = Pick(FindPath(text.Substring(1), ctx) ?? throw Error(ctx, $"no object at '{text}'"), type);
            }
            else
            {
                found = Load(text, type);
                if (found == null && !s_cache.ContainsKey(text) && !type.IsAbstract && !typeof(GameObject).IsAssignableFrom(type)
                    && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    found = NewAsset(type);
                    found.name = Path.GetFileName(text);
                    s_cache[text] = found;
                }
            }
            return found ?? throw Error(ctx, $"'{text}' is not a {type.Name}");
        }

        static GameObject FindPath(string path, Context ctx)
        {
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            GameObject root = ctx.Roots.Find(r => r.name == rootName);
            if (root == null || slash < 0) return root;
            return root.transform.Find(path.Substring(slash + 1))?.gameObject;
        }

        #endregion

        #region Types

        static Type ResolveType(string name, Type expected, Context ctx)
        {
            if (name == null) throw Error(ctx, "an object without \"$type\"");
            if (name == "GameObject") return typeof(GameObject);
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                Type t = assembly.IsDynamic ? null : assembly.GetType(name);
                if (t != null) return t;
            }
            if (s_typesByName == null || s_assemblyCount != assemblies.Length)
            {
                s_assemblyCount = assemblies.Length;
                s_typesByName = new Dictionary<string, List<Type>>();
                foreach (Assembly assembly in assemblies.Where(a => !a.IsDynamic && !a.GetName().Name.StartsWith("System") && !a.GetName().Name.StartsWith("Microsoft")))
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    foreach (Type t in types)
                    {
                        if (!s_typesByName.TryGetValue(t.Name, out List<Type> list)) s_typesByName[t.Name] = list = new List<Type>();
                        list.Add(t);
                    }
                }
            }
            List<Type> matches = s_typesByName.TryGetValue(name, out List<Type> all) ? all.FindAll(expected.IsAssignableFrom) : new List<Type>();
            if (matches.Count == 1) return matches[0];
            throw Error(ctx, matches.Count == 0
                ? $"unknown type '{name}'"
                : $"type name '{name}' is ambiguous: {string.Join(", ", matches.Select(t => t.FullName))}");
        }

        static Exception Error(Context ctx, string message) => new InvalidDataException($"{ctx.File}: {message}");

        #endregion
    }
}

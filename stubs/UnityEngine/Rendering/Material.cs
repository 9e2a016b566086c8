// Stand-in for Unity's Material, MaterialPropertyBlock and Shader (UnityEngine): property stores keyed by property id,
// keywords, stable property ids, named shaders and global shader properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] private Shader _shader;
        [SerializeField] private int _renderQueue = -1;
        private Dictionary<int, object> _properties = new Dictionary<int, object>();
        private HashSet<string> _keywords = new HashSet<string>();
        // The material that made the stores above; a memberwise copy gets its own stores on first use.
        private Material _storesOwner;

        /// <summary>For the data reader.</summary>
        public Material() { _storesOwner = this; }

        public Material(Shader shader) : this() => _shader = shader;

        public Material(Material source) : this()
        {
            _shader = source._shader;
            _renderQueue = source._renderQueue;
            _properties = new Dictionary<int, object>(source.Properties);
            _keywords = new HashSet<string>(source.Keywords);
            name = source.name;
        }

        /// <summary>The renderer whose per-renderer copy this is (see Renderer.material).</summary>
        internal Renderer InstanceOwner { get; set; }

        private Dictionary<int, object> Properties
        {
            get
            {
                MakeStoresOwn();
                return _properties;
            }
        }

        private HashSet<string> Keywords
        {
            get
            {
                MakeStoresOwn();
                return _keywords;
            }
        }

        private void MakeStoresOwn()
        {
            if (_storesOwner == this)
                return;
            _properties = _properties != null ? new Dictionary<int, object>(_properties) : new Dictionary<int, object>();
            _keywords = _keywords != null ? new HashSet<string>(_keywords) : new HashSet<string>();
            _storesOwner = this;
        }

        public Shader shader { get => _shader; set => _shader = value; }
        /// <summary>
        /// A queue of -1 reads back as -1 here. Unity instead returns the shader's own render queue
        /// in that case.
        /// </summary>
        public int renderQueue { get => _renderQueue; set => _renderQueue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// This is true only once the property has been set on this material. Unity answers from
        /// the shader, so there it is also true for properties that were never set.
        /// </summary>
        public bool HasProperty(int nameID) => Properties.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetColor(int nameID, Color value) => Properties[nameID] = (Vector4)value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Properties[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Properties[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetTexture(int nameID, Texture value) => Properties[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        public Color GetColor(int nameID) => PropertyStore.Get<Vector4>(Properties, nameID);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => PropertyStore.Get<Vector4>(Properties, nameID);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => PropertyStore.Get<float>(Properties, nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public int GetInt(string name) => (int)GetFloat(name);
        public Texture GetTexture(int nameID) => PropertyStore.Get<Texture>(Properties, nameID);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        public bool isEmpty => _properties.Count == 0;
        public void Clear() => _properties.Clear();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            foreach (KeyValuePair<int, object> p in other._properties)
                _properties[p.Key] = p.Value;
        }

        public void SetColor(int nameID, Color value) => _properties[nameID] = (Vector4)value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => _properties[nameID] = value;
        public void SetFloat(int nameID, float value) => _properties[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;
        public Color GetColor(int nameID) => PropertyStore.Get<Vector4>(_properties, nameID);
        public Vector4 GetVector(int nameID) => PropertyStore.Get<Vector4>(_properties, nameID);
        public float GetFloat(int nameID) => PropertyStore.Get<float>(_properties, nameID);
        public Texture GetTexture(int nameID) => PropertyStore.Get<Texture>(_properties, nameID);
    }

    internal static class PropertyStore
    {
        public static T Get<T>(Dictionary<int, object> store, int id) => store.TryGetValue(id, out object v) && v is T t ? t : default;
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Named = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();

        static Shader()
        {
            Engine.Resetting += () => Globals.Clear();
        }

        /// <summary>For the data reader.</summary>
        public Shader() { }

        /// <summary>The same id for the same name for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id))
            {
                // Ids count up from 1 in order of first request, so the value depends on call
                // order. Unity's ids are also fixed for a run but are not numbered this way.
                id = Ids.Count + 1;
                Ids[name] = id;
            }
            return id;
        }

        /// <summary>A shader value of that name (one instance per name).</summary>
        public static Shader Find(string name)
        {
            // Any name gives a shader, made on first request. Unity returns null when no shader of
            // that name exists.
            if (!Named.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                Named[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalFloat(int nameID, float value) => Globals[nameID] = value;
        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalColor(int nameID, Color value) => Globals[nameID] = (Vector4)value;
        public static void SetGlobalVector(int nameID, Vector4 value) => Globals[nameID] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => Globals[nameID] = value;
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => Globals[nameID] = value;
        public static float GetGlobalFloat(int nameID) => PropertyStore.Get<float>(Globals, nameID);
        public static Color GetGlobalColor(int nameID) => PropertyStore.Get<Vector4>(Globals, nameID);
        public static Vector4 GetGlobalVector(int nameID) => PropertyStore.Get<Vector4>(Globals, nameID);
    }
}

// Stand-in for Unity's JsonUtility (UnityEngine): Unity's field rules on top of Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Fields only (public or [SerializeField], not static/readonly/[NonSerialized]); nested values only of
    /// serializable types ([Serializable] classes/structs, arrays, List&lt;T&gt;, Unity value types); no properties,
    /// no dictionaries, no UnityEngine.Object references; enums as numbers; Newtonsoft attributes are ignored.
    /// </summary>
    public static class JsonUtility
    {
        sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                foreach (FieldInfo f in Serialized.Fields(objectType))
                {
                    if (!typeof(Object).IsAssignableFrom(f.FieldType)) members.Add(f);
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = member.Name;
                property.Ignored = false;
                property.Readable = true;
                property.Writable = true;
                property.DefaultValueHandling = DefaultValueHandling.Include;
                property.NullValueHandling = NullValueHandling.Include;
                property.Converter = null;
                return property;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, MemberSerialization.Fields);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.Converter = null;
                if (objectType.IsValueType) return contract;
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
                contract.DefaultCreatorNonPublic = false;
                contract.DefaultCreator = () => Serialized.New(objectType);
                return contract;
            }
        }

        static readonly JsonSerializer s_serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
        });

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var writer = new StringWriter(CultureInfo.InvariantCulture);
            // Indented output uses Newtonsoft's default two-space indent, while Unity's pretty
            // print indents by four spaces.
            using (var json = new JsonTextWriter(writer) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None })
            {
                s_serializer.Serialize(json, obj);
            }
            return writer.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            using var reader = new JsonTextReader(new StringReader(json));
            return s_serializer.Deserialize(reader, type);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var reader = new JsonTextReader(new StringReader(json));
            s_serializer.Populate(reader, objectToOverwrite);
        }
    }
}

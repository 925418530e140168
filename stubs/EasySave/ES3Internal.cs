// Stand-in for Easy Save 3's internals (namespace ES3Internal): the ES3Type registry, and the
// Newtonsoft.Json set-up that stores values as Unity would serialize them (public fields and
// [SerializeField] fields, plus public get/set properties of the game's own types), hands the types
// that have an ES3Type to it, stores references to Unity objects as null, and reads and writes
// whole files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ES3Internal
{
    /// <summary>The ES3Type made for each type; the ES3Type subclasses of the loaded code are made once, on first use.</summary>
    public static class ES3TypeMgr
    {
        private static readonly Dictionary<Type, ES3Type> types = new Dictionary<Type, ES3Type>();
        private static bool scanned;

        internal static void Add(Type type, ES3Type es3Type)
        {
            lock (types) types[type] = es3Type;
        }

        internal static ES3Type Get(Type type)
        {
            Scan();
            lock (types)
            {
                types.TryGetValue(type, out ES3Type es3Type);
                return es3Type;
            }
        }

        private static void Scan()
        {
            lock (types)
            {
                if (scanned) return;
                scanned = true;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { all = e.Types; }
                foreach (Type t in all)
                {
                    if (t == null || t.IsAbstract || !typeof(ES3Type).IsAssignableFrom(t)) continue;
                    if (t.GetConstructor(Type.EmptyTypes) == null) continue;
                    Activator.CreateInstance(t);
                }
            }
        }
    }

    internal static class ES3IO
    {
        internal static readonly object Lock = new object();

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new GameTypesBinder(),
            Converters = { new UnityObjectConverter(), new ES3TypeConverter() }
        });

        /// <summary>One stored key: the declared type's name and the value; a value of another runtime type carries $type.</summary>
        internal static JObject Entry(object value, Type type)
        {
            JToken token;
            using (JTokenWriter w = new JTokenWriter())
            {
                Serializer.Serialize(w, value, type);
                token = w.Token ?? JValue.CreateNull();
            }
            return new JObject { ["__type"] = type.FullName, ["value"] = token };
        }

        internal static T Value<T>(JObject entry)
        {
            return Convert<T>(entry["value"], Serializer);
        }

        internal static T Convert<T>(JToken token, JsonSerializer serializer)
        {
            if (token == null) throw new FormatException("No value to read.");
            try
            {
                return token.ToObject<T>(serializer);
            }
            catch (JsonException e)
            {
                throw new FormatException("Stored value is not a " + typeof(T).Name + ": " + e.Message, e);
            }
            catch (ArgumentException e)
            {
                throw new FormatException("Stored value is not a " + typeof(T).Name + ": " + e.Message, e);
            }
        }

        /// <summary>The file's keys, or null where there is no file.</summary>
        internal static JObject ReadFile(string fullPath)
        {
            if (!File.Exists(fullPath)) return null;
            return Parse(File.ReadAllBytes(fullPath), fullPath);
        }

        internal static JObject Parse(byte[] bytes, string name)
        {
            if (bytes == null || bytes.Length == 0) return new JObject();
            try
            {
                return JObject.Parse(Encoding.UTF8.GetString(bytes));
            }
            catch (JsonException e)
            {
                throw new FormatException("Cannot load from file \"" + name + "\" because the data in it is not a save file: " + e.Message, e);
            }
        }

        /// <summary>Written to a .tmp beside the file first, then moved over it, so a failed write leaves the old file.</summary>
        internal static void WriteFile(string fullPath, JObject file)
        {
            string dir = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            string tmp = fullPath + ".tmp";
            File.WriteAllText(tmp, file.ToString(Formatting.Indented), new UTF8Encoding(false));
            File.Move(tmp, fullPath, true);
        }
    }

    /// <summary>What Unity serializes: public and [SerializeField] fields; and public get/set properties of non-Unity types.</summary>
    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            List<JsonProperty> result = new List<JsonProperty>();
            HashSet<string> names = new HashSet<string>();
            bool unityType = type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Attribute.IsDefined(f, typeof(NonSerializedAttribute)) || f.IsInitOnly || f.IsLiteral || f.Name.IndexOf('<') >= 0) continue;
                    if (!f.IsPublic && !Attribute.IsDefined(f, typeof(UnityEngine.SerializeField))) continue;
                    if (!names.Add(f.Name)) continue;
                    JsonProperty p = CreateProperty(f, memberSerialization);
                    p.Readable = true;
                    p.Writable = true;
                    p.Ignored = false;
                    result.Add(p);
                }
                if (unityType) continue;
                foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (pi.GetIndexParameters().Length > 0 || pi.GetGetMethod() == null || pi.GetSetMethod() == null) continue;
                    if (!names.Add(pi.Name)) continue;
                    JsonProperty p = CreateProperty(pi, memberSerialization);
                    p.Readable = true;
                    p.Writable = true;
                    result.Add(p);
                }
            }
            return result;
        }
    }

    /// <summary>Only the game's and the stand-ins' types, and .NET's own, may be named by a stored $type.</summary>
    internal sealed class GameTypesBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = base.BindToType(assemblyName, typeName);
            if (!Allowed(type)) throw new JsonSerializationException("Type " + typeName + " may not be loaded from a save file.");
            return type;
        }

        private static bool Allowed(Type type)
        {
            if (type.IsArray) return Allowed(type.GetElementType());
            if (type.IsGenericType)
            {
                foreach (Type arg in type.GetGenericArguments())
                    if (!Allowed(arg)) return false;
                type = type.GetGenericTypeDefinition();
            }
            string assembly = type.Assembly.GetName().Name;
            if (assembly == "Program" || assembly == "Stubs") return !typeof(UnityEngine.Object).IsAssignableFrom(type);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type.Namespace == "System.Collections.Generic";
        }
    }

    /// <summary>References to scene objects and assets are not stored; they read back as null.</summary>
    internal sealed class UnityObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(UnityEngine.Object).IsAssignableFrom(objectType);

        /// <summary>
        /// Unlike Easy Save 3, which saves a reference to a Unity object by its reference ID and
        /// points it back at that object on load, this stub writes every such reference as JSON
        /// null. ReadJson skips whatever the file holds and returns null. So a saved field that
        /// pointed at a scene object or an asset always loads as null here, even when the same
        /// object still exists.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteNull();

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Skip();
            return null;
        }
    }

    /// <summary>Hands a type that has an ES3Type (src/ES3Types) to its Write and Read.</summary>
    internal sealed class ES3TypeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => ES3TypeMgr.Get(objectType) != null;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            ES3TypeMgr.Get(value.GetType()).Write(value, new ES3Writer(writer, serializer));
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Null) return null;
            if (!(token is JObject data)) throw new JsonSerializationException("Expected an object for " + objectType.Name + ".");
            return ES3TypeMgr.Get(objectType).Read<object>(new ES3Reader(data, serializer));
        }
    }
}

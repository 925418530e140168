// Stand-in for UnityEngine.Resources. What Load finds: objects that a start or a test registers
// under a path (Engine.RegisterResource), and files under the folder "Resources" beside the
// program: text files (.txt, .json, .csv, .bytes, .xml) answer as TextAssets, and a .json file
// asked for as a ScriptableObject class answers as that asset, its fields read by JsonUtility's
// rules (a prefab field written as {"name", "components": [type names]}: a blank object carrying
// them; a reference to a prefab's component written as the prefab's name: that component of the
// loaded object of that name, as Unity's asset reference points at the prefab; none loaded: null).
// The game's other assets do not ship, so every other path answers null.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, List<Object>> registered = new Dictionary<string, List<Object>>();
        private static readonly Dictionary<string, Object> builtin = new Dictionary<string, Object>();
        private static readonly string[] textExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml" };

        internal static string Key(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        private sealed class BlankPrefab : JsonConverter<GameObject>
        {
            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, GameObject value, JsonSerializer serializer) => throw new NotSupportedException();

            public override GameObject ReadJson(JsonReader reader, Type objectType, GameObject existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                JObject o = JObject.Load(reader);
                var types = new List<Type>();
                foreach (JToken t in (JArray)o["components"] ?? new JArray())
                    types.Add(FindType((string)t) ?? throw new JsonSerializationException("No component type " + t));
                return new GameObject((string)o["name"] ?? "", types.ToArray());
            }

            private static Type FindType(string name)
            {
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (a.GetType(name) is Type t) return t;
                return null;
            }
        }

        private sealed class PrefabComponentByName : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => typeof(Component).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                string name = (string)reader.Value;
                foreach (Object o in Object.FindAll(objectType, true))
                    if (o.name == name) return o;
                return null; // a missing reference, as Unity reads one
            }
        }

        private static readonly JsonSerializer assetReader = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new JsonUtility.FieldsOnly(),
            Converters = { new BlankPrefab(), new PrefabComponentByName() },
        });

        private static Object FromFile(string path, Type type)
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return AssetFromFile(Path.Combine(root, Key(path) + ".json"), path, type);
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            foreach (string ext in textExtensions)
            {
                string file = Path.Combine(root, Key(path) + ext);
                if (!File.Exists(file)) continue;
                var asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = Path.GetFileNameWithoutExtension(file);
                registered[Key(path)] = new List<Object> { asset };
                return asset;
            }
            return null;
        }

        // Read as Unity loads an asset: its fields first, then Awake and OnEnable.
        private static Object AssetFromFile(string file, string path, Type type)
        {
            if (!File.Exists(file)) return null;
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            using (var reader = new StringReader(File.ReadAllText(file))) assetReader.Populate(reader, asset);
            asset.name = Path.GetFileNameWithoutExtension(file);
            Engine.SendMessageTo(asset, "Awake");
            Engine.SendMessageTo(asset, "OnEnable");
            registered[Key(path)] = new List<Object> { asset };
            return asset;
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registered.TryGetValue(Key(path), out var list))
                foreach (Object o in list)
                    if (Object.IsAlive(o) && systemTypeInstance.IsInstanceOfType(o)) return o;
            return FromFile(path, systemTypeInstance);
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string k = Key(path);
            var found = new List<T>();
            foreach (var kv in registered)
                if (k.Length == 0 || kv.Key == k || kv.Key.StartsWith(k + "/"))
                    foreach (Object o in kv.Value)
                        if (o is T t && Object.IsAlive(o)) found.Add(t);
            return found.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object o in Object.FindAll(typeof(T), true)) found.Add((T)o);
            foreach (var kv in registered)
                foreach (Object o in kv.Value)
                    if (o is T t && Object.IsAlive(o) && !found.Contains(t)) found.Add(t);
            return found.ToArray();
        }

        // Unity's built-in assets always exist; here each is a blank asset of that name.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = path + "|" + typeof(T).FullName;
            if (!builtin.TryGetValue(key, out Object o))
            {
                o = (Object)Activator.CreateInstance(typeof(T), true);
                o.name = Path.GetFileNameWithoutExtension(path);
                builtin[key] = o;
            }
            return (T)o;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}

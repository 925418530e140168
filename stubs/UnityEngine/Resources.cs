// Stand-in for UnityEngine.Resources. What Load finds: objects that a start or a test registers
// under a path (Engine.RegisterResource), and text files (.txt, .json, .csv, .bytes, .xml) under
// the folder "Resources" beside the program, which answer as TextAssets. The game's own assets
// do not ship, so every other path answers null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, List<Object>> registered = new Dictionary<string, List<Object>>();
        private static readonly Dictionary<string, Object> builtin = new Dictionary<string, Object>();
        private static readonly string[] textExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml" };

        internal static string Key(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        private static Object FromFile(string path, Type type)
        {
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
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

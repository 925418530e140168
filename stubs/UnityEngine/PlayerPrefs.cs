// Stand-in for UnityEngine.PlayerPrefs: the values live in the file PlayerPrefs.json in the data
// folder (Application.persistentDataPath, named by GAME_DATA_DIR); Save writes it, and so does
// quitting (Application.Quit).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                string path = FilePath;
                if (File.Exists(path))
                {
                    var loaded = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path));
                    if (loaded != null)
                        foreach (var kv in loaded)
                            values[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value is double d ? (object)(float)d : kv.Value;
                }
                return values;
            }
        }

        // Forgets what is in memory; the next call reads the file again.
        internal static void Reload() { values = null; }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void Save()
        {
            if (values == null) return;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}

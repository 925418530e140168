// Stand-in for UnityEngine's JsonUtility (Unity's rules: public and [SerializeField] fields, no
// properties; written through Newtonsoft.Json), ColorUtility (HTML colour strings) and
// StackTraceUtility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        internal sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                // Fields of any type are written here, including dictionaries and classes without
                // [Serializable], which Unity's JsonUtility skips.
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) list.Add(f);
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Formatting.None, settings);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, settings);
    }

    public static class ColorUtility
    {
        private static readonly Dictionary<string, Color32> named = new Dictionary<string, Color32>
        {
            ["red"] = new Color32(255, 0, 0, 255), ["cyan"] = new Color32(0, 255, 255, 255), ["blue"] = new Color32(0, 0, 255, 255),
            ["darkblue"] = new Color32(0, 0, 160, 255), ["lightblue"] = new Color32(173, 216, 230, 255), ["purple"] = new Color32(128, 0, 128, 255),
            ["yellow"] = new Color32(255, 255, 0, 255), ["lime"] = new Color32(0, 255, 0, 255), ["fuchsia"] = new Color32(255, 0, 255, 255),
            ["magenta"] = new Color32(255, 0, 255, 255), ["white"] = new Color32(255, 255, 255, 255), ["silver"] = new Color32(192, 192, 192, 255),
            ["grey"] = new Color32(128, 128, 128, 255), ["gray"] = new Color32(128, 128, 128, 255), ["black"] = new Color32(0, 0, 0, 255),
            ["orange"] = new Color32(255, 165, 0, 255), ["brown"] = new Color32(165, 42, 42, 255), ["maroon"] = new Color32(128, 0, 0, 255),
            ["green"] = new Color32(0, 128, 0, 255), ["olive"] = new Color32(128, 128, 0, 255), ["navy"] = new Color32(0, 0, 128, 255),
            ["teal"] = new Color32(0, 128, 128, 255), ["aqua"] = new Color32(0, 255, 255, 255),
        };

        // "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s = htmlString.Trim();
            if (s[0] != '#')
            {
                if (!named.TryGetValue(s.ToLowerInvariant(), out Color32 c)) return false;
                color = c;
                return true;
            }
            string hex = s.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char ch in hex) sb.Append(ch).Append(ch);
                hex = sb.ToString();
            }
            if (hex.Length != 6 && hex.Length != 8) return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }

    }

    public static class StackTraceUtility
    {
        /// <summary>
        /// The text is .NET's own format, and its first frames are Environment.StackTrace and this
        /// method, which Unity's trace leaves out.
        /// </summary>
        public static string ExtractStackTrace() => Environment.StackTrace;
    }
}

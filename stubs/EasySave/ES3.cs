// Stand-in for Easy Save 3 (ES3, ES3File, ES3Settings, ES3Type, ES3Reader, ES3Writer): keys and values
// kept in real files under the save folder (Application.persistentDataPath, default file
// SaveFile.es3), the values written as JSON by Newtonsoft.Json. A file is one JSON object:
// { "key": { "__type": "type name", "value": ... }, ... }. A file that does not parse, or a value of
// the wrong shape, throws FormatException as ES3 does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ES3Internal;
using Newtonsoft.Json.Linq;

public static class ES3
{
    public static void Save<T>(string key, T value)
    {
        Save(key, value, new ES3Settings());
    }

    public static void Save<T>(string key, T value, ES3Settings settings)
    {
        lock (ES3IO.Lock)
        {
            JObject file = ES3IO.ReadFile(settings.FullPath) ?? new JObject();
            file[key] = ES3IO.Entry(value, typeof(T));
            ES3IO.WriteFile(settings.FullPath, file);
        }
    }

    /// <summary>Throws KeyNotFoundException where the key is missing, FileNotFoundException where the file is.</summary>
    public static T Load<T>(string key)
    {
        return Load<T>(key, new ES3Settings());
    }

    public static T Load<T>(string key, ES3Settings settings)
    {
        lock (ES3IO.Lock)
        {
            JObject file = ES3IO.ReadFile(settings.FullPath);
            if (file == null) throw new FileNotFoundException("File \"" + settings.FullPath + "\" could not be found.", settings.FullPath);
            if (!(file[key] is JObject entry)) throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + settings.FullPath + "\".");
            return ES3IO.Value<T>(entry);
        }
    }

    public static T Load<T>(string key, string filePath)
    {
        return Load<T>(key, new ES3Settings(filePath));
    }

    public static T Load<T>(string key, T defaultValue)
    {
        ES3Settings settings = new ES3Settings();
        lock (ES3IO.Lock)
        {
            JObject file = ES3IO.ReadFile(settings.FullPath);
            if (file == null || !(file[key] is JObject entry)) return defaultValue;
            return ES3IO.Value<T>(entry);
        }
    }

    public static bool KeyExists(string key)
    {
        return KeyExists(key, new ES3Settings());
    }

    public static bool KeyExists(string key, string filePath)
    {
        return KeyExists(key, new ES3Settings(filePath));
    }

    public static bool KeyExists(string key, ES3Settings settings)
    {
        lock (ES3IO.Lock)
        {
            JObject file = ES3IO.ReadFile(settings.FullPath);
            return file != null && file[key] != null;
        }
    }

    public static void DeleteKey(string key)
    {
        DeleteKey(key, new ES3Settings());
    }

    public static void DeleteKey(string key, ES3Settings settings)
    {
        lock (ES3IO.Lock)
        {
            JObject file = ES3IO.ReadFile(settings.FullPath);
            if (file == null || !file.Remove(key)) return;
            ES3IO.WriteFile(settings.FullPath, file);
        }
    }
}

/// <summary>Where a file lives: path relative to the save folder (default SaveFile.es3), or absolute.</summary>
public class ES3Settings
{
    public const string DefaultPath = "SaveFile.es3";

    public string path;

    public ES3Settings(string path = null, ES3Settings settings = null)
    {
        this.path = path ?? settings?.path ?? DefaultPath;
    }

    public string FullPath
    {
        get
        {
            if (Path.IsPathRooted(path)) return path;
            return Path.Combine(UnityEngine.Application.persistentDataPath, path);
        }
    }
}

/// <summary>A file's keys held in memory; Sync writes them to the settings' path.</summary>
public class ES3File
{
    public static Dictionary<string, ES3File> cachedFiles = new Dictionary<string, ES3File>();

    private readonly ES3Settings settings;
    private readonly JObject entries;

    /// <summary>With syncWithFile, starts from what the default file holds now.</summary>
    public ES3File(bool syncWithFile)
    {
        settings = new ES3Settings();
        lock (ES3IO.Lock)
        {
            entries = syncWithFile ? (ES3IO.ReadFile(settings.FullPath) ?? new JObject()) : new JObject();
        }
    }

    /// <summary>Parses a file's bytes; throws FormatException where they are not a save file.</summary>
    public ES3File(byte[] bytes, ES3Settings settings)
    {
        this.settings = settings ?? new ES3Settings();
        entries = ES3IO.Parse(bytes, this.settings.FullPath) ?? new JObject();
    }

    public void Save<T>(string key, T value)
    {
        entries[key] = ES3IO.Entry(value, typeof(T));
    }

    public void DeleteKey(string key)
    {
        entries.Remove(key);
    }

    public string[] GetKeys()
    {
        List<string> keys = new List<string>();
        foreach (JProperty p in entries.Properties()) keys.Add(p.Name);
        return keys.ToArray();
    }

    public void Sync()
    {
        lock (ES3IO.Lock)
        {
            ES3IO.WriteFile(settings.FullPath, entries);
        }
    }
}

/// <summary>Reads and writes one type by hand (src/ES3Types); found and made by ES3TypeMgr.</summary>
public abstract class ES3Type
{
    public bool isPrimitive;

    public readonly Type type;

    protected ES3Type(Type type)
    {
        this.type = type;
        ES3TypeMgr.Add(type, this);
    }

    public abstract void Write(object obj, ES3Writer writer);

    public abstract object Read<T>(ES3Reader reader);
}

/// <summary>Walks the properties of one stored object: Properties names each in turn, Read reads it.</summary>
public class ES3Reader
{
    private readonly JObject data;
    private readonly Newtonsoft.Json.JsonSerializer serializer;
    private JToken current;

    internal ES3Reader(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        this.data = data;
        this.serializer = serializer;
    }

    public IEnumerable<string> Properties
    {
        get
        {
            foreach (JProperty p in data.Properties())
            {
                current = p.Value;
                yield return p.Name;
            }
            current = null;
        }
    }

    public T Read<T>()
    {
        return ES3IO.Convert<T>(current, serializer);
    }

    public void Skip()
    {
        current = null;
    }
}

/// <summary>Writes the properties of one stored object.</summary>
public class ES3Writer
{
    private readonly Newtonsoft.Json.JsonWriter writer;
    private readonly Newtonsoft.Json.JsonSerializer serializer;

    internal ES3Writer(Newtonsoft.Json.JsonWriter writer, Newtonsoft.Json.JsonSerializer serializer)
    {
        this.writer = writer;
        this.serializer = serializer;
    }

    public void WriteProperty<T>(string name, T value)
    {
        writer.WritePropertyName(name);
        serializer.Serialize(writer, value, typeof(T));
    }
}

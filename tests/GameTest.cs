using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in and the game's singletons are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts on an empty engine with its own data folder (saves and PlayerPrefs).
public abstract class GameTest : IDisposable
{
    protected readonly string 数据目录;

    protected GameTest()
    {
        数据目录 = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable(Application.DataFolderVariable, 数据目录);
        Engine.Reset();
        // A quit is once a process; the tests run many in one.
        typeof(应用退出守卫).GetProperty("是否正在退出").SetValue(null, false);
        Steamworks.SteamStandIn.Reset();
        // The save class's queue of pending writes is static too: each test starts with it empty.
        ((System.Collections.IList)typeof(存档).GetField("_待保存操作", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(数据目录, true); } catch (IOException) { }
    }

    // ---- the scene the jobs need (there are no scenes here: the objects are built as the scene
    // would have them, each unset GameObject / Transform / widget field pointing at a fresh object) ----

    protected static void 填充(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object v = f.GetValue(c);
            if (v is UnityEngine.Object o ? o != null : v != null) continue;
            Type t = f.FieldType;
            // A scene never holds a null list, array or string: Unity serializes them empty.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                f.SetValue(c, Activator.CreateInstance(t));
            else if (t.IsArray)
                f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
            else if (t == typeof(string))
                f.SetValue(c, "");
            // The library's own widgets (Image, Slider, Button...) on a UI object of their own.
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly != typeof(GamePlay).Assembly && t != typeof(Transform))
                f.SetValue(c, UI物体(f.Name).AddComponent(t));
            else if (f.FieldType == typeof(GameObject))
                f.SetValue(c, UI物体(f.Name));
            else if (f.FieldType == typeof(Transform))
                f.SetValue(c, new GameObject(f.Name).transform);
        }
    }

    protected static GameObject UI物体(string 名)
    {
        var go = new GameObject(名);
        go.AddComponent<RectTransform>();
        return go;
    }

    /// An inactive object with T on it, its fields filled, then woken (Awake runs on activation).
    protected static T 造<T>(Action<T> 设置 = null) where T : Component
    {
        return 挂(UI物体(typeof(T).Name), 设置);
    }

    /// T put on a scene object of the hub, as the scene holds it there.
    protected static T 挂<T>(GameObject go, Action<T> 设置 = null) where T : Component
    {
        go.SetActive(false);
        T c = go.AddComponent<T>();
        填充(c);
        设置?.Invoke(c);
        go.SetActive(true);
        return c;
    }
}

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
        // Each test is a new start: the game's static references to an earlier test's objects go.
        foreach (Type t in typeof(GamePlay).Assembly.GetTypes())
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                if (!f.IsInitOnly && !t.ContainsGenericParameters && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(null, null);
        // A quit is once a process; the tests run many in one.
        typeof(应用退出守卫).GetProperty("是否正在退出").SetValue(null, false);
        // And so is the last load's time: a save is held back for a while after a load.
        存档.最近读档完成时间 = -999f;
        Steamworks.SteamStandIn.Reset();
        // The save class's queue of pending writes is static too: each test starts with it empty.
        ((System.Collections.IList)typeof(存档).GetField("_待保存操作", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(数据目录, true); } catch (IOException) { }
    }

    // ---- the scene the jobs need: built by the start's builder (start/主场景.cs), as the main
    // scene holds it ----

    protected static GameObject UI物体(string 名) => 主场景.UI物体(名);

    /// An inactive object with T on it, its fields filled, then woken (Awake runs on activation).
    protected static T 造<T>(Action<T> 设置 = null) where T : Component => 主场景.造(设置);

    /// T put on a scene object of the hub, as the scene holds it there.
    protected static T 挂<T>(GameObject go, Action<T> 设置 = null) where T : Component => 主场景.挂(go, 设置);
}

// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): a scene is a
// name and the objects in it. LoadScene takes effect at the end of the frame (Engine.cs): with
// Single the objects of the scenes left are destroyed (those kept by DontDestroyOnLoad stay),
// the builder a start or a test registered for that name (Engine.SceneBuilders) makes the new
// scene's objects, then sceneLoaded is raised.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle => m_Handle;
        public string name => SceneManager.NameOf(m_Handle);
        public bool isLoaded => SceneManager.IsLoaded(m_Handle);
        public bool IsValid() => SceneManager.IsLoaded(m_Handle);

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects())
                if (go.m_SceneHandle == m_Handle && go.transform.parent == null) list.Add(go);
            return list.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal const int dontDestroyOnLoadHandle = -1;
        private static readonly List<KeyValuePair<int, string>> loaded = new List<KeyValuePair<int, string>>();
        private static readonly List<Pending> pending = new List<Pending>();
        private static int nextHandle = 2;
        internal static int activeHandle = 1;
        private static int buildingHandle;

        private sealed class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation op;
        }

        static SceneManager() { Reset(); }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // The scene new objects go to: the one being built, else the active one.
        internal static int NewObjectHandle => buildingHandle != 0 ? buildingHandle : activeHandle;

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            loaded.Add(new KeyValuePair<int, string>(1, ""));
            activeHandle = 1;
            buildingHandle = 0;
            nextHandle = 2;
        }

        internal static string NameOf(int handle)
        {
            if (handle == dontDestroyOnLoadHandle) return "DontDestroyOnLoad";
            foreach (var kv in loaded) if (kv.Key == handle) return kv.Value;
            return null;
        }

        internal static bool IsLoaded(int handle)
        {
            if (handle == dontDestroyOnLoadHandle) return true;
            foreach (var kv in loaded) if (kv.Key == handle) return true;
            return false;
        }

        internal static Scene SceneOf(int handle) => new Scene(handle);

        public static int sceneCount => loaded.Count;

        public static Scene GetActiveScene() => new Scene(activeHandle);

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= loaded.Count) throw new ArgumentException("Index is out of range.");
            return new Scene(loaded[index].Key);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var kv in loaded) if (kv.Value == name) return new Scene(kv.Key);
            return new Scene(0);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            pending.Add(new Pending { name = sceneName, mode = mode, op = new AsyncOperation() });
        }

        internal static void RunPendingLoads()
        {
            if (pending.Count == 0) return;
            var batch = new List<Pending>(pending);
            pending.Clear();
            foreach (Pending p in batch)
            {
                LoadNow(p.name, p.mode);
                p.op.Complete();
            }
        }

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.LiveGameObjects())
                    if (go.m_SceneHandle != dontDestroyOnLoadHandle && go.transform.parent == null) Engine.DestroyNow(go);
                loaded.Clear();
            }
            int handle = nextHandle++;
            loaded.Add(new KeyValuePair<int, string>(handle, name));
            if (mode == LoadSceneMode.Single) activeHandle = handle;
            buildingHandle = handle;
            try
            {
                // A name with no registered builder still loads here, as an empty scene, while
                // Unity logs an error and loads nothing for a scene missing from the build
                // settings.
                if (Engine.SceneBuilders.TryGetValue(name, out Action build)) build?.Invoke();
            }
            finally
            {
                buildingHandle = 0;
            }
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }
    }
}

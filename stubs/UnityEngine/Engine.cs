// Stand-in for the Unity player's frame loop (there is no engine here): the live objects, the
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, ...)
// found by reflection on each script's methods, private ones too, coroutines, Invoke, the end-of-
// frame Destroy queue, scene loading and quitting; after each FixedUpdate the 2D physics step
// (Physics2D.Step: bodies move by velocity, trigger and collision messages).
//
// A start program or a test drives it:
//   Engine.Boot("Scene")       runs the [RuntimeInitializeOnLoadMethod] methods and loads the scene
//   Engine.Step()              one frame; Time advances by Engine.FrameStep (scaled by Time.timeScale)
//   Engine.Run(n)              n frames; Engine.Run() until Application.Quit
//   Engine.RunUntil(f, n)      frames until f() holds (at most n)
//   Engine.Reset()             drops every object and resets time, scenes, resources, input, quitting
//   Engine.Exceptions          what scripts threw inside the loop (the player logs and goes on)
//   Engine.SceneBuilders[name] code that builds the objects of a scene when it loads
//   Engine.RegisterResource, PressKey, ReleaseKey, SetMousePosition, ScrollMouse: what a player
//   would supply (assets, keyboard, mouse)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Step drives each frame through static lists shared with the other stubs: components awaiting
    /// Start, coroutines, Invoke entries and the timed destroy queue, all keyed to Time.time and
    /// Time.frameCount. FindMethod looks up each message once per type, name and parameter count.
    /// Messages run in DefaultExecutionOrder, then creation order, through Call, which records and
    /// logs what they throw and goes on. Destroyed objects are only flagged, and they stay in the
    /// lists until Compact prunes them every 60 frames, so every walk skips the flagged ones.
    /// </summary>
    public static class Engine
    {
        /// Seconds of (unscaled) time one frame takes.
        public static float FrameStep { get; set; } = 1f / 60f;

        /// Builders of the scenes' objects, by scene name; LoadScene runs the builder of its scene.
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();

        /// What scripts threw in messages, coroutines and Invokes since the last Reset (they are
        /// logged as well, as the player logs them, unless the game turned logging off).
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// True once Application.Quit has taken effect.
        public static bool HasQuit { get; private set; }

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        private static readonly List<Component> pendingStart = new List<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static long orderCounter;
        private static float fixedTime;
        private static bool quitRequested;
        private static int compactCountdown;

        private sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
            public int frame;
            public bool cancelled;
        }

        // ---- driving ----

        public static void Boot(string firstScene = null, params Assembly[] assemblies)
        {
            List<MethodInfo> inits = RuntimeInitMethods(assemblies);
            RunInits(inits, RuntimeInitializeLoadType.SubsystemRegistration);
            RunInits(inits, RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInits(inits, RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInits(inits, RuntimeInitializeLoadType.BeforeSceneLoad);
            if (firstScene != null) SceneManager.LoadNow(firstScene, LoadSceneMode.Single);
            RunInits(inits, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void Step()
        {
            if (HasQuit) return;
            Time.Advance(FrameStep);
            RunPendingStarts();

            while (Time.fixedDeltaTime > 0f && fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }

            Broadcast("Update");
            RunInvokes();
            ResumeCoroutines(false);
            Broadcast("LateUpdate");
            // What was destroyed this frame is gone before the end-of-frame coroutines resume.
            RunDestroyQueue();
            ResumeCoroutines(true);
            SceneManager.RunPendingLoads();
            if (quitRequested) Quit();
            if (--compactCountdown <= 0) Compact();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !HasQuit; i++) Step();
        }

        /// Steps until Application.Quit; answers the frames run.
        public static int Run()
        {
            int n = 0;
            while (!HasQuit) { Step(); n++; }
            return n;
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !HasQuit; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// Drops every object (without messages) and resets time, scenes and their builders, registered
        /// resources, input, screen, logging and quitting; PlayerPrefs are read again from the data folder.
        public static void Reset()
        {
            foreach (GameObject go in gameObjects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.components) c.m_Destroyed = true;
            }
            foreach (ScriptableObject so in scriptableObjects) so.m_Destroyed = true;
            gameObjects.Clear();
            scriptableObjects.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            Exceptions.Clear();
            fixedTime = 0f;
            quitRequested = false;
            HasQuit = false;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            SceneManager.Reset();
            SceneBuilders.Clear();
            Resources.registered.Clear();
            PlayerPrefs.Reload();
            Physics2D.Reset();
            AudioListener.pause = false;
            Debug.unityLogger.logEnabled = true;
        }

        internal static void RequestQuit() { quitRequested = true; }

        // ---- what a start or a test feeds in ----

        /// Makes Resources.Load(path) answer the object.
        public static void RegisterResource(string path, Object asset)
        {
            string key = Resources.Key(path);
            if (!Resources.registered.TryGetValue(key, out List<Object> list)) Resources.registered[key] = list = new List<Object>();
            list.Add(asset);
        }

        /// Holds a key (or mouse button, KeyCode.Mouse0 + n) down from the next frame on.
        public static void PressKey(KeyCode key) => Input.Press(key);

        public static void ReleaseKey(KeyCode key) => Input.Release(key);

        public static void SetMousePosition(Vector3 position) { Input.mousePosition = position; }

        public static void ScrollMouse(Vector2 delta) => Input.Scroll(delta);

        /// Raises Application.lowMemory as the player does when the system runs short.
        public static void RaiseLowMemory() => Application.RaiseLowMemory();

        private static void Quit()
        {
            quitRequested = false;
            Broadcast("OnApplicationQuit", false);
            Application.RaiseQuitting();
            PlayerPrefs.Save();
            // Unity goes on after this to unload the scene and send OnDisable and OnDestroy to its
            // objects. Here the objects keep their state and get neither message, so cleanup
            // written in OnDestroy does not run on quit.
            HasQuit = true;
        }

        // ---- registry ----

        internal static long NextOrder() => ++orderCounter;

        internal static void Register(GameObject go) { gameObjects.Add(go); }

        internal static void Register(ScriptableObject so) { scriptableObjects.Add(so); }

        internal static List<GameObject> LiveGameObjects()
        {
            var list = new List<GameObject>(gameObjects.Count);
            foreach (GameObject go in gameObjects) if (!go.m_Destroyed) list.Add(go);
            return list;
        }

        internal static List<ScriptableObject> LiveScriptableObjects()
        {
            var list = new List<ScriptableObject>();
            foreach (ScriptableObject so in scriptableObjects) if (!so.m_Destroyed) list.Add(so);
            return list;
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in gameObjects)
            {
                if (go.m_Destroyed || go.transform.m_Parent != null || go.m_SceneHandle != t.gameObject.m_SceneHandle) continue;
                if (go.transform == t) return i;
                i++;
            }
            return -1;
        }

        private static void Compact()
        {
            compactCountdown = 60;
            gameObjects.RemoveAll(g => g.m_Destroyed);
            scriptableObjects.RemoveAll(s => s.m_Destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(e => e.cancelled);
        }

        // ---- messages ----

        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();

        /// The instance method `name` with `paramCount` parameters, public or not, on the type or a base.
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out MethodInfo m)) return m;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == paramCount) { m = mi; break; }
                    }
                    if (m != null) break;
                }
                methodCache[key] = m;
                return m;
            }
        }

        private static int ExecutionOrder(Type type)
        {
            lock (executionOrder)
            {
                if (executionOrder.TryGetValue(type, out int o)) return o;
                var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                o = a?.order ?? 0;
                executionOrder[type] = o;
                return o;
            }
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Exceptions.Add(e.InnerException ?? e);
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
        }

        /// Calls the message on the object if its class has it; a Start that answers an
        /// IEnumerator runs as a coroutine. With `tree`, also on every object below a GameObject.
        internal static void SendMessageTo(Object target, string message, bool tree = false)
        {
            if (target is GameObject go)
            {
                foreach (Component c in go.components.ToArray())
                    if (Object.IsAlive(c)) SendMessageTo(c, message);
                if (tree)
                    foreach (Transform child in go.transform.children.ToArray())
                        if (Object.IsAlive(child)) SendMessageTo(child.gameObject, message, true);
                return;
            }
            MethodInfo m = FindMethod(target.GetType(), message, 0);
            if (m == null) return;
            object r = Call(target, m, null);
            // Any message that returns an IEnumerator is started as a coroutine here, Awake,
            // OnEnable and Update included. Unity runs only some messages this way, such as Start
            // and the physics messages.
            if (r is IEnumerator routine && target is MonoBehaviour mb && Object.IsAlive(mb)) StartCoroutine(mb, routine);
        }

        /// Calls a physics message (OnTriggerEnter2D(Collider2D), OnCollisionStay2D(Collision2D), ...)
        /// on every script of the object, disabled ones too, as Unity does; a handler may omit the
        /// parameter, and one that answers an IEnumerator runs as a coroutine.
        internal static void SendContactMessage(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.m_Destroyed) continue;
                MethodInfo m = FindMethod(c.GetType(), message, 1);
                object[] args = null;
                if (m != null && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) args = new[] { arg };
                else if ((m = FindMethod(c.GetType(), message, 0)) == null) continue;
                object r = Call(c, m, args);
                if (r is IEnumerator routine && Object.IsAlive(mb) && go.activeInHierarchy) StartCoroutine(mb, routine);
            }
        }

        private static void Broadcast(string message, bool startedOnly = true)
        {
            var list = new List<Component>();
            foreach (GameObject go in gameObjects)
            {
                if (go.m_Destroyed) continue;
                foreach (Component c in go.components)
                {
                    if (!(c is Behaviour) || !c.m_OnEnabled || (startedOnly && !c.m_Started)) continue;
                    if (FindMethod(c.GetType(), message, 0) != null) list.Add(c);
                }
            }
            SortByExecutionOrder(list);
            foreach (Component c in list)
            {
                if (c.m_Destroyed || !c.m_OnEnabled) continue;
                SendMessageTo(c, message);
            }
        }

        private static void SortByExecutionOrder(List<Component> list)
        {
            list.Sort((a, b) =>
            {
                int oa = ExecutionOrder(a.GetType()), ob = ExecutionOrder(b.GetType());
                // Scripts with equal execution order run in creation order here. Unity guarantees
                // no order among them, so code that works here may rely on an order the player
                // does not keep.
                return oa != ob ? oa.CompareTo(ob) : a.m_Order.CompareTo(b.m_Order);
            });
        }

        private static void RunPendingStarts()
        {
            while (pendingStart.Count > 0)
            {
                var batch = new List<Component>(pendingStart);
                pendingStart.Clear();
                SortByExecutionOrder(batch);
                foreach (Component c in batch)
                {
                    c.m_StartQueued = false;
                    if (c.m_Destroyed || c.m_Started) continue;
                    if (!c.m_OnEnabled) continue; // queued again when it is next enabled
                    c.m_Started = true;
                    SendMessageTo(c, "Start");
                }
            }
        }

        // ---- activation ----

        /// Brings every component of the GameObject and those below it in line with
        /// activeInHierarchy and enabled: Awake once, OnEnable / OnDisable on each change.
        internal static void ActivateTree(GameObject go)
        {
            if (go == null || go.m_Destroyed) return;
            foreach (Component c in go.components.ToArray()) UpdateActivation(c);
            foreach (Transform child in go.transform.children.ToArray())
                if (!child.m_Destroyed) ActivateTree(child.gameObject);
        }

        internal static void UpdateActivation(Component c)
        {
            if (c.m_Destroyed || c.m_GameObject == null) return;
            GameObject go = c.m_GameObject;
            if (go.activeInHierarchy && !c.m_Awoken)
            {
                c.m_Awoken = true;
                SendMessageTo(c, "Awake");
                if (c.m_Destroyed) return;
            }
            bool active = go.activeInHierarchy;
            bool should = active && c.IsEnabledFlag;
            if (should && !c.m_OnEnabled)
            {
                c.m_OnEnabled = true;
                if (!c.m_Started && !c.m_StartQueued) { c.m_StartQueued = true; pendingStart.Add(c); }
                SendMessageTo(c, "OnEnable");
            }
            else if (!should && c.m_OnEnabled)
            {
                c.m_OnEnabled = false;
                SendMessageTo(c, "OnDisable");
            }
            if (!active && c is MonoBehaviour mb) StopAllCoroutines(mb);
        }

        // ---- destroying ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        private static void RunDestroyQueue()
        {
            if (destroyQueue.Count == 0) return;
            var due = new List<Object>();
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                if (destroyQueue[i].Value <= Time.time) { due.Add(destroyQueue[i].Key); destroyQueue.RemoveAt(i); i--; }
            }
            foreach (Object o in due) DestroyNow(o);
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children.ToArray())
                if (!child.m_Destroyed) Collect(child.gameObject, into);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                {
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (GameObject g in all)
                        foreach (Component c in g.components.ToArray())
                            if (c.m_OnEnabled && !c.m_Destroyed) { c.m_OnEnabled = false; SendMessageTo(c, "OnDisable"); }
                    foreach (GameObject g in all)
                        foreach (Component c in g.components.ToArray())
                            if (c.m_Awoken && !c.m_Destroyed) SendMessageTo(c, "OnDestroy");
                    if (go.transform.m_Parent != null) { go.transform.m_Parent.children.Remove(go.transform); go.transform.m_Parent = null; }
                    foreach (GameObject g in all)
                    {
                        g.m_Destroyed = true;
                        foreach (Component c in g.components) Forget(c);
                    }
                    break;
                }
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c.m_OnEnabled) { c.m_OnEnabled = false; SendMessageTo(c, "OnDisable"); }
                    if (c.m_Awoken) SendMessageTo(c, "OnDestroy");
                    c.m_GameObject?.RemoveComponent(c);
                    Forget(c);
                    break;
                case ScriptableObject so:
                    SendMessageTo(so, "OnDisable");
                    SendMessageTo(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void Forget(Component c)
        {
            c.m_Destroyed = true;
            c.m_OnEnabled = false;
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!Object.IsAlive(owner) || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (Object.IsAlive(owner) ? owner.name : "null") + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co, false);
            return co;
        }

        private static void Advance(Coroutine co, bool endPhase)
        {
            if (endPhase) co.lastEndFrame = Time.frameCount; else co.lastFrame = Time.frameCount;
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Exceptions.Add(e); Debug.LogException(e, co.owner); co.done = true; return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFor = y;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        private static bool Ready(Coroutine co, bool endPhase)
        {
            object y = co.waitFor;
            if (y is WaitForEndOfFrame) return endPhase && co.lastEndFrame != Time.frameCount;
            if (endPhase || co.lastFrame == Time.frameCount) return false;
            switch (y)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                // WaitForFixedUpdate, like any other value not matched above, resumes in the next
                // frame's normal phase after Update. Unity resumes it right after the next fixed
                // step's physics, which can happen several times in one frame or not at all.
                default: return true;
            }
        }

        private static void ResumeCoroutines(bool endPhase)
        {
            if (coroutines.Count == 0) return;
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Object.IsAlive(co.owner)) { co.done = true; continue; }
                if (Ready(co, endPhase)) Advance(co, endPhase);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == owner && co.root == routine) co.done = true;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.owner == owner) routine.done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            if (repeat == 0f || (repeat > 0f && repeat < 0.00001f)) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + Math.Max(0f, delay), repeat = repeat, frame = Time.frameCount });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in invokes)
                if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) e.cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in invokes)
                if (!e.cancelled && ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) return true;
            return false;
        }

        private static void RunInvokes()
        {
            if (invokes.Count == 0) return;
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled || e.time > Time.time) continue;
                if (!Object.IsAlive(e.owner)) { e.cancelled = true; continue; }
                if (e.repeat > 0f) e.time += e.repeat; else e.cancelled = true;
                MethodInfo m = FindMethod(e.owner.GetType(), e.method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called."); continue; }
                Call(e.owner, m, null);
            }
            invokes.RemoveAll(x => x.cancelled);
        }

        // ---- [RuntimeInitializeOnLoadMethod] ----

        private static List<MethodInfo> RuntimeInitMethods(Assembly[] assemblies)
        {
            var set = new List<Assembly>();
            if (assemblies != null && assemblies.Length > 0) set.AddRange(assemblies);
            else
            {
                string stubs = typeof(Engine).Assembly.GetName().Name;
                var candidates = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                Assembly entry = Assembly.GetEntryAssembly();
                if (entry != null)
                    foreach (AssemblyName n in entry.GetReferencedAssemblies())
                    {
                        try { candidates.Add(Assembly.Load(n)); } catch { }
                    }
                foreach (Assembly a in candidates)
                {
                    if (set.Contains(a)) continue;
                    foreach (AssemblyName r in a.GetReferencedAssemblies())
                        if (r.Name == stubs) { set.Add(a); break; }
                }
            }
            var list = new List<MethodInfo>();
            foreach (Assembly a in set)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                            list.Add(m);
            }
            return list;
        }

        private static void RunInits(List<MethodInfo> inits, RuntimeInitializeLoadType when)
        {
            foreach (MethodInfo m in inits)
            {
                var a = (RuntimeInitializeOnLoadMethodAttribute)m.GetCustomAttribute(typeof(RuntimeInitializeOnLoadMethodAttribute));
                if (a.loadType == when) Call(null, m, null);
            }
        }
    }
}

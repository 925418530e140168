// Stand-in for UnityEngine's object model (Object, Component, Behaviour, MonoBehaviour,
// GameObject, ScriptableObject): no engine here, these hold the scene graph in memory.
// A destroyed Object compares equal to null and tests false; Destroy takes effect at the end of
// the frame (Engine.cs); Instantiate copies (Clone.cs); Transform and RectTransform are in
// Transform.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public class Object
    {
        private static int nextInstanceId = 1;

        [NonSerialized] private int m_InstanceID = nextInstanceId++;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_DestroyQueued;
        private string m_Name = "";

        public HideFlags hideFlags { get; set; }

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? "";
        }

        public int GetInstanceID() => m_InstanceID;

        internal void RenewInstanceID() { m_InstanceID = nextInstanceId++; }

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x), yNull = !IsAlive(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other)
        {
            if (other == null) return !IsAlive(this);
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode() => m_InstanceID;

        public override string ToString() => (IsAlive(this) ? name : "null") + " (" + GetType().FullName + ")";

        // ---- destroying ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            // allowDestroyingAssets is ignored, and any live object is destroyed at once. Unity
            // refuses to destroy an asset through DestroyImmediate unless this flag is true.
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(go)) return;
            // The whole hierarchy that the target belongs to is moved, even when the target is a
            // child. Unity applies DontDestroyOnLoad only to root GameObjects, or to components on
            // them, and for a child it logs a warning and moves nothing.
            go.transform.root.gameObject.MoveToScene(SceneManager.dontDestroyOnLoadHandle);
        }

        // ---- copying ----

        public static Object Instantiate(Object original) => Clone.Copy(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone.Copy(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone.Copy(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone.Copy(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone.Copy(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone.Copy(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone.Copy(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone.Copy(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone.Copy(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone.Copy(original, parent, true, position, rotation);

        // ---- finding live objects ----

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (GameObject go in Engine.LiveGameObjects())
                    if (includeInactive || go.activeInHierarchy) found.Add(go);
            }
            else if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (GameObject go in Engine.LiveGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    foreach (Component c in go.components)
                        if (IsAlive(c) && type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            // FindAll(typeof(Object)) returns only ScriptableObjects, because the two branches
            // above match only GameObject or Component types. Unity's FindObjectsOfType for Object
            // also returns every loaded GameObject and component.
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object) || type.IsInterface)
            {
                foreach (ScriptableObject so in Engine.LiveScriptableObjects())
                    if (type.IsInstanceOfType(so)) found.Add(so);
            }
            return found;
        }

        private static T[] Cast<T>(List<Object> list)
        {
            var arr = new T[list.Count];
            for (int i = 0; i < list.Count; i++) arr[i] = (T)(object)list[i];
            return arr;
        }

        private static T First<T>(bool includeInactive) where T : Object
        {
            List<Object> all = FindAll(typeof(T), includeInactive);
            return all.Count > 0 ? (T)all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object => First<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => First<T>(includeInactive);
        public static T[] FindObjectsOfType<T>() where T : Object => Cast<T>(FindAll(typeof(T), false));
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Cast<T>(FindAll(typeof(T), includeInactive));
        public static T FindFirstObjectByType<T>() where T : Object => First<T>(false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => First<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Sorted(Cast<T>(FindAll(typeof(T), false)), sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Sorted(Cast<T>(FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include)), sortMode);

        private static T[] Sorted<T>(T[] arr, FindObjectsSortMode sortMode) where T : Object
        {
            if (sortMode == FindObjectsSortMode.InstanceID) Array.Sort(arr, (a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return arr;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        // Engine bookkeeping: Awake called, OnEnable called (and not yet OnDisable), Start called.
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_OnEnabled;
        [NonSerialized] internal bool m_Started;
        [NonSerialized] internal bool m_StartQueued;
        [NonSerialized] internal long m_Order;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);

        // Whether the engine counts this component as enabled (Behaviour.enabled; others always).
        internal virtual bool IsEnabledFlag => true;
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject != null && IsAlive(this)) Engine.UpdateActivation(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && m_OnEnabled;

        internal override bool IsEnabledFlag => m_Enabled;
    }

    public class MonoBehaviour : Behaviour
    {

        /// <summary>
        /// Only the IEnumerator form exists here. Unity also has StartCoroutine overloads that take
        /// a method name, with an optional argument.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public bool IsInvoking() => Engine.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private Transform m_Transform;
        [NonSerialized] internal int m_SceneHandle;
        private bool m_Active = true;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
                if (t == typeof(RectTransform)) EnsureRectTransform();
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponentNoMessages(t);
            Engine.ActivateTree(this);
        }

        // The bare object (with its Transform) that Instantiate and the constructors fill.
        internal GameObject(string name, bool register)
        {
            this.name = name;
            m_Transform = new Transform();
            AttachNew(m_Transform);
            m_SceneHandle = SceneManager.NewObjectHandle;
            Engine.Register(this);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_Active;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_Active) return false;
                Transform p = m_Transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and logs an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any non-empty string is accepted as a tag, and null or empty becomes "Untagged". In
            // Unity, setting a tag that is not defined in the project's tag list throws a
            // UnityException.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined just gives false. Unity
        /// reports an error when CompareTag is asked about a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public Scene scene => SceneManager.SceneOf(m_SceneHandle);

        internal void MoveToScene(int handle)
        {
            m_SceneHandle = handle;
            foreach (Transform child in m_Transform.children) child.gameObject.MoveToScene(handle);
        }

        public void SetActive(bool value)
        {
            if (m_Active == value || m_Destroyed) return;
            m_Active = value;
            Engine.ActivateTree(this);
        }

        internal void SetActiveNoMessages(bool value) { m_Active = value; }

        // ---- components ----

        internal void AttachNew(Component c)
        {
            c.m_GameObject = this;
            c.m_Order = Engine.NextOrder();
            if (c is Transform t) { if (components.Count > 0 && components[0] is Transform) components[0] = t; else components.Insert(0, t); m_Transform = t; }
            else components.Add(c);
        }

        // In Unity a UI object's Transform is a RectTransform; a UI component asks for one with
        // [RequireComponent(typeof(RectTransform))] and the plain Transform is swapped for it.
        internal RectTransform EnsureRectTransform()
        {
            if (m_Transform is RectTransform rt) return rt;
            Transform old = m_Transform;
            var nt = new RectTransform();
            nt.TakeOver(old);
            AttachNew(nt);
            old.m_Destroyed = true;
            return nt;
        }

        private static readonly Dictionary<Type, Type[]> requiredCache = new Dictionary<Type, Type[]>();

        private static Type[] Required(Type type)
        {
            lock (requiredCache)
            {
                if (requiredCache.TryGetValue(type, out Type[] r)) return r;
                var list = new List<Type>();
                foreach (RequireComponent a in type.GetCustomAttributes(typeof(RequireComponent), true))
                    if (a.m_Type0 != null) list.Add(a.m_Type0);
                r = list.ToArray();
                requiredCache[type] = r;
                return r;
            }
        }

        internal Component AddComponentNoMessages(Type type)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) ? EnsureRectTransform() : null;
            foreach (Type req in Required(type))
            {
                if (req == typeof(RectTransform)) EnsureRectTransform();
                else if (!typeof(Transform).IsAssignableFrom(req) && GetComponent(req) == null && !req.IsAbstract && !req.IsInterface) AddComponentNoMessages(req);
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            AttachNew(c);
            return c;
        }

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentNoMessages(componentType);
            if (c != null && !(c is Transform)) Engine.ActivateTree(this);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal void RemoveComponent(Component c) { components.Remove(c); }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && IsAlive(c)) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && IsAlive(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && !IsAlive(o));
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
                if (c is T t && IsAlive(c)) results.Add(t);
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> into, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && IsAlive(c)) { into.Add(c); if (firstOnly) return; }
            foreach (Transform child in m_Transform.children.ToArray())
            {
                if (firstOnly && into.Count > 0) return;
                if (IsAlive(child)) child.gameObject.CollectInChildren(type, includeInactive, into, firstOnly);
            }
        }

        private void CollectInParent(Type type, bool includeInactive, List<Component> into, bool firstOnly)
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && IsAlive(c)) { into.Add(c); if (firstOnly) return; }
            }
        }

        private static T[] As<T>(List<Component> list)
        {
            var arr = new T[list.Count];
            for (int i = 0; i < list.Count; i++) arr[i] = (T)(object)list[i];
            return arr;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, list, true);
            return list.Count > 0 ? (T)(object)list[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, list, false);
            return As<T>(list);
        }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInParent(typeof(T), includeInactive, list, true);
            return list.Count > 0 ? (T)(object)list[0] : default;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInParent(typeof(T), includeInactive, list, false);
            return As<T>(list);
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (parts.Length == 1) { if (go.name == name) return go; continue; }
                // a path: match from the last part upwards
                Transform t = go.transform;
                int i = parts.Length - 1;
                bool ok = true;
                for (; i >= (rooted ? 1 : 0); i--)
                {
                    if (t == null || t.name != parts[i]) { ok = false; break; }
                    t = t.parent;
                }
                if (ok && (!rooted || t == null)) return go;
            }
            return null;
        }

    }

    public class ScriptableObject : Object
    {
        [NonSerialized] internal bool m_Awoken;

        /// <summary>
        /// A ScriptableObject made with new is accepted here without complaint and gets no Awake or
        /// OnEnable. Unity warns that ScriptableObjects must be made with CreateInstance.
        /// </summary>
        public ScriptableObject()
        {
            Engine.Register(this);
        }

        /// <summary>
        /// Only the generic form exists in this stub, unlike Unity, which also has CreateInstance
        /// overloads taking a Type or a class name.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Engine.SendMessageTo(so, "Awake");
            Engine.SendMessageTo(so, "OnEnable");
            return so;
        }


    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}

// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T...>, UnityEventBase):
// listeners that code adds are kept and called by Invoke.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    public abstract class UnityEventBase
    {
        [System.NonSerialized] private readonly System.Collections.Generic.List<System.Delegate> calls = new System.Collections.Generic.List<System.Delegate>();
        private int persistentCount;

        internal void Add(System.Delegate call) { if (call != null) calls.Add(call); }
        /// <summary>
        /// Removes only the last matching delegate, unlike Unity, which removes every matching
        /// runtime listener.
        /// </summary>
        internal void Remove(System.Delegate call) { int i = calls.LastIndexOf(call); if (i >= 0) calls.RemoveAt(i); }
        internal System.Delegate[] Snapshot() => calls.ToArray();

        public void RemoveAllListeners() { calls.Clear(); }
        /// <summary>
        /// Always 0 here, since persistentCount is never assigned, unlike Unity, which counts the
        /// event's saved listeners.
        /// </summary>
        public int GetPersistentEventCount() => persistentCount;
        /// <summary>
        /// Ignores its arguments here, unlike Unity, which sets the call state of that persistent
        /// listener.
        /// </summary>
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }

        // No listener is wired in a scene here, so every index is out of range.
        public string GetPersistentMethodName(int index) => throw new System.ArgumentOutOfRangeException(nameof(index));
        public Object GetPersistentTarget(int index) => throw new System.ArgumentOutOfRangeException(nameof(index));
        public UnityEventCallState GetPersistentListenerState(int index) => throw new System.ArgumentOutOfRangeException(nameof(index));
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (System.Delegate d in Snapshot()) ((UnityAction)d)(); }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (System.Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }

    [System.Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (System.Delegate d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }

    [System.Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (System.Delegate d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); }
    }
}

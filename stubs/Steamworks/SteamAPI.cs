// Stand-in for Steamworks.NET (namespace Steamworks). There is no Steam client on this machine:
// SteamAPI.Init answers false, as it does without one, and then every other call throws "not
// initialized" as Steamworks.NET does; no app or DLC is ever owned. Only a test's own call on
// SteamStandIn may change that (a running client, the apps it owns, callbacks it posts).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>For tests only: what the absent Steam client would answer. Nothing in the game or a start sets it.</summary>
    public static class SteamStandIn
    {
        /// <summary>True: a Steam client runs with a logged-on user, so SteamAPI.Init succeeds.</summary>
        public static bool ClientRunning;

        /// <summary>The app and DLC ids the user owns (installed and subscribed).</summary>
        public static readonly HashSet<uint> OwnedApps = new HashSet<uint>();

        public static ulong SteamId;

        internal static bool Initialized;
        internal static readonly Queue<object> Pending = new Queue<object>();

        /// <summary>Queues a callback (DlcInstalled_t, SteamShutdown_t); SteamAPI.RunCallbacks delivers it.</summary>
        public static void Post<T>(T callback) where T : struct
        {
            Pending.Enqueue(callback);
        }

        /// <summary>Back to no client: not initialized, nothing owned, nothing queued.</summary>
        public static void Reset()
        {
            ClientRunning = false;
            OwnedApps.Clear();
            SteamId = 0;
            Initialized = false;
            Pending.Clear();
        }

        internal static void TestIfAvailable()
        {
            if (!Initialized) throw new InvalidOperationException("Steamworks is not initialized.");
        }
    }

    public static class SteamAPI
    {
        public static bool Init()
        {
            SteamStandIn.Initialized = SteamStandIn.ClientRunning;
            return SteamStandIn.Initialized;
        }

        public static void Shutdown()
        {
            SteamStandIn.Initialized = false;
        }

        public static bool IsSteamRunning()
        {
            return SteamStandIn.ClientRunning;
        }

        /// <summary>Delivers the queued callbacks to the registered Callback objects.</summary>
        public static void RunCallbacks()
        {
            if (!SteamStandIn.Initialized) return;
            while (SteamStandIn.Pending.Count > 0)
            {
                CallbackDispatcher.Dispatch(SteamStandIn.Pending.Dequeue());
            }
        }
    }

    public static class SteamApps
    {
        public static bool BIsSubscribedApp(AppId_t appID)
        {
            SteamStandIn.TestIfAvailable();
            return SteamStandIn.OwnedApps.Contains(appID.m_AppId);
        }

        public static bool BIsDlcInstalled(AppId_t appID)
        {
            SteamStandIn.TestIfAvailable();
            return SteamStandIn.OwnedApps.Contains(appID.m_AppId);
        }
    }

    public static class SteamUser
    {
        public static bool BLoggedOn()
        {
            SteamStandIn.TestIfAvailable();
            return SteamStandIn.ClientRunning;
        }

        public static CSteamID GetSteamID()
        {
            SteamStandIn.TestIfAvailable();
            return new CSteamID(SteamStandIn.SteamId);
        }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }
    }

    public struct DlcInstalled_t
    {
        public AppId_t m_nAppID;
    }

    public struct SteamShutdown_t
    {
    }

    internal static class CallbackDispatcher
    {
        internal static readonly List<ICallback> Registered = new List<ICallback>();

        internal static void Dispatch(object data)
        {
            foreach (ICallback callback in Registered.ToArray())
            {
                callback.Deliver(data);
            }
        }
    }

    internal interface ICallback
    {
        void Deliver(object data);
    }

    /// <summary>A registered handler of one callback struct; Dispose unregisters it.</summary>
    public sealed class Callback<T> : ICallback, IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate func;

        private Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            CallbackDispatcher.Registered.Add(callback);
            return callback;
        }

        void ICallback.Deliver(object data)
        {
            if (data is T value) func?.Invoke(value);
        }

        public void Dispose()
        {
            CallbackDispatcher.Registered.Remove(this);
            func = null;
        }
    }
}

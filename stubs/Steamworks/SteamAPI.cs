// Stand-in for Steamworks.NET (namespace Steamworks). No Steam client on this machine: SteamAPI.Init
// answers false and no DLC or app is owned, unless a test's own call says otherwise.
namespace Steamworks
{
    public static class SteamAPI
    {
    }

    public static class SteamApps
    {
    }

    public static class SteamUser
    {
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
    }

    public struct DlcInstalled_t
    {
        public AppId_t m_nAppID;
    }

    public struct SteamShutdown_t
    {
    }

    public sealed class Callback<T>
    {
    }
}

// Part of the Steamworks stand-in: no Steam client runs here, so the API reports it is not available (see README, stubs/).
namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }
    }

    /// <summary>There is no Steam client: Init answers false and no relaunch is asked for.</summary>
    public static class SteamAPI
    {
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;

        public static bool Init() => false;

        public static void RunCallbacks() { }

        public static void Shutdown() { }
    }
}

// Part of the Unity stand-in: Unity.NetCode driver singleton, driver store and driver builder over the in-process link (see README, stubs/).
using System;
using Unity.Entities;
using Unity.Networking.Transport;

namespace Unity.NetCode
{
    /// <summary>The drivers of a netcode world (in-process link ends, IPC or "UDP", plain or secure).</summary>
    public struct NetworkDriverStore : IDisposable
    {
        public const int FirstDriverId = 1;

        internal NetworkDriver[] m_Drivers;

        public bool IsCreated => m_Drivers != null;

        public int FirstDriver => FirstDriverId;

        /// <summary>One past the last driver id.</summary>
        public int LastDriver => FirstDriverId + (m_Drivers?.Length ?? 0);

        public NetworkDriver GetDriverRO(int driverId)
        {
            if (m_Drivers == null || driverId < FirstDriverId || driverId >= LastDriver)
                throw new ArgumentOutOfRangeException(nameof(driverId));
            return m_Drivers[driverId - FirstDriverId];
        }

        internal void Register(NetworkDriver driver)
        {
            var drivers = m_Drivers ?? Array.Empty<NetworkDriver>();
            Array.Resize(ref drivers, drivers.Length + 1);
            drivers[^1] = driver;
            m_Drivers = drivers;
        }

        public void Dispose()
        {
            m_Drivers = null;
        }
    }

    /// <summary>Singleton of a netcode world: listens, connects and names the peer of a connection.</summary>
    public struct NetworkStreamDriver : IComponentData
    {
        internal NetWorld m_Net;

        public NetworkDriverStore DriverStore => m_Net.DriverStore;

        /// <summary>Replaces the world's drivers (the old ones are dropped).</summary>
        public void ResetDriverStore(WorldUnmanaged world, ref NetworkDriverStore driverStore)
        {
            m_Net.ResetDriverStore(ref driverStore);
        }

        /// <summary>Registers this (server) world on the endpoint's port in the process; false when another world holds it.</summary>
        public bool Listen(NetworkEndpoint endpoint) => m_Net.Listen(endpoint);

        /// <summary>Creates a connection entity that connects to the world listening on the endpoint's port.</summary>
        public Entity Connect(EntityManager entityManager, NetworkEndpoint endpoint, Entity entity = default)
        {
            return m_Net.Connect(endpoint, entity);
        }

        public NetworkEndpoint GetRemoteEndPoint(NetworkStreamConnection connection) => m_Net.RemoteEndPoint(connection);
    }

    /// <summary>Builds the settings and drivers of a world's driver store.</summary>
    public static class DefaultDriverBuilder
    {
        public static NetworkSettings GetNetworkClientSettings() => NetworkSettings.Create();
        public static NetworkSettings GetNetworkServerSettings() => NetworkSettings.Create();

        public static void RegisterClientIpcDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug, NetworkSettings settings) =>
            Register(ref driverStore, settings, true);

        public static void RegisterClientUdpDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug, NetworkSettings settings) =>
            Register(ref driverStore, settings, false);

        public static void RegisterServerIpcDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug, NetworkSettings settings) =>
            Register(ref driverStore, settings, true);

        public static void RegisterServerUdpDriver(World world, ref NetworkDriverStore driverStore, NetDebug netDebug, NetworkSettings settings) =>
            Register(ref driverStore, settings, false);

        static void Register(ref NetworkDriverStore driverStore, NetworkSettings settings, bool ipc)
        {
            var secure = settings.IsCreated && settings.Data.Secure.HasValue;
            driverStore.Register(new NetworkDriver(ipc, secure));
        }
    }
}

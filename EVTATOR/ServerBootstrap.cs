using System;
using System.IO;
using Unity.Entities;
using Unity.NetCode;
using Unity.Networking.Transport;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// The game's bootstrap. The dedicated server creates its world and listens here, so listening
    /// no longer depends on authored instances (DedicatedServerListenSystem stays inert): on the
    /// port the public-server configuration names, with TLS from its certificate, or, without a
    /// configuration, on the local host port that NetworkConnectionController also uses. The
    /// client creates its world and, unless it plays as a client only, the in-process server world
    /// that NetworkConnectionController's host path listens on; that world simulates only once it
    /// listens. The client connects from its connection screen, not here.
    /// </summary>
    public class ServerBootstrap : ClientServerBootstrap
    {
        public const ushort DefaultPort = 7979;
        public const string ServerConfigurationFileName = "server-config.json";

        public override bool Initialize(string defaultWorldName)
        {
            var arguments = Environment.GetCommandLineArgs();
            if (RequestedPlayType != PlayType.Server && ArenaLoadClientOptions.IsRequested(arguments))
                return InitializeArenaLoadClient(arguments);
            if (RequestedPlayType != PlayType.Server)
            {
                // The client world comes first, so it is the world MonoBehaviours are given.
                CreateClientWorld("ClientWorld");
                if (RequestedPlayType == PlayType.ClientAndServer)
                    CreateServerWorld("ServerWorld").GetExistingSystemManaged<SimulationSystemGroup>().Enabled = false;
                return true;
            }

            // The configuration lies beside the application, as the client's does.
            var configurationPath = Path.Combine(Path.GetDirectoryName(Application.dataPath), ServerConfigurationFileName);
            PublicServerServerRuntimeConfiguration configuration = null;
            if (File.Exists(configurationPath) &&
                !PublicServerServerConfigurationLoader.TryLoad(configurationPath, out configuration, out var error))
            {
                Debug.LogError($"Server configuration {configurationPath} refused: {error}");
                Application.Quit();
                return true;
            }

            var server = CreateServerWorld("ServerWorld");
            if (configuration != null)
                server.EntityManager.CreateSingleton(new PublicServerPolicyState(configuration));
            var port = configuration != null ? configuration.ListenPort : DefaultPort;
            if (!Listen(server, DefaultListenAddress.WithPort(port), configuration))
                Application.Quit();
            return true;
        }

        /// <summary>
        /// A load client (a client player given -arenaLoadConfig) starts its thin client instead of
        /// the connection screen. Playing client and server, the process also holds the server
        /// world, listening on the local host port; its load telemetry reads the same config file
        /// from the same command line.
        /// </summary>
        private bool InitializeArenaLoadClient(string[] arguments)
        {
            if (RequestedPlayType == PlayType.ClientAndServer &&
                !Listen(CreateServerWorld("ServerWorld"), DefaultListenAddress.WithPort(DefaultPort), null))
            {
                Application.Quit();
                return true;
            }
            if (ArenaLoadClientLauncher.TryStart(arguments) == null)
                Application.Quit();
            return true;
        }

        /// <summary>
        /// Registers the server's UDP driver, secure when the configuration carries a certificate,
        /// and listens on the endpoint.
        /// </summary>
        public static bool Listen(World server, NetworkEndpoint endpoint, PublicServerServerRuntimeConfiguration configuration)
        {
            var entityManager = server.EntityManager;
            using var debugQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<NetDebug>());
            var driverStore = new NetworkDriverStore();
            var settings = configuration != null
                ? DedicatedServerListenSystem.CreateSecureSettings(configuration.CertificatePem, configuration.PrivateKeyPem)
                : DefaultDriverBuilder.GetNetworkServerSettings();
            try
            {
                DefaultDriverBuilder.RegisterServerUdpDriver(server, ref driverStore, debugQuery.GetSingleton<NetDebug>(), settings);
            }
            finally
            {
                settings.Dispose();
            }

            using var driverQuery = entityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
            ref var driver = ref driverQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW;
            driver.ResetDriverStore(server.Unmanaged, ref driverStore);
            if (!driver.Listen(endpoint))
            {
                Debug.LogError($"Server failed to listen on {endpoint}");
                return false;
            }

            Debug.Log($"Server listening on {endpoint}{(configuration != null ? " (TLS)" : string.Empty)}");
            return true;
        }
    }
}

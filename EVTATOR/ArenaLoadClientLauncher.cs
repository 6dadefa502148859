namespace EVTATOR
{
    using System;
    using System.IO;
    using Unity.Entities;
    using Unity.NetCode;
    using Unity.Networking.Transport;
    using UnityEngine;

    /// <summary>
    /// Starts one arena-load client from its launch options: a thin-client world holding the
    /// ArenaLoadClientActive plan (and the smoke proof state with -deploymentSmoke), its transport
    /// set up by ArenaLoadClientTransportSetup, connected to the configured public endpoint or, without
    /// a client configuration, to the local host port.
    /// </summary>
    public static class ArenaLoadClientLauncher
    {
        public const ushort DefaultPort = 7979;

        /// <summary>
        /// Returns the connecting thin-client world, or null with the reason logged.
        /// </summary>
        public static World TryStart(string[] args)
        {
            if (!ArenaLoadClientOptions.TryParse(args, out ArenaLoadClientOptions options, out string error) ||
                !ArenaLoadClientLaunch.TryCreate(options, File.ReadAllText, out ArenaLoadClientLaunch launch, out error))
            {
                Debug.LogError("Arena load client refused: " + error);
                return null;
            }

            ArenaLoadTestConfig config = launch.Config;
            World world = ClientServerBootstrap.CreateThinClientWorld();
            EntityManager entityManager = world.EntityManager;
            entityManager.CreateSingleton(new ArenaLoadClientActive
            {
                ClientIndex = options.ClientIndex,
                Seed = launch.ResolvedSeed,
                IsCapacityProbe = options.IsCapacityProbe,
                WarmupSeconds = config.WarmupSeconds,
                LoadSeconds = config.LoadSeconds,
                RecoverySeconds = config.RecoverySeconds,
                MovementEnabled = config.Actions.MovementEnabled,
                FireEnabled = config.Actions.FireEnabled,
                PickupEnabled = config.Actions.PickupEnabled,
                DirectionChangeIntervalSeconds = config.Actions.DirectionChangeIntervalSeconds,
                AimChangeIntervalSeconds = config.Actions.AimChangeIntervalSeconds,
                FirePulseIntervalSeconds = config.Actions.FirePulseIntervalSeconds,
                // The config has no pickup interval of its own: the bot picks its pickup as
                // often as it picks a new wander direction.
                PickupDecisionIntervalSeconds = config.Actions.DirectionChangeIntervalSeconds
            });
            if (options.IsDeploymentSmoke)
                entityManager.CreateSingleton(new DeploymentSmokeProofClientState { ClientIndex = options.ClientIndex });

            bool secure = ArenaLoadClientTransportSetup.RequiresSecurePublicDriver(
                options, args, Environment.GetEnvironmentVariable);
            var transport = new ArenaLoadClientTransportSetup(
                useIpc => ClientNetworkConnectionUtility.ConfigureDriver(world, useIpc));
            NetworkEndpoint endpoint = ClientServerBootstrap.DefaultConnectAddress.WithPort(DefaultPort);
            if (!transport.TryConfigureBeforeConnect(secure, out error) ||
                (secure && !TryResolvePublicEndpoint(out endpoint, out error)))
            {
                Debug.LogError("Arena load client " + options.ClientIndex + " transport failed: " + error);
                world.Dispose();
                return null;
            }

            ClientNetworkConnectionUtility.Connect(world, endpoint);
            return world;
        }

        private static bool TryResolvePublicEndpoint(out NetworkEndpoint endpoint, out string error)
        {
            endpoint = default;
            if (!ClientNetworkConnectionUtility.TryLoadPublicConfiguration(
                    out PublicServerClientRuntimeConfiguration configuration, out error))
                return false;
            if (!NetworkEndpointParser.TryParse(configuration.Endpoint, DefaultPort, out NetworkEndpointValue value) ||
                !NetworkEndpoint.TryParse(value.Address, value.Port, out endpoint))
            {
                error = "client configuration endpoint is invalid";
                return false;
            }
            return true;
        }
    }
}

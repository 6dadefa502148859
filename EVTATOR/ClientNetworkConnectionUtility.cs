/*
 * Sets up and drives the Netcode for Entities transport of a client world. It builds a fresh
 * driver store with either an in-process IPC driver or a TLS-secured UDP driver, then swaps that
 * store into the world's NetworkStreamDriver singleton. For the secure path, the CA certificate
 * and server name come from a client configuration file, whose path is resolved from the command
 * line, the environment and the folder above the data path. That path also writes a fixed token
 * into a PublicServerClientInvite singleton entity, which the IPC path removes instead. Connect
 * uses whatever driver store the singleton currently holds, and the remaining helpers inspect or
 * close NetworkStreamConnection entities and find worlds by flags.
 */
using System;
using System.IO;
using Unity.Entities;
using Unity.Collections;
using Unity.Networking.Transport;
using Unity.Networking.Transport.TLS;
using Unity.NetCode;

namespace EVTATOR
{
    public static class ClientNetworkConnectionUtility
    {
        /// <summary>
        /// Throwing wrapper over TryConfigureDriver. When the failure carries no message, a generic
        /// text is used so the exception message is never null.
        /// </summary>
        public static void ConfigureDriver(World world, bool useIpc)
        {
            if (!TryConfigureDriver(world, useIpc, out var error))
            {
                throw new InvalidOperationException(error ?? "Client transport configuration is invalid.");
            }
        }

        /// <summary>
        /// The configuration file is read only when IPC is off. With IPC the configuration stays
        /// null, which the overload below accepts because its IPC branch never reads it.
        /// </summary>
        public static bool TryConfigureDriver(World world, bool useIpc, out string error)
        {
            PublicServerClientRuntimeConfiguration configuration = null;
            if (!useIpc)
            {
                if (!TryLoadPublicConfiguration(out configuration, out error))
                {
                    return false;
                }
            }

            return TryConfigureDriver(world, useIpc, configuration, out error);
        }

        public static bool TryConfigureDriver(
            World world,
            bool useIpc,
            PublicServerClientRuntimeConfiguration configuration,
            out string error
        )
        {
            if (useIpc)
            {
                // IPC needs no token, certificate or server name, so all three go in as null.
                return TryConfigureDriverCore(world, true, null, null, null, out error);
            }

            // A null configuration is rejected only on the secure path.
            if (configuration == null)
            {
                error = "Public server configuration is missing.";
                return false;
            }

            // The literal "OPEN" becomes the token stored in the invite component, while the
            // certificate and server name go into the TLS settings.
            return TryConfigureDriverCore(
                world,
                false,
                "OPEN",
                configuration.CaCertificatePem,
                configuration.ServerName,
                out error
            );
        }

        /// <summary>
        /// Path resolution reports its own error. The loader's error detail is discarded, and one
        /// of two fixed messages is chosen by whether the file exists: a resolved path with no file
        /// gives the "missing" message, and an existing but unloadable file gives the "invalid
        /// settings" message.
        /// </summary>
        public static bool TryLoadPublicConfiguration(
            out PublicServerClientRuntimeConfiguration configuration,
            out string error
        )
        {
            configuration = null;
            if (!PublicServerConfigurationPath.TryResolveClient(
                    Environment.GetCommandLineArgs(),
                    Environment.GetEnvironmentVariable,
                    Path.GetDirectoryName(UnityEngine.Application.dataPath),
                    out var path,
                    out error
                ))
            {
                return false;
            }

            if (PublicServerClientConfigurationLoader.TryLoad(path, out configuration, out _))
            {
                error = null;
                return true;
            }

            error = File.Exists(path)
                ? "client-config.json contains invalid settings."
                : "client-config.json is missing next to the application.";
            return false;
        }

        private static bool TryConfigureDriverCore(
            World world,
            bool useIpc,
            string accessToken,
            string caCertificatePem,
            string serverName,
            out string error
        )
        {
            error = null;
            var entityManager = world.EntityManager;
            // Driver registration needs the NetDebug singleton, and GetSingleton throws unless
            // exactly one exists.
            using var debugQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<NetDebug>());
            var netDebug = debugQuery.GetSingleton<NetDebug>();
            var driverStore = default(NetworkDriverStore);
            var settings = default(NetworkSettings);
            var transportToken = default(FixedString128Bytes);

            if (useIpc)
            {
                // Drops any invite left by an earlier secure configuration, so the IPC connection
                // carries no public-server token.
                RemovePublicServerInvite(entityManager);
                settings = DefaultDriverBuilder.GetNetworkClientSettings();
            }
            else
            {
                // An exception from either building the TLS settings or converting the token is
                // turned into a false result. CreateSecureSettings already disposes its own
                // settings when it throws, so nothing is disposed here.
                try
                {
                    settings = CreateSecureSettings(caCertificatePem, serverName);
                    transportToken = new FixedString128Bytes(accessToken);
                }
                catch (Exception)
                {
                    error = "Public server secure transport configuration is invalid.";
                    return false;
                }
            }

            // A registration failure disposes the partly filled store. IPC rethrows the exception,
            // while the secure path reports false with a fixed message.
            try
            {
                if (useIpc)
                {
                    DefaultDriverBuilder.RegisterClientIpcDriver(world, ref driverStore, netDebug, settings);
                }
                else
                {
                    DefaultDriverBuilder.RegisterClientUdpDriver(world, ref driverStore, netDebug, settings);
                }
            }
            catch (Exception)
            {
                driverStore.Dispose();
                if (useIpc)
                {
                    throw;
                }

                error = "Public server secure transport configuration is invalid.";
                return false;
            }
            finally
            {
                // The settings are disposed whether registration succeeded or threw, and nothing
                // after this point reads them.
                settings.Dispose();
            }

            // The invite is written only after registration succeeds, so a failed secure setup
            // leaves any previous invite as it was.
            if (!useIpc)
            {
                SetPublicServerInvite(entityManager, transportToken);
            }

            using var transportQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadWrite<NetworkStreamDriver>()
            );
            // On success ResetDriverStore takes over the local store, so it is disposed only when
            // that call throws.
            ref var driver = ref transportQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW;
            try
            {
                driver.ResetDriverStore(world.Unmanaged, ref driverStore);
            }
            catch (Exception)
            {
                driverStore.Dispose();
                throw;
            }
            return true;
        }

        /// <summary>
        /// On success the caller owns the returned settings and must dispose them. On failure they
        /// are disposed here before the rethrow, so no partly built settings escape.
        /// </summary>
        public static NetworkSettings CreateSecureSettings(string caCertificate, string serverName)
        {
            var settings = DefaultDriverBuilder.GetNetworkClientSettings();
            try
            {
                settings.WithSecureClientParameters(caCertificate, serverName);
                return settings;
            }
            catch (Exception)
            {
                settings.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Builds secure settings only to read them back, then disposes them in finally. It reports
        /// the lengths of the CA certificate, client certificate and private key, plus the
        /// hostname. The last flag is true for any nonzero client-authentication policy, so a
        /// policy value of 0 gives false.
        /// </summary>
        public static PublicServerTransportSecurityDescription DescribeSecureSettings(
            string caCertificate,
            string serverName
        )
        {
            var settings = CreateSecureSettings(caCertificate, serverName);
            try
            {
                var secure = settings.GetSecureParameters();
                return new PublicServerTransportSecurityDescription(
                    secure.CACertificate.Length,
                    secure.Certificate.Length,
                    secure.PrivateKey.Length,
                    secure.Hostname.ToString(),
                    (uint)secure.ClientAuthenticationPolicy != 0u
                );
            }
            finally
            {
                settings.Dispose();
            }
        }

        /// <summary>
        /// Uses the driver store currently installed in the world's NetworkStreamDriver singleton.
        /// </summary>
        public static void Connect(World world, NetworkEndpoint endpoint)
        {
            var entityManager = world.EntityManager;
            using var query = entityManager.CreateEntityQuery(
                ComponentType.ReadWrite<NetworkStreamDriver>()
            );
            ref var driver = ref query.GetSingletonRW<NetworkStreamDriver>().ValueRW;
            driver.Connect(entityManager, endpoint);
        }

        /// <summary>
        /// Follows the same register, dispose-settings and reset-store sequence as the client path,
        /// but with a server IPC driver. It returns the result of driver.Listen on the newly
        /// installed store.
        /// </summary>
        public static bool Listen(World world, NetworkEndpoint endpoint)
        {
            var entityManager = world.EntityManager;
            using var debugQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<NetDebug>());
            var netDebug = debugQuery.GetSingleton<NetDebug>();
            var driverStore = default(NetworkDriverStore);
            var settings = DefaultDriverBuilder.GetNetworkServerSettings();
            try
            {
                DefaultDriverBuilder.RegisterServerIpcDriver(world, ref driverStore, netDebug, settings);
            }
            catch (Exception)
            {
                driverStore.Dispose();
                throw;
            }
            finally
            {
                settings.Dispose();
            }

            using var transportQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadWrite<NetworkStreamDriver>()
            );
            ref var driver = ref transportQuery.GetSingletonRW<NetworkStreamDriver>().ValueRW;
            try
            {
                driver.ResetDriverStore(world.Unmanaged, ref driverStore);
            }
            catch (Exception)
            {
                driverStore.Dispose();
                throw;
            }

            return driver.Listen(endpoint);
        }

        /// <summary>
        /// True as soon as any connection entity exists, including one still connecting.
        /// </summary>
        public static bool HasConnection(World world)
        {
            if (world == null || !world.IsCreated)
            {
                return false;
            }

            using var query = world.EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NetworkStreamConnection>()
            );
            return !query.IsEmpty;
        }

        public static bool IsConnected(World world)
        {
            if (world == null || !world.IsCreated)
            {
                return false;
            }

            // Waits for scheduled jobs that write NetworkStreamConnection before reading the
            // connection state. The query must then be non-empty and the state exactly Connected.
            world.EntityManager.CompleteDependencyBeforeRO<NetworkStreamConnection>();
            using var query = world.EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NetworkStreamConnection>()
            );
            return !query.IsEmpty &&
                   query.GetSingleton<NetworkStreamConnection>().CurrentState == ConnectionState.State.Connected;
        }

        /// <summary>
        /// Entities that already carry a disconnect request are excluded, so each connection is
        /// requested once. The matches are copied to a temporary array first, because adding a
        /// component is a structural change made during the loop.
        /// </summary>
        public static void Disconnect(World world)
        {
            if (world == null || !world.IsCreated)
            {
                return;
            }

            var entityManager = world.EntityManager;
            using var query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NetworkStreamConnection>(),
                ComponentType.Exclude<NetworkStreamRequestDisconnect>()
            );
            using var entities = query.ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                entityManager.AddComponentData(entity, new NetworkStreamRequestDisconnect());
            }
        }

        /// <summary>
        /// Returns the first world in World.All whose flags include every requested bit, or null
        /// when none matches.
        /// </summary>
        public static World FindWorld(WorldFlags flags)
        {
            foreach (var world in World.All)
            {
                if (NetworkWorldSelection.HasAllFlags(world.Flags, flags))
                {
                    return world;
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the existing invite singleton, or creates its entity when none exists.
        /// GetSingletonEntity throws if more than one invite entity is present.
        /// </summary>
        private static void SetPublicServerInvite(EntityManager entityManager, FixedString128Bytes token)
        {
            using var query = entityManager.CreateEntityQuery(ComponentType.ReadWrite<PublicServerClientInvite>());
            var invite = new PublicServerClientInvite { Token = token };
            if (query.IsEmpty)
            {
                var entity = entityManager.CreateEntity(typeof(PublicServerClientInvite));
                entityManager.SetComponentData(entity, invite);
                return;
            }

            entityManager.SetComponentData(query.GetSingletonEntity(), invite);
        }

        private static void RemovePublicServerInvite(EntityManager entityManager)
        {
            // Destroys every entity the query matches, not only the component.
            using var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PublicServerClientInvite>());
            if (!query.IsEmpty)
            {
                entityManager.DestroyEntity(query);
            }
        }
    }
}

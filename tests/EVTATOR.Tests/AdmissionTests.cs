/*
 * Starts the dedicated server through the host, connects a client world created here to it over
 * loopback, and sends the name RPC twice: first with a foreign version, then with the server's
 * own. Time advances only through host.Frame, which updates every created world, so the client
 * world ticks beside the server and each wait is a fixed count of frames. The finally block shuts
 * the host down, which also disposes the client world made here.
 */
using EVTATOR;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Networking.Transport;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>Admission on the dedicated server: the name RPC as the client sends it, and the server's answer.</summary>
    public class AdmissionTests
    {
        [Fact]
        public void ClientOfAnotherVersionIsRefusedAsSuchAndTheServersVersionIsAdmissionRequested()
        {
            // The host is started before the try block, so a failed start leaves nothing for
            // Shutdown to end.
            var host = DedicatedServerTests.StartServer();
            try
            {
                var server = ClientServerBootstrap.ServerWorld;
                var client = ClientServerBootstrap.CreateClientWorld("AdmissionClient");
                var clientManager = client.EntityManager;
                // The query is disposed at once; Connect aims at the server's default port on the
                // IPv4 loopback address.
                using (var driver = clientManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>()))
                    driver.GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(clientManager, NetworkEndpoint.LoopbackIpv4.WithPort(ServerBootstrap.DefaultPort));
                // These frames are meant to get the connection accepted and given its NetworkId;
                // GetSingletonEntity below throws if no such entity exists yet.
                for (int i = 0; i < 3; i++)
                    host.Frame();
                using var connections = clientManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkId>());
                var connection = connections.GetSingletonEntity();

                // Any version string unequal to the server's Application.version takes the
                // mismatch path.
                SendName(clientManager, connection, "Pilot", "0.0.0-other");
                for (int i = 0; i < 4; i++)
                    host.Frame();
                var result = clientManager.GetComponentData<ClientAdmissionState>(connection);
                Assert.Equal(PlayerAdmissionResultCode.VersionMismatch, result.Code);
                Assert.Equal(UnityEngine.Application.version, result.ServerVersion.ToString());
                using var requests = server.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<PlayerAdmissionRequest>());
                // The refused name leaves no admission request entity in the server world.
                Assert.Equal(0, requests.CalculateEntityCount());

                // The same name with the server's version becomes the admission request on its connection.
                SendName(clientManager, connection, "Pilot", UnityEngine.Application.version);
                for (int i = 0; i < 4; i++)
                    host.Frame();
                Assert.Equal("Pilot", requests.GetSingleton<PlayerAdmissionRequest>().Name.ToString());
                Assert.Equal(1u, clientManager.GetComponentData<ClientAdmissionState>(connection).Sequence);
            }
            finally
            {
                host.Shutdown();
            }
        }

        /// <summary>
        /// Creates an entity holding the RPC payload and a send request for one connection; netcode
        /// sends it on a later world update, so callers must run frames before looking for its
        /// effect.
        /// </summary>
        internal static void SendName(EntityManager entityManager, Entity connection, string name, string version)
        {
            var rpc = entityManager.CreateEntity(typeof(PlayerNameRpc), typeof(SendRpcCommandRequest));
            entityManager.SetComponentData(rpc, new PlayerNameRpc
            {
                Name = new FixedString64Bytes(name),
                ClientVersion = new FixedString64Bytes(version),
            });
            entityManager.SetComponentData(rpc, new SendRpcCommandRequest { TargetConnection = connection });
        }
    }
}

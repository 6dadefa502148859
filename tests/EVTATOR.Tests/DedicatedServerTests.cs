/*
 * Starts a dedicated server host in a fresh temporary root and checks the world the bootstrap
 * builds: that it is a server-only world with the server's systems, that a client world in the
 * same process can connect to it, and how it answers command requests. Each test starts the host
 * through StartServer, moves it forward one Frame call at a time, and shuts it down in a finally
 * block, so a failed assertion still stops the host. A command request is a plain entity with a
 * ServerCommandRequest and an empty ServerCommandResult, and the server fills in the result during
 * a frame.
 */
using System;
using System.IO;
using EVTATOR;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Networking.Transport;
using UnityPlayer;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>The dedicated server as the host starts it: the game's bootstrap, its world and its systems.</summary>
    public class DedicatedServerTests
    {
        internal static Host StartServer()
        {
            // The GUID in "N" format has no dashes, so each call gets a directory of its own;
            // nothing here deletes it afterwards.
            var root = Path.Combine(Path.GetTempPath(), "evtator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return Host.Start(new HostOptions { Server = true, Root = root });
        }

        [Fact]
        public void BootstrapCreatesTheServerWorldThatListensOnTheLocalPort()
        {
            var host = StartServer();
            World client = null;
            try
            {
                var server = ClientServerBootstrap.ServerWorld;
                Assert.NotNull(server);
                Assert.True(server.IsServer());
                Assert.Null(ClientServerBootstrap.ClientWorld);
                // A default SystemHandle means the system is missing from the world, so this
                // checks for the server command system and the next line checks that the client
                // input system is absent.
                Assert.NotEqual(default, server.GetExistingSystem<ServerCommandSystem>());
                Assert.Equal(default, server.GetExistingSystem<ClientPlayerInputGatheringSystem>());

                // The combat event stream entity is counted only after one frame has run, and
                // exactly one is expected.
                host.Frame();
                using (var stream = server.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<CombatEventStreamTag>()))
                    Assert.Equal(1, stream.CalculateEntityCount());

                // A client world of the same process reaches the server on the port the bootstrap listens on.
                client = ClientServerBootstrap.CreateClientWorld("TestClient");
                // The client world's NetworkStreamDriver singleton dials the loopback address on
                // ServerBootstrap.DefaultPort.
                using (var driver = client.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>()))
                    driver.GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(client.EntityManager, NetworkEndpoint.LoopbackIpv4.WithPort(ServerBootstrap.DefaultPort));
                // Five frames are expected to be enough for the handshake. A NetworkId on the
                // client's connection entity then shows the server accepted it.
                for (int i = 0; i < 5; i++)
                    host.Frame();
                using var ids = client.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkId>());
                Assert.Equal(1, ids.CalculateEntityCount());
            }
            finally
            {
                host.Shutdown();
            }
        }

        [Fact]
        public void ServerCommandsAnswerRequestEntities()
        {
            var host = StartServer();
            try
            {
                var entityManager = ClientServerBootstrap.ServerWorld.EntityManager;
                // No player has joined, so the list is expected to succeed with zero rows, and
                // session 999 on the next request matches no player.
                var list = Request(entityManager, "list-1", ServerCommandKind.PlayersList);
                var unknown = Request(entityManager, "add-1", ServerCommandKind.PlayerResourcesAdd);
                entityManager.AddComponentData(unknown, new ServerCommandResourcePayload { TargetSessionId = 999, Value = 5 });
                host.Frame();

                var listed = entityManager.GetComponentData<ServerCommandResult>(list);
                Assert.Equal(ServerCommandStatus.Succeeded, listed.Status);
                Assert.Equal(0, entityManager.GetBuffer<ServerCommandPlayerRow>(list).Length);
                Assert.Equal(ServerCommandCode.NotFound, entityManager.GetComponentData<ServerCommandResult>(unknown).Code);

                // The same id again: another payload is a mismatch, the same payload replays the first result.
                var mismatch = Request(entityManager, "add-1", ServerCommandKind.PlayerResourcesAdd);
                entityManager.AddComponentData(mismatch, new ServerCommandResourcePayload { TargetSessionId = 999, Value = 6 });
                var repeat = Request(entityManager, "list-1", ServerCommandKind.PlayersList);
                host.Frame();

                // "add-1" came back with Value 6 instead of 5, so it is refused. "list-1" has the
                // same kind and no payload, so it gets the first status and code.
                Assert.Equal(ServerCommandCode.DuplicateRequestMismatch, entityManager.GetComponentData<ServerCommandResult>(mismatch).Code);
                var replayed = entityManager.GetComponentData<ServerCommandResult>(repeat);
                Assert.Equal(listed.Status, replayed.Status);
                Assert.Equal(listed.Code, replayed.Code);
            }
            finally
            {
                host.Shutdown();
            }
        }

        /// <summary>
        /// Builds a request at the current schema version. The empty result component is added up
        /// front so the server has a slot to fill and the test can read it back by the same entity.
        /// </summary>
        private static Entity Request(EntityManager entityManager, string id, ServerCommandKind kind)
        {
            var request = entityManager.CreateEntity();
            entityManager.AddComponentData(request, new ServerCommandRequest
            {
                SchemaVersion = ServerCommandRequest.CurrentSchemaVersion, RequestId = new FixedString64Bytes(id), Kind = kind
            });
            entityManager.AddComponentData(request, new ServerCommandResult());
            return request;
        }
    }
}

/*
 * An end-to-end test that writes a public server configuration and a matching client configuration
 * into a fresh temporary folder. It starts the player host on that folder and runs a server world
 * in the same process, listening on the configured port. It then drives the connection screen as a
 * player would and waits for the overlay to hide. It checks the server session's team, invite
 * binding and ship spawn point, and that the client sees one locally owned ship. Finally it
 * resends the open invite and checks that the server still holds one connection.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>
    /// The player's Connect to a public server: the client configuration names the
    /// server's endpoint and CA certificate, the client presents its access token over TLS, and the server started
    /// from its public-server configuration admits the player.
    /// </summary>
    public class PublicConnectTests
    {
        [Fact]
        public void ConnectingWithANameEndsConnectedWithALocalShipNearItsTeamsBase()
        {
            // The Guid in "N" format gives each run its own folder, so leftovers from other runs
            // cannot collide; the finally block deletes the whole tree.
            var folder = Path.Combine(Path.GetTempPath(), "evtator-public-connect-" + Guid.NewGuid().ToString("N"));
            var serverFolder = Path.Combine(folder, "server");
            Directory.CreateDirectory(serverFolder);
            // The previous values are saved so the finally block can restore them once the run has
            // pointed both status paths into the temporary server folder.
            var savedStatus = Environment.GetEnvironmentVariable("EVTATOR_STATUS_PATH");
            var savedPublicStatus = Environment.GetEnvironmentVariable("EVTATOR_PUBLIC_STATUS_PATH");
            Environment.SetEnvironmentVariable("EVTATOR_STATUS_PATH", Path.Combine(serverFolder, "status.json"));
            Environment.SetEnvironmentVariable("EVTATOR_PUBLIC_STATUS_PATH", Path.Combine(serverFolder, "public-status.json"));

            // The server's configuration as its operator writes it; the client sends the open-access token.
            PublicServerOperationsTests.WriteConfiguration(serverFolder, "OPEN");
            // TryLoad reports its failure in the error out parameter, which becomes the assertion
            // message.
            Assert.True(PublicServerServerConfigurationLoader.TryLoad(Path.Combine(serverFolder, "server-config.json"), out var configuration, out var error), error);
            // Endpoint and server name are built from the loaded configuration, so the client
            // targets exactly the port the server listens on below.
            File.WriteAllText(Path.Combine(folder, "client-config.json"),
                "{\"schemaVersion\":1,\"displayName\":\"Public Arena\",\"endpoint\":\"127.0.0.1:" + configuration.ListenPort + "\",\"serverName\":\"" +
                configuration.ServerName + "\",\"statusUrl\":\"http://127.0.0.1:9/status\",\"clientVersion\":\"" + Application.version +
                "\",\"caCertificatePath\":\"server/ca.crt\"}");
            // The host is rooted at the folder holding the client-config.json just written.
            var host = UnityPlayer.Host.Start(new UnityPlayer.HostOptions { Root = folder });
            try
            {
                // The public server, set up as the dedicated server's bootstrap does, in this process.
                var server = ClientServerBootstrap.CreateServerWorld("PublicServerWorld");
                // The policy singleton carries the loaded configuration into the server world
                // before it starts listening.
                server.EntityManager.CreateSingleton(new PublicServerPolicyState(configuration));
                var arena = ArenaBuilder.Build();
                // The same built arena is baked into both worlds, so server and client share one
                // field layout.
                arena.BakeInto(server);
                arena.BakeInto(ClientServerBootstrap.ClientWorld);
                // Listen returns false if it cannot bind the configured port on the default
                // address.
                Assert.True(ServerBootstrap.Listen(server, ClientServerBootstrap.DefaultListenAddress.WithPort(configuration.ListenPort), configuration));
                host.Frame();

                // Single throws unless exactly one scene object is named ConnectionScreen.
                var screen = host.SceneObjects.Single(o => o.name == "ConnectionScreen").GetComponent<PanelRenderer>().rootVisualElement;
                screen.Q<TextField>("playerNameInput").value = "Pilot";
                ((IEventHandler)screen.Q<Button>("connectButton")).SendEvent(ClickEvent.GetPooled());
                var overlay = screen.Q<VisualElement>("connectionScreen");
                var clock = System.Diagnostics.Stopwatch.StartNew();
                // Polls for at most 10 seconds of wall time, one host frame per pass, and stops
                // once the overlay gains is-hidden; the assertion below catches a timeout.
                while (clock.Elapsed.TotalSeconds < 10 && !overlay.ClassListContains("is-hidden"))
                    host.Frame();
                Assert.True(overlay.ClassListContains("is-hidden"));

                var manager = server.EntityManager;
                // Excluding BotSessionTag leaves only human sessions, and GetSingletonEntity
                // requires exactly one.
                using (var sessions = manager.CreateEntityQuery(ComponentType.ReadOnly<PlayerSessionId>(), ComponentType.Exclude<BotSessionTag>()))
                {
                    var session = sessions.GetSingletonEntity();
                    byte team = manager.GetComponentData<TeamId>(session).Value;
                    Assert.Contains(team, new byte[] { 1, 2 });
                    Assert.StartsWith("open-", manager.GetComponentData<PublicServerInviteBinding>(session).InviteId.ToString());
                    var ship = manager.GetComponentData<PlayerSessionShip>(session).Value;
                    using var field = manager.CreateEntityQuery(ComponentType.ReadOnly<GameFieldConfig>(), ComponentType.ReadOnly<BaseSpawnPoint>());
                    // Picks the base spawn point of the player's team; Single throws if none or
                    // several match.
                    var home = manager.GetBuffer<BaseSpawnPoint>(field.GetSingletonEntity()).AsNativeArray().Single(b => b.Team.Value == team);
                    float scatter = field.GetSingleton<GameFieldConfig>().BaseSpawnScatterRadius;
                    // The warp end must lie within the scatter radius plus 0.01 of the base, so
                    // with a radius of 50 the limit is 50.01.
                    Assert.InRange(math.distance(manager.GetComponentData<WarpEntryState>(ship).EndPosition, home.Position), 0f, scatter + 0.01f);
                }
                using (var local = ClientServerBootstrap.ClientWorld.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<ShipTag>(), ComponentType.ReadOnly<GhostOwnerIsLocal>()))
                    Assert.Equal(1, local.CalculateEntityCount());

                // The open invite delivered once more leaves the admitted connection bound as it was.
                var client = ClientServerBootstrap.ClientWorld.EntityManager;
                using (var connections = client.CreateEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>()))
                {
                    // An RPC entity aimed at the client's single connection asks Netcode to send
                    // the invite again.
                    var repeat = client.CreateEntity();
                    client.AddComponentData(repeat, new PublicServerInviteRpc { Token = "OPEN" });
                    client.AddComponentData(repeat, new SendRpcCommandRequest { TargetConnection = connections.GetSingletonEntity() });
                }
                // Ten frames give the RPC time to be sent and handled.
                for (int frame = 0; frame < 10; frame++)
                    host.Frame();
                using (var connections = manager.CreateEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>()))
                    Assert.Equal(1, connections.CalculateEntityCount());
            }
            finally
            {
                // Runs even when an assertion fails, so the host stops, both variables are
                // restored and the temporary tree is removed.
                host.Shutdown();
                Environment.SetEnvironmentVariable("EVTATOR_STATUS_PATH", savedStatus);
                Environment.SetEnvironmentVariable("EVTATOR_PUBLIC_STATUS_PATH", savedPublicStatus);
                Directory.Delete(folder, true);
            }
        }
    }
}

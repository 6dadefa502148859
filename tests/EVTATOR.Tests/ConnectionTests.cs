/*
 * Runs a whole client session end to end. Game starts a client player host with a matching
 * configuration, bakes the test arena into both the in-process server world and the client world,
 * and presses Host on the connection screen. Tests then read server and client entities directly.
 * Keys reach the game through the Input System's keyboard, buttons are pressed with click events,
 * and time passes through host.Frame, except for reconnect deadlines, which run on the wall clock.
 * The tests cover spawning near the team's base, movement and fire-mode input, a full server
 * refusing a second client, a dropped link reconnecting to the same session, and a time-limited
 * reconnect credential after leaving.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>
    /// The player's session as the client joins it: the connection screen's Host hosts the baked arena
    /// in the client's in-process server world and admits the player through the game's own systems.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void HostingWithANameEndsConnectedWithALocalShipNearItsTeamsBase()
        {
            using var game = new Game();
            game.Join("Pilot");

            var session = game.Session;
            var server = game.Server;
            byte team = server.GetComponentData<TeamId>(session).Value;
            // The session is placed on one of the arena's two teams.
            Assert.Contains(team, new byte[] { 1, 2 });
            Assert.Equal("Pilot", server.GetComponentData<PlayerName>(session).Value.ToString());
            var ship = game.Ship;
            Assert.Equal(team, server.GetComponentData<TeamId>(ship).Value);
            using (var field = server.CreateEntityQuery(ComponentType.ReadOnly<GameFieldConfig>(), ComponentType.ReadOnly<BaseSpawnPoint>()))
            {
                var home = server.GetBuffer<BaseSpawnPoint>(field.GetSingletonEntity()).AsNativeArray().Single(b => b.Team.Value == team);
                float scatter = field.GetSingleton<GameFieldConfig>().BaseSpawnScatterRadius;
                // The warp ends within the field's scatter radius of the team's base spawn point;
                // the extra 0.01 absorbs float rounding.
                Assert.InRange(math.distance(server.GetComponentData<WarpEntryState>(ship).EndPosition, home.Position), 0f, scatter + 0.01f);
            }

            // The client sees that ship as its own, and keeps the accepted credential for this endpoint.
            using (var local = game.Client.CreateEntityQuery(ComponentType.ReadOnly<ShipTag>(), ComponentType.ReadOnly<GhostOwnerIsLocal>()))
                Assert.Equal(1, local.CalculateEntityCount());
            // A credential was saved on disk, is Active, and is keyed by the configured endpoint
            // string.
            Assert.True(game.Credential(out var credential, out _));
            Assert.Equal(ReconnectCredentialState.Active, credential.State);
            Assert.Equal("127.0.0.1:7979", credential.EndpointKey);
        }

        [Fact]
        public void HeldMoveKeyMovesTheServersShip()
        {
            using var game = new Game();
            game.Join("Pilot");
            // Input is only checked after the warp arrival ends, which is when gameplay
            // suppression on the ship is lifted.
            game.WaitForWarpArrival();
            var ship = game.Ship;
            float startX = game.Server.GetComponentData<LocalTransform>(ship).Position.x;

            var right = Keyboard.current[Key.D];
            // D is held for 30 frames. The server ship must then have positive x velocity and must
            // have moved right.
            InputSystem.Press(right);
            game.Frames(30);
            InputSystem.Release(right);
            Assert.True(game.Server.GetComponentData<PhysicsVelocity>(ship).Linear.x > 0f);
            Assert.True(game.Server.GetComponentData<LocalTransform>(ship).Position.x > startX);
        }

        [Fact]
        public void FireModeKeyFlipsTheSessionsFireControlMode()
        {
            using var game = new Game();
            game.Join("Pilot");
            game.WaitForWarpArrival();
            var before = game.Server.GetComponentData<PlayerFireControlMode>(game.Session).Value;

            var key = Keyboard.current[Key.E];
            // E is pressed for two frames and released for two. Comparing the mode with its
            // earlier value passes whichever value it started with.
            InputSystem.Press(key);
            game.Frames(2);
            InputSystem.Release(key);
            game.Frames(2);
            Assert.NotEqual(before, game.Server.GetComponentData<PlayerFireControlMode>(game.Session).Value);
        }

        [Fact]
        public void AFullServerRefusesTheNextClientWithServerFull()
        {
            // A limit of one seat, which the first player fills.
            using var game = new Game(maximumPlayers: 1);
            game.Join("Pilot");

            // A second client world of the same process, with the game's client systems, asks for a seat.
            var second = ClientServerBootstrap.CreateClientWorld("SecondClient");
            var manager = second.EntityManager;
            using (var driver = manager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>()))
                driver.GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(manager, Unity.Networking.Transport.NetworkEndpoint.LoopbackIpv4.WithPort(ServerBootstrap.DefaultPort));
            game.Frames(3);
            using var connections = manager.CreateEntityQuery(ComponentType.ReadOnly<NetworkId>());
            var connection = connections.GetSingletonEntity();
            // The name and client version are sent by hand as a PlayerNameRpc to the new
            // connection.
            var rpc = manager.CreateEntity(typeof(PlayerNameRpc), typeof(SendRpcCommandRequest));
            manager.SetComponentData(rpc, new PlayerNameRpc { Name = "Second", ClientVersion = Application.version });
            manager.SetComponentData(rpc, new SendRpcCommandRequest { TargetConnection = connection });
            game.Frames(4);

            // The second client is told ServerFull, never enters the game, and no second player
            // session is created.
            Assert.Equal(PlayerAdmissionResultCode.ServerFull, manager.GetComponentData<ClientAdmissionState>(connection).Code);
            Assert.False(manager.HasComponent<NetworkStreamInGame>(connection));
            using var sessions = game.PlayerSessions();
            Assert.Equal(1, sessions.CalculateEntityCount());
        }

        [Fact]
        public void ADroppedTransportReconnectsToTheSameSessionAndTeam()
        {
            using var game = new Game();
            game.Join("Pilot");
            var session = game.Session;
            var id = game.Server.GetComponentData<PlayerSessionId>(session).Value;
            var team = game.Server.GetComponentData<TeamId>(session).Value;

            // The link goes down under the client: the server holds the session through its grace
            // and the client recovers with its saved credential on its own.
            using (var connection = game.Client.CreateEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>()))
                game.Client.AddComponentData(connection.GetSingletonEntity(), new NetworkStreamRequestDisconnect { Reason = NetworkStreamDisconnectReason.Timeout });
            game.Frames(2);
            Assert.False(game.IsConnectedScreen);
            // The server keeps the session in its grace state instead of destroying it.
            Assert.Equal(PlayerSessionPresence.DisconnectedGrace, game.Server.GetComponentData<PlayerSessionState>(session).Value);

            // No button is pressed: the client reconnects on its own using the saved credential.
            game.FramesUntilConnected();
            // The same entity, session id, team and Active presence show that the old session was
            // resumed rather than a new one created.
            Assert.Equal(session, game.Session);
            Assert.Equal(id, game.Server.GetComponentData<PlayerSessionId>(session).Value);
            Assert.Equal(team, game.Server.GetComponentData<TeamId>(session).Value);
            Assert.Equal(PlayerSessionPresence.Active, game.Server.GetComponentData<PlayerSessionState>(session).Value);
        }

        [Fact]
        public void LeavingDisconnectsAndKeepsTheCredentialForReconnectUntilTheGraceEnds()
        {
            // A one-second grace, so the credential's expiry can be waited out in the test.
            using var game = new Game(reconnectGraceSeconds: 1f);
            game.Join("Pilot");
            var session = game.Session;

            game.Click(game.Hud, "leaveSessionButton");
            game.Frames(2);
            Assert.False(game.IsConnectedScreen);
            using (var connections = game.Client.CreateEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>()))
                Assert.True(connections.IsEmpty);
            // The policy keeps the credential for one grace period (a manual reconnect deadline) and offers Reconnect.
            Assert.True(game.Credential(out var credential, out _));
            // The manual reconnect deadline lies between now and one second from now.
            Assert.InRange(credential.ManualReconnectExpiresUtcTicks, DateTime.UtcNow.Ticks, DateTime.UtcNow.AddSeconds(1).Ticks);
            Assert.False(game.Screen.Q<Button>("reconnectButton").ClassListContains("is-hidden"));
            game.Click(game.Screen, "reconnectButton");
            game.FramesUntilConnected();
            Assert.Equal(session, game.Session);

            // Left again and not back within the grace, the credential is forgotten.
            game.Click(game.Hud, "leaveSessionButton");
            game.Frames(2);
            Assert.True(game.Credential(out _, out _));
            // Real time passes beyond the one-second grace, because the deadline runs on the wall
            // clock and not on frames.
            System.Threading.Thread.Sleep(1100);
            game.Frames(2);
            // The credential is gone, and its absence is not reported as an error.
            Assert.False(game.Credential(out _, out var error));
            Assert.Null(error);
            Assert.True(game.Screen.Q<Button>("reconnectButton").ClassListContains("is-hidden"));
        }

        /// <summary>
        /// The client player started in a fresh folder with a matching client configuration; the arena is
        /// baked into its server and client worlds, as one subscene is loaded into both.
        /// </summary>
        private sealed class Game : IDisposable
        {
            private readonly string folder = Path.Combine(Path.GetTempPath(), "evtator-connect-" + Guid.NewGuid().ToString("N"));
            private readonly UnityPlayer.Host host;

            /// <summary>
            /// Defaults of eight players and a sixty-second grace leave room for every test except
            /// those that pass their own values.
            /// </summary>
            public Game(int maximumPlayers = 8, float reconnectGraceSeconds = 60f)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "ca.pem"), "-----BEGIN CERTIFICATE-----\nAA==\n-----END CERTIFICATE-----\n");
                File.WriteAllText(Path.Combine(folder, "client-config.json"),
                    "{\"schemaVersion\":1,\"displayName\":\"Test Arena\",\"endpoint\":\"127.0.0.1:7979\",\"serverName\":\"arena.test\"," +
                    "\"statusUrl\":\"\",\"clientVersion\":\"" + Application.version + "\",\"caCertificatePath\":\"ca.pem\"}");
                host = UnityPlayer.Host.Start(new UnityPlayer.HostOptions { Root = folder });
                var arena = ArenaBuilder.Build();
                // The catalog is changed before baking, so the baked config entities carry the
                // test's limits.
                ArenaBuilder.Set(arena.Catalog, "maximumPlayers", maximumPlayers);
                ArenaBuilder.Set(arena.Catalog, "reconnectGraceSeconds", reconnectGraceSeconds);
                // The arena is baked into both worlds, as the server and client each need the same
                // config entities.
                arena.BakeInto(ClientServerBootstrap.ServerWorld);
                arena.BakeInto(ClientServerBootstrap.ClientWorld);
                Frames(2);
            }

            public EntityManager Server => ClientServerBootstrap.ServerWorld.EntityManager;
            public EntityManager Client => ClientServerBootstrap.ClientWorld.EntityManager;
            public VisualElement Screen => Root("ConnectionScreen");
            public VisualElement Hud => Root("GameUi");

            /// <summary>The connection overlay is hidden only in the Connected state.</summary>
            public bool IsConnectedScreen => Screen.Q<VisualElement>("connectionScreen").ClassListContains("is-hidden");

            /// <summary>The player's session (bots' sessions left out).</summary>
            public Entity Session
            {
                get
                {
                    using var sessions = PlayerSessions();
                    // Throws unless exactly one non-bot session exists.
                    return sessions.GetSingletonEntity();
                }
            }

            public Entity Ship => Server.GetComponentData<PlayerSessionShip>(Session).Value;

            /// <summary>
            /// Bot sessions are excluded. The caller owns the returned query and disposes it.
            /// </summary>
            public EntityQuery PlayerSessions() =>
                Server.CreateEntityQuery(ComponentType.ReadOnly<PlayerSessionId>(), ComponentType.Exclude<BotSessionTag>());

            /// <summary>
            /// A new store per call reads the file as it is now, so tests see deletion after the
            /// grace.
            /// </summary>
            public bool Credential(out ReconnectCredentialRecord record, out string error) =>
                new FileReconnectCredentialStore(Application.persistentDataPath).TryLoad(out record, out error);

            /// <summary>Enters the name and presses Host, then runs until the screen shows Connected.</summary>
            public void Join(string name)
            {
                Screen.Q<TextField>("playerNameInput").value = name;
                Click(Screen, "hostButton");
                FramesUntilConnected();
            }

            /// <summary>Runs frames until Connected, for at most 10 s (reconnect delays are in real time).</summary>
            public void FramesUntilConnected()
            {
                var clock = System.Diagnostics.Stopwatch.StartNew();
                // The wall-clock limit stops the wait even if the frames never reach Connected;
                // the assert then fails instead of hanging.
                while (clock.Elapsed.TotalSeconds < 10 && !IsConnectedScreen)
                    host.Frame();
                Assert.True(IsConnectedScreen);
            }

            /// <summary>Runs until the ship's warp arrival ends and it takes input.</summary>
            public void WaitForWarpArrival()
            {
                // Up to 600 frames for the warp arrival to lift the ship's gameplay suppression.
                for (int frame = 0; frame < 600 && Server.IsComponentEnabled<GameplaySuppressed>(Ship); frame++)
                    host.Frame();
                Assert.False(Server.IsComponentEnabled<GameplaySuppressed>(Ship));
            }

            public void Click(VisualElement root, string button) =>
                ((IEventHandler)root.Q<Button>(button)).SendEvent(ClickEvent.GetPooled());

            public void Frames(int count)
            {
                for (int frame = 0; frame < count; frame++)
                    host.Frame();
            }

            private VisualElement Root(string name) =>
                host.SceneObjects.Single(o => o.name == name).GetComponent<PanelRenderer>().rootVisualElement;

            public void Dispose()
            {
                // Uses the null-conditional, then deletes the folder after the host has stopped.
                host?.Shutdown();
                Directory.Delete(folder, true);
            }
        }
    }
}

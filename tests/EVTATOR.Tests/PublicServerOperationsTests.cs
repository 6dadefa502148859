/*
 * Runs the operator's jobs on a public server end to end. Each test writes a configuration into a
 * fresh temporary root and starts a server host over it. It then advances the host by explicit
 * frames and checks the server world's entities, the captured console log, the status files or the
 * HTTP requests a local listener received. The constructor points the status paths into the root
 * and routes console output into one shared log. Dispose restores the console, the captured
 * environment variables, the requested play type and the quit flag, and then deletes the root.
 * These are process-wide, so every test must set its variables before StartHost, which reads them
 * at start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using EVTATOR;
using Newtonsoft.Json.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Networking.Transport;
using UnityEngine.StandIn;
using UnityPlayer;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>
    /// The operator's jobs on a public server (O2–O8, O10), each run from the server's start on the host:
    /// a server-config.json with its TLS material, allowlist and secret written into a temporary root.
    /// </summary>
    public sealed class PublicServerOperationsTests : IDisposable
    {
        /// <summary>
        /// Written into the configuration as listenPort and used by Connect by default; the
        /// leaderboard test writes no configuration and connects to ServerBootstrap.DefaultPort
        /// instead.
        /// </summary>
        private const ushort Port = 7981;
        private const string ServerName = "arena.evtator.test";
        /// <summary>
        /// Every environment variable a test may set; each is captured before the test and put back
        /// in Dispose, so a variable that was unset (null) is removed again.
        /// </summary>
        private static readonly string[] Variables =
        {
            "EVTATOR_STATUS_PATH", "EVTATOR_PUBLIC_STATUS_PATH", "EVTATOR_MAX_TICK_P99_MS", "EVTATOR_DEGRADATION_WINDOW_SECONDS", "PELBERIO_LEADERBOARD_API_URL",
            "PELBERIO_LEADERBOARD_API_TOKEN", "PELBERIO_LEADERBOARD_SERVER_ID"
        };

        /// <summary>
        /// A GUID in "N" form gives each test instance its own directory, so files from one test
        /// never reach another.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "evtator-ops-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the values from
        /// before the constructor overrides the two status paths.
        /// </summary>
        private readonly Dictionary<string, string> savedVariables = Variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);
        private readonly ClientServerBootstrap.PlayType savedPlayType = ClientServerBootstrap.RequestedPlayType;
        private readonly TextWriter savedOut = Console.Out;
        private readonly TextWriter savedError = Console.Error;
        /// <summary>
        /// Everything the host writes to stdout or stderr ends up here, and assertions search its
        /// text for event names and JSON fragments.
        /// </summary>
        private readonly StringWriter log = new StringWriter();

        public PublicServerOperationsTests()
        {
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("EVTATOR_STATUS_PATH", Path.Combine(root, "status.json"));
            Environment.SetEnvironmentVariable("EVTATOR_PUBLIC_STATUS_PATH", Path.Combine(root, "public-status.json"));
            // Stdout and stderr share one locked wrapper, so lines written by different threads
            // land whole in the same StringWriter.
            var synchronizedLog = TextWriter.Synchronized(log);
            Console.SetOut(synchronizedLog);
            Console.SetError(synchronizedLog);
        }

        /// <summary>
        /// Undoes the constructor and anything a test changed in shared static state, so the next
        /// test starts from the same baseline.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(savedOut);
            Console.SetError(savedError);
            foreach (var pair in savedVariables)
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            ClientServerBootstrap.RequestedPlayType = savedPlayType;
            // A refused start sets this flag (see the first test), and leaving it true would carry
            // that refusal into later tests.
            HostApplication.QuitRequested = false;
            // A file still held open makes the delete fail; the IOException is swallowed so
            // cleanup never fails the test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>
        /// The first start shows the attested material is accepted, with allowlist generation 1
        /// from allowlist.json. The second start uses a certificate changed by one character and
        /// must be refused.
        /// </summary>
        [Fact]
        public void MatchingTlsMaterialStartsThePublicServerAndAChangedPemByteIsRefused()
        {
            WriteConfiguration();
            var host = StartHost();
            try
            {
                var policy = Singleton<PublicServerPolicyState>();
                Assert.Equal(ServerName, policy.ServerName);
                Assert.Equal(1, policy.Allowlist.Generation);
                Assert.Contains($"listening on 0.0.0.0:{Port} (TLS)", log.ToString());
            }
            finally
            {
                host.Shutdown();
            }

            // One base64 character of the certificate body changes: still a PEM, no longer the attested one.
            var certificatePath = Path.Combine(root, "server.crt");
            var pem = File.ReadAllText(certificatePath);
            // Skips the PEM header line and lands 20 characters into the base64 body, which is
            // well inside the encoded data.
            int index = pem.IndexOf('\n') + 20;
            // Writes 'B' where the character was 'A' and 'A' otherwise, so the byte always changes
            // and the text stays valid base64. Its SHA-256 then no longer matches
            // certificateSha256 in the attestation.
            File.WriteAllText(certificatePath, pem.Substring(0, index) + (pem[index] == 'A' ? 'B' : 'A') + pem.Substring(index + 1));
            var refused = StartHost();
            try
            {
                // A refused start asks the application to quit and never creates a server world.
                Assert.True(HostApplication.QuitRequested);
                Assert.Null(ClientServerBootstrap.ServerWorld);
                Assert.Contains("refused: tls_attestation_mismatch", log.ToString());
            }
            finally
            {
                refused.Shutdown();
            }
        }

        [Fact]
        public void AnExpiredCertificateIsLoggedOnceAndTheWatchdogStops()
        {
            // The attestation keeps whole seconds: the certificate runs out two to three seconds from now.
            var validUntil = DateTimeOffset.UtcNow.AddSeconds(3);
            // Drops the sub-second part to match the attestation's whole-second format. For
            // example, now+3 s at 05.700 becomes 05.000, which is 2.3 s away.
            validUntil = validUntil.AddTicks(-(validUntil.Ticks % TimeSpan.TicksPerSecond));
            // Only the attestation's validUntilUtc takes this value; the generated certificate
            // itself still runs for 30 days.
            WriteConfiguration(validUntil: validUntil);
            var host = StartHost();
            try
            {
                // Waits until 200 ms past the attested end, so the next frames see the certificate
                // as expired.
                Thread.Sleep(validUntil.AddMilliseconds(200) - DateTimeOffset.UtcNow);
                Frames(host, 3);
                var world = ClientServerBootstrap.ServerWorld;
                // Enabled lives on the unmanaged system state, so the handle is resolved to its
                // state reference to read it.
                var watchdog = world.Unmanaged.ResolveSystemStateRef(world.GetExistingSystem<PublicServerCertificateValiditySystem>());
                Assert.False(watchdog.Enabled);
                // Three frames ran past expiry but the failure appears exactly once, which shows
                // the disabled watchdog stops reporting.
                Assert.Equal(1, Count(log.ToString(), "public_server_tls_validity_failed"));
            }
            finally
            {
                host.Shutdown();
            }
        }

        [Fact]
        public void AnAllowlistedInviteBindsAndTheAttemptOverTheAdmissionLimitIsDisconnected()
        {
            // An admission limit of 1 per 60-second window makes the second connection from the
            // same loopback source go over the limit.
            WriteConfiguration(admissionLimit: 1);
            var host = StartHost();
            try
            {
                var server = ClientServerBootstrap.ServerWorld;
                var client = ClientServerBootstrap.CreateThinClientWorld();
                // "abcd" is one of the two tokens in the generation-1 allowlist, so this invite is
                // accepted.
                client.EntityManager.CreateSingleton(new PublicServerClientInvite { Token = "abcd" });
                var first = Connect(client);
                // Four frames give the connection, the invite exchange and the binding time to
                // finish on both worlds.
                Frames(host, 4);

                Assert.Equal(PublicServerInviteResultCode.Accepted, client.EntityManager.GetComponentData<PublicServerInviteClientState>(first).Result);
                // Throws unless exactly one server connection carries both an invite binding and a
                // stream connection.
                var connection = Single(server, ComponentType.ReadOnly<PublicServerInviteBinding>(), ComponentType.ReadOnly<NetworkStreamConnection>());
                Assert.Equal("abcd", server.EntityManager.GetComponentData<PublicServerInviteBinding>(connection).InviteId.ToString());
                Assert.True(server.EntityManager.HasComponent<PublicServerSourceIdentity>(connection));

                // The session made for this connection takes its invite binding.
                var session = server.EntityManager.CreateEntity();
                server.EntityManager.AddComponentData(session, new PlayerSessionId { Value = 1 });
                server.EntityManager.AddComponentData(session, new PlayerSessionConnection { Value = connection });
                // One frame is enough for the server to copy the connection's binding onto the
                // session that points at it.
                Frames(host, 1);
                Assert.Equal("abcd", server.EntityManager.GetComponentData<PublicServerInviteBinding>(session).InviteId.ToString());

                // A second attempt from the same source in the window goes over the limit of one.
                var second = Connect(client);
                Frames(host, 4);
                // The client's entity for the refused connection is gone, and the server keeps
                // only the first connection.
                Assert.False(client.EntityManager.Exists(second));
                Assert.Equal(1, Count(server, ComponentType.ReadOnly<NetworkStreamConnection>()));
                Assert.Contains("\"result\":\"admission_source_rate_limited\",\"observed_count\":1,\"limit\":1", log.ToString());
            }
            finally
            {
                host.Shutdown();
            }
        }

        [Fact]
        public void ANameSentBeforeAnyInviteGetsNoSessionOnAnInviteOnlyServer()
        {
            WriteConfiguration();
            var host = StartHost();
            try
            {
                var server = ClientServerBootstrap.ServerWorld;
                // The arena is baked so that admission could go ahead if the gate let it; the test
                // then shows the missing invite alone blocks it.
                ArenaBuilder.BakeInto(server);
                var client = ClientServerBootstrap.CreateClientWorld("NameOnlyClient");
                var connection = Connect(client);
                Frames(host, 2);
                // Sends the current application version, so only the absent invite can hold the
                // name back.
                AdmissionTests.SendName(client.EntityManager, connection, "Pilot", UnityEngine.Application.version);
                Frames(host, 6);

                // The gate holds the name: no admission, so no credential offer that would start a session.
                Assert.True(client.EntityManager.Exists(connection));
                // The connection stays open but is never offered a credential, and the server
                // holds no admission request.
                Assert.False(client.EntityManager.HasComponent<ClientCredentialOfferState>(connection));
                Assert.Equal(0, Count(server, ComponentType.ReadOnly<PlayerAdmissionRequest>()));
            }
            finally
            {
                host.Shutdown();
            }
        }

        [Fact]
        public void AHigherMarkerGenerationReloadsTheAllowlistEvictsRevokedSessionsAndDeletesTheMarker()
        {
            WriteConfiguration();
            var host = StartHost();
            try
            {
                var server = ClientServerBootstrap.ServerWorld;
                // Three sessions with no connection: one bound to a token kept in the new
                // allowlist, one bound to a token it drops, and one bound to an id in neither
                // list.
                var kept = Session(server, 1, "abcd");
                var revoked = Session(server, 2, "efgh");
                var open = Session(server, 3, "open-0123456789abcdef");
                var ship = server.EntityManager.CreateEntity();
                // The ship linked to the revoked session must be destroyed along with it.
                server.EntityManager.AddComponentData(revoked, new PlayerSessionShip { Value = ship });
                // Generation 2 keeps only "abcd", so "efgh" is revoked by this reload.
                File.WriteAllText(Path.Combine(root, "allowlist.json"), "{\"schemaVersion\":2,\"generation\":2,\"tokens\":[\"abcd\"]}");
                // The marker names generation 2, which is higher than the loaded generation 1, so
                // the reload is taken.
                File.WriteAllText(Path.Combine(root, "allowlist.reload"), "2");
                // Forty frames are the time the test allows for the marker to be read, the file
                // reloaded and the sessions evicted.
                Frames(host, 40);

                Assert.Equal(2, Singleton<PublicServerPolicyState>().Allowlist.Generation);
                Assert.True(server.EntityManager.Exists(kept));
                Assert.False(server.EntityManager.Exists(revoked));
                // The session whose binding was in neither list survives the reload, so eviction
                // touches only tokens the new list dropped.
                Assert.True(server.EntityManager.Exists(open));
                Assert.False(server.EntityManager.Exists(ship));
                // The marker is deleted after use, so the same generation is not reloaded again.
                Assert.False(File.Exists(Path.Combine(root, "allowlist.reload")));
            }
            finally
            {
                host.Shutdown();
            }
        }

        [Fact]
        public void ANonFiniteMoveInputDisconnectsItsConnection()
        {
            WriteConfiguration();
            var host = StartHost();
            try
            {
                var server = ClientServerBootstrap.ServerWorld;
                var client = ClientServerBootstrap.CreateThinClientWorld();
                var clientConnection = Connect(client);
                Frames(host, 2);
                // Throws unless the server holds exactly one connection, the one just made.
                var connection = Single(server, ComponentType.ReadOnly<NetworkStreamConnection>());
                // Session id 3 is bound to "abcd" and linked to the real connection as an active
                // session, so its ship's input counts as that connection's gameplay.
                var session = Session(server, 3, "abcd");
                var manager = server.EntityManager;
                manager.AddComponentData(session, new PlayerSessionConnection { Value = connection });
                manager.AddComponentData(session, new PlayerSessionState { Value = PlayerSessionPresence.Active });
                var ship = manager.CreateEntity();
                manager.AddComponentData(ship, new ShipTag());
                manager.AddComponentData(ship, new ActorOwner { Value = session });
                manager.AddComponentData(ship, new AimTargetPosition());
                // NaN in the x of Move is the non-finite value the server must reject.
                manager.AddComponentData(ship, new NetworkPlayerInput { Move = new float2(float.NaN, 0f) });
                Frames(host, 3);

                Assert.False(manager.Exists(connection));
                Assert.False(client.EntityManager.Exists(clientConnection));
                // The ship remains, but its Move has been reset to zero, so the NaN never reaches
                // movement.
                Assert.Equal(float2.zero, manager.GetComponentData<NetworkPlayerInput>(ship).Move);
                Assert.Contains("\"result\":\"gameplay_non_finite\"", log.ToString());
            }
            finally
            {
                host.Shutdown();
            }
        }

        [Fact]
        public void SecurityResultsOverTheTickLimitAreSuppressedWithTheirCount()
        {
            // A limit of 10 per tick, against 12 results created in one tick, leaves 2 to be
            // suppressed.
            WriteConfiguration(securityEventLimitPerTick: 10);
            var host = StartHost();
            try
            {
                var server = ClientServerBootstrap.ServerWorld;
                // The server runs a frame first, so all 12 results are created before a single
                // later tick handles them.
                Frames(host, 1);
                for (int i = 0; i < 12; i++)
                    PublicServerSecurityResultUtility.Create(server.EntityManager, PublicServerSecurityResultCode.InviteInvalid, new FixedString64Bytes("source"));
                Frames(host, 1);

                var text = log.ToString();
                Assert.Equal(10, Count(text, "\"result\":\"invite_invalid\""));
                Assert.Equal(1, Count(text, "public_server_security_events_suppressed"));
                // The suppression event carries a 32-character lowercase hex instance id and the
                // count of dropped results: 12 - 10 = 2.
                Assert.Matches("\"event\":\"public_server_security_events_suppressed\",\"server_instance_id\":\"[0-9a-f]{32}\",\"count\":2}", text);
                // Logged and suppressed results alike are consumed, so no result entities remain
                // after the tick.
                Assert.Equal(0, Count(server, ComponentType.ReadOnly<PublicServerSecurityResult>()));
            }
            finally
            {
                host.Shutdown();
            }
        }

        [Fact]
        public void TheInternalAndPublicStatusFilesAreWrittenAndEndStopping()
        {
            WriteConfiguration();
            var host = StartHost();
            try
            {
                Frames(host, 2);
                var status = JObject.Parse(File.ReadAllText(Path.Combine(root, "status.json")));
                Assert.Equal(1, (int)status["schemaVersion"]);
                Assert.Equal("starting", (string)status["state"]);
                Assert.Equal(1, (int)status["allowlistGeneration"]);
                // No arena was baked in this test, so the internal status gives arena_not_loaded
                // as a reason to stay in "starting".
                Assert.Contains("arena_not_loaded", status["reasonCodes"].Values<string>());
                Assert.Equal(Singleton<PublicServerOperationsHealthState>().ServerInstanceId.ToString(), (string)status["serverInstanceId"]);

                // A 15-second maximum age and a 5-second tolerance for timestamps ahead of now;
                // the failure reason becomes the assertion message.
                Assert.True(PublicServerStatusJson.TryParseFresh(File.ReadAllText(Path.Combine(root, "public-status.json")),
                    DateTimeOffset.UtcNow, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(5), out var snapshot, out var error), error);
                Assert.Equal(ServerName, snapshot.ServerName);
                Assert.Equal("STARTING", snapshot.State);
                Assert.Equal(PublicServerAccessMode.InviteOnly, snapshot.AccessMode);
                // A starting server is not joinable even though the public status already exists.
                Assert.False(snapshot.IsJoinable);
            }
            finally
            {
                host.Shutdown();
            }

            // Shutdown rewrites both files one last time, so the internal state ends as "stopping"
            // and the public state as "STOPPING".
            Assert.Equal("stopping", (string)JObject.Parse(File.ReadAllText(Path.Combine(root, "status.json")))["state"]);
            Assert.Contains("\"state\":\"STOPPING\"", File.ReadAllText(Path.Combine(root, "public-status.json")));
        }

        [Fact]
        public void ASlowServerTurnsDegradedAndRefusesNewInvites()
        {
            // Both variables are read at host start, so they are set before StartHost. A 0.1 ms
            // p99 limit checked over a 1-second window is easy to exceed.
            Environment.SetEnvironmentVariable("EVTATOR_MAX_TICK_P99_MS", "0.1");
            Environment.SetEnvironmentVariable("EVTATOR_DEGRADATION_WINDOW_SECONDS", "1");
            WriteConfiguration();
            var host = StartHost();
            try
            {
                // Ticks 5 ms apart are over a p99 limit of 0.1 ms; after the one-second window the server degrades.
                var until = DateTime.UtcNow.AddSeconds(1.3);
                // About 1.3 s of frames spaced 5 ms apart outlast the 1-second window, so the
                // measured p99 is far above the limit.
                while (DateTime.UtcNow < until)
                {
                    host.Frame();
                    Thread.Sleep(5);
                }
                // Sixty more frames give the health state, the status file and the log time to
                // show the degradation.
                Frames(host, 60);
                Assert.Equal(1, Singleton<PublicServerOperationsHealthState>().IsDegraded);
                var status = JObject.Parse(File.ReadAllText(Path.Combine(root, "status.json")));
                Assert.Equal("degraded", (string)status["state"]);
                Assert.Contains("tick_p99_exceeded", status["reasonCodes"].Values<string>());
                // Exactly one degraded event shows the transition is logged once, not on every
                // frame.
                Assert.Equal(1, Count(log.ToString(), "public_server_degraded"));

                var client = ClientServerBootstrap.CreateThinClientWorld();
                client.EntityManager.CreateSingleton(new PublicServerClientInvite { Token = "abcd" });
                Connect(client);
                Frames(host, 4);
                // An invite that is valid on the allowlist is still refused while the server is
                // degraded, and its connection is dropped.
                Assert.Contains("\"invite_id\":\"abcd\",\"result\":\"server_degraded\"", log.ToString());
                Assert.Equal(0, Count(ClientServerBootstrap.ServerWorld, ComponentType.ReadOnly<NetworkStreamConnection>()));
            }
            finally
            {
                host.Shutdown();
            }
        }

        [Fact]
        public void AnEndedSessionLeavesAnOutboxEventThatIsPostedToTheLeaderboard()
        {
            const string token = "leaderboard-token-0123456789abcdef";
            // Asks for a free loopback port so the listener does not clash with the server's
            // ports.
            var port = FreePort();
            // The listener thread adds entries while the test thread reads them, so a concurrent
            // queue is used.
            var received = new ConcurrentQueue<(string Path, string Authorization, string Body)>();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Serves one request at a time until the listener stops. Stopping it in the finally
            // block makes GetContext throw, and those two exceptions end the loop quietly.
            var serving = new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        using var reader = new StreamReader(context.Request.InputStream);
                        var body = reader.ReadToEnd();
                        received.Enqueue((context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], body));
                        // The closing event meets an outage, so its file stays in the outbox; the run's start is refused as such.
                        context.Response.StatusCode = body.Contains("session_closed") ? 503 : body.Contains("server_run_started") ? 422 : 200;
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true };
            serving.Start();
            // Set before StartHost so the host reads the leaderboard endpoint, token and server id
            // at start. This test writes no server configuration.
            Environment.SetEnvironmentVariable("PELBERIO_LEADERBOARD_API_URL", $"http://127.0.0.1:{port}/");
            Environment.SetEnvironmentVariable("PELBERIO_LEADERBOARD_API_TOKEN", token);
            Environment.SetEnvironmentVariable("PELBERIO_LEADERBOARD_SERVER_ID", "arena-1");

            var host = StartHost();
            try
            {
                // The run's start, refused as such, is dropped from the outbox rather than retried ahead of later events.
                var outbox = Path.Combine(root, "PersistentData", "leaderboard-outbox", "arena-1");
                // Reports whether any outbox file contains the event type. A file that cannot be
                // read during the scan, for example while it is being replaced or removed, counts
                // as not kept.
                bool Kept(string type) => Directory.GetFiles(outbox, "*.json").Any(file => { try { return File.ReadAllText(file).Contains(type); } catch (IOException) { return false; } });
                var deadline = DateTime.UtcNow.AddSeconds(5);
                // Waits up to 5 s until the start event has been posted and its file has left the
                // outbox after the 422 reply.
                while ((!received.Any(r => r.Body.Contains("server_run_started")) || Kept("server_run_started")) && DateTime.UtcNow < deadline)
                    Thread.Sleep(50);
                Assert.Contains(received, r => r.Body.Contains("server_run_started"));
                Assert.False(Kept("server_run_started"));

                // The player joins an arena whose session prefab is baked from PlayerSessionAuthoring, then leaves.
                ArenaBuilder.BakeInto(ClientServerBootstrap.ServerWorld);
                var manager = ClientServerBootstrap.ServerWorld.EntityManager;
                var client = ClientServerBootstrap.CreateClientWorld("TelemetryClient");
                // With no public configuration the server listens on its default port, so the
                // client connects there rather than on Port.
                var connection = Connect(client, ServerBootstrap.DefaultPort);
                Frames(host, 2);
                AdmissionTests.SendName(client.EntityManager, connection, "pilot", UnityEngine.Application.version);
                // Four frames let the name reach the server and the credential offer come back to
                // the client.
                Frames(host, 4);
                // The client commits the credential offered to it, as the connection screen does.
                var offer = client.EntityManager.GetComponentData<ClientCredentialOfferState>(connection);
                ClientCredentialRpcUtility.SendCommit(client.EntityManager, connection, new ReconnectCredentialRecord
                {
                    Credential = offer.Credential.ToString(), OfferIdLow = offer.OfferIdLow, OfferIdHigh = offer.OfferIdHigh
                });
                Frames(host, 4);
                // Bot sessions also carry PlayerSessionId, so they are excluded to find the single
                // player session.
                var session = Single(ClientServerBootstrap.ServerWorld, ComponentType.ReadOnly<PlayerSessionId>(), ComponentType.Exclude<BotSessionTag>());
                // Destroying the session ends it and leaves a session_closed event in the outbox.
                manager.DestroyEntity(session);
                Frames(host, 1);

                deadline = DateTime.UtcNow.AddSeconds(10);
                // Waits up to 10 s for the closing event to be posted.
                while (!received.Any(r => r.Body.Contains("session_closed")) && DateTime.UtcNow < deadline)
                    Thread.Sleep(50);
                var posted = received.First(r => r.Body.Contains("session_closed"));
                Assert.Equal("/api/v1/events", posted.Path);
                Assert.Equal("Bearer " + token, posted.Authorization);
                Assert.Equal("pilot", (string)JObject.Parse(posted.Body)["events"][0]["nickname"]);
                // The 503 reply leaves the closing event's file in the outbox, and its content is
                // exactly the body that was posted.
                Assert.Contains(Directory.GetFiles(outbox, "*.json"), file => File.ReadAllText(file) == posted.Body);
            }
            finally
            {
                host.Shutdown();
                listener.Stop();
            }
        }

        /// <summary>
        /// Every host started here uses the test's root, where WriteConfiguration put its files.
        /// </summary>
        private Host StartHost() => Host.Start(new HostOptions { Server = true, Root = root });

        private static void Frames(Host host, int count)
        {
            for (int i = 0; i < count; i++)
                host.Frame();
        }

        /// <summary>
        /// Uses the client world's single stream driver to open a loopback connection and returns
        /// the client's new connection entity.
        /// </summary>
        private static Entity Connect(World client, ushort port = Port)
        {
            using var query = client.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<NetworkStreamDriver>());
            return query.GetSingletonRW<NetworkStreamDriver>().ValueRW.Connect(client.EntityManager, NetworkEndpoint.LoopbackIpv4.WithPort(port));
        }

        /// <summary>
        /// Builds a bare session with only an id and an invite binding, with no connection; tests
        /// add further components when they need them.
        /// </summary>
        private static Entity Session(World server, uint id, string inviteId)
        {
            var session = server.EntityManager.CreateEntity();
            server.EntityManager.AddComponentData(session, new PlayerSessionId { Value = id });
            server.EntityManager.AddComponentData(session, new PublicServerInviteBinding { InviteId = inviteId });
            return session;
        }

        /// <summary>
        /// Reads from whichever server world is current, and throws unless exactly one entity has
        /// the component.
        /// </summary>
        private static T Singleton<T>() where T : struct, IComponentData
        {
            using var query = ClientServerBootstrap.ServerWorld.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<T>());
            return query.GetSingleton<T>();
        }

        /// <summary>
        /// Returns the single entity matching all types, and throws when there are none or several.
        /// </summary>
        private static Entity Single(World world, params ComponentType[] types)
        {
            using var query = world.EntityManager.CreateEntityQuery(types);
            return query.GetSingletonEntity();
        }

        private static int Count(World world, params ComponentType[] types)
        {
            using var query = world.EntityManager.CreateEntityQuery(types);
            return query.CalculateEntityCount();
        }

        /// <summary>
        /// Counts overlapping matches because each search starts one character after the last hit;
        /// for example, "aa" occurs twice in "aaa".
        /// </summary>
        private static int Count(string text, string value)
        {
            int count = 0;
            for (int index = text.IndexOf(value, StringComparison.Ordinal); index >= 0; index = text.IndexOf(value, index + 1, StringComparison.Ordinal))
                count++;
            return count;
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system choose a free port, which is read back and then
            // released.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Writes server-config.json and its sibling files: a self-signed certificate made now (its own CA),
        /// the attestation of the three PEMs, an allowlist of generation 1, the fingerprint secret.
        /// </summary>
        private void WriteConfiguration(int admissionLimit = 5, int securityEventLimitPerTick = 32, DateTimeOffset? validUntil = null) =>
            WriteConfiguration(root, "INVITE_ONLY", admissionLimit, securityEventLimitPerTick, validUntil);

        /// <summary>
        /// Takes any root and access mode. The certificate is an ECDSA P-256 self-signed one valid
        /// from a day ago for 30 days, and it also serves as ca.crt.
        /// </summary>
        internal static void WriteConfiguration(string root, string accessMode, int admissionLimit = 5, int securityEventLimitPerTick = 32,
            DateTimeOffset? validUntil = null)
        {
            var now = DateTimeOffset.UtcNow;
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=" + ServerName, key, HashAlgorithmName.SHA256);
            using var certificate = request.CreateSelfSigned(now.AddDays(-1), now.AddDays(30));
            string certificatePem = certificate.ExportCertificatePem();
            // The attestation hashes these exact PEM strings, so the files must hold them
            // unchanged.
            string keyPem = key.ExportPkcs8PrivateKeyPem();
            File.WriteAllText(Path.Combine(root, "server.crt"), certificatePem);
            File.WriteAllText(Path.Combine(root, "server.key"), keyPem);
            File.WriteAllText(Path.Combine(root, "ca.crt"), certificatePem);
            var attestation = new JObject
            {
                ["schemaVersion"] = 1,
                ["profile"] = "evtator-tls-v1",
                ["serverName"] = ServerName,
                ["certificateSha256"] = Sha256(certificatePem),
                ["privateKeySha256"] = Sha256(keyPem),
                ["caCertificateSha256"] = Sha256(certificatePem),
                ["validFromUtc"] = Utc(now.AddDays(-1)),
                ["validUntilUtc"] = Utc(validUntil ?? now.AddDays(30)),
            };
            File.WriteAllText(Path.Combine(root, "tls-attestation.json"), attestation.ToString());
            // Generation 1 with two tokens; tests rely on "abcd" as the valid invite and on "efgh"
            // as the token a reload drops.
            File.WriteAllText(Path.Combine(root, "allowlist.json"), "{\"schemaVersion\":2,\"generation\":1,\"tokens\":[\"abcd\",\"efgh\"]}");
            // 32 random bytes encoded as base64url without padding, followed by a newline; each
            // call writes a fresh secret.
            File.WriteAllText(Path.Combine(root, "fingerprint.secret"),
                Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + "\n");
            // Every file path is relative, so the host resolves it against the root it was started
            // with.
            var configuration = new JObject
            {
                ["schemaVersion"] = 1,
                ["accessMode"] = accessMode,
                ["listenPort"] = Port,
                ["serverName"] = ServerName,
                ["certificatePath"] = "server.crt",
                ["privateKeyPath"] = "server.key",
                ["caCertificatePath"] = "ca.crt",
                ["tlsAttestationPath"] = "tls-attestation.json",
                ["allowlistPath"] = "allowlist.json",
                ["reloadMarkerPath"] = "allowlist.reload",
                ["fingerprintSecretPath"] = "fingerprint.secret",
                ["admissionLimit"] = admissionLimit,
                ["admissionWindowSeconds"] = 60,
                ["failedInviteLimit"] = 5,
                ["failedInviteWindowSeconds"] = 60,
                ["refusalSeconds"] = 60,
                ["maximumTrackedSources"] = 64,
                ["maximumTrackedInvites"] = 64,
                ["gameplayViolationLimit"] = 3,
                ["gameplayViolationWindowSeconds"] = 60,
                ["gameplayActionLimit"] = 5,
                ["gameplayActionWindowSeconds"] = 1,
                ["securityEventLimitPerTick"] = securityEventLimitPerTick,
            };
            File.WriteAllText(Path.Combine(root, "server-config.json"), configuration.ToString());
        }

        /// <summary>
        /// The hash covers the UTF-8 bytes of the text and is written as lowercase hex, so it
        /// matches the file only if the written text is identical.
        /// </summary>
        private static string Sha256(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

        /// <summary>
        /// Whole seconds in UTC with a Z suffix; sub-second parts are dropped, which is why the
        /// expiry test truncates its time.
        /// </summary>
        private static string Utc(DateTimeOffset value) =>
            value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
    }
}

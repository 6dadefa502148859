/*
 * Runs the arena load mode end to end in one process. LoadRun writes a load config to a temporary
 * JSON file, points the server at it through an environment variable, sends console output into a
 * StringWriter, starts the dedicated server host and bakes a fresh arena into its world. Each test
 * launches load client worlds with the same file and a client index, bakes the same arena into
 * them, and calls Until, which runs host frames in real time until a condition on the log text or
 * on server entities holds. Assertions read the JSON log lines as plain text and the server's
 * ArenaLoadAdmissionCounters singleton. A run depends on process-wide state: the console, the
 * environment variable and ClientServerBootstrap.ServerWorld.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using UnityPlayer;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>
    /// Arena-load runs in one process (L1–L4): the dedicated server on the baked arena with the load config, and
    /// load clients started by the launcher, admitted by the server's own admission.
    /// </summary>
    public class ArenaLoadTests
    {
        [Fact]
        public void TwoAdmittedLoadClientsStartTheLoadPhaseWithOneStartRpcEach()
        {
            // Warmup, load and recovery are the phase lengths in seconds written into the config,
            // so this load phase lasts 5 s.
            using var run = new LoadRun(clients: 2, warmup: 0.2, load: 5, recovery: 0.2);
            var clients = new[] { run.Launch(0), run.Launch(1) };
            Assert.All(clients, client => Assert.True(client.IsThinClient()));
            // The events are matched as raw JSON text, with the escaped quote closing the event
            // name before the client index.
            run.Until(() => run.Log.Contains("arena_load_client_started\",\"client_index\":1") &&
                run.Log.Contains("arena_load_client_started\",\"client_index\":0"), 10);
            Assert.Contains("\"event\":\"arena_load_config\"", run.Log);
            // Assert.Single requires exactly one start line, and it expects as many sessions as
            // the config lists clients.
            var start = Assert.Single(run.Lines, line => line.Contains("\"event\":\"arena_load_start\""));
            Assert.Contains("\"expected_sessions\":2", start);
            Assert.Equal(2, run.Lines.Count(line => line.Contains("\"event\":\"arena_load_client_started\"")));

            // Both bots were admitted by name, and once the load phase runs their inputs drive their own ships.
            using var names = run.Server.CreateEntityQuery(ComponentType.ReadOnly<PlayerName>(), ComponentType.Exclude<BotSessionTag>());
            Assert.Equal(new[] { "LoadBot0", "LoadBot1" },
                names.ToComponentDataArray<PlayerName>(Allocator.Temp).ToArray().Select(n => n.Value.ToString()).OrderBy(n => n));
            // A client counts once its server ship exists, is no longer gameplay-suppressed and
            // has a nonzero move input.
            run.Until(() => clients.All(client => run.Ship(client) is var ship && ship != Entity.Null &&
                !run.Server.IsComponentEnabled<GameplaySuppressed>(ship) &&
                Unity.Mathematics.math.lengthsq(run.Server.GetComponentData<NetworkPlayerInput>(ship).Move) > 0f), 10);
            Assert.Equal(2, run.Counters.AcceptedSessions);
        }

        [Fact]
        public void ACapacityProbeAgainstAFullServerLogsServerFullAndPasses()
        {
            // One seat: the second client can only be refused.
            using var run = new LoadRun(clients: 2, warmup: 1, load: 1, recovery: 1, maximumPlayers: 1);
            run.Launch(0);
            // The probe starts only after the first session is accepted, so it meets a full
            // server.
            run.Until(() => run.Counters.AcceptedSessions == 1, 10);
            var probe = run.Launch(1, ArenaLoadClientOptions.CapacityProbeFlag);
            run.Until(() => run.Log.Contains("arena_load_capacity_probe"), 10);

            Assert.Contains("{\"event\":\"arena_load_capacity_probe\",\"client_index\":1,\"admission\":\"ServerFull\"," +
                "\"result\":\"server_full\",\"passed\":true}", run.Log);
            Assert.Equal(1, run.Counters.ServerFullRejections);
            // The rejection is expected to leave no partial state, and the probe's world never
            // gets NetworkStreamInGame.
            Assert.Equal(0, run.Counters.ServerFullPartialStateViolations);
            using var inGame = probe.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkStreamInGame>());
            Assert.True(inGame.IsEmpty);
        }

        [Fact]
        public void AShortRunEndsWithASummaryOfItsTicksAndAVerdict()
        {
            // One seat, one load client, and a capacity probe past it: every admission gate can pass.
            using var run = new LoadRun(clients: 1, warmup: 0.3, load: 0.6, recovery: 0.3, maximumPlayers: 1);
            run.Launch(0);
            run.Until(() => run.Counters.AcceptedSessions == 1, 10);
            // The probe reuses index 0, since the config lists only one client seed.
            run.Launch(0, ArenaLoadClientOptions.CapacityProbeFlag);
            run.Until(() => run.Log.Contains("arena_load_summary"), 10);

            Assert.Contains(run.Lines, line => line.Contains("\"event\":\"arena_load_sample\"") && line.Contains("\"phase\":\"load\""));
            var summary = Assert.Single(run.Lines, line => line.Contains("\"event\":\"arena_load_summary\""));
            // The character class allows exponent forms such as 1.2E-05 for very short tick
            // durations.
            Assert.Matches("\"tick_duration_p99_ms\":[0-9.E-]+,\"tick_duration_max_ms\":[0-9.E-]+", summary);
            Assert.Contains("\"accepted_sessions\":1,\"server_full_rejections\":1,", summary);
            // Outside a container the samples lack the cgroup's telemetry, and that is then the only failure.
            var verdict = Regex.Match(summary, "\"passed\":(true|false).*\"failure_reasons\":\\[([^\\]]*)\\]");
            // Joins the passed flag and the failure list with a bar: with cgroup data the summary
            // must give true and an empty list, e.g. true|; without it false and exactly
            // incomplete_samples.
            Assert.Equal(summary.Contains("\"cgroup_status\":\"available\"") ? "true|" : "false|\"incomplete_samples\"",
                verdict.Groups[1].Value + "|" + verdict.Groups[2].Value);
        }

        [Fact]
        public void ASmokeClientEndsWithAFinalSuccessfulResultAndItsEvidence()
        {
            using var run = new LoadRun(clients: 1, warmup: 1, load: 3, recovery: 0.5);
            var client = run.Launch(0, ArenaLoadClientOptions.DeploymentSmokeFlag);
            run.Until(() => run.Ship(client) != Entity.Null && !run.Server.IsComponentEnabled<GameplaySuppressed>(run.Ship(client)), 10);

            // A pickup of an asteroid's drop lands beside the bot's ship, as the drop spawner places one; the ship collects it.
            var ship = run.Ship(client);
            // IncludePrefab is needed because queries skip entities with the Prefab component by
            // default.
            using (var prefabs = run.Server.CreateEntityQuery(new EntityQueryDesc
            {
                All = new[] { ComponentType.ReadOnly<ResourcePickupTag>(), ComponentType.ReadOnly<Prefab>() },
                Options = EntityQueryOptions.IncludePrefab,
            }))
            {
                var pickup = run.Server.Instantiate(prefabs.GetSingletonEntity());
                // The pickup is placed at the ship's own position, so it starts within the ship's
                // pickup range.
                run.Server.SetComponentData(pickup, LocalTransform.FromPosition(run.Server.GetComponentData<LocalTransform>(ship).Position));
                run.Server.SetComponentData(pickup, new ResourcePickup { Value = 5 });
                run.Server.SetComponentData(pickup, new ResourcePickupTarget { InitialClaimPending = 1 });
                run.Server.SetComponentData(pickup, new ResourcePickupLifetime { RemainingSeconds = 10f });
            }
            // The smoke client keeps its result open until it has all the evidence; this waits up
            // to 15 s for it to become final.
            run.Until(() => run.Proof(client).ResultFinal != 0, 15);

            var proof = run.Proof(client);
            Assert.Equal(DeploymentSmokeEvidence.Required, proof.Evidence);
            Assert.Equal(1, proof.Succeeded);
            Assert.Contains("\"event\":\"deployment_smoke_result\",\"client_index\":0,\"final\":true,\"succeeded\":true", run.Log);
        }

        /// <summary>
        /// The dedicated server started with the load config (its environment variable; the load clients take the
        /// same file on their command line), the baked arena in its world and in each load client's world.
        /// </summary>
        private sealed class LoadRun : IDisposable
        {
            /// <summary>
            /// A new GUID per run keeps each run's config file separate in the temp folder.
            /// </summary>
            private readonly string path = Path.Combine(Path.GetTempPath(), "evtator-load-" + Guid.NewGuid().ToString("N") + ".json");
            /// <summary>
            /// The original console writer is kept so Dispose can restore it.
            /// </summary>
            private readonly TextWriter console = Console.Out;
            private readonly StringWriter log = new StringWriter();
            private readonly Host host;
            private readonly Arena arena = ArenaBuilder.Build();

            public LoadRun(int clients, double warmup, double load, double recovery, int maximumPlayers = 8)
            {
                // InvariantCulture keeps decimal points in the doubles, and doubled braces are
                // literal JSON braces. The client list holds one object per client with seeds from
                // 1, e.g. clients 2 gives [{"seed":1},{"seed":2}].
                File.WriteAllText(path, string.Format(CultureInfo.InvariantCulture,
                    "{{\"enabled\":true,\"seed_mode\":\"fixed\",\"warmup_seconds\":{0},\"load_seconds\":{1}," +
                    "\"recovery_seconds\":{2},\"sample_interval_seconds\":0.1," +
                    "\"actions\":{{\"movement_enabled\":true,\"fire_enabled\":true,\"pickup_enabled\":true," +
                    "\"direction_change_interval_seconds\":1,\"aim_change_interval_seconds\":1,\"fire_pulse_interval_seconds\":0.25}}," +
                    "\"gates\":{{\"minimum_tick_rate\":1,\"maximum_p99_tick_duration_ms\":1000,\"maximum_continuous_catchup_seconds\":10," +
                    "\"maximum_cpu_average_percent\":100,\"maximum_cpu_p95_percent\":100,\"allow_cpu_throttling\":true," +
                    "\"maximum_process_memory_gb\":64,\"maximum_container_memory_gb\":64,\"maximum_memory_growth_percent\":1000}}," +
                    "\"bandwidth_warnings\":{{\"maximum_outbound_average_mbps\":100,\"maximum_outbound_p95_mbps\":100," +
                    "\"maximum_inbound_average_mbps\":100,\"maximum_inbound_p95_mbps\":100}},\"clients\":[{3}]}}",
                    warmup, load, recovery, string.Join(",", Enumerable.Range(1, clients).Select(seed => "{\"seed\":" + seed + "}"))));
                // The variable and the console redirect are set before the server starts, so its
                // log lines land in the writer.
                Environment.SetEnvironmentVariable(ArenaLoadServerOptions.ConfigEnvironmentVariable, path);
                Console.SetOut(log);
                host = DedicatedServerTests.StartServer();
                // The seat limit is set on the catalog before baking, so the baked server sees it.
                ArenaBuilder.Set(arena.Catalog, "maximumPlayers", maximumPlayers);
                // A player ship as a scene holds it carries its health, and with it its pickup range.
                arena.Ship.Prefab.AddComponent<HealthAuthoring>();
                // Only the server world is baked here; each client world is baked when it is
                // launched.
                arena.BakeInto(ClientServerBootstrap.ServerWorld);
            }

            public EntityManager Server => ClientServerBootstrap.ServerWorld.EntityManager;
            public string Log => log.ToString();
            /// <summary>
            /// Log lines are split on '\n', so a line may keep a trailing '\r' where the writer
            /// uses CRLF.
            /// </summary>
            public string[] Lines => Log.Split('\n');

            public ArenaLoadAdmissionCounters Counters
            {
                get
                {
                    // GetSingleton throws unless exactly one counters entity exists in the server
                    // world.
                    using var counters = Server.CreateEntityQuery(ComponentType.ReadOnly<ArenaLoadAdmissionCounters>());
                    return counters.GetSingleton<ArenaLoadAdmissionCounters>();
                }
            }

            /// <summary>Starts load client <paramref name="index"/> as its command line would, and loads the arena into its world.</summary>
            public World Launch(int index, params string[] flags)
            {
                // The arguments are built as the launcher's command line would give them; the
                // launcher answers null when it does not start a client, which fails the test.
                var client = ArenaLoadClientLauncher.TryStart(
                    new[] { ArenaLoadClientOptions.ConfigFlag, path, ArenaLoadClientOptions.ClientIndexFlag, index.ToString() }.Concat(flags).ToArray());
                Assert.NotNull(client);
                // The arena is baked into the client world after the launcher has created it.
                arena.BakeInto(client);
                return client;
            }

            /// <summary>The server's ship of the session that the client's connection is bound to, or null.</summary>
            public Entity Ship(World client)
            {
                using var ids = client.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkId>());
                using var bindings = Server.CreateEntityQuery(ComponentType.ReadOnly<NetworkId>(), ComponentType.ReadOnly<PlayerSessionBinding>());
                // A client without a NetworkId has not finished connecting, so there is no ship to
                // find yet.
                if (ids.IsEmpty)
                    return Entity.Null;
                int id = ids.GetSingleton<NetworkId>().Value;
                foreach (var connection in bindings.ToEntityArray(Allocator.Temp))
                {
                    var session = Server.GetComponentData<PlayerSessionBinding>(connection).Value;
                    // Matches the server connection whose NetworkId equals the client's, then
                    // reads the ship from its bound session if that session has one.
                    if (Server.GetComponentData<NetworkId>(connection).Value == id && Server.HasComponent<PlayerSessionShip>(session))
                        return Server.GetComponentData<PlayerSessionShip>(session).Value;
                }
                return Entity.Null;
            }

            public DeploymentSmokeProofClientState Proof(World client)
            {
                using var proof = client.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<DeploymentSmokeProofClientState>());
                return proof.GetSingleton<DeploymentSmokeProofClientState>();
            }

            /// <summary>Runs frames in real time (the server's load clock is monotonic time) until done, for at most the given seconds.</summary>
            public void Until(Func<bool> done, double seconds)
            {
                // Real time is used because the server's load clock is monotonic time; each pass
                // runs one frame and sleeps one frame's length.
                var clock = Stopwatch.StartNew();
                while (!done() && clock.Elapsed.TotalSeconds < seconds)
                {
                    host.Frame();
                    Thread.Sleep(TimeSpan.FromSeconds(Host.FrameSeconds));
                }
                // The condition is checked once more, so a timeout fails with the whole captured
                // log in the message.
                Assert.True(done(), "not reached within " + seconds + " s; log:\n" + Log);
            }

            public void Dispose()
            {
                // The host shuts down before the console is restored, so shutdown output still
                // goes to the captured log.
                host.Shutdown();
                Console.SetOut(console);
                Environment.SetEnvironmentVariable(ArenaLoadServerOptions.ConfigEnvironmentVariable, null);
                File.Delete(path);
            }
        }
    }
}

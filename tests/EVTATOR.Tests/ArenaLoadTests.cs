using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using UnityPlayer;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>Arena-load runs in one process: the dedicated server with the load config and the load clients (L1, L3).</summary>
    public class ArenaLoadTests
    {
        private const string Config =
            "{\"enabled\":true,\"seed_mode\":\"fixed\",\"warmup_seconds\":0.2,\"load_seconds\":0.4," +
            "\"recovery_seconds\":0.2,\"sample_interval_seconds\":0.1," +
            "\"actions\":{\"movement_enabled\":true,\"fire_enabled\":true,\"pickup_enabled\":true," +
            "\"direction_change_interval_seconds\":1,\"aim_change_interval_seconds\":1,\"fire_pulse_interval_seconds\":0.5}," +
            "\"gates\":{\"minimum_tick_rate\":30,\"maximum_p99_tick_duration_ms\":50,\"maximum_continuous_catchup_seconds\":1," +
            "\"maximum_cpu_average_percent\":100,\"maximum_cpu_p95_percent\":100,\"allow_cpu_throttling\":true," +
            "\"maximum_process_memory_gb\":8,\"maximum_container_memory_gb\":8,\"maximum_memory_growth_percent\":100}," +
            "\"bandwidth_warnings\":{\"maximum_outbound_average_mbps\":100,\"maximum_outbound_p95_mbps\":100," +
            "\"maximum_inbound_average_mbps\":100,\"maximum_inbound_p95_mbps\":100}," +
            "\"clients\":[{\"seed\":1},{\"seed\":2}]}";

        [Fact]
        public void TwoLoadClientsStartTheRunAndTheServerSummarisesIt()
        {
            var path = Path.Combine(Path.GetTempPath(), "evtator-load-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, Config);
            var console = Console.Out;
            var log = new StringWriter();
            Environment.SetEnvironmentVariable(ArenaLoadServerOptions.ConfigEnvironmentVariable, path);
            Console.SetOut(log);
            var host = DedicatedServerTests.StartServer();
            try
            {
                var clients = Enumerable.Range(0, 2)
                    .Select(index => ArenaLoadClientLauncher.TryStart(new[] { "-arenaLoadConfig", path, "-arenaLoadClientIndex", index.ToString() }))
                    .ToArray();
                Assert.All(clients, client => Assert.True(client.IsThinClient()));
                var server = ClientServerBootstrap.ServerWorld.EntityManager;
                using var connections = server.CreateEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>());
                for (int frame = 0; frame < 5; frame++)
                    host.Frame();
                Assert.Equal(2, connections.CalculateEntityCount());
                Assert.Contains("\"event\":\"arena_load_config\"", log.ToString());
                Assert.DoesNotContain("arena_load_start", log.ToString());

                // Admission puts both bots in game with a session each (stood in for here); the server then starts the run.
                using (var entities = connections.ToEntityArray(Allocator.Temp))
                    foreach (var connection in entities)
                    {
                        server.AddComponent<NetworkStreamInGame>(connection);
                        server.AddComponentData(server.CreateEntity(), new PlayerSessionState { Value = PlayerSessionPresence.Active });
                    }
                var clock = Stopwatch.StartNew();
                while (!log.ToString().Contains("arena_load_summary") && clock.Elapsed < TimeSpan.FromSeconds(5))
                {
                    host.Frame();
                    Thread.Sleep(TimeSpan.FromSeconds(Host.FrameSeconds));
                }

                var lines = log.ToString().Split('\n');
                var start = Assert.Single(lines, line => line.Contains("\"event\":\"arena_load_start\""));
                Assert.Contains("\"expected_sessions\":2", start);
                Assert.Equal(2, lines.Count(line => line.Contains("\"event\":\"arena_load_client_started\"")));
                foreach (var client in clients)
                {
                    using var active = client.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<ArenaLoadClientActive>());
                    Assert.True(active.GetSingleton<ArenaLoadClientActive>().RunStarted);
                }
                Assert.Contains(lines, line => line.Contains("\"event\":\"arena_load_sample\""));
                var summary = Assert.Single(lines, line => line.Contains("\"event\":\"arena_load_summary\""));
                Assert.Matches("\"tick_duration_p99_ms\":[0-9.E-]+,\"tick_duration_max_ms\":[0-9.E-]+", summary);
                // No admission was counted, so the verdict fails on its accepted-sessions gate.
                Assert.Contains("\"passed\":false", summary);
                Assert.Matches("\"failure_reasons\":\\[[^\\]]*\"accepted_sessions\"", summary);
            }
            finally
            {
                host.Shutdown();
                Console.SetOut(console);
                Environment.SetEnvironmentVariable(ArenaLoadServerOptions.ConfigEnvironmentVariable, null);
                File.Delete(path);
            }
        }
    }
}

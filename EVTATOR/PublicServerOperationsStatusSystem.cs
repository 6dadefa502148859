/*
 * Each server tick, this system feeds frame timing into a health monitor and copies any change in
 * the degraded flag into a health-state entity. On a fixed heartbeat interval it builds two
 * snapshots and writes both through publishers that share one atomic file writer: a detailed
 * operations snapshot and a public status snapshot. The first update loads the options from
 * environment variables and creates that shared state. If the options fail to load, the system
 * disables itself. When the world ends, the last public snapshot is republished with the stopping
 * state.
 */
using System;
using System.Security.Cryptography;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateAfter(typeof(PublicServerAllowlistReloadSystem))]
    public class PublicServerOperationsStatusSystem : SystemBase
    {
        /// <summary>
        /// Stays null until the options load; OnDestroy checks for null before publishing.
        /// </summary>
        private ServerOperationsRuntimeOptions options;
        private ServerStatusPublisher publisher;
        private PublicServerStatusPublisher publicPublisher;
        private ServerTickHealthMonitor healthMonitor;
        private ServerTickHealthSample lastHealth;
        private Guid serverInstanceId;
        private Entity healthStateEntity;
        private System.DateTimeOffset processStartedUtc;
        private int processId;
        /// <summary>
        /// Measured in world elapsed seconds; Initialize sets it to 0 so the first update after
        /// loading publishes at once.
        /// </summary>
        private double nextHeartbeatAt;
        private bool initialized;
        /// <summary>
        /// Holds the generation read at the latest heartbeat and is reused by Publish, including
        /// the stopping publish.
        /// </summary>
        private ulong allowlistGeneration;
        /// <summary>
        /// Kept between heartbeats so OnDestroy can republish it when the policy singleton may
        /// already be gone.
        /// </summary>
        private PublicServerStatusSnapshot lastPublicStatus;
        /// <summary>
        /// Remembers the last logged failure so a repeating error is not logged on every heartbeat.
        /// </summary>
        private string lastPublishError;

        /// <summary>
        /// Runs on a public server only (the policy singleton exists). The options are read from
        /// the environment at the first update; the status files are written every heartbeat,
        /// and once more with the stopping state when the world ends.
        /// </summary>
        protected override void OnCreate()
        {
            RequireForUpdate<PublicServerPolicyState>();
        }

        protected override void OnUpdate()
        {
            // Initialize sets the flag before loading, so a failed load is not retried on later
            // updates.
            if (!initialized && !Initialize())
            {
                return;
            }

            var now = DateTimeOffset.UtcNow;
            // The previous flag is captured before RecordTick replaces the sample, so a transition
            // can be detected.
            bool wasDegraded = lastHealth.IsDegraded;
            // Stopwatch ticks divided by its frequency give monotonic seconds for the monitor,
            // independent of wall-clock changes.
            lastHealth = healthMonitor.RecordTick(
                System.Diagnostics.Stopwatch.GetTimestamp() / (double)System.Diagnostics.Stopwatch.Frequency,
                SystemAPI.Time.DeltaTime);
            // The component is written only on a transition, not on every tick.
            if (lastHealth.IsDegraded != wasDegraded)
            {
                // The invite gate reads the health state and refuses new admissions while degraded.
                EntityManager.SetComponentData(healthStateEntity, new PublicServerOperationsHealthState
                {
                    IsDegraded = (byte)(lastHealth.IsDegraded ? 1 : 0),
                    ServerInstanceId = new FixedString64Bytes(serverInstanceId.ToString("N"))
                });
                if (lastHealth.IsDegraded) UnityEngine.Debug.LogWarning("public_server_degraded");
                else UnityEngine.Debug.Log("public_server_recovered");
            }

            // Between heartbeats only the health sampling above runs.
            if (SystemAPI.Time.ElapsedTime < nextHeartbeatAt)
            {
                return;
            }

            // The next heartbeat is scheduled from the current time, so late updates shift the
            // schedule rather than catching up: with 5 seconds and an update at 10.2, the next is
            // at 15.2.
            nextHeartbeatAt = SystemAPI.Time.ElapsedTime + options.HeartbeatSeconds;
            var policy = SystemAPI.GetSingleton<PublicServerPolicyState>();
            // A negative generation is reported as 0, which makes the cast to ulong non-negative.
            allowlistGeneration = (ulong)Math.Max(0L, policy.Allowlist.Generation);
            // Until the arena's spawner configuration is loaded nobody can be admitted, so a
            // healthy server reports itself as starting.
            bool arenaLoaded = SystemAPI.TryGetSingleton<NetworkPlayerSpawnerConfig>(out var spawner);
            // Degraded takes precedence, so a degraded server that has no arena loaded still
            // reports Degraded.
            var state = lastHealth.IsDegraded ? ServerRuntimeState.Degraded
                : !arenaLoaded ? ServerRuntimeState.Starting
                : ServerRuntimeState.Ready;
            int onlinePlayers;
            // Counts human sessions only; bots and prefabs are excluded, and the query is disposed
            // after counting.
            using (var sessions = EntityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PlayerSessionId>(),
                       ComponentType.Exclude<BotSessionTag>(),
                       ComponentType.Exclude<Prefab>()))
            {
                onlinePlayers = sessions.CalculateEntityCount();
            }

            // The public contract needs a positive maximum even before the arena names one.
            int maximumPlayers = Math.Max(1, arenaLoaded ? spawner.MaximumPlayers : 0);
            // Accepting players requires Ready and a free slot: with a maximum of 8 and 8 online,
            // it is false.
            lastPublicStatus = new PublicServerStatusSnapshot(
                policy.ServerName,
                FormatPublicState(state),
                policy.AccessMode,
                state == ServerRuntimeState.Ready && onlinePlayers < maximumPlayers,
                onlinePlayers,
                maximumPlayers,
                UnityEngine.Application.version,
                now);
            Publish(state, now, arenaLoaded);
        }

        /// <summary>
        /// Writes the stopping status from the values of the last heartbeat; the policy may
        /// already be gone when the world ends.
        /// </summary>
        protected override void OnDestroy()
        {
            // Nothing is written if initialization failed or no heartbeat ever produced a public
            // snapshot.
            if (!initialized || options == null || lastPublicStatus == null)
            {
                return;
            }

            var now = DateTimeOffset.UtcNow;
            // Name, access mode, player counts and version are copied from the last heartbeat;
            // only state, acceptance and time change.
            lastPublicStatus = new PublicServerStatusSnapshot(
                lastPublicStatus.ServerName,
                FormatPublicState(ServerRuntimeState.Stopping),
                lastPublicStatus.AccessMode,
                false,
                lastPublicStatus.OnlinePlayers,
                lastPublicStatus.MaximumPlayers,
                lastPublicStatus.GameVersion,
                now);
            // Passing true keeps arena_not_loaded out of the stopping snapshot's reasons.
            Publish(ServerRuntimeState.Stopping, now, true);
        }

        private bool Initialize()
        {
            initialized = true;
            if (!ServerOperationsRuntimeOptions.TryLoad(Environment.GetEnvironmentVariable, out options, out var error))
            {
                // Without valid options no status can be written; the server keeps running.
                UnityEngine.Debug.LogError(error);
                Enabled = false;
                return false;
            }

            // One file-operations instance is shared by both publishers.
            var fileOperations = new FileSystemAtomicFileOperations();
            publisher = new ServerStatusPublisher(options.StatusPath, fileOperations);
            publicPublisher = new PublicServerStatusPublisher(options.PublicStatusPath, fileOperations);
            healthMonitor = new ServerTickHealthMonitor(
                options.MaximumTickP99Milliseconds,
                options.MaximumBacklogSeconds,
                options.DegradationWindowSeconds,
                options.RecoveryWindowSeconds);
            // A new identifier is drawn each time this initializes and is written as 32 hex digits
            // without hyphens.
            serverInstanceId = Guid.NewGuid();
            using (var process = System.Diagnostics.Process.GetCurrentProcess())
            {
                processId = process.Id;
                // Process start time is local; converting to UTC allows a zero offset.
                processStartedUtc = new DateTimeOffset(process.StartTime.ToUniversalTime(), TimeSpan.Zero);
            }

            // The entity starts with the degraded flag at its default of 0.
            healthStateEntity = EntityManager.CreateEntity(typeof(PublicServerOperationsHealthState));
            EntityManager.SetComponentData(healthStateEntity, new PublicServerOperationsHealthState
            {
                ServerInstanceId = new FixedString64Bytes(serverInstanceId.ToString("N"))
            });
            nextHeartbeatAt = 0d;
            return true;
        }

        private void Publish(ServerRuntimeState state, DateTimeOffset now, bool arenaLoaded)
        {
            // The capacity of 3 matches the number of reasons that can be added.
            var reasons = new System.Collections.Generic.List<string>(3);
            if (!arenaLoaded) reasons.Add("arena_not_loaded");
            if (lastHealth.TickP99Exceeded) reasons.Add("tick_p99_exceeded");
            if (lastHealth.BacklogExceeded) reasons.Add("backlog_exceeded");
            string error = null;
            // The conditions short-circuit: a failed snapshot writes no file, and a failed
            // operations write skips the public write.
            if (!ServerStatusSnapshot.TryCreate(
                    serverInstanceId,
                    processId,
                    state,
                    now,
                    processStartedUtc,
                    UnityEngine.Application.version,
                    lastHealth.ActualTickRate,
                    lastHealth.TickP99Milliseconds,
                    lastHealth.ContinuousBacklogSeconds,
                    allowlistGeneration,
                    reasons.ToArray(),
                    out var snapshot,
                    out error) ||
                !publisher.TryPublish(snapshot, out error) ||
                !publicPublisher.TryPublish(lastPublicStatus, out error))
            {
                // A failing write is logged when it starts failing, not every heartbeat.
                if (error != lastPublishError) UnityEngine.Debug.LogError("status_publish_failed: " + error);
                // A different error is logged again; the same error on later heartbeats is not.
                lastPublishError = error;
                return;
            }

            // Cleared on success so that a later recurrence of the same error is logged.
            lastPublishError = null;
        }

        private static string FormatPublicState(ServerRuntimeState state)
        {
            // Starting and any unlisted value map to STARTING.
            switch (state)
            {
                case ServerRuntimeState.Ready: return "READY";
                case ServerRuntimeState.Degraded: return "DEGRADED";
                case ServerRuntimeState.Stopping: return "STOPPING";
                default: return "STARTING";
            }
        }
    }
}

/*
 * Drives a server-side load-test run and reports it as JSON log lines. At creation it loads the
 * run configuration, and it disables itself for good if diagnostics are off. After that it waits
 * until the number of in-game connections equals the configured client count and a valid server
 * tick exists. It then starts the phase clock and the tick recorder, and sends a start RPC to each
 * connection. While the clock runs, at each sample interval it combines tick timings read from the
 * recorder with process and cgroup CPU and memory figures, transport byte counters, connection RTT
 * and ack figures, and entity counts. When the clock completes, it builds a summary from the
 * Load-phase slice of ticks, stops the recorder and disables itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.Scripting;
using Debug = UnityEngine.Debug;
using DebugStopwatch = System.Diagnostics.Stopwatch;
using NetworkStreamDriver = Unity.NetCode.NetworkStreamDriver;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public partial class ArenaLoadServerTelemetrySystem : SystemBase
    {
        private ArenaLoadTestConfig config;
        private ArenaLoadPhaseClock clock;
        private List<ArenaLoadServerSample> samples;
        private EntityQuery sessionsQuery;
        private EntityQuery connectionsQuery;
        private EntityQuery projectilesQuery;
        private EntityQuery pickupsQuery;
        private EntityQuery combatStreamsQuery;
        private EntityQuery dropStreamsQuery;
        private EntityQuery snapshotAckQuery;
        private Process process;
        private bool diagnosticsEnabled;
        private bool protocolVersionLogged;
        private double lastSampleAt;
        private double nextSampleAt;
        /// <summary>
        /// Index into the recorder's tick arrays where the next sample starts reading, so each
        /// sample covers only ticks recorded since the previous one.
        /// </summary>
        private int tickSampleCursor;
        private ArenaLoadPhase previousPhase;
        /// <summary>
        /// Phase boundaries in seconds since the clock started, set by TrackPhaseTransition; they
        /// stay 0 when that boundary is never seen.
        /// </summary>
        private double observedWarmupEnd;
        private double observedLoadEnd;
        /// <summary>
        /// Baselines from the previous sample (or from the start for network and processor time);
        /// the next sample reports the difference against them.
        /// </summary>
        private TimeSpan previousProcessorTime;
        private bool hasPreviousCgroup;
        private LinuxServerResourceSampler.CgroupSnapshot previousCgroup;
        private ulong previousNetworkRx;
        private ulong previousNetworkTx;

        [Preserve]
        protected override void OnCreate()
        {
            // A configuration failure throws here, so the system never runs without a
            // configuration.
            if (!ArenaLoadServerOptions.TryLoad(
                    Environment.GetCommandLineArgs(),
                    Environment.GetEnvironmentVariable,
                    File.ReadAllText,
                    out config,
                    out diagnosticsEnabled,
                    out string failure))
                throw new InvalidOperationException("Arena load configuration failed: " + failure);
            // With diagnostics off, the system stays disabled and OnUpdate never runs, so the
            // clock, queries and sample list are left unset.
            if (!diagnosticsEnabled)
            {
                Enabled = false;
                return;
            }
            EntityManager entityManager = EntityManager;
            // The tick recorder reads and writes this timing singleton, and its GetTimingState
            // throws if the singleton does not exist.
            if (!SystemAPI.HasSingleton<ArenaLoadServerTickTimingState>())
                entityManager.CreateEntity(typeof(ArenaLoadServerTickTimingState));
            if (!SystemAPI.HasSingleton<ArenaLoadAdmissionCounters>())
            {
                entityManager.CreateEntity(typeof(ArenaLoadAdmissionCounters));
            }
            else
            {
                // Existing admission counters are reset to zero so the summary reflects only this
                // run.
                SystemAPI.SetSingleton(default(ArenaLoadAdmissionCounters));
            }
            clock = new ArenaLoadPhaseClock(
                config.Clients.Length,
                config.WarmupSeconds,
                config.LoadSeconds,
                config.RecoverySeconds);
            // Initial list capacity is one sample per interval plus one. For example, 10 + 60 + 20
            // seconds at a 5 s interval gives ceil(90/5)+1 = 19; checked makes an int overflow
            // throw.
            int sampleCount = checked(
                (int)Math.Ceiling((config.WarmupSeconds + config.LoadSeconds + config.RecoverySeconds)
                                  / config.SampleIntervalSeconds) + 1);
            samples = new List<ArenaLoadServerSample>(sampleCount);
            // The server's AI bots fill teams on their own; only the load clients' sessions count.
            sessionsQuery = GetEntityQuery(ComponentType.ReadOnly<PlayerSessionState>(), ComponentType.Exclude<BotSessionTag>());
            connectionsQuery = GetEntityQuery(
                ComponentType.ReadOnly<NetworkStreamConnection>(),
                ComponentType.ReadOnly<NetworkStreamInGame>());
            projectilesQuery = GetEntityQuery(ComponentType.ReadOnly<ProjectileTag>());
            pickupsQuery = GetEntityQuery(ComponentType.ReadOnly<ResourcePickupTag>());
            combatStreamsQuery = GetEntityQuery(ComponentType.ReadOnly<DestructionEvent>());
            dropStreamsQuery = GetEntityQuery(ComponentType.ReadOnly<ResourceDropRequest>());
            snapshotAckQuery = GetEntityQuery(ComponentType.ReadOnly<NetworkSnapshotAck>());
            process = Process.GetCurrentProcess();
            // Baseline for the first sample's process CPU delta; the Process handle is kept until
            // OnDestroy.
            previousProcessorTime = process.TotalProcessorTime;
            Debug.Log(ArenaLoadServerLogJson.Config(
                ArenaLoadTestConfigJson.Serialize(config)));
        }

        [Preserve]
        protected override void OnDestroy()
        {
            process?.Dispose();
        }

        [Preserve]
        protected override void OnUpdate()
        {
            // Retried every update until both collection versions are nonzero, then logged once.
            LogProtocolVersion();
            double monotonicSeconds = MonotonicSeconds();
            int activeSessions = CountPresentSessions();

            ArenaLoadServerTickRecorderSystem tickRecorder;
            // Start gate: until every configured client has an in-game connection and the server
            // tick is valid, each update returns here without sampling.
            if (clock.Phase == ArenaLoadPhase.Pending)
            {
                if (connectionsQuery.CalculateEntityCount() != config.Clients.Length ||
                    !SystemAPI.TryGetSingleton(out NetworkTime network) ||
                    !network.ServerTick.IsValid)
                    return;
                ClientServerTickRate tickRate;
                // The return value is ignored; ResolveDefaults then fills any unset rates, and a
                // rate of zero or less still blocks the start.
                SystemAPI.TryGetSingleton(out tickRate);
                tickRate.ResolveDefaults();
                if (tickRate.SimulationTickRate <= 0 || !clock.TryStart(activeSessions, monotonicSeconds))
                    return;
                // The recorder is sized for the whole run at the simulation rate, for example 90 s
                // at 60 Hz needs ceil(5400)+1 = 5401 slots.
                tickRecorder = GetTickRecorder();
                tickRecorder.Start(
                    config.WarmupSeconds + config.LoadSeconds + config.RecoverySeconds,
                    tickRate.SimulationTickRate);
                tickSampleCursor = 0;
                lastSampleAt = monotonicSeconds;
                nextSampleAt = monotonicSeconds + config.SampleIntervalSeconds;
                // The run is treated as beginning in Warmup, so the first change
                // TrackPhaseTransition sees marks the end of warmup.
                previousPhase = ArenaLoadPhase.Warmup;
                // Network baselines are taken at start so the first sample's deltas exclude
                // traffic from before the run.
                GetNetworkTotals(out previousNetworkRx, out previousNetworkTx);
                uint startTick = network.ServerTick.SerializedData;
                // Clients receive the serialized start tick and tick rate; the same values go to
                // the start log line.
                BroadcastStart(startTick, tickRate.SimulationTickRate);
                Debug.Log(ArenaLoadServerLogJson.Start(
                    config.Clients.Length,
                    startTick,
                    tickRate.SimulationTickRate));
                // No sample is taken in the update that starts the run.
                return;
            }

            tickRecorder = GetTickRecorder();
            // Once the run has started, an unstarted recorder means no ticks can be read, so a
            // failure line is logged and the system stops without a summary.
            if (!tickRecorder.IsStarted)
            {
                Debug.LogError(
                    "{\"event\":\"arena_load_server_failure\","
                    + "\"reason\":\"tick_recorder_not_started\","
                    + "\"result\":\"fail\"}");
                Enabled = false;
                return;
            }
            // The phase boundaries are recorded in seconds since start, and the recorder count is
            // recorded as the tick index at that point.
            ArenaLoadPhase phase = clock.GetPhase(monotonicSeconds);
            TrackPhaseTransition(
                tickRecorder,
                phase,
                monotonicSeconds - clock.StartedAt);
            if (monotonicSeconds >= nextSampleAt)
            {
                // A sample taken in the same update in which the clock reports Complete is
                // labelled Recovery, because its span lies in the recovery tail.
                ArenaLoadPhase samplePhase = phase == ArenaLoadPhase.Complete
                    ? ArenaLoadPhase.Recovery
                    : phase;
                ArenaLoadServerSample sample = CaptureSample(
                    tickRecorder,
                    monotonicSeconds - clock.StartedAt,
                    samplePhase,
                    activeSessions,
                    monotonicSeconds - lastSampleAt);
                samples.Add(sample);
                Debug.Log(ArenaLoadServerLogJson.Sample(sample));
                lastSampleAt = monotonicSeconds;
                // The schedule advances past now, so missed slots are skipped instead of producing
                // back-to-back samples after a stall. For example, with interval 1, next 10 and
                // now 12.5, next becomes 13.
                do
                {
                    nextSampleAt += config.SampleIntervalSeconds;
                } while (nextSampleAt <= monotonicSeconds);
            }

            // Until the clock completes, the update ends here; afterwards the system disables
            // itself, so the summary is built once.
            if (!clock.TryComplete(monotonicSeconds))
                return;
            var counters = SystemAPI.GetSingleton<ArenaLoadAdmissionCounters>();
            // If the Load phase never ended through a recorded transition, the tick slice runs to
            // the recorder's current count.
            if (loadTickEndIndex < 0)
                loadTickEndIndex = tickRecorder.Count;
            // A start index of -1 (warmup end never seen) becomes 0, and CopyRange also clamps
            // both ends to the recorded count.
            double[] tickDurations = tickRecorder.CopyRange(
                Math.Max(0, loadTickStartIndex),
                loadTickEndIndex);
            ArenaLoadServerSummary summary = ArenaLoadServerSummaryBuilder.Build(
                config,
                samples,
                counters,
                tickDurations,
                Math.Max(0, observedLoadEnd - observedWarmupEnd));
            summary.ActualDurationSeconds = monotonicSeconds - clock.StartedAt;
            summary.ActualWarmupDurationSeconds = Math.Max(0, observedWarmupEnd);
            summary.ActualLoadDurationSeconds = Math.Max(0, observedLoadEnd - observedWarmupEnd);
            summary.ActualRecoveryDurationSeconds = Math.Max(
                0,
                summary.ActualDurationSeconds - observedLoadEnd);
            summary.TickStorageOverflowed = tickRecorder.Overflowed;
            // Storage overflow or invalid tick timing each forces a failed, incomplete summary,
            // and each reason is added only once even if the builder already added it.
            if (tickRecorder.Overflowed)
            {
                summary.SamplesComplete = false;
                if (!summary.FailureReasons.Contains("tick_storage_overflow"))
                    summary.FailureReasons.Add("tick_storage_overflow");
                summary.Passed = false;
            }
            if (tickRecorder.TimingInvalid)
            {
                summary.SamplesComplete = false;
                if (!summary.FailureReasons.Contains("tick_timing_invalid"))
                    summary.FailureReasons.Add("tick_timing_invalid");
                summary.Passed = false;
            }
            Debug.Log(ArenaLoadServerLogJson.Summary(
                summary,
                ArenaLoadTestConfigJson.Serialize(config)));
            // Stopping clears the recorder's recording flag in the shared singleton; its arrays
            // are kept.
            tickRecorder.Stop();
            Enabled = false;
        }

        /// <summary>
        /// Logs the protocol version once both collection versions are
        /// available, retrying every tick until then.
        /// </summary>
        private void LogProtocolVersion()
        {
            if (protocolVersionLogged
                || !SystemAPI.TryGetSingleton(out NetworkProtocolVersion version)
                || version.RpcCollectionVersion == 0
                || version.ComponentCollectionVersion == 0)
                return;
            protocolVersionLogged = true;
            Debug.Log(ArenaLoadServerLogJson.Protocol(version));
        }

        private ArenaLoadServerSample CaptureSample(
            ArenaLoadServerTickRecorderSystem tickRecorder,
            double elapsedSeconds,
            ArenaLoadPhase phase,
            int activeSessions,
            double elapsedSinceSample)
        {
            // Count is read once, so the durations, the backlog maximum and the new cursor all use
            // the same range.
            int tickCount = tickRecorder.Count;
            double[] tickDurations = tickRecorder.CopyRange(tickSampleCursor, tickCount);
            double tickMaximum = Maximum(tickDurations);
            double tickP99 = tickDurations.Length == 0
                ? 0
                : ArenaLoadTestMath.CalculatePercentile(tickDurations, 0.99);
            // The catch-up figure is the largest backlog among this sample's ticks, not the
            // run-wide maximum.
            double catchup = tickRecorder.GetMaximumBacklog(tickSampleCursor, tickCount);
            tickSampleCursor = tickCount;

            // Refresh discards the Process object's cached values so the processor time and
            // working set are current.
            process.Refresh();
            TimeSpan totalProcessor = process.TotalProcessorTime;
            LinuxServerResourceSampler.CgroupSnapshot cgroup = default;
            bool cgroupAvailable = LinuxServerResourceSampler.TryReadCgroupSnapshot(
                File.ReadAllText,
                out cgroup,
                out string cgroupError);
            // A core count is passed only when the cgroup sets a CPU quota; otherwise 0 is passed.
            double configuredCores = cgroupAvailable && cgroup.CpuQuota.IsLimited
                ? cgroup.CpuQuota.Cores
                : 0;
            bool processAvailable = LinuxServerResourceSampler.TryCalculateProcessSample(
                previousProcessorTime,
                totalProcessor,
                elapsedSinceSample,
                configuredCores,
                Environment.ProcessorCount,
                process.WorkingSet64,
                out LinuxServerResourceSampler.ProcessSample processSample,
                out string processError);
            // The baseline moves forward even when the process calculation fails, so the next
            // sample covers only its own span.
            previousProcessorTime = totalProcessor;

            double cgroupCpuPercent = 0;
            ulong throttledCountDelta = 0;
            ulong throttledMicrosecondsDelta = 0;
            // The cgroup CPU figure needs two consecutive successful reads, so the first sample,
            // and any sample after a failed read, reports 0.
            if (cgroupAvailable && hasPreviousCgroup)
            {
                ulong cpuDelta = Subtract(
                    cgroup.CpuStat.UsageUsec,
                    previousCgroup.CpuStat.UsageUsec);
                double cores = cgroup.CpuQuota.IsLimited
                    ? cgroup.CpuQuota.Cores
                    : Math.Max(1, Environment.ProcessorCount);
                // For example, 1,500,000 µs of usage over 1.0 s with a 2-core quota gives 1.5 /
                // 1.0 / 2 × 100 = 75%.
                cgroupCpuPercent = (cpuDelta / 1000000.0) / elapsedSinceSample / cores * 100.0;
                // Throttle deltas are computed only when both snapshots contain the field;
                // otherwise they stay 0.
                if (cgroup.CpuStat.HasThrottledCount
                    && previousCgroup.CpuStat.HasThrottledCount)
                    throttledCountDelta = Subtract(
                        cgroup.CpuStat.ThrottledCount,
                        previousCgroup.CpuStat.ThrottledCount);
                if (cgroup.CpuStat.HasThrottledUsec
                    && previousCgroup.CpuStat.HasThrottledUsec)
                    throttledMicrosecondsDelta = Subtract(
                        cgroup.CpuStat.ThrottledUsec,
                        previousCgroup.CpuStat.ThrottledUsec);
            }
            previousCgroup = cgroup;
            // A failed read clears the flag, so the next successful read only becomes a new
            // baseline.
            hasPreviousCgroup = cgroupAvailable;

            GetNetworkTotals(out ulong rx, out ulong tx);
            GetConnectionConditions(
                out double rtt,
                out double deviation,
                out double ackPercent);
            // TickRate is the number of ticks recorded divided by the actual span, for example 59
            // ticks over 0.98 s ≈ 60.2. A failed cgroup read is reported as parse_failed or
            // unavailable through ClassifyCgroupFailure.
            var sample = new ArenaLoadServerSample
            {
                ElapsedSeconds = elapsedSeconds,
                SampleDurationSeconds = elapsedSinceSample,
                Phase = phase,
                TickRate = elapsedSinceSample > 0 ? tickDurations.Length / elapsedSinceSample : 0,
                TickDurationMilliseconds = tickMaximum,
                TickDurationP99Milliseconds = tickP99,
                ContinuousCatchupSeconds = catchup,
                TickStorageOverflowed = tickRecorder.Overflowed,
                ProcessCpuPercent = processSample.CpuPercentOfQuota,
                CgroupCpuPercent = cgroupCpuPercent,
                ProcessWorkingSetBytes = processSample.WorkingSetBytes,
                ContainerMemoryBytes = cgroupAvailable
                    ? cgroup.Memory.CurrentBytes
                    : 0,
                CgroupTelemetryAvailable = cgroupAvailable,
                ProcessTelemetryAvailable = processAvailable,
                CgroupTelemetryStatus = cgroupAvailable
                    ? "available"
                    : ClassifyCgroupFailure(cgroupError),
                ProcessTelemetryStatus = processAvailable
                    ? "available"
                    : "process_calculation_failed",
                CgroupThrottledCountDelta = throttledCountDelta,
                CgroupThrottledMicrosecondsDelta = throttledMicrosecondsDelta,
                ActiveSessions = activeSessions,
                TransportConnections = connectionsQuery.CalculateEntityCount(),
                Projectiles = projectilesQuery.CalculateEntityCount(),
                Pickups = pickupsQuery.CalculateEntityCount(),
                CombatEvents = CountBuffers<DestructionEvent>(combatStreamsQuery),
                DropRequests = CountBuffers<ResourceDropRequest>(dropStreamsQuery),
                NetworkRxBytesTotal = rx,
                NetworkTxBytesTotal = tx,
                NetworkRxBytesDelta = Subtract(rx, previousNetworkRx),
                NetworkTxBytesDelta = Subtract(tx, previousNetworkTx),
                AverageRttMilliseconds = rtt,
                AverageRttDeviationMilliseconds = deviation,
                AverageSnapshotAckPercent = ackPercent
            };
            // These totals become the baselines for the next sample's network deltas.
            previousNetworkRx = rx;
            previousNetworkTx = tx;
            return sample;
        }

        /// <summary>
        /// Counts non-bot sessions whose presence is anything but DisconnectedGrace; the phase
        /// clock uses this count when it starts.
        /// </summary>
        private int CountPresentSessions()
        {
            using var sessions = sessionsQuery.ToComponentDataArray<PlayerSessionState>(Allocator.Temp);
            int count = 0;
            for (int i = 0; i < sessions.Length; i++)
            {
                if (!IsLoadSessionPresent(sessions[i].Value))
                    continue;
                count++;
            }
            return count;
        }

        internal static bool IsLoadSessionPresent(PlayerSessionPresence presence)
        {
            return presence != PlayerSessionPresence.DisconnectedGrace;
        }

        /// <summary>
        /// Sums buffer lengths over the matching entities, so the figure is the number of elements
        /// pending at sample time.
        /// </summary>
        private int CountBuffers<T>(EntityQuery query) where T : unmanaged, IBufferElementData
        {
            using var entities = query.ToEntityArray(Allocator.Temp);
            int count = 0;
            for (int i = 0; i < entities.Length; i++)
                count += EntityManager.GetBuffer<T>(entities[i], true).Length;
            return count;
        }

        /// <summary>
        /// Sums the receive and transmit totals over the drivers from FirstDriver up to, but not
        /// including, LastDriver; both are 0 when no driver singleton exists.
        /// </summary>
        private void GetNetworkTotals(out ulong receiveBytes, out ulong transmitBytes)
        {
            receiveBytes = 0;
            transmitBytes = 0;
            if (!SystemAPI.HasSingleton<NetworkStreamDriver>())
                return;
            NetworkDriverStore store = SystemAPI.GetSingleton<NetworkStreamDriver>().DriverStore;
            for (int i = store.FirstDriver; i < store.LastDriver; i++)
            {
                Unity.Networking.Transport.Analytics.DriverStatistics statistics = store.GetDriverRO(i).GetStatistics();
                receiveBytes += statistics.RxTotalBytes;
                transmitBytes += statistics.TxTotalBytes;
            }
        }

        /// <summary>
        /// Averages the snapshot-ack components over all connections that have one, and returns
        /// zeros when there are none.
        /// </summary>
        private void GetConnectionConditions(
            out double averageRtt,
            out double averageDeviation,
            out double averageAckPercent)
        {
            using var acknowledgements = snapshotAckQuery.ToComponentDataArray<NetworkSnapshotAck>(Allocator.Temp);
            double rttTotal = 0;
            double deviationTotal = 0;
            double ackTotal = 0;
            for (int i = 0; i < acknowledgements.Length; i++)
            {
                rttTotal += acknowledgements[i].EstimatedRTT;
                deviationTotal += acknowledgements[i].DeviationRTT;
                // AckPercent is multiplied by 100 before it is averaged.
                ackTotal += acknowledgements[i].SnapshotPacketLoss.AckPercent * 100.0;
            }
            averageRtt = acknowledgements.Length == 0 ? 0 : rttTotal / acknowledgements.Length;
            averageDeviation = acknowledgements.Length == 0 ? 0 : deviationTotal / acknowledgements.Length;
            averageAckPercent = acknowledgements.Length == 0 ? 0 : ackTotal / acknowledgements.Length;
        }

        /// <summary>
        /// Creates one RPC request entity per in-game connection, each aimed at that connection.
        /// </summary>
        private void BroadcastStart(uint serverTick, int simulationTickRate)
        {
            using var connections = connectionsQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < connections.Length; i++)
            {
                Entity request = EntityManager.CreateEntity(
                    typeof(ArenaLoadStartRpc),
                    typeof(SendRpcCommandRequest));
                EntityManager.SetComponentData(request, new ArenaLoadStartRpc
                {
                    ServerStartTickSerialized = serverTick,
                    SimulationTickRate = simulationTickRate
                });
                EntityManager.SetComponentData(request, new SendRpcCommandRequest
                {
                    TargetConnection = connections[i]
                });
            }
        }

        /// <summary>
        /// A value of -1 means that boundary has not been seen; the summary code replaces it with 0
        /// or the current count.
        /// </summary>
        private int loadTickStartIndex = -1;
        private int loadTickEndIndex = -1;
        private void TrackPhaseTransition(
            ArenaLoadServerTickRecorderSystem tickRecorder,
            ArenaLoadPhase phase,
            double elapsedSeconds)
        {
            // Only phase changes are handled. A change out of Warmup or out of Load stores the
            // elapsed time and the recorder count at that moment.
            if (phase == previousPhase)
                return;
            if (previousPhase == ArenaLoadPhase.Warmup && phase != ArenaLoadPhase.Warmup)
            {
                observedWarmupEnd = elapsedSeconds;
                loadTickStartIndex = tickRecorder.Count;
            }
            if (previousPhase == ArenaLoadPhase.Load && phase != ArenaLoadPhase.Load)
            {
                observedLoadEnd = elapsedSeconds;
                loadTickEndIndex = tickRecorder.Count;
            }
            previousPhase = phase;
        }

        private ArenaLoadServerTickRecorderSystem GetTickRecorder()
        {
            var recorder = World.GetExistingSystemManaged<ArenaLoadServerTickRecorderSystem>();
            if (recorder == null)
                throw new InvalidOperationException("Arena load tick recorder system is missing from the server world.");
            return recorder;
        }

        /// <summary>
        /// Starts from 0, so an empty list gives 0 and negative values are ignored.
        /// </summary>
        private static double Maximum(IReadOnlyList<double> values)
        {
            double maximum = 0;
            for (int i = 0; i < values.Count; i++)
                maximum = Math.Max(maximum, values[i]);
            return maximum;
        }

        /// <summary>
        /// An error that mentions one of these words is reported as parse_failed; any other error,
        /// or an empty one, is reported as unavailable.
        /// </summary>
        private static string ClassifyCgroupFailure(string error)
        {
            if (string.IsNullOrEmpty(error))
                return "unavailable";
            if (error.IndexOf("must", StringComparison.OrdinalIgnoreCase) < 0
                && error.IndexOf("requires", StringComparison.OrdinalIgnoreCase) < 0
                && error.IndexOf("malformed", StringComparison.OrdinalIgnoreCase) < 0
                && error.IndexOf("contain", StringComparison.OrdinalIgnoreCase) < 0)
                return "unavailable";
            return "parse_failed";
        }

        /// <summary>
        /// A counter that went backwards gives a delta of 0 instead of wrapping around.
        /// </summary>
        private static ulong Subtract(ulong current, ulong previous)
        {
            return current >= previous ? current - previous : 0;
        }

        /// <summary>
        /// Stopwatch ticks converted to seconds give a monotonic clock that does not depend on
        /// frame time.
        /// </summary>
        private static double MonotonicSeconds()
        {
            return (double)DebugStopwatch.GetTimestamp() / DebugStopwatch.Frequency;
        }
    }
}

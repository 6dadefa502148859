/*
 * Turns arena load-test telemetry into one-line JSON log events, finds and parses the load-test
 * config, and reduces a run's per-sample server telemetry into a pass/fail summary.
 * ArenaLoadServerOptions takes the config path from the command line or an environment variable
 * and hands the file text to ArenaLoadTestConfigJson. The JSON writers build config, protocol,
 * start, sample and summary objects through shared field helpers, each of which prepends its own
 * comma. ArenaLoadServerSummaryBuilder.Build walks the samples once in list order, applies the
 * config's gates and bandwidth warnings, and returns an ArenaLoadServerSummary. Passed is true
 * only when no failure reason was recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;

namespace EVTATOR
{
/// <summary>
/// Builds each log event by plain string concatenation rather than a JSON library. Every object
/// opens with an "event" member naming its kind.
/// </summary>
internal static class ArenaLoadServerLogJson
{
    /// <summary>
    /// configJson is inserted verbatim, with no escaping or validation, so the caller must pass
    /// text that is already a complete JSON value or the whole line will not parse.
    /// </summary>
    internal static string Config(string configJson)
    {
        return "{\"event\":\"arena_load_config\",\"config\":" + configJson + "}";
    }

    /// <summary>
    /// NetCodeVersion and GameVersion are written as bare numbers, while the two collection
    /// versions are wrapped in quotes, so consumers read those two as strings.
    /// </summary>
    internal static string Protocol(in NetworkProtocolVersion value)
    {
        return "{\"event\":\"arena_load_protocol\",\"side\":\"server\"," +
            string.Format("\"netcode_version\":{0},", value.NetCodeVersion) +
            string.Format("\"game_version\":{0},", value.GameVersion) +
            string.Format("\"rpc_collection\":\"{0}\",", value.RpcCollectionVersion) +
            string.Format("\"component_collection\":\"{0}\"}}", value.ComponentCollectionVersion);
    }

    /// <summary>
    /// The doubled braces in the first format string are escapes that emit a literal opening brace.
    /// The measurement label is fixed text, and the summary event repeats the same label.
    /// </summary>
    internal static string Start(int expectedSessions, uint serverTickSerialized, int simulationTickRate)
    {
        return string.Format("{{\"event\":\"arena_load_start\",\"expected_sessions\":{0},", expectedSessions) +
            string.Format("\"server_tick_serialized\":{0},", serverTickSerialized) +
            string.Format("\"simulation_tick_rate\":{0},", simulationTickRate) +
            "\"tick_duration_measurement\":\"synchronized_predicted_group_wall_time\"}";
    }

    internal static string Sample(in ArenaLoadServerSample value)
    {
        // The opening literal has no trailing comma because every helper below writes ",\"name\":"
        // before its value. The 768 capacity only limits reallocation; longer output still grows
        // the builder.
        var builder = new StringBuilder(768);
        builder.Append("{\"event\":\"arena_load_sample\"");
        Number(builder, "elapsed_seconds", value.ElapsedSeconds);
        Number(builder, "sample_duration_seconds", value.SampleDurationSeconds);
        // The enum name is lowercased with the invariant culture, so Load is written as "load" on
        // every machine locale.
        Text(builder, "phase", value.Phase.ToString().ToLowerInvariant());
        Number(builder, "tick_rate", value.TickRate);
        Number(builder, "tick_duration_ms", value.TickDurationMilliseconds);
        Number(builder, "tick_duration_p99_ms", value.TickDurationP99Milliseconds);
        Number(builder, "continuous_catchup_seconds", value.ContinuousCatchupSeconds);
        Boolean(builder, "tick_storage_overflowed", value.TickStorageOverflowed);
        Number(builder, "process_cpu_percent", value.ProcessCpuPercent);
        Number(builder, "cgroup_cpu_percent", value.CgroupCpuPercent);
        Integer(builder, "process_working_set_bytes", value.ProcessWorkingSetBytes);
        Unsigned(builder, "container_memory_bytes", value.ContainerMemoryBytes);
        Boolean(builder, "cgroup_available", value.CgroupTelemetryAvailable);
        Boolean(builder, "process_telemetry_available", value.ProcessTelemetryAvailable);
        Text(builder, "cgroup_status", value.CgroupTelemetryStatus);
        Text(builder, "process_telemetry_status", value.ProcessTelemetryStatus);
        Unsigned(builder, "cgroup_throttled_count_delta", value.CgroupThrottledCountDelta);
        Unsigned(builder, "cgroup_throttled_usec_delta", value.CgroupThrottledMicrosecondsDelta);
        Integer(builder, "active_sessions", value.ActiveSessions);
        Integer(builder, "transport_connections", value.TransportConnections);
        Integer(builder, "projectiles", value.Projectiles);
        Integer(builder, "pickups", value.Pickups);
        Integer(builder, "combat_events", value.CombatEvents);
        Integer(builder, "drop_requests", value.DropRequests);
        Unsigned(builder, "network_rx_bytes_total", value.NetworkRxBytesTotal);
        Unsigned(builder, "network_tx_bytes_total", value.NetworkTxBytesTotal);
        Unsigned(builder, "network_rx_bytes_delta", value.NetworkRxBytesDelta);
        Unsigned(builder, "network_tx_bytes_delta", value.NetworkTxBytesDelta);
        Number(builder, "rtt_average_ms", value.AverageRttMilliseconds);
        Number(builder, "rtt_deviation_average_ms", value.AverageRttDeviationMilliseconds);
        Number(builder, "snapshot_ack_average_percent", value.AverageSnapshotAckPercent);
        return builder.Append('}').ToString();
    }

    /// <summary>
    /// Uses the same layout as Sample, then adds the two string arrays and finally the raw config,
    /// so one summary line carries both results and settings.
    /// </summary>
    internal static string Summary(ArenaLoadServerSummary value, string configJson)
    {
        var builder = new StringBuilder(768);
        builder.Append("{\"event\":\"arena_load_summary\"");
        Boolean(builder, "passed", value.Passed);
        Boolean(builder, "samples_complete", value.SamplesComplete);
        Boolean(builder, "entity_recovery_passed", value.EntityRecoveryPassed);
        Integer(builder, "sample_count", value.SampleCount);
        Number(builder, "actual_duration_seconds", value.ActualDurationSeconds);
        Number(builder, "actual_warmup_duration_seconds", value.ActualWarmupDurationSeconds);
        Number(builder, "actual_load_duration_seconds", value.ActualLoadDurationSeconds);
        Number(builder, "actual_recovery_duration_seconds", value.ActualRecoveryDurationSeconds);
        Integer(builder, "accepted_sessions", value.AcceptedSessions);
        Integer(builder, "server_full_rejections", value.ServerFullRejections);
        Integer(builder, "server_full_partial_state_violations", value.ServerFullPartialStateViolations);
        Boolean(builder, "tick_storage_overflowed", value.TickStorageOverflowed);
        Text(builder, "cgroup_status", value.CgroupTelemetryStatus);
        Text(builder, "process_telemetry_status", value.ProcessTelemetryStatus);
        Number(builder, "tick_rate_average", value.TickRateAverage);
        Text(builder, "tick_duration_measurement", "synchronized_predicted_group_wall_time");
        Number(builder, "tick_duration_p99_ms", value.TickDurationP99Milliseconds);
        Number(builder, "tick_duration_max_ms", value.TickDurationMaximumMilliseconds);
        Number(builder, "catchup_max_seconds", value.MaximumContinuousCatchupSeconds);
        Number(builder, "cpu_average_percent", value.CpuAveragePercent);
        Number(builder, "cpu_p95_percent", value.CpuP95Percent);
        Integer(builder, "process_memory_max_bytes", value.MaximumProcessMemoryBytes);
        Unsigned(builder, "container_memory_max_bytes", value.MaximumContainerMemoryBytes);
        Number(builder, "memory_first_post_warmup_10m_average_bytes", value.FirstPostWarmupTenMinuteProcessMemoryAverageBytes);
        Number(builder, "memory_last_post_warmup_10m_average_bytes", value.LastPostWarmupTenMinuteProcessMemoryAverageBytes);
        Number(builder, "memory_growth_percent", value.ProcessMemoryGrowthPercent);
        Number(builder, "container_memory_first_post_warmup_10m_average_bytes", value.FirstPostWarmupTenMinuteContainerMemoryAverageBytes);
        Number(builder, "container_memory_last_post_warmup_10m_average_bytes", value.LastPostWarmupTenMinuteContainerMemoryAverageBytes);
        Number(builder, "container_memory_growth_percent", value.ContainerMemoryGrowthPercent);
        Number(builder, "inbound_average_mbps", value.InboundAverageMegabitsPerSecond);
        Number(builder, "inbound_p95_mbps", value.InboundP95MegabitsPerSecond);
        Number(builder, "outbound_average_mbps", value.OutboundAverageMegabitsPerSecond);
        Number(builder, "outbound_p95_mbps", value.OutboundP95MegabitsPerSecond);
        StringArray(builder, "failure_reasons", value.FailureReasons);
        StringArray(builder, "warnings", value.Warnings);
        // As in Config, the config text is appended unescaped and must already be valid JSON.
        builder.Append(",\"config\":").Append(configJson);
        return builder.Append('}').ToString();
    }

    /// <summary>
    /// The "R" round-trip format keeps full double precision, and the invariant culture always uses
    /// a dot, e.g. 16.5 and never 16,5 under a comma-decimal locale.
    /// </summary>
    private static void Number(StringBuilder text, string name, double value)
    {
        text.Append(",\"").Append(name).Append("\":")
            .Append(value.ToString("R", CultureInfo.InvariantCulture));
    }

    private static void Integer(StringBuilder text, string name, long value)
    {
        text.Append(",\"").Append(name).Append("\":").Append(value);
    }

    private static void Unsigned(StringBuilder text, string name, ulong value)
    {
        text.Append(",\"").Append(name).Append("\":").Append(value);
    }

    private static void Boolean(StringBuilder text, string name, bool value)
    {
        text.Append(",\"").Append(name).Append("\":").Append(value ? "true" : "false");
    }

    /// <summary>
    /// A null value is written as an empty JSON string "" rather than as null.
    /// </summary>
    private static void Text(StringBuilder text, string name, string value)
    {
        text.Append(",\"").Append(name).Append("\":\"");
        AppendEscaped(text, value ?? string.Empty);
        text.Append('"');
    }

    /// <summary>
    /// A comma goes before every element except the first, so an empty list yields [] and two items
    /// yield ["a","b"].
    /// </summary>
    private static void StringArray(StringBuilder text, string name, IReadOnlyList<string> values)
    {
        text.Append(",\"").Append(name).Append("\":[");
        for (var index = 0; index < values.Count; index++)
        {
            if (index > 0) text.Append(',');
            text.Append('"');
            AppendEscaped(text, values[index]);
            text.Append('"');
        }
        text.Append(']');
    }

    /// <summary>
    /// Only a double quote or a backslash gets a preceding backslash; every other character is
    /// copied as is. For example, a"b is written as a\"b.
    /// </summary>
    private static void AppendEscaped(StringBuilder text, string value)
    {
        for (var index = 0; index < value.Length; index++)
        {
            var character = value[index];
            if (character == '"' || character == '\\') text.Append('\\');
            text.Append(character);
        }
    }
}

/// <summary>
/// Resolves where the arena load config comes from and parses it. A command-line flag takes
/// precedence over the environment variable.
/// </summary>
public static class ArenaLoadServerOptions
{
    public const string ConfigArgument = "-arenaLoadConfig";
    public const string ConfigEnvironmentVariable = "EVTATOR_ARENA_LOAD_CONFIG";

    /// <summary>
    /// Passes no environment reader, so with this overload only the command-line flag can supply a
    /// config.
    /// </summary>
    public static bool TryLoad(
        string[] arguments,
        Func<string, string> readAllText,
        out ArenaLoadTestConfig config,
        out bool enabled,
        out string error)
    {
        return TryLoad(arguments, null, readAllText, out config, out enabled, out error);
    }

    /// <summary>
    /// The return value reports success, not whether the test is on. True with enabled false and
    /// config null means no config was requested; false means error holds a message.
    /// </summary>
    public static bool TryLoad(
        string[] arguments,
        Func<string, string> readEnvironment,
        Func<string, string> readAllText,
        out ArenaLoadTestConfig config,
        out bool enabled,
        out string error)
    {
        config = null; enabled = false; error = null;
        if (arguments == null) arguments = Array.Empty<string>();
        var argumentIndex = -1;
        // Scans every argument instead of stopping at the first match, so a repeated flag is
        // rejected before any path is read.
        for (var index = 0; index < arguments.Length; index++)
        {
            if (!string.Equals(
                    arguments[index],
                    ConfigArgument,
                    StringComparison.Ordinal))
            {
                continue;
            }
            if (argumentIndex >= 0)
                return Fail("-arenaLoadConfig must be specified once", out error);
            argumentIndex = index;
        }

        // The environment variable is read only when the flag is absent. A flag given as the last
        // argument yields a null path here.
        var path = argumentIndex >= 0
            ? argumentIndex + 1 < arguments.Length
                ? arguments[argumentIndex + 1]
                : null
            : readEnvironment == null
                ? null
                : readEnvironment(ConfigEnvironmentVariable);
        // A missing path is an error only when the flag was present. Without the flag, no config
        // simply means the test is disabled, and the method returns true with default outputs.
        if (string.IsNullOrWhiteSpace(path))
        {
            if (argumentIndex < 0) return true;
            return Fail("-arenaLoadConfig requires a path", out error);
        }
        // Two flags on the command line have already failed in the loop, so this mainly catches an
        // environment value that is the flag text itself.
        if (string.Equals(path, ConfigArgument, StringComparison.Ordinal))
            return Fail("-arenaLoadConfig requires a path", out error);
        if (readAllText == null) return Fail("arena load config reader is unavailable", out error);
        string text;
        // Only I/O, access and argument exceptions become a failure message; any other exception
        // from the reader propagates to the caller.
        try { text = readAllText(path); }
        catch (Exception exception) when (
            exception is IOException || exception is UnauthorizedAccessException ||
            exception is ArgumentException)
        {
            return Fail("arena load config cannot be read: " + exception.Message, out error);
        }
        // The parser sets config and error itself, and its false result is passed straight
        // through.
        if (!ArenaLoadTestConfigJson.TryParse(text, out config, out error)) return false;
        // A file that parses can still leave the test off when its Enabled value is false.
        enabled = config.Enabled;
        return true;
    }

    private static bool Fail(string message, out string error)
    {
        error = message;
        return false;
    }
}

/// <summary>
/// Reduces ordered samples and admission counters to a summary; every failed gate adds a reason
/// string, and those strings alone decide Passed.
/// </summary>
public static class ArenaLoadServerSummaryBuilder
{
    /// <summary>
    /// Converts bytes to decimal megabits: 8 bits per byte over 10^6, so 1,250,000 bytes in one
    /// second gives 10 Mbps.
    /// </summary>
    private const double BytesToMegabits = 8d / 1_000_000d;

    public static ArenaLoadServerSummary Build(
        ArenaLoadTestConfig config,
        IReadOnlyList<ArenaLoadServerSample> samples,
        ArenaLoadAdmissionCounters admissions,
        IReadOnlyList<double> actualTickDurationsMilliseconds = null,
        double actualLoadDurationSeconds = 0)
    {
        if (config == null) throw new ArgumentNullException("config");
        if (samples == null) throw new ArgumentNullException("samples");
        // Both statuses start as "available" and are overwritten only when a sample reports that
        // telemetry source as unavailable.
        var summary = new ArenaLoadServerSummary
        {
            SampleCount = samples.Count,
            CgroupTelemetryStatus = "available",
            ProcessTelemetryStatus = "available"
        };
        var ticks = new List<double>(samples.Count);
        // With external durations, the per-sample tick durations are ignored and the given list is
        // copied. Without them, the list is filled from Load samples in the loop.
        var actualTicks = actualTickDurationsMilliseconds == null
            ? new List<double>(samples.Count)
            : new List<double>(actualTickDurationsMilliseconds);
        var cpu = new List<double>(samples.Count);
        var rx = new List<double>(samples.Count);
        var tx = new List<double>(samples.Count);
        var rtt = new List<double>(samples.Count);
        var deviation = new List<double>(samples.Count);
        var ack = new List<double>(samples.Count);
        var firstWindowMemory = new List<double>();
        var lastWindowMemory = new List<double>();
        var firstWindowContainerMemory = new List<double>();
        var lastWindowContainerMemory = new List<double>();
        var hasWarmupBaseline = false;
        var hasLoadPeak = false;
        var hasRecoveryBaseline = false;
        // These four flags are ANDed over every sample and start true only when samples exist, so
        // an empty list can never count as complete.
        var hasCgroupTelemetry = samples.Count > 0;
        var hasProcessTelemetry = samples.Count > 0;
        var hasCompleteTickHistory = samples.Count > 0;
        var hasExpectedEntityTelemetry = samples.Count > 0;
        ulong reportedThrottling = 0;
        var maximumWarmupProjectiles = 0;
        var maximumWarmupPickups = 0;
        var maximumWarmupCombatEvents = 0;
        var maximumWarmupDropRequests = 0;
        var maximumLoadProjectiles = 0;
        var maximumLoadPickups = 0;
        var maximumLoadCombatEvents = 0;
        var maximumLoadDropRequests = 0;
        // Stays true only while each Recovery sample is at or below the larger of its warmup and
        // load maxima in all four entity counts.
        var temporaryEntitiesReturnedToBaseline = true;
        var recoveryEntityTotals = new List<double>();
        // Ends up holding the last Recovery sample in list order, or the default struct when there
        // is none.
        var recoverySample = default(ArenaLoadServerSample);
        var weightedTickSeconds = 0.0d;
        var weightedTickDuration = 0.0d;
        // Planned run length, e.g. 120 s warmup + 1800 s load + 300 s recovery = 2220 s.
        var planLoadSeconds = config.WarmupSeconds +
            config.LoadSeconds + config.RecoverySeconds;
        // The last memory window covers the final 600 planned seconds, e.g. it starts at 2220 -
        // 600 = 1620. A short plan clamps the start to the warmup end, so both windows then begin
        // together.
        var lastWindowStart = Math.Max(
            config.WarmupSeconds,
            planLoadSeconds - 600);
        for (var index = 0; index < samples.Count; index++)
        {
            var sample = samples[index];
            // A sample without a positive duration falls back to the configured interval, which
            // also weights the tick average and divides the byte deltas below.
            var sampleDurationSeconds = sample.SampleDurationSeconds > 0
                ? sample.SampleDurationSeconds
                : config.SampleIntervalSeconds;
            // Tick, CPU, catch-up and throttling figures come only from Load samples, so warmup
            // and recovery never influence those gates.
            if (sample.Phase == ArenaLoadPhase.Load)
            {
                ticks.Add(sample.TickRate);
                // Duration-weighted sum: 60 Hz for 5 s and 30 Hz for 1 s give (300 + 30) / 6 = 55
                // Hz later.
                weightedTickDuration += sample.TickRate * sampleDurationSeconds;
                weightedTickSeconds += sampleDurationSeconds;
                if (actualTickDurationsMilliseconds == null)
                    actualTicks.Add(sample.TickDurationMilliseconds);
                // The CPU source is chosen per sample, cgroup when available and process
                // otherwise, so one run can mix both sources in the list.
                cpu.Add(sample.CgroupTelemetryAvailable
                    ? sample.CgroupCpuPercent
                    : sample.ProcessCpuPercent);
                summary.TickDurationMaximumMilliseconds = Math.Max(
                    summary.TickDurationMaximumMilliseconds,
                    sample.TickDurationMilliseconds);
                summary.MaximumContinuousCatchupSeconds = Math.Max(
                    summary.MaximumContinuousCatchupSeconds,
                    sample.ContinuousCatchupSeconds);
                // Throttle counts and microseconds are added into one number, which is only ever
                // compared with zero.
                reportedThrottling += sample.CgroupThrottledCountDelta +
                    sample.CgroupThrottledMicrosecondsDelta;
            }
            // Network rates include every phase, unlike the tick and CPU figures.
            rx.Add(sample.NetworkRxBytesDelta * BytesToMegabits / sampleDurationSeconds);
            tx.Add(sample.NetworkTxBytesDelta * BytesToMegabits / sampleDurationSeconds);
            // An RTT of zero or below is treated as no measurement. The three lists are filled
            // together, so they stay the same length.
            if (sample.AverageRttMilliseconds > 0)
            {
                rtt.Add(sample.AverageRttMilliseconds);
                deviation.Add(sample.AverageRttDeviationMilliseconds);
                ack.Add(sample.AverageSnapshotAckPercent);
            }
            summary.MaximumProcessMemoryBytes = Math.Max(
                summary.MaximumProcessMemoryBytes,
                sample.ProcessWorkingSetBytes);
            summary.MaximumContainerMemoryBytes = Math.Max(
                summary.MaximumContainerMemoryBytes,
                sample.ContainerMemoryBytes);
            hasCgroupTelemetry &= sample.CgroupTelemetryAvailable;
            hasProcessTelemetry &= sample.ProcessTelemetryAvailable;
            hasCompleteTickHistory &= !sample.TickStorageOverflowed;
            // When several samples lack telemetry, the status of the last such sample is the one
            // reported.
            if (!sample.CgroupTelemetryAvailable)
                summary.CgroupTelemetryStatus = sample.CgroupTelemetryStatus;
            if (!sample.ProcessTelemetryAvailable)
                summary.ProcessTelemetryStatus = sample.ProcessTelemetryStatus;
            // Every sample must show exactly one session per configured client and N to N+1
            // transport connections; with 8 clients, 8 or 9 connections pass.
            hasExpectedEntityTelemetry &=
                sample.ActiveSessions == config.Clients.Length &&
                sample.TransportConnections >= config.Clients.Length &&
                sample.TransportConnections <= config.Clients.Length + 1;
            if (sample.Phase == ArenaLoadPhase.Warmup)
            {
                hasWarmupBaseline = true;
                maximumWarmupProjectiles = Math.Max(
                    maximumWarmupProjectiles,
                    sample.Projectiles);
                maximumWarmupPickups = Math.Max(maximumWarmupPickups, sample.Pickups);
                maximumWarmupCombatEvents = Math.Max(
                    maximumWarmupCombatEvents,
                    sample.CombatEvents);
                maximumWarmupDropRequests = Math.Max(
                    maximumWarmupDropRequests,
                    sample.DropRequests);
            }
            else if (sample.Phase == ArenaLoadPhase.Load)
            {
                hasLoadPeak = true;
                maximumLoadProjectiles = Math.Max(
                    maximumLoadProjectiles,
                    sample.Projectiles);
                maximumLoadPickups = Math.Max(maximumLoadPickups, sample.Pickups);
                maximumLoadCombatEvents = Math.Max(
                    maximumLoadCombatEvents,
                    sample.CombatEvents);
                maximumLoadDropRequests = Math.Max(
                    maximumLoadDropRequests,
                    sample.DropRequests);
            }
            else if (sample.Phase == ArenaLoadPhase.Recovery)
            {
                // Each Recovery sample is checked against the maxima recorded so far, so only
                // Warmup and Load samples that come earlier in the list set the bound.
                hasRecoveryBaseline = true;
                recoverySample = sample;
                temporaryEntitiesReturnedToBaseline &=
                    sample.Projectiles <= Math.Max(
                        maximumWarmupProjectiles,
                        maximumLoadProjectiles) &&
                    sample.Pickups <= Math.Max(
                        maximumWarmupPickups,
                        maximumLoadPickups) &&
                    sample.CombatEvents <= Math.Max(
                        maximumWarmupCombatEvents,
                        maximumLoadCombatEvents) &&
                    sample.DropRequests <= Math.Max(
                        maximumWarmupDropRequests,
                        maximumLoadDropRequests);
                // Per-sample entity totals feed the upward-trend check after the loop.
                recoveryEntityTotals.Add(
                    sample.Projectiles +
                    sample.Pickups +
                    sample.CombatEvents +
                    sample.DropRequests);
            }
            // First memory window is the 600 s after warmup ends, by elapsed time, e.g. [120, 720)
            // for a 120 s warmup.
            if (sample.ElapsedSeconds >= config.WarmupSeconds &&
                sample.ElapsedSeconds < config.WarmupSeconds + 600)
            {
                firstWindowMemory.Add(sample.ProcessWorkingSetBytes);
                firstWindowContainerMemory.Add(sample.ContainerMemoryBytes);
            }
            // This window can overlap the first one and also takes in samples past the planned
            // end.
            if (sample.ElapsedSeconds >= lastWindowStart)
            {
                lastWindowMemory.Add(sample.ProcessWorkingSetBytes);
                lastWindowContainerMemory.Add(sample.ContainerMemoryBytes);
            }
        }
        // Expected count rounds down, e.g. 2220 s / 5 s = 444. Extra samples are accepted because
        // the test below uses >=.
        var expectedSampleCount = (int)Math.Floor(
            planLoadSeconds / config.SampleIntervalSeconds);
        // Every condition must hold, and a failure adds the single reason "incomplete_samples"
        // without saying which condition failed.
        summary.SamplesComplete = samples.Count >= expectedSampleCount &&
            hasWarmupBaseline &&
            hasLoadPeak &&
            hasRecoveryBaseline &&
            hasCgroupTelemetry &&
            hasProcessTelemetry &&
            hasCompleteTickHistory &&
            hasExpectedEntityTelemetry &&
            firstWindowMemory.Count > 0 &&
            lastWindowMemory.Count > 0;
        if (!summary.SamplesComplete) summary.FailureReasons.Add("incomplete_samples");
        // Requires at least one Load sample. Otherwise the tick, CPU and bandwidth figures stay
        // zero, and incomplete_samples is already recorded because hasLoadPeak is false.
        if (ticks.Count > 0 && actualTicks.Count > 0 && cpu.Count > 0)
        {
            // Picks the most direct rate available: the real tick count over the real load time
            // (36,000 ticks / 600 s = 60 Hz), else the duration-weighted mean, else the plain mean
            // when the weights sum to zero.
            summary.TickRateAverage = actualTickDurationsMilliseconds != null &&
                actualLoadDurationSeconds > 0
                ? actualTickDurationsMilliseconds.Count / actualLoadDurationSeconds
                : weightedTickSeconds > 0
                    ? weightedTickDuration / weightedTickSeconds
                    : Average(ticks);
            summary.TickDurationP99Milliseconds = ArenaLoadTestMath.CalculatePercentile(actualTicks, 0.99);
            // External durations also replace the per-sample maximum found in the loop.
            if (actualTickDurationsMilliseconds != null)
                summary.TickDurationMaximumMilliseconds = Maximum(actualTicks);
            summary.CpuAveragePercent = Average(cpu);
            summary.CpuP95Percent = ArenaLoadTestMath.CalculatePercentile(cpu, 0.95);
            summary.InboundAverageMegabitsPerSecond = Average(rx);
            summary.InboundP95MegabitsPerSecond = ArenaLoadTestMath.CalculatePercentile(rx, 0.95);
            summary.OutboundAverageMegabitsPerSecond = Average(tx);
            summary.OutboundP95MegabitsPerSecond = ArenaLoadTestMath.CalculatePercentile(tx, 0.95);
        }
        // Both windows must be non-empty; otherwise all growth figures stay zero and so pass their
        // gates.
        if (firstWindowMemory.Count > 0 && lastWindowMemory.Count > 0)
        {
            summary.FirstPostWarmupTenMinuteProcessMemoryAverageBytes = Average(firstWindowMemory);
            summary.LastPostWarmupTenMinuteProcessMemoryAverageBytes = Average(lastWindowMemory);
            var firstAverage = summary.FirstPostWarmupTenMinuteProcessMemoryAverageBytes;
            // Growth relative to the first window, e.g. 500 MB rising to 550 MB gives (550 - 500)
            // / 500 * 100 = 10 percent. A zero baseline yields 0.
            summary.ProcessMemoryGrowthPercent = firstAverage <= 0
                ? 0
                : (summary.LastPostWarmupTenMinuteProcessMemoryAverageBytes - firstAverage) / firstAverage * 100;
            summary.FirstPostWarmupTenMinuteContainerMemoryAverageBytes =
                Average(firstWindowContainerMemory);
            summary.LastPostWarmupTenMinuteContainerMemoryAverageBytes =
                Average(lastWindowContainerMemory);
            var firstContainerAverage =
                summary.FirstPostWarmupTenMinuteContainerMemoryAverageBytes;
            summary.ContainerMemoryGrowthPercent = firstContainerAverage <= 0
                ? 0
                : (summary.LastPostWarmupTenMinuteContainerMemoryAverageBytes -
                    firstContainerAverage) / firstContainerAverage * 100;
        }
        // Beyond the per-sample bound, the last Recovery sample must fall back to the warmup
        // maxima alone, and the recovery totals must not rise.
        summary.EntityRecoveryPassed = hasRecoveryBaseline && temporaryEntitiesReturnedToBaseline &&
            recoverySample.Projectiles <= maximumWarmupProjectiles &&
            recoverySample.Pickups <= maximumWarmupPickups &&
            recoverySample.CombatEvents <= maximumWarmupCombatEvents &&
            recoverySample.DropRequests <= maximumWarmupDropRequests &&
            HasNoUpwardRecoveryTrend(recoveryEntityTotals);
        if (!summary.EntityRecoveryPassed)
            summary.FailureReasons.Add("temporary_entities_not_recovered");
        // With a real tick count, the tick count gate allows for the worst catch-up backlog;
        // otherwise it compares the averaged rate with the minimum.
        AddGate(summary, actualTickDurationsMilliseconds != null &&
            actualLoadDurationSeconds > 0
                ? HasExpectedTickCount(
                    actualTickDurationsMilliseconds.Count,
                    actualLoadDurationSeconds,
                    config.Gates.MinimumTickRate,
                    summary.MaximumContinuousCatchupSeconds)
                : summary.TickRateAverage >= config.Gates.MinimumTickRate,
            "tick_rate");
        AddGate(summary, summary.TickDurationP99Milliseconds <=
            config.Gates.MaximumP99TickDurationMilliseconds, "tick_duration_p99");
        AddGate(summary, summary.MaximumContinuousCatchupSeconds <=
            config.Gates.MaximumContinuousCatchupSeconds, "continuous_catchup");
        AddGate(summary, summary.CpuAveragePercent <= config.Gates.MaximumCpuAveragePercent, "cpu_average");
        AddGate(summary, summary.CpuP95Percent <= config.Gates.MaximumCpuP95Percent, "cpu_p95");
        // Any nonzero throttling fails unless the config allows throttling.
        AddGate(summary, config.Gates.AllowCpuThrottling || reportedThrottling == 0, "cpu_throttling");
        // The memory limits are binary gigabytes, so a limit of 2 means 2,147,483,648 bytes.
        AddGate(summary, summary.MaximumProcessMemoryBytes <=
            Gigabytes(config.Gates.MaximumProcessMemoryGigabytes), "process_memory");
        AddGate(summary, summary.MaximumContainerMemoryBytes <=
            Gigabytes(config.Gates.MaximumContainerMemoryGigabytes), "container_memory");
        AddGate(summary, summary.ProcessMemoryGrowthPercent <=
            config.Gates.MaximumMemoryGrowthPercent, "memory_growth");
        AddGate(summary, summary.ContainerMemoryGrowthPercent <=
            config.Gates.MaximumMemoryGrowthPercent, "container_memory_growth");
        AddGate(summary, admissions.AcceptedSessions == config.Clients.Length, "accepted_sessions");
        // This gate fails when no server-full rejection occurred, so passing needs at least one
        // client to have been turned away.
        AddGate(summary, admissions.ServerFullRejections > 0, "server_full_not_observed");
        AddGate(summary, admissions.ServerFullPartialStateViolations == 0, "server_full_partial_state");
        summary.AcceptedSessions = admissions.AcceptedSessions;
        summary.ServerFullRejections = admissions.ServerFullRejections;
        summary.ServerFullPartialStateViolations = admissions.ServerFullPartialStateViolations;
        // Reports an overflow when any sample had one.
        summary.TickStorageOverflowed = !hasCompleteTickHistory;
        // The condition passed is "within limits". Warnings never affect Passed, and each side
        // needs both its average and its P95 at or under the limits.
        AddWarning(summary, summary.OutboundAverageMegabitsPerSecond <=
            config.BandwidthWarnings.MaximumOutboundAverageMegabitsPerSecond &&
            summary.OutboundP95MegabitsPerSecond <=
            config.BandwidthWarnings.MaximumOutboundP95MegabitsPerSecond,
            "outbound_bandwidth");
        AddWarning(summary, summary.InboundAverageMegabitsPerSecond <=
            config.BandwidthWarnings.MaximumInboundAverageMegabitsPerSecond &&
            summary.InboundP95MegabitsPerSecond <=
            config.BandwidthWarnings.MaximumInboundP95MegabitsPerSecond,
            "inbound_bandwidth");
        // RTT averages cover only samples that had an RTT measurement; with none they stay zero.
        if (rtt.Count > 0)
        {
            summary.AverageRttMilliseconds = Average(rtt);
            summary.AverageRttDeviationMilliseconds = Average(deviation);
            summary.AverageSnapshotAckPercent = Average(ack);
        }
        // Must run after every gate, since any reason added later would not be reflected.
        summary.Passed = summary.FailureReasons.Count == 0;
        return summary;
    }

    /// <summary>
    /// Returns 0 for an empty list instead of dividing by zero.
    /// </summary>
    private static double Average(IReadOnlyList<double> values)
    {
        var sum = 0.0;
        for (var index = 0; index < values.Count; index++) sum += values[index];
        return values.Count == 0 ? 0 : sum / values.Count;
    }

    /// <summary>
    /// Starts at zero, so an empty list or only negative values gives 0.
    /// </summary>
    private static double Maximum(IReadOnlyList<double> values)
    {
        var maximum = 0.0;
        for (var index = 0; index < values.Count; index++)
            maximum = Math.Max(maximum, values[index]);
        return maximum;
    }

    /// <summary>
    /// Compares the mean of the first half with the mean of the second half; an odd extra element
    /// goes into the second half. For example, [10, 8, 6, 7, 5] gives 9 against 6, which is true.
    /// Fewer than two totals count as failure.
    /// </summary>
    internal static bool HasNoUpwardRecoveryTrend(IReadOnlyList<double> totals)
    {
        if (totals == null || totals.Count < 2) return false;
        var middle = totals.Count / 2;
        var first = AverageRange(totals, 0, middle);
        var second = AverageRange(totals, middle, totals.Count);
        return second <= first;
    }

    /// <summary>
    /// Minimum ticks are the rate times the elapsed time less the worst backlog, rounded up, minus
    /// one tick of tolerance. For example, 600 s at 60 Hz with a 0.5 s backlog needs ceil(599.5 *
    /// 60) - 1 = 35,969. Any negative input, or a zero time or rate, fails.
    /// </summary>
    internal static bool HasExpectedTickCount(
        int observedTicks,
        double elapsedSeconds,
        double minimumTickRate,
        double measuredMaximumBacklogSeconds = 0)
    {
        if (observedTicks < 0 || elapsedSeconds <= 0 || minimumTickRate <= 0 ||
            measuredMaximumBacklogSeconds < 0)
        {
            return false;
        }
        var expected = (int)Math.Ceiling(
            (elapsedSeconds - measuredMaximumBacklogSeconds) * minimumTickRate);
        // When the backlog reaches the elapsed time, expected drops to zero or below, the floor
        // makes the minimum 0, and any count passes.
        var minimum = Math.Max(0, expected - 1);
        return observedTicks >= minimum;
    }

    /// <summary>
    /// Start and end give a half-open range; the only caller passes non-empty ranges, so the
    /// divisor is positive.
    /// </summary>
    private static double AverageRange(IReadOnlyList<double> values, int start, int end)
    {
        var sum = 0.0;
        for (var index = start; index < end; index++) sum += values[index];
        return sum / (end - start);
    }

    private static double Gigabytes(double value) => value * 1024 * 1024 * 1024;

    /// <summary>
    /// A reason is added once even if several checks share it.
    /// </summary>
    private static void AddGate(ArenaLoadServerSummary summary, bool passed, string reason)
    {
        if (!passed && !summary.FailureReasons.Contains(reason)) summary.FailureReasons.Add(reason);
    }

    /// <summary>
    /// Warnings are not deduplicated; each warning name is used by only one call in Build.
    /// </summary>
    private static void AddWarning(ArenaLoadServerSummary summary, bool passed, string warning)
    {
        if (!passed) summary.Warnings.Add(warning);
    }
}

/// <summary>
/// Setters are internal, so outside code only reads the result. Every value is zero or false until
/// Build assigns it.
/// </summary>
public sealed class ArenaLoadServerSummary
{
    public bool Passed { get; internal set; }
    public bool SamplesComplete { get; internal set; }
    public bool EntityRecoveryPassed { get; internal set; }
    public int SampleCount { get; internal set; }
    public double TickRateAverage { get; internal set; }
    public double TickDurationP99Milliseconds { get; internal set; }
    public double TickDurationMaximumMilliseconds { get; internal set; }
    public double MaximumContinuousCatchupSeconds { get; internal set; }
    public double CpuAveragePercent { get; internal set; }
    public double CpuP95Percent { get; internal set; }
    public long MaximumProcessMemoryBytes { get; internal set; }
    public ulong MaximumContainerMemoryBytes { get; internal set; }
    public double FirstPostWarmupTenMinuteProcessMemoryAverageBytes { get; internal set; }
    public double LastPostWarmupTenMinuteProcessMemoryAverageBytes { get; internal set; }
    public double ProcessMemoryGrowthPercent { get; internal set; }
    public double FirstPostWarmupTenMinuteContainerMemoryAverageBytes { get; internal set; }
    public double LastPostWarmupTenMinuteContainerMemoryAverageBytes { get; internal set; }
    public double ContainerMemoryGrowthPercent { get; internal set; }
    public double InboundAverageMegabitsPerSecond { get; internal set; }
    public double InboundP95MegabitsPerSecond { get; internal set; }
    public double OutboundAverageMegabitsPerSecond { get; internal set; }
    public double OutboundP95MegabitsPerSecond { get; internal set; }
    public double AverageRttMilliseconds { get; internal set; }
    public double AverageRttDeviationMilliseconds { get; internal set; }
    public double AverageSnapshotAckPercent { get; internal set; }
    /// <summary>
    /// Build does not assign the four Actual duration properties; the summary JSON writes whatever
    /// values they hold.
    /// </summary>
    public double ActualDurationSeconds { get; internal set; }
    public double ActualWarmupDurationSeconds { get; internal set; }
    public double ActualLoadDurationSeconds { get; internal set; }
    public double ActualRecoveryDurationSeconds { get; internal set; }
    public int AcceptedSessions { get; internal set; }
    public int ServerFullRejections { get; internal set; }
    public int ServerFullPartialStateViolations { get; internal set; }
    public bool TickStorageOverflowed { get; internal set; }
    public string CgroupTelemetryStatus { get; internal set; }
    public string ProcessTelemetryStatus { get; internal set; }
    /// <summary>
    /// Reasons appear in the order the checks run in Build, and the summary JSON keeps that order.
    /// </summary>
    public List<string> FailureReasons { get; } = new List<string>();
    public List<string> Warnings { get; } = new List<string>();
}
}

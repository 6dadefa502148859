/*
 * Builds the server operations settings from an environment-variable reader supplied by the
 * caller, so tests can pass a dictionary lookup instead of the real environment. TryLoad reads the
 * two status paths first and validates them together. It then parses five numeric thresholds in a
 * fixed order and stops at the first bad value. On success it returns an immutable options object;
 * otherwise it returns one of three error codes. The constructor is private, so TryLoad is the
 * only way to get an instance.
 */
using System;
using System.Globalization;
namespace EVTATOR
{
    public sealed class ServerOperationsRuntimeOptions
    {
        public const string StatusPathEnvironmentVariable = "EVTATOR_STATUS_PATH";
        public const string PublicStatusPathEnvironmentVariable = "EVTATOR_PUBLIC_STATUS_PATH";
        public const string HeartbeatSecondsEnvironmentVariable = "EVTATOR_STATUS_HEARTBEAT_SECONDS";
        public const string TickP99MillisecondsEnvironmentVariable = "EVTATOR_MAX_TICK_P99_MS";
        public const string BacklogSecondsEnvironmentVariable = "EVTATOR_MAX_BACKLOG_SECONDS";
        public const string DegradationWindowSecondsEnvironmentVariable = "EVTATOR_DEGRADATION_WINDOW_SECONDS";
        public const string RecoveryWindowSecondsEnvironmentVariable = "EVTATOR_RECOVERY_WINDOW_SECONDS";
        public const string DefaultStatusPath = "/run/evtator/status.json";
        public const string DefaultPublicStatusPath = "/run/evtator-public/status.json";
        ServerOperationsRuntimeOptions(
            string statusPath,
            string publicStatusPath,
            double heartbeatSeconds,
            double maximumTickP99Milliseconds,
            double maximumBacklogSeconds,
            double degradationWindowSeconds,
            double recoveryWindowSeconds)
        {
            StatusPath = statusPath;
            PublicStatusPath = publicStatusPath;
            HeartbeatSeconds = heartbeatSeconds;
            MaximumTickP99Milliseconds = maximumTickP99Milliseconds;
            MaximumBacklogSeconds = maximumBacklogSeconds;
            DegradationWindowSeconds = degradationWindowSeconds;
            RecoveryWindowSeconds = recoveryWindowSeconds;
        }
        public string StatusPath { get; }
        public string PublicStatusPath { get; }
        public double HeartbeatSeconds { get; }
        public double MaximumTickP99Milliseconds { get; }
        public double MaximumBacklogSeconds { get; }
        public double DegradationWindowSeconds { get; }
        public double RecoveryWindowSeconds { get; }
        public static bool TryLoad(
            Func<string, string> getEnvironmentVariable,
            out ServerOperationsRuntimeOptions options,
            out string error)
        {
            // Cleared up front so every false return leaves options null.
            options = null;
            if (getEnvironmentVariable == null)
            {
                error = "environment_reader_missing";
                return false;
            }
            // A blank or whitespace-only variable counts as unset, so "  " yields the default
            // path.
            var statusPath = ReadOrDefault(getEnvironmentVariable, StatusPathEnvironmentVariable, DefaultStatusPath);
            var publicStatusPath = ReadOrDefault(
                getEnvironmentVariable, PublicStatusPathEnvironmentVariable, DefaultPublicStatusPath);
            // Each path must be non-blank, at most 4096 characters, free of NUL and fully
            // qualified, and the two must differ. The comparison is ordinal and case-sensitive, so
            // "/run/a.json" and "/RUN/a.json" pass as distinct. Every failure shares one error
            // code, which does not say which path was rejected.
            if (string.IsNullOrWhiteSpace(statusPath) || statusPath.Length > 4096 ||
                statusPath.IndexOf('\0') >= 0 || !IsFullyQualifiedPath(statusPath) ||
                string.IsNullOrWhiteSpace(publicStatusPath) || publicStatusPath.Length > 4096 ||
                publicStatusPath.IndexOf('\0') >= 0 || !IsFullyQualifiedPath(publicStatusPath) ||
                string.Equals(statusPath, publicStatusPath, StringComparison.Ordinal))
            {
                error = "status_path_invalid";
                return false;
            }
            // Arguments are default, minimum and maximum, and both bounds are inclusive. The ||
            // chain short-circuits, so a bad heartbeat value means the later variables are never
            // read. For example, EVTATOR_STATUS_HEARTBEAT_SECONDS="0.05" fails because it is below
            // 0.1, while leaving it unset gives 1.0.
            if (!TryReadDouble(getEnvironmentVariable, HeartbeatSecondsEnvironmentVariable, 1.0, 0.1, 60.0,
                    out var heartbeat)
                || !TryReadDouble(getEnvironmentVariable, TickP99MillisecondsEnvironmentVariable, 20.0, 0.1,
                    1000.0, out var tick)
                || !TryReadDouble(getEnvironmentVariable, BacklogSecondsEnvironmentVariable, 1.0, 0.01, 60.0,
                    out var backlog)
                || !TryReadDouble(getEnvironmentVariable, DegradationWindowSecondsEnvironmentVariable, 30.0,
                    1.0, 120.0, out var degradation)
                || !TryReadDouble(getEnvironmentVariable, RecoveryWindowSecondsEnvironmentVariable, 60.0,
                    1.0, 600.0, out var recovery))
            {
                error = "operations_numeric_option_invalid";
                return false;
            }
            options = new ServerOperationsRuntimeOptions(
                statusPath, publicStatusPath, heartbeat, tick, backlog, degradation, recovery);
            // Null error signals success to callers.
            error = null;
            return true;
        }
        static string ReadOrDefault(
            Func<string, string> getEnvironmentVariable, string key, string defaultValue)
        {
            // The reader may return null for an unset variable; IsNullOrWhiteSpace treats null as
            // blank.
            var value = getEnvironmentVariable(key);
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }
        static bool TryReadDouble(
            Func<string, string> getEnvironmentVariable,
            string key,
            double defaultValue,
            double minimum,
            double maximum,
            out double value)
        {
            var text = getEnvironmentVariable(key);
            // The default is returned without a range check. Each default shown lies inside its
            // own range, for example 30.0 within 1.0 to 120.0.
            if (string.IsNullOrWhiteSpace(text))
            {
                value = defaultValue;
                return true;
            }
            // Invariant culture means '.' is the decimal separator, so "1,5" fails to parse.
            // NumberStyles.Float allows a sign, surrounding whitespace and an exponent, so "2.5e1"
            // parses as 25. NaN and infinities are rejected explicitly before the range check.
            return double.TryParse(
                       text,
                       NumberStyles.Float,
                       CultureInfo.InvariantCulture,
                       out value) &&
                   !double.IsNaN(value) &&
                   !double.IsInfinity(value) &&
                   value >= minimum &&
                   value <= maximum;
        }
        /// <summary>
        /// Accepts Unix-rooted "/x", UNC "\\server\x" and drive forms "C:\x" or "C:/x". It rejects
        /// relative "status.json", drive-relative "C:status.json" and single-backslash "\x".
        /// char.IsLetter accepts any Unicode letter as the drive.
        /// </summary>
        static bool IsFullyQualifiedPath(string path)
        {
            if (path.StartsWith("/", StringComparison.Ordinal) || path.StartsWith("\\\\", StringComparison.Ordinal))
            {
                return true;
            }
            return path.Length >= 3 &&
                   char.IsLetter(path[0]) &&
                   path[1] == ':' &&
                   (path[2] == '\\' || path[2] == '/');
        }
    }
}

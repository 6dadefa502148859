/*
 * Holds one server status report in a form suited to data-contract serialization, keeping every
 * value as a primitive or a canonical string. The instance id is stored as 32 hex digits without
 * hyphens, the state as a lowercase word, and timestamps as round-trip UTC text. TryCreate formats
 * typed inputs into these fields and keeps the result only if IsValid passes, and the public
 * properties parse the strings back on each read. IsValid can also be run on an instance filled by
 * a serializer without passing through TryCreate.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace EVTATOR
{
    [DataContract]
    public sealed class ServerStatusSnapshot
    {
        /// <summary>
        /// IsValid rejects any other schema version.
        /// </summary>
        public const int CurrentSchemaVersion = 1;
        /// <summary>
        /// Limits checked by IsValid: at most 16 reason codes of 1 to 64 characters each, and a
        /// build version of at most 128 characters.
        /// </summary>
        public const int MaximumReasonCodes = 16;
        public const int MaximumReasonCodeCharacters = 64;
        public const int MaximumBuildVersionCharacters = 128;

        [DataMember(Name = "schemaVersion", Order = 0)] private int schemaVersion;
        [DataMember(Name = "serverInstanceId", Order = 1)] private string serverInstanceId;
        [DataMember(Name = "processId", Order = 2)] private int processId;
        [DataMember(Name = "state", Order = 3)] private string state;
        [DataMember(Name = "heartbeatUtc", Order = 4)] private string heartbeatUtc;
        [DataMember(Name = "processStartedUtc", Order = 5)] private string processStartedUtc;
        [DataMember(Name = "buildVersion", Order = 6)] private string buildVersion;
        [DataMember(Name = "actualTickRate", Order = 7)] private double actualTickRate;
        [DataMember(Name = "tickP99Ms", Order = 8)] private double tickP99Ms;
        [DataMember(Name = "continuousBacklogSeconds", Order = 9)] private double continuousBacklogSeconds;
        [DataMember(Name = "allowlistGeneration", Order = 10)] private ulong allowlistGeneration;
        [DataMember(Name = "reasonCodes", Order = 11)] private string[] reasonCodes;

        /// <summary>
        /// Private, so code outside the class creates instances only through TryCreate.
        /// </summary>
        private ServerStatusSnapshot() { }

        public int SchemaVersion => schemaVersion;
        /// <summary>
        /// Guid.ParseExact throws FormatException if the stored text is not 32 hex digits, so
        /// reading this on an unvalidated instance can throw.
        /// </summary>
        public Guid ServerInstanceId => Guid.ParseExact(serverInstanceId, "N");
        public int ProcessId => processId;
        /// <summary>
        /// Yields Starting when the stored text is not a known state, and the two timestamp
        /// properties yield default(DateTimeOffset) when their text does not parse. Call IsValid
        /// first to tell a real value from a fallback.
        /// </summary>
        public ServerRuntimeState State => ParseState(state);
        public DateTimeOffset HeartbeatUtc => ParseUtc(heartbeatUtc);
        public DateTimeOffset ProcessStartedUtc => ParseUtc(processStartedUtc);
        public string BuildVersion => buildVersion;
        public double ActualTickRate => actualTickRate;
        public double TickP99Ms => tickP99Ms;
        public double ContinuousBacklogSeconds => continuousBacklogSeconds;
        public ulong AllowlistGeneration => allowlistGeneration;
        /// <summary>
        /// Returns a copy, so callers cannot change the stored array; null becomes an empty array.
        /// </summary>
        public string[] ReasonCodes => reasonCodes == null ? Array.Empty<string>() : (string[])reasonCodes.Clone();

        public static bool TryCreate(
            Guid serverInstanceId,
            int processId,
            ServerRuntimeState state,
            DateTimeOffset heartbeatUtc,
            DateTimeOffset processStartedUtc,
            string buildVersion,
            double actualTickRate,
            double tickP99Ms,
            double continuousBacklogSeconds,
            ulong allowlistGeneration,
            string[] reasonCodes,
            out ServerStatusSnapshot snapshot,
            out string error)
        {
            // The object is built before validation so that IsValid checks the formatted strings.
            // For example, a state outside the four named ones formats as an empty string, which
            // TryParseState rejects, and TryCreate then fails.
            snapshot = new ServerStatusSnapshot
            {
                schemaVersion = CurrentSchemaVersion,
                serverInstanceId = serverInstanceId.ToString("N"),
                processId = processId,
                state = FormatState(state),
                heartbeatUtc = FormatUtc(heartbeatUtc),
                processStartedUtc = FormatUtc(processStartedUtc),
                buildVersion = buildVersion,
                actualTickRate = actualTickRate,
                tickP99Ms = tickP99Ms,
                continuousBacklogSeconds = continuousBacklogSeconds,
                allowlistGeneration = allowlistGeneration,
                reasonCodes = reasonCodes == null ? Array.Empty<string>() : (string[])reasonCodes.Clone()
            };
            // On failure only the generic code status_snapshot_invalid is reported, not which
            // check failed.
            if (!snapshot.IsValid())
            {
                snapshot = null;
                error = "status_snapshot_invalid";
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Checks the fields in one pass, and any failure returns false. The heartbeat may equal
        /// but not precede process start. The three doubles must be finite and at least 0, and the
        /// reason code array must be present though it may be empty. The process id must be
        /// positive and the instance id must not be Guid.Empty.
        /// </summary>
        public bool IsValid()
        {
            if (schemaVersion != CurrentSchemaVersion ||
                processId <= 0 ||
                !IsCanonicalGuid(serverInstanceId) ||
                !TryParseState(state, out ServerRuntimeState parsedState) ||
                !TryParseUtc(heartbeatUtc, out DateTimeOffset parsedHeartbeat) ||
                !TryParseUtc(processStartedUtc, out DateTimeOffset parsedProcessStarted) ||
                parsedHeartbeat < parsedProcessStarted ||
                !IsBoundedText(buildVersion, MaximumBuildVersionCharacters) ||
                !IsFiniteNonNegative(actualTickRate) ||
                !IsFiniteNonNegative(tickP99Ms) ||
                !IsFiniteNonNegative(continuousBacklogSeconds) ||
                reasonCodes == null ||
                reasonCodes.Length > MaximumReasonCodes)
            {
                return false;
            }

            for (int index = 0; index < reasonCodes.Length; ++index)
            {
                if (!IsReasonCode(reasonCodes[index]))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsCanonicalGuid(string value)
        {
            return Guid.TryParseExact(value, "N", out Guid parsed) && parsed != Guid.Empty;
        }

        /// <summary>
        /// Accepts 1 to maximumCharacters characters, with at least one that is not whitespace and
        /// none that are control characters; "1.2.3" passes and "1.2\n" fails.
        /// </summary>
        private static bool IsBoundedText(string value, int maximumCharacters)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Length > maximumCharacters)
            {
                return false;
            }

            for (int index = 0; index < value.Length; ++index)
            {
                if (char.IsControl(value[index]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reason codes use only a-z, 0-9 and underscore; "tick_slow" passes, while "Tick" and
        /// "tick-slow" fail.
        /// </summary>
        private static bool IsReasonCode(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length > MaximumReasonCodeCharacters)
            {
                return false;
            }

            for (int index = 0; index < value.Length; ++index)
            {
                char character = value[index];
                if ((character < 'a' || character > 'z') &&
                    (character < '0' || character > '9') &&
                    character != '_')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// NaN fails every comparison anyway, but the infinity check is needed because positive
        /// infinity would pass value &gt;= 0.0 alone.
        /// </summary>
        private static bool IsFiniteNonNegative(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0.0;
        }

        private static string FormatUtc(DateTimeOffset value)
        {
            // Converting to UtcDateTime first gives a DateTime of kind Utc, so the "O" text ends
            // in Z and carries no local offset.
            return value.UtcDateTime.ToString("O", CultureInfo.InvariantCulture);
        }

        private static DateTimeOffset ParseUtc(string value)
        {
            TryParseUtc(value, out DateTimeOffset parsed);
            return parsed;
        }

        private static bool TryParseUtc(string value, out DateTimeOffset parsed)
        {
            // RoundtripKind keeps the zone the text states. A nonzero offset such as +02:00 parses
            // but is then rejected, so only UTC timestamps count as valid.
            if (!DateTimeOffset.TryParseExact(
                    value,
                    "O",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind,
                    out parsed) ||
                parsed.Offset != TimeSpan.Zero)
            {
                parsed = default;
                return false;
            }

            return true;
        }

        private static string FormatState(ServerRuntimeState value)
        {
            switch (value)
            {
                case ServerRuntimeState.Starting: return "starting";
                case ServerRuntimeState.Ready: return "ready";
                case ServerRuntimeState.Degraded: return "degraded";
                case ServerRuntimeState.Stopping: return "stopping";
                default: return string.Empty;
            }
        }

        private static ServerRuntimeState ParseState(string value)
        {
            TryParseState(value, out ServerRuntimeState parsed);
            return parsed;
        }

        /// <summary>
        /// Exact, case-sensitive match on the four lowercase names. On failure parsed is still set,
        /// to Starting, so the return value is the only sign of an unknown state.
        /// </summary>
        private static bool TryParseState(string value, out ServerRuntimeState parsed)
        {
            switch (value)
            {
                case "starting":
                    parsed = ServerRuntimeState.Starting;
                    return true;
                case "ready":
                    parsed = ServerRuntimeState.Ready;
                    return true;
                case "degraded":
                    parsed = ServerRuntimeState.Degraded;
                    return true;
                case "stopping":
                    parsed = ServerRuntimeState.Stopping;
                    return true;
                default:
                    parsed = ServerRuntimeState.Starting;
                    return false;
            }
        }
    }
}

/*
 * Defines a strict JSON contract for public server status. Serialize writes a compact nine-field
 * object from a snapshot. TryParseFresh reverses it and rejects input that is oversized,
 * malformed, duplicate-keyed, trailing, has unknown fields, is out of range or is stale, reporting
 * a short error code. Beside it sit plain data holders for TLS attestation and transport
 * description, and team admission helpers that pick the least-populated team passing size and
 * balance rules. There is also float math for a circular danger boundary with beacons and warning
 * blocks, two Unity presentation components, and a character check for access tokens. The static
 * helpers keep no mutable state and work only on their arguments.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EVTATOR
{
    /// <summary>Strict bounded wire contract for the public server status.</summary>
    public static class PublicServerStatusJson
    {
        /// <summary>
        /// The exact set of property names accepted on input and written on output. Parsing
        /// requires both the same count and membership of every name, and duplicates are rejected
        /// at load, so each name must appear exactly once.
        /// </summary>
        private static readonly HashSet<string> Fields = new HashSet<string>(StringComparer.Ordinal)
        {
            "schemaVersion", "serverName", "state", "accessMode", "isJoinable", "onlinePlayers", "maximumPlayers", "gameVersion", "generatedAtUtc"
        };

        /// <summary>
        /// Builds a JObject and prints it. Here schemaVersion is written as the literal 1 rather
        /// than read from the snapshot. Values are written as they are, so the parse limits apply
        /// only when the text is read back.
        /// </summary>
        public static string Serialize(PublicServerStatusSnapshot snapshot)
        {
            if (snapshot == null) { throw new ArgumentNullException("snapshot"); }
            // The timestamp is converted to UTC first and formatted without fractions, so
            // 12:00:05.9 at +02:00 becomes "…T10:00:05Z". That is 20 characters, matching the
            // exact length TryParseFresh requires.
            var value = new Newtonsoft.Json.Linq.JObject
            {
                ["schemaVersion"] = 1,
                ["serverName"] = snapshot.ServerName,
                ["state"] = snapshot.State,
                ["accessMode"] = FormatAccessMode(snapshot.AccessMode),
                ["isJoinable"] = snapshot.IsJoinable,
                ["onlinePlayers"] = snapshot.OnlinePlayers,
                ["maximumPlayers"] = snapshot.MaximumPlayers,
                ["gameVersion"] = snapshot.GameVersion,
                ["generatedAtUtc"] = snapshot.GeneratedAtUtc.UtcDateTime.ToString(
                    "yyyy-MM-dd'T'HH:mm:ss'Z'",
                    CultureInfo.InvariantCulture)
            };
            // Formatting.None yields a single line with no indentation or extra whitespace.
            return value.ToString(Formatting.None);
        }

        /// <summary>
        /// Passes a zero future skew, so any timestamp later than nowUtc is rejected as stale.
        /// </summary>
        public static bool TryParseFresh(
            string json,
            DateTimeOffset nowUtc,
            TimeSpan maximumAge,
            out PublicServerStatusSnapshot snapshot,
            out string error)
        {
            return TryParseFresh(json, nowUtc, maximumAge, TimeSpan.Zero, out snapshot, out error);
        }

        /// <summary>
        /// Checks run in a fixed order: argument bounds, syntax, field set, per-field type and
        /// range, then state, mode, timestamp and player relation, then freshness. The first
        /// failure sets error and returns false with snapshot null. Success returns true with error
        /// null.
        /// </summary>
        public static bool TryParseFresh(
            string json,
            DateTimeOffset nowUtc,
            TimeSpan maximumAge,
            TimeSpan maximumFutureSkew,
            out PublicServerStatusSnapshot snapshot,
            out string error)
        {
            // Both outputs are set up front so every return path leaves them defined.
            snapshot = null;
            error = null;
            // The text length limit of 8192 characters is checked before any parsing. A
            // non-positive maximumAge or negative skew is reported with the same code as empty or
            // oversized text.
            if (string.IsNullOrEmpty(json) || json.Length > 8192 || maximumAge <= TimeSpan.Zero || maximumFutureSkew < TimeSpan.Zero)
            {
                error = "public_status_invalid_bounds";
                return false;
            }
            Newtonsoft.Json.Linq.JObject root;
            try
            {
                // DateParseHandling.None keeps generatedAtUtc as a raw string, so the String type
                // check and the exact format parse below see the original text. MaxDepth 16 caps
                // nesting.
                using (var text = new StringReader(json))
                using (var reader = new JsonTextReader(text) { DateParseHandling = DateParseHandling.None, MaxDepth = 16 })
                {
                    // A repeated property name throws during load instead of silently keeping one
                    // value. JObject.Load also throws when the first token is not an object.
                    root = Newtonsoft.Json.Linq.JObject.Load(reader, new Newtonsoft.Json.Linq.JsonLoadSettings
                    {
                        DuplicatePropertyNameHandling = Newtonsoft.Json.Linq.DuplicatePropertyNameHandling.Error,
                        CommentHandling = Newtonsoft.Json.Linq.CommentHandling.Ignore,
                        LineInfoHandling = Newtonsoft.Json.Linq.LineInfoHandling.Ignore
                    });
                    // A further successful Read means more content follows the object, for example
                    // `{…} 5`. That case goes through the same catch and is reported as malformed.
                    if (reader.Read()) { throw new JsonReaderException("Trailing JSON content is not allowed."); }
                }
            }
            catch (JsonException)
            {
                error = "public_status_malformed";
                return false;
            }
            // With nine names required and duplicates already excluded, a count mismatch means a
            // field is missing or extra.
            if (root.Count != Fields.Count) { error = "public_status_fields_invalid"; return false; }
            foreach (var field in root.Properties())
            {
                if (!Fields.Contains(field.Name)) { error = "public_status_unknown_field"; return false; }
            }
            int schema, online, maximum;
            bool joinable;
            string name, state, accessText, version, timestamp;
            // Each failure maps to "public_status_value_invalid_" plus the given suffix, for
            // example "public_status_value_invalid_schema". The range 1..1 means only the value 1
            // passes.
            if (!TryInteger(root, "schemaVersion", 1, 1, out schema) || schema != 1) { return Invalid("schema", out error); }
            if (!TryString(root, "serverName", 1, 128, out name)) { return Invalid("server_name", out error); }
            if (!TryString(root, "state", 2, 16, out state)) { return Invalid("state", out error); }
            if (!TryString(root, "accessMode", 4, 16, out accessText)) { return Invalid("access_mode", out error); }
            if (!TryBoolean(root, "isJoinable", out joinable)) { return Invalid("joinable", out error); }
            if (!TryInteger(root, "onlinePlayers", 0, 10000, out online)) { return Invalid("online_players", out error); }
            if (!TryInteger(root, "maximumPlayers", 1, 10000, out maximum)) { return Invalid("maximum_players", out error); }
            if (!TryString(root, "gameVersion", 1, 60, out version)) { return Invalid("game_version", out error); }
            // Exactly 20 characters, the length of the yyyy-MM-ddTHH:mm:ssZ form that Serialize
            // writes.
            if (!TryString(root, "generatedAtUtc", 20, 20, out timestamp)) { return Invalid("timestamp", out error); }
            // Both results are computed before the combined check so the error can name the first
            // failing category. The order is state, then access mode, then timestamp, then player
            // count.
            bool knownState = IsKnownState(state), knownMode = TryParseAccessMode(accessText, out var mode);
            DateTimeOffset timestampValue;
            // The literal 'Z' in the format plus AssumeUniversal and AdjustToUniversal give a
            // value with zero offset.
            bool validTime = DateTimeOffset.TryParseExact(
                timestamp,
                "yyyy-MM-dd'T'HH:mm:ss'Z'",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out timestampValue);
            // Player count passes when online equals maximum. For example, 12 online with a
            // maximum of 10 fails with the player_count code.
            if (!knownState || !knownMode || !validTime || online > maximum)
            {
                error = !knownState ? "public_status_value_invalid_state"
                    : !knownMode ? "public_status_value_invalid_access_mode"
                    : !validTime ? "public_status_value_invalid_timestamp"
                    : "public_status_value_invalid_player_count";
                return false;
            }
            // Age is positive for past timestamps and both bounds are inclusive. With maximumAge
            // 30s and skew 2s: 31s old is stale, 1s in the future passes, and 3s in the future is
            // stale.
            TimeSpan age = nowUtc.ToUniversalTime() - timestampValue;
            if (age < -maximumFutureSkew || age > maximumAge) { error = "public_status_stale"; return false; }
            // The constructor fixes SchemaVersion at 1, the only value accepted above.
            snapshot = new PublicServerStatusSnapshot(name, state, mode, joinable, online, maximum, version, timestampValue);
            return true;
        }

        /// <summary>
        /// Anything other than Open, including undefined enum values, is written as INVITE_ONLY.
        /// </summary>
        public static string FormatAccessMode(PublicServerAccessMode mode) { return mode == PublicServerAccessMode.Open ? "OPEN" : "INVITE_ONLY"; }
        /// <summary>
        /// Matching is ordinal and case-sensitive, so "open" fails. On failure mode is still set to
        /// Open, so callers must check the return value.
        /// </summary>
        public static bool TryParseAccessMode(string value, out PublicServerAccessMode mode)
        {
            if (string.Equals(value, "OPEN", StringComparison.Ordinal)) { mode = PublicServerAccessMode.Open; return true; }
            if (string.Equals(value, "INVITE_ONLY", StringComparison.Ordinal)) { mode = PublicServerAccessMode.InviteOnly; return true; }
            mode = PublicServerAccessMode.Open; return false;
        }
        /// <summary>
        /// Exact, case-sensitive comparison against the four accepted states. Null gives false.
        /// </summary>
        private static bool IsKnownState(string value)
        {
            return value == "READY" || value == "STARTING" || value == "DEGRADED" || value == "STOPPING";
        }

        /// <summary>
        /// Returns false so callers can write `return Invalid(…)` in a single statement.
        /// </summary>
        private static bool Invalid(string field, out string error)
        {
            error = "public_status_value_invalid_" + field;
            return false;
        }

        /// <summary>
        /// Non-string tokens, including JSON null and numbers, leave result null and fail. Length
        /// is counted in UTF-16 code units, and any embedded NUL character is rejected.
        /// </summary>
        private static bool TryString(Newtonsoft.Json.Linq.JObject value, string name, int minimum, int maximum, out string result)
        {
            result = value[name]?.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)value[name] : null;
            return result != null && result.Length >= minimum && result.Length <= maximum && result.IndexOf('\0') < 0;
        }

        /// <summary>
        /// Only Integer tokens pass, so 3.0 and "3" fail. The range is checked on the long value
        /// before narrowing, so the int cast cannot wrap.
        /// </summary>
        private static bool TryInteger(Newtonsoft.Json.Linq.JObject value, string name, int minimum, int maximum, out int result)
        {
            result = 0;
            var token = value[name];
            if (token?.Type != Newtonsoft.Json.Linq.JTokenType.Integer) { return false; }
            long parsed;
            // Integers too large for long make the cast throw. The catch turns that into an
            // ordinary failure.
            try { parsed = (long)token; } catch (OverflowException) { return false; }
            if (parsed < minimum || parsed > maximum) { return false; }
            result = (int)parsed;
            return true;
        }

        /// <summary>
        /// Only the true and false literals pass. Strings such as "true" and numbers fail.
        /// </summary>
        private static bool TryBoolean(Newtonsoft.Json.Linq.JObject value, string name, out bool result)
        {
            result = false;
            var token = value[name];
            if (token?.Type != Newtonsoft.Json.Linq.JTokenType.Boolean) { return false; }
            result = (bool)token;
            return true;
        }
    }

    /// <summary>
    /// Immutable result of parsing. The constructor does not validate, so its values are bounded
    /// only when it comes from TryParseFresh.
    /// </summary>
    public sealed class PublicServerStatusSnapshot
    {
        public PublicServerStatusSnapshot(string serverName, string state, PublicServerAccessMode accessMode,
            bool isJoinable, int onlinePlayers, int maximumPlayers, string gameVersion, DateTimeOffset generatedAtUtc)
        {
            SchemaVersion = 1; ServerName = serverName; State = state; AccessMode = accessMode;
            IsJoinable = isJoinable; OnlinePlayers = onlinePlayers; MaximumPlayers = maximumPlayers;
            GameVersion = gameVersion; GeneratedAtUtc = generatedAtUtc;
        }
        public int SchemaVersion { get; }
        public string ServerName { get; }
        public string State { get; }
        public PublicServerAccessMode AccessMode { get; }
        public bool IsJoinable { get; }
        public int OnlinePlayers { get; }
        public int MaximumPlayers { get; }
        public string GameVersion { get; }
        public DateTimeOffset GeneratedAtUtc { get; }
    }

    /// <summary>
    /// Setters are internal, so only this assembly can fill it. No validation happens here.
    /// </summary>
    public sealed class PublicServerTlsAttestation
    {
        public int SchemaVersion { get; internal set; }
        public string Profile { get; internal set; }
        public string CertificateSha256 { get; internal set; }
        public string PrivateKeySha256 { get; internal set; }
        public string CaCertificateSha256 { get; internal set; }
        public string ServerName { get; internal set; }
        public DateTimeOffset ValidFromUtc { get; internal set; }
        public DateTimeOffset ValidUntilUtc { get; internal set; }
    }

    /// <summary>
    /// Holds the given lengths, name and flag unchanged. Nothing here checks them.
    /// </summary>
    public readonly struct PublicServerTransportSecurityDescription
    {
        public PublicServerTransportSecurityDescription(
            int caCertificateLength,
            int certificateLength,
            int privateKeyLength,
            string serverName,
            bool requestsClientCertificate)
        {
            CaCertificateLength = caCertificateLength;
            CertificateLength = certificateLength;
            PrivateKeyLength = privateKeyLength;
            ServerName = serverName;
            RequestsClientCertificate = requestsClientCertificate;
        }

        public int CaCertificateLength { get; }
        public int CertificateLength { get; }
        public int PrivateKeyLength { get; }
        public string ServerName { get; }
        public bool RequestsClientCertificate { get; }
    }

    public static class TeamAdmissionPolicy
    {
        /// <summary>
        /// Team ids are index plus one, and 0 means none. Teams with more players than the current
        /// best, or that CanAdmitToTeam refuses, are skipped. Ties use reservoir sampling: the k-th
        /// tied candidate replaces the choice with probability 1/k, so each tied team is equally
        /// likely. For counts [3,2,2], team 2 replaces team 1, then team 3 replaces it when
        /// NextInt(2) returns 0. The random state advances only on ties.
        /// </summary>
        public static bool TrySelectAutomaticTeam(
            in Unity.Collections.FixedList32Bytes<int> teamCounts,
            in TeamAdmissionRules rules,
            ref Unity.Mathematics.Random random,
            out TeamId team)
        {
            team = default(TeamId);
            int bestCount = int.MaxValue;
            int candidates = 0;

            for (int zeroBasedTeam = 0; zeroBasedTeam < teamCounts.Length; zeroBasedTeam++)
            {
                var candidate = new TeamId { Value = (byte)(zeroBasedTeam + 1) };
                int count = teamCounts[zeroBasedTeam];
                if (count > bestCount || !CanAdmitToTeam(in teamCounts, in rules, candidate))
                {
                    continue;
                }
                if (count < bestCount)
                {
                    team = candidate; bestCount = count; candidates = 1;
                    continue;
                }
                candidates++;
                if (random.NextInt(candidates) == 0)
                {
                    team = candidate;
                }
            }
            // If no team was admitted, team stays at its default with Value 0 and the method
            // returns false.
            return team.Value != 0;
        }

        /// <summary>
        /// Refuses invalid rules, an out-of-range team, or any negative count. It also refuses a
        /// full server, where the total reaches MaximumPlayers, and a full team. It then adds one
        /// to the selected team and checks the spread. For counts [3,1] with difference 1: adding
        /// to team 1 gives [4,1], spread 3, refused; adding to team 2 gives [3,2], spread 1,
        /// admitted.
        /// </summary>
        public static bool CanAdmitToTeam(
            in Unity.Collections.FixedList32Bytes<int> teamCounts,
            in TeamAdmissionRules rules,
            TeamId team)
        {
            int selected = team.Value - 1;
            if (!AreRulesValid(in teamCounts, in rules) || selected < 0 || selected >= teamCounts.Length)
            {
                return false;
            }
            int total = 0;
            for (int index = 0; index < teamCounts.Length; index++)
            {
                int count = teamCounts[index];
                if (count < 0) { return false; }
                total += count;
            }
            if (total >= rules.MaximumPlayers || teamCounts[selected] >= rules.MaximumPlayersPerTeam)
            {
                return false;
            }
            int minimum = int.MaxValue, maximum = int.MinValue;
            for (int index = 0; index < teamCounts.Length; index++)
            {
                int projected = teamCounts[index] + (index == selected ? 1 : 0);
                minimum = projected < minimum ? projected : minimum;
                maximum = projected > maximum ? projected : maximum;
            }
            return maximum - minimum <= rules.MaxTeamSizeDifference;
        }

        /// <summary>
        /// Returns the first point in array order whose team matches. It returns false with a
        /// default point when none match.
        /// </summary>
        public static bool TrySelectBaseForTeam(
            Unity.Collections.NativeArray<BaseSpawnPoint> basePoints,
            TeamId team,
            out BaseSpawnPoint selected)
        {
            for (int index = 0; index < basePoints.Length; index++)
            {
                if (basePoints[index].Team.Value == team.Value)
                {
                    selected = basePoints[index];
                    return true;
                }
            }
            selected = default(BaseSpawnPoint);
            return false;
        }

        /// <summary>
        /// Requires two to four teams, positive player limits, and a non-negative size difference.
        /// </summary>
        private static bool AreRulesValid(in Unity.Collections.FixedList32Bytes<int> teamCounts, in TeamAdmissionRules rules)
        {
            return teamCounts.Length >= 2 && teamCounts.Length <= 4
                && rules.MaximumPlayers > 0 && rules.MaximumPlayersPerTeam > 0
                && rules.MaxTeamSizeDifference >= 0;
        }
    }

    public static class BaseDefenseBoundaryMath
    {
        /// <summary>
        /// Length of one pulse cycle in the same units as the time passed to CalculateBeaconPulse.
        /// </summary>
        private const float BeaconPulseDuration = 5.2f;

        /// <summary>
        /// Negative, NaN or infinite radii count as zero through SanitizeRadius.
        /// </summary>
        public static float CalculateDangerRadius(float patrolRadius, float acquisitionRadius)
        {
            return SanitizeRadius(patrolRadius) + SanitizeRadius(acquisitionRadius);
        }

        /// <summary>
        /// Takes the circumference over spacing, rounds up, then clamps. For radius 10 and spacing
        /// 4: 62.83/4 = 15.7, giving 16. The minimum is at least 1, the maximum at least the
        /// minimum, and spacing has a floor of 0.001 to avoid dividing by zero.
        /// </summary>
        public static int CalculateBeaconCount(float radius, float spacing, int minimum, int maximum)
        {
            int boundedMinimum = Unity.Mathematics.math.max(1, minimum);
            int boundedMaximum = Unity.Mathematics.math.max(boundedMinimum, maximum);
            float boundedSpacing = Unity.Mathematics.math.max(0.001f, SanitizeRadius(spacing));
            float circumference = 2f * Unity.Mathematics.math.PI * SanitizeRadius(radius);
            return Unity.Mathematics.math.clamp(
                (int)Unity.Mathematics.math.ceil(circumference / boundedSpacing),
                boundedMinimum,
                boundedMaximum);
        }

        /// <summary>
        /// Angles start at π/2, the positive Y axis, and decrease, so points run clockwise. For
        /// count 4 and radius 2, index 0 is (0,2) and index 1 is (2,0). Indices past count wrap
        /// around the circle.
        /// </summary>
        public static Unity.Mathematics.float2 CalculateRingPosition(float radius, int index, int count)
        {
            int total = Unity.Mathematics.math.max(1, count);
            float angle = Unity.Mathematics.math.PI * 0.5f
                - (2f * Unity.Mathematics.math.PI * index / total);
            return new Unity.Mathematics.float2(
                Unity.Mathematics.math.cos(angle),
                Unity.Mathematics.math.sin(angle)) * SanitizeRadius(radius);
        }

        /// <summary>
        /// One block is tape, label, tape, stretched by the gap fraction. With tape 1, label 2 and
        /// gap 0.5, the pitch is 4/0.5 = 8. Radius 10 gives 62.83/8 = 7.85, rounded to 8. The
        /// result is clamped between max(1, minimum) and 64. The gap is capped at 0.95 so the
        /// divisor stays at least 0.05.
        /// </summary>
        public static int CalculateWarningBlockCount(
            float radius, float tapeLength, float labelLength, float gapFraction, int minimum)
        {
            float total = 2f * Unity.Mathematics.math.max(0.001f, SanitizeRadius(tapeLength))
                + Unity.Mathematics.math.max(0.001f, SanitizeRadius(labelLength));
            float gaps = Unity.Mathematics.math.clamp(gapFraction, 0f, 0.95f);
            float pitch = total / (1f - gaps);
            float circumference = 2f * Unity.Mathematics.math.PI * SanitizeRadius(radius);
            return Unity.Mathematics.math.clamp(
                (int)Unity.Mathematics.math.round(circumference / pitch),
                Unity.Mathematics.math.max(1, minimum),
                64);
        }

        /// <summary>
        /// Returns the tape, label and tape arcs in radians. Each slot of 2π/count is shrunk by the
        /// gap and split in proportion to the lengths. For count 8, gap 0.5, tape 1 and label 2:
        /// the block arc is 0.393, so tape is 0.098 and label is 0.196.
        /// </summary>
        public static Unity.Mathematics.float3 CalculateWarningBlockArcs(
            int count, float tapeLength, float labelLength, float gapFraction)
        {
            float tape = Unity.Mathematics.math.max(0.001f, SanitizeRadius(tapeLength));
            float label = Unity.Mathematics.math.max(0.001f, SanitizeRadius(labelLength));
            float totalPitch = 2f * tape + label;
            float blockArc = 2f * Unity.Mathematics.math.PI / Unity.Mathematics.math.max(1, count)
                * (1f - Unity.Mathematics.math.clamp(gapFraction, 0f, 0.95f));
            float tapeArc = blockArc * tape / totalPitch;
            float labelArc = blockArc * label / totalPitch;
            return new Unity.Mathematics.float3(tapeArc, labelArc, tapeArc);
        }

        /// <summary>
        /// The arc left in the slot after the block, floored at zero. With the numbers above it is
        /// 0.785 − 0.393 = 0.393.
        /// </summary>
        public static float CalculateWarningOuterLabelArc(int count, Unity.Mathematics.float3 blockArcs)
        {
            float slot = 2f * Unity.Mathematics.math.PI / Unity.Mathematics.math.max(1, count);
            return Unity.Mathematics.math.max(0f,
                slot - blockArcs.x - blockArcs.y - blockArcs.z);
        }

        /// <summary>
        /// Works like the beacon count, but the minimum is at least 3 so the outline is always a
        /// polygon.
        /// </summary>
        public static int CalculateBoundaryPointCount(
            float radius, float targetSegmentLength, int minimum, int maximum)
        {
            int boundedMinimum = Unity.Mathematics.math.max(3, minimum);
            int boundedMaximum = Unity.Mathematics.math.max(boundedMinimum, maximum);
            float boundedLength = Unity.Mathematics.math.max(0.001f, SanitizeRadius(targetSegmentLength));
            float circumference = 2f * Unity.Mathematics.math.PI * SanitizeRadius(radius);
            return Unity.Mathematics.math.clamp(
                (int)Unity.Mathematics.math.ceil(circumference / boundedLength),
                boundedMinimum,
                boundedMaximum);
        }

        /// <summary>
        /// math.frac is x − floor(x), so negative times also wrap into the range 0 to 5.2. Flashes
        /// peak at 1.85 and 3.55, the second scaled to 0.6, and the brighter one wins.
        /// </summary>
        public static float CalculateBeaconPulse(float time, float phaseOffset)
        {
            float localTime = Unity.Mathematics.math.frac((time + phaseOffset) / BeaconPulseDuration)
                * BeaconPulseDuration;
            float first = CalculateFlash(localTime, 1.85f, 0.15f, 0.17f);
            float second = CalculateFlash(localTime, 3.55f, 0.15f, 0.17f) * 0.6f;
            return Unity.Mathematics.math.max(first, second);
        }

        /// <summary>
        /// A triangular peak of 1 at center, ramping over riseDuration before it and fallDuration
        /// after it, clamped to the 0 to 1 range. At time 1.80 the delta is −0.05, giving 1 −
        /// 0.05/0.15 = 0.667.
        /// </summary>
        private static float CalculateFlash(
            float time, float center, float riseDuration, float fallDuration)
        {
            float delta = time - center;
            float span = delta < 0f ? riseDuration : fallDuration;
            return Unity.Mathematics.math.saturate(1f - Unity.Mathematics.math.abs(delta) / span);
        }

        /// <summary>
        /// NaN, infinity and negative values all become 0.
        /// </summary>
        private static float SanitizeRadius(float value)
        {
            return Unity.Mathematics.math.isfinite(value)
                ? Unity.Mathematics.math.max(0f, value)
                : 0f;
        }
    }

    /// <summary>Presentation-only rotation around the local Z axis.</summary>
    [UnityEngine.DisallowMultipleComponent]
    public sealed class PresentationRotator2D : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// The sign of the value sets the rotation direction.
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Скорость вращения вокруг локальной оси Z, в градусах в секунду. Знак задаёт направление.")]
        private float degreesPerSecond = 3f;

        /// <summary>
        /// Uses scaled frame time, so rotation is frame-rate independent and stops when the time
        /// scale is 0.
        /// </summary>
        private void Update() { Advance(UnityEngine.Time.deltaTime); }

        private void Advance(float deltaTime)
        {
            // Space.Self rotates about the object's own Z axis.
            base.transform.Rotate(0f, 0f, this.degreesPerSecond * deltaTime, UnityEngine.Space.Self);
        }
    }

    /// <summary>Presentation-only split of stationary mount and visible aiming pivot.</summary>
    [UnityEngine.DisallowMultipleComponent]
    public sealed class WeaponPresentationRig : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Дочерний Transform орудия, который поворачивается независимо от неподвижной платформы.")]
        private UnityEngine.Transform aimingPivot;

        /// <summary>
        /// Falls back to this object's transform when no pivot is set. Unity's null check also
        /// treats destroyed objects as unset.
        /// </summary>
        public UnityEngine.Transform AimingPivot { get { return this.aimingPivot != null ? this.aimingPivot : base.transform; } }
        /// <summary>
        /// False when no pivot is set or when the pivot is this same transform.
        /// </summary>
        public bool HasSeparateAimingPivot { get { return this.aimingPivot != null && this.aimingPivot != base.transform; } }

        /// <summary>
        /// The current z is kept, so only x and y move. With no separate pivot, the root takes the
        /// aiming rotation and the stationary rotation is ignored. Otherwise the root is posed
        /// first and the pivot's world rotation is set after, so the pivot ends at exactly
        /// aimingRotation whatever the root's rotation is.
        /// </summary>
        public void ApplyPose(UnityEngine.Vector3 position, UnityEngine.Quaternion stationaryRotation, UnityEngine.Quaternion aimingRotation)
        {
            position.z = base.transform.position.z;
            if (!HasSeparateAimingPivot)
            {
                base.transform.SetPositionAndRotation(position, aimingRotation);
                return;
            }
            base.transform.SetPositionAndRotation(position, stationaryRotation);
            this.aimingPivot.rotation = aimingRotation;
        }
    }

    public static class PublicServerAccessToken
    {
        public const int MinimumLength = 4;
        public const int MaximumLength = 48;
        /// <summary>
        /// Four characters long and made of letters, so it passes IsValid.
        /// </summary>
        public const string OpenAdmissionMarker = "OPEN";
        /// <summary>
        /// Null or empty input fails. Length must be 4 to 48, and only ASCII letters, digits,
        /// hyphens and underscores are allowed, so any non-ASCII letter fails.
        /// </summary>
        public static bool IsValid(string token)
        {
            if (string.IsNullOrEmpty(token) || token.Length < MinimumLength || token.Length > MaximumLength)
            {
                return false;
            }
            for (int index = 0; index < token.Length; index++)
            {
                char character = token[index];
                bool valid = (character >= 'a' && character <= 'z')
                    || (character >= 'A' && character <= 'Z')
                    || (character >= '0' && character <= '9')
                    || character == '-' || character == '_';
                if (!valid)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

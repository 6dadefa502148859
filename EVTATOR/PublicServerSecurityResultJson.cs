/*
 * Builds one single-line JSON log record for a security result by string concatenation.
 * Identifiers pass through IsSafeIdentifier and are written as empty strings when they fail. The
 * timestamp is formatted to milliseconds in UTC. The result code is mapped twice: once to a
 * severity and once to a fixed snake_case string. No escaping is applied, so quoted fields only
 * ever hold filtered identifiers, fixed strings or the formatted timestamp.
 */
using System;
using System.Globalization;

namespace EVTATOR
{
    public static class PublicServerSecurityResultJson
    {
        public static string Serialize(
            DateTimeOffset timestampUtc,
            string serverInstanceId,
            PublicServerSecurityResult result)
        {
            // A value such as "ab c" fails on the space and is logged as an empty field, so a bad
            // identifier blanks its field rather than failing the call.
            string fingerprint = IsSafeIdentifier(serverInstanceId)
                ? serverInstanceId
                : string.Empty;
            string sourceFingerprint = IsSafeIdentifier(result.SourceFingerprint.ToString())
                ? result.SourceFingerprint.ToString()
                : string.Empty;
            string inviteId = IsSafeIdentifier(result.InviteId.ToString())
                ? result.InviteId.ToString()
                : string.Empty;

            // UtcDateTime converts any offset to UTC, and the fixed pattern with literal T and Z
            // plus invariant culture gives the same shape under any machine locale. ObservedCount
            // and Limit go in unquoted as JSON numbers, and both are 0 when
            // PublicServerSecurityResultUtility.Create is called with its defaults.
            return "{\"timestamp_utc\":\"" +
                timestampUtc.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture) +
                "\",\"severity\":\"" + Severity(result.Code) + "\"" +
                ",\"event\":\"public_server_security_result\"" +
                ",\"server_instance_id\":\"" + fingerprint + "\"" +
                ",\"source_fingerprint\":\"" + sourceFingerprint + "\"" +
                ",\"invite_id\":\"" + inviteId + "\"" +
                ",\"result\":\"" + ToCode(result.Code) + "\"" +
                ",\"observed_count\":" + result.ObservedCount +
                ",\"limit\":" + result.Limit + "}";
        }

        /// <summary>
        /// Accepts only strings of at most 64 characters drawn from ASCII letters, digits, '-' and
        /// '_', and returns false for null. A 65-character string of valid characters is rejected
        /// by the length test before the loop runs.
        /// </summary>
        private static bool IsSafeIdentifier(string value)
        {
            if (value == null || value.Length > 64)
            {
                return false;
            }

            for (int i = 0; i < value.Length; i++)
            {
                char character = value[i];
                // Explicit ASCII ranges keep out non-ASCII letters and digits, which
                // char.IsLetterOrDigit would accept and which would need escaping in JSON.
                bool allowed = (character >= 'A' && character <= 'Z') ||
                    (character >= 'a' && character <= 'z') ||
                    (character >= '0' && character <= '9') ||
                    character == '-' ||
                    character == '_';
                if (!allowed)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Log consumers match on these strings. A code with no case here is logged as "unknown".
        /// </summary>
        private static string ToCode(PublicServerSecurityResultCode code)
        {
            switch (code)
            {
                case PublicServerSecurityResultCode.SourceIdentityUnavailable: return "source_identity_unavailable";
                case PublicServerSecurityResultCode.AdmissionAccepted: return "admission_accepted";
                case PublicServerSecurityResultCode.InviteInvalid: return "invite_invalid";
                case PublicServerSecurityResultCode.InviteRevoked: return "invite_revoked";
                case PublicServerSecurityResultCode.InviteInUse: return "invite_in_use";
                case PublicServerSecurityResultCode.ProtocolRejected: return "protocol_rejected";
                case PublicServerSecurityResultCode.AdmissionSourceRateLimited: return "admission_source_rate_limited";
                case PublicServerSecurityResultCode.InviteFailureRateLimited: return "invite_failure_rate_limited";
                case PublicServerSecurityResultCode.ServerDegraded: return "server_degraded";
                case PublicServerSecurityResultCode.GameplayNonFinite: return "gameplay_non_finite";
                case PublicServerSecurityResultCode.GameplayViolationRateLimited: return "gameplay_violation_rate_limited";
                case PublicServerSecurityResultCode.GameplayRangeViolation: return "gameplay_range_violation";
                case PublicServerSecurityResultCode.GameplayLifecycleViolation: return "gameplay_lifecycle_violation";
                case PublicServerSecurityResultCode.GameplayFrequencyViolation: return "gameplay_frequency_violation";
                case PublicServerSecurityResultCode.AlreadyConnected: return "already_connected";
                case PublicServerSecurityResultCode.ServerFull: return "server_full";
                default: return "unknown";
            }
        }

        private static string Severity(PublicServerSecurityResultCode code)
        {
            // Only AdmissionAccepted logs as "info". Every other code, including one that ToCode
            // reports as "unknown", logs as "warning".
            return code == PublicServerSecurityResultCode.AdmissionAccepted
                ? "info"
                : "warning";
        }
    }
}

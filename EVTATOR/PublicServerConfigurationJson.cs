/*
 * Parses the public server's configuration and its TLS attestation from JSON into typed objects.
 * Both go through one strict loader that rejects empty, malformed, duplicated, trailing, unknown
 * or missing content. Each field is then checked in contract order, and the first bad one ends
 * parsing with an error code of the form contract_value_invalid_field. The result object is filled
 * as checks pass but handed out only after every field has passed, so a failed parse leaves the
 * output null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTATOR
{
    /// <summary>
    /// Strict readers of the public server's configuration and TLS attestation files: every
    /// field of the contract must be present exactly once, with no unknown fields.
    /// </summary>
    public static class PublicServerConfigurationJson
    {
        /// <summary>
        /// Order matters: the twelve names from admissionLimit onwards (indices 11 to 22) are read
        /// by position in TryParseServer, so inserting or moving a name shifts which limit lands in
        /// which property.
        /// </summary>
        private static readonly string[] ServerFields =
        {
            "schemaVersion", "accessMode", "listenPort", "serverName", "certificatePath", "privateKeyPath",
            "caCertificatePath", "tlsAttestationPath", "allowlistPath", "reloadMarkerPath", "fingerprintSecretPath",
            "admissionLimit", "admissionWindowSeconds", "failedInviteLimit", "failedInviteWindowSeconds",
            "refusalSeconds", "maximumTrackedSources", "maximumTrackedInvites", "gameplayViolationLimit",
            "gameplayViolationWindowSeconds", "gameplayActionLimit", "gameplayActionWindowSeconds",
            "securityEventLimitPerTick"
        };

        private static readonly string[] AttestationFields =
        {
            "schemaVersion", "profile", "serverName", "certificateSha256", "privateKeySha256",
            "caCertificateSha256", "validFromUtc", "validUntilUtc"
        };

        public static bool TryParseServer(string json, out PublicServerServerConfiguration configuration, out string error)
        {
            configuration = null;
            if (!TryLoad(json, ServerFields, "server_config", out JObject root, out error))
            {
                return false;
            }

            var value = new PublicServerServerConfiguration();
            // A range of 1 to 1 pins the schema version; a file declaring 2 fails with
            // server_config_value_invalid_schema.
            if (!TryInteger(root, "schemaVersion", 1, 1, out int schema)) return Invalid("server_config", "schema", out error);
            value.SchemaVersion = schema;
            if (!TryString(root, "accessMode", 4, 16, out string accessText) ||
                !PublicServerStatusJson.TryParseAccessMode(accessText, out PublicServerAccessMode accessMode))
                return Invalid("server_config", "access_mode", out error);
            value.AccessMode = accessMode;
            // Port 0 is refused, and the upper bound of ushort.MaxValue makes the narrowing cast
            // below lossless.
            if (!TryInteger(root, "listenPort", 1, ushort.MaxValue, out int port)) return Invalid("server_config", "listen_port", out error);
            value.ListenPort = (ushort)port;
            if (!TryString(root, "serverName", 1, 253, out string serverName)) return Invalid("server_config", "server_name", out error);
            value.ServerName = serverName;
            // Paths are only checked as non-blank text of at most 1024 characters; nothing here
            // opens or resolves them.
            if (!TryPath(root, "certificatePath", out string certificatePath)) return Invalid("server_config", "certificate_path", out error);
            value.CertificatePath = certificatePath;
            if (!TryPath(root, "privateKeyPath", out string privateKeyPath)) return Invalid("server_config", "private_key_path", out error);
            value.PrivateKeyPath = privateKeyPath;
            if (!TryPath(root, "caCertificatePath", out string caCertificatePath)) return Invalid("server_config", "ca_certificate_path", out error);
            value.CaCertificatePath = caCertificatePath;
            if (!TryPath(root, "tlsAttestationPath", out string tlsAttestationPath)) return Invalid("server_config", "tls_attestation_path", out error);
            value.TlsAttestationPath = tlsAttestationPath;
            if (!TryPath(root, "allowlistPath", out string allowlistPath)) return Invalid("server_config", "allowlist_path", out error);
            value.AllowlistPath = allowlistPath;
            if (!TryPath(root, "reloadMarkerPath", out string reloadMarkerPath)) return Invalid("server_config", "reload_marker_path", out error);
            value.ReloadMarkerPath = reloadMarkerPath;
            if (!TryPath(root, "fingerprintSecretPath", out string fingerprintSecretPath)) return Invalid("server_config", "fingerprint_secret_path", out error);
            value.FingerprintSecretPath = fingerprintSecretPath;

            // Every limit is a positive count or duration in seconds.
            int[] limits = new int[12];
            for (int index = 0; index < limits.Length; index++)
            {
                // Index 11 + 0 is admissionLimit and 11 + 11 is securityEventLimitPerTick, the
                // last entry. The error code keeps the camel-case name, as in
                // server_config_value_invalid_limit_admissionLimit.
                string name = ServerFields[11 + index];
                if (!TryInteger(root, name, 1, int.MaxValue, out limits[index]))
                {
                    return Invalid("server_config", "limit_" + name, out error);
                }
            }

            value.AdmissionLimit = limits[0];
            value.AdmissionWindowSeconds = limits[1];
            value.FailedInviteLimit = limits[2];
            value.FailedInviteWindowSeconds = limits[3];
            value.RefusalSeconds = limits[4];
            value.MaximumTrackedSources = limits[5];
            value.MaximumTrackedInvites = limits[6];
            value.GameplayViolationLimit = limits[7];
            value.GameplayViolationWindowSeconds = limits[8];
            value.GameplayActionLimit = limits[9];
            value.GameplayActionWindowSeconds = limits[10];
            value.SecurityEventLimitPerTick = limits[11];
            // Only now is the object published; every earlier return leaves configuration null.
            configuration = value;
            return true;
        }

        public static bool TryParseTlsAttestation(string json, out PublicServerTlsAttestation attestation, out string error)
        {
            attestation = null;
            if (!TryLoad(json, AttestationFields, "tls_attestation", out JObject root, out error))
            {
                return false;
            }

            var value = new PublicServerTlsAttestation();
            if (!TryInteger(root, "schemaVersion", 1, 1, out int schema)) return Invalid("tls_attestation", "schema", out error);
            value.SchemaVersion = schema;
            if (!TryString(root, "profile", 1, 64, out string profile)) return Invalid("tls_attestation", "profile", out error);
            value.Profile = profile;
            if (!TryString(root, "serverName", 1, 253, out string serverName)) return Invalid("tls_attestation", "server_name", out error);
            value.ServerName = serverName;
            // Only the length is checked, which fits a SHA-256 digest written as 64 hex
            // characters; the characters themselves are not checked.
            if (!TryString(root, "certificateSha256", 64, 64, out string certificateHash)) return Invalid("tls_attestation", "certificate_sha256", out error);
            value.CertificateSha256 = certificateHash;
            if (!TryString(root, "privateKeySha256", 64, 64, out string privateKeyHash)) return Invalid("tls_attestation", "private_key_sha256", out error);
            value.PrivateKeySha256 = privateKeyHash;
            if (!TryString(root, "caCertificateSha256", 64, 64, out string caCertificateHash)) return Invalid("tls_attestation", "ca_certificate_sha256", out error);
            value.CaCertificateSha256 = caCertificateHash;
            if (!TryUtc(root, "validFromUtc", out DateTimeOffset validFrom)) return Invalid("tls_attestation", "valid_from", out error);
            value.ValidFromUtc = validFrom;
            // The window must not be empty: a validUntil equal to validFrom fails with
            // tls_attestation_value_invalid_valid_until.
            if (!TryUtc(root, "validUntilUtc", out DateTimeOffset validUntil) || validUntil <= validFrom)
                return Invalid("tls_attestation", "valid_until", out error);
            value.ValidUntilUtc = validUntil;
            attestation = value;
            return true;
        }

        private static bool TryLoad(string json, string[] fields, string contract, out JObject root, out string error)
        {
            root = null;
            error = null;
            // Null and empty input give contract_empty, for example server_config_empty, before
            // the parser runs.
            if (string.IsNullOrEmpty(json))
            {
                error = contract + "_empty";
                return false;
            }

            try
            {
                // DateParseHandling.None keeps timestamps as string tokens, which TryUtc needs;
                // with date parsing on they would become Date tokens and fail TryString. MaxDepth
                // 16 turns deeper nesting into a reader error.
                using (var text = new StringReader(json))
                using (var reader = new JsonTextReader(text) { DateParseHandling = DateParseHandling.None, MaxDepth = 16 })
                {
                    // Duplicate names throw instead of letting the last value win, which is what
                    // lets the count check below prove that each field is present.
                    root = JObject.Load(reader, new JsonLoadSettings
                    {
                        DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Error,
                        CommentHandling = CommentHandling.Ignore,
                        LineInfoHandling = LineInfoHandling.Ignore
                    });
                    // Load stops after the first value, so text such as two objects in a row would
                    // otherwise pass; reading once more must reach the end of input.
                    if (reader.Read()) { throw new JsonReaderException("Trailing JSON content is not allowed."); }
                }
            }
            catch (JsonException)
            {
                // The JsonReaderException from the trailing check is also a JsonException, so it
                // ends here as _malformed.
                root = null;
                error = contract + "_malformed";
                return false;
            }

            var known = new HashSet<string>(fields, StringComparer.Ordinal);
            // Unknown names are checked first, so a file with an extra field reports
            // _unknown_field even if it also lacks a required one.
            foreach (var property in root.Properties())
            {
                if (!known.Contains(property.Name))
                {
                    error = contract + "_unknown_field";
                    return false;
                }
            }

            // With names unique and all known, a count equal to the contract's means each field
            // appears exactly once; fewer fields give _fields_invalid.
            if (root.Count != fields.Length)
            {
                error = contract + "_fields_invalid";
                return false;
            }

            return true;
        }

        private static bool Invalid(string contract, string field, out string error)
        {
            error = contract + "_value_invalid_" + field;
            return false;
        }

        private static bool TryString(JObject value, string name, int minimum, int maximum, out string result)
        {
            // Lengths are counted in UTF-16 characters; a missing field or a non-string token
            // yields null and fails, and any embedded NUL character is refused.
            result = value[name]?.Type == JTokenType.String ? (string)value[name] : null;
            return result != null && result.Length >= minimum && result.Length <= maximum && result.IndexOf('\0') < 0;
        }

        private static bool TryPath(JObject value, string name, out string result)
        {
            // A path made only of spaces passes the length bounds but is refused here.
            return TryString(value, name, 1, 1024, out result) && !string.IsNullOrWhiteSpace(result);
        }

        private static bool TryInteger(JObject value, string name, long minimum, long maximum, out int result)
        {
            result = 0;
            var token = value[name];
            // Only integer tokens pass, so 1.0 or "1" fail. The cast to long throws
            // OverflowException for integers beyond long's range, and that becomes a plain
            // failure.
            if (token?.Type != JTokenType.Integer) { return false; }
            long parsed;
            try { parsed = (long)token; }
            catch (OverflowException) { return false; }
            // Every caller passes a maximum within int range, so the cast after this check cannot
            // truncate.
            if (parsed < minimum || parsed > maximum) { return false; }
            result = (int)parsed;
            return true;
        }

        /// <summary>
        /// Timestamps are ISO 8601 UTC ending in Z, such as 2026-01-01T00:00:00Z.
        /// </summary>
        private static bool TryUtc(JObject value, string name, out DateTimeOffset result)
        {
            result = default;
            // The 20-character minimum fits the shortest full form with seconds,
            // yyyy-MM-ddTHH:mm:ssZ. The required trailing Z rules out offsets such as +02:00, and
            // the styles keep the result in UTC.
            return TryString(value, name, 20, 40, out string text) &&
                text.EndsWith("Z", StringComparison.Ordinal) &&
                DateTimeOffset.TryParse(
                    text,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out result);
        }
    }
}

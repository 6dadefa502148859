/*
 * Loads the server's runtime settings from a JSON file and the material files it names, and
 * returns false with an error text at the first failed step. First it reads and parses the
 * configuration and resolves every referenced path against the configuration path. Next it reads
 * and checks the three PEM files, matches them to the TLS attestation and parses the invite
 * allowlist. Finally it confirms the reload-marker directory, parses the fingerprint secret and
 * builds the immutable runtime object. runtime is set only on full success and stays null on any
 * failure.
 */
using System;
using System.IO;
using System.Text;

namespace EVTATOR
{
    public static class PublicServerServerConfigurationLoader
    {
        /// <summary>
        /// Evaluates to 16383 and is the read cap passed for each of the three PEM files.
        /// </summary>
        public const int MaximumPemBytes = 16 * 1024 - 1;

        public static bool TryLoad(
            string configurationPath,
            out PublicServerServerRuntimeConfiguration runtime,
            out string error)
        {
            runtime = null;

            string json;
            // On a failed read, error is already filled by TryReadUtf8, and both this step and the
            // parse step below return it unchanged.
            if (!PublicServerExternalFile.TryReadUtf8(
                    configurationPath,
                    65536,
                    "server configuration",
                    out json,
                    out error))
            {
                return false;
            }

            PublicServerServerConfiguration configuration;
            if (!PublicServerConfigurationJson.TryParseServer(json, out configuration, out error))
            {
                return false;
            }

            string certificatePath;
            string privateKeyPath;
            string caCertificatePath;
            string tlsAttestationPath;
            string allowlistPath;
            string reloadMarkerPath;
            string fingerprintSecretPath;
            // All seven paths are resolved before any material file is read, so a bad path is
            // reported before any PEM content is loaded.
            if (!TryResolveMaterials(
                    configurationPath,
                    configuration,
                    out certificatePath,
                    out privateKeyPath,
                    out caCertificatePath,
                    out tlsAttestationPath,
                    out allowlistPath,
                    out reloadMarkerPath,
                    out fingerprintSecretPath,
                    out error))
            {
                return false;
            }

            string certificate;
            if (!PublicServerExternalFile.TryReadUtf8(
                    certificatePath,
                    MaximumPemBytes,
                    "server certificate",
                    out certificate,
                    out error) ||
                !PublicServerExternalFile.IsCertificatePem(certificate))
            {
                // Overwrites whatever error the reader gave, so a failed read and a file that
                // fails the PEM check produce the same message. The private key and CA certificate
                // steps below behave the same way.
                error = "Server certificate is missing or invalid.";
                return false;
            }

            string privateKey;
            if (!PublicServerExternalFile.TryReadUtf8(
                    privateKeyPath,
                    MaximumPemBytes,
                    "server private key",
                    out privateKey,
                    out error) ||
                !PublicServerExternalFile.IsPrivateKeyPem(privateKey))
            {
                error = "Server private key is missing or invalid.";
                return false;
            }

            string caCertificate;
            if (!PublicServerExternalFile.TryReadUtf8(
                    caCertificatePath,
                    MaximumPemBytes,
                    "CA certificate",
                    out caCertificate,
                    out error) ||
                !PublicServerExternalFile.IsCertificatePem(caCertificate))
            {
                error = "CA certificate is missing or invalid.";
                return false;
            }

            string attestationJson;
            PublicServerTlsAttestation attestation;
            // Chains read, parse and preflight with short-circuit ||, and keeps the error from
            // whichever step failed, so a preflight failure surfaces as its own code. Preflight
            // compares against the current UTC time, so an attestation whose window has passed
            // stops loading even when every hash matches.
            if (!PublicServerExternalFile.TryReadUtf8(
                    tlsAttestationPath,
                    8192,
                    "TLS attestation",
                    out attestationJson,
                    out error) ||
                !PublicServerConfigurationJson.TryParseTlsAttestation(
                    attestationJson,
                    out attestation,
                    out error) ||
                !PublicServerTlsPreflight.TryValidate(
                    certificate,
                    privateKey,
                    caCertificate,
                    configuration.ServerName,
                    attestation,
                    DateTimeOffset.UtcNow,
                    out error))
            {
                return false;
            }

            string allowlistJson;
            InviteAllowlistSnapshot allowlist;
            // Starts as None so the message below has a value even when the read fails and the
            // parser never runs.
            InviteAllowlistParseError allowlistError = InviteAllowlistParseError.None;
            // The text read as UTF-8 is encoded back to bytes because the parser takes a byte
            // buffer.
            if (!PublicServerExternalFile.TryReadUtf8(
                    allowlistPath,
                    InviteAllowlistParseLimits.Default.MaximumBytes,
                    "allowlist",
                    out allowlistJson,
                    out error) ||
                !InviteAllowlistParser.TryParse(
                    Encoding.UTF8.GetBytes(allowlistJson),
                    InviteAllowlistParseLimits.Default,
                    out allowlist,
                    out allowlistError))
            {
                error = "Allowlist is missing or invalid: " + allowlistError;
                return false;
            }

            // Only the marker's directory must exist; the marker file itself is neither read nor
            // required here.
            if (!Directory.Exists(Path.GetDirectoryName(reloadMarkerPath)))
            {
                error = "Reload marker directory is missing.";
                return false;
            }

            string fingerprintSecret;
            byte[] secretBytes;
            // Trim removes surrounding whitespace, such as a trailing newline, before the secret
            // text is parsed.
            if (!PublicServerExternalFile.TryReadUtf8(
                    fingerprintSecretPath,
                    128,
                    "fingerprint secret",
                    out fingerprintSecret,
                    out error) ||
                !PublicServerSourceFingerprint.TryParseSecret(
                    fingerprintSecret.Trim(),
                    out secretBytes))
            {
                error = "Fingerprint secret is missing or invalid.";
                return false;
            }

            // Limits are copied field by field from the parsed configuration, with no further
            // checks in this method.
            PublicServerSecurityLimits securityLimits = new PublicServerSecurityLimits(
                configuration.AdmissionLimit,
                configuration.AdmissionWindowSeconds,
                configuration.FailedInviteLimit,
                configuration.FailedInviteWindowSeconds,
                configuration.RefusalSeconds,
                configuration.MaximumTrackedSources,
                configuration.MaximumTrackedInvites,
                configuration.GameplayViolationLimit,
                configuration.GameplayViolationWindowSeconds,
                configuration.GameplayActionLimit,
                configuration.GameplayActionWindowSeconds,
                configuration.SecurityEventLimitPerTick);
            try
            {
                // The attestation's validity window becomes the runtime's certificate window; no
                // dates are read from the certificate itself. The allowlist and reload-marker
                // paths are stored alongside the parsed allowlist.
                runtime = new PublicServerServerRuntimeConfiguration(
                    configuration.AccessMode,
                    configuration.ServerName,
                    configuration.ListenPort,
                    certificate,
                    privateKey,
                    attestation.ValidFromUtc,
                    attestation.ValidUntilUtc,
                    allowlistPath,
                    reloadMarkerPath,
                    allowlist,
                    secretBytes,
                    securityLimits);
            }
            finally
            {
                // The runtime constructor clones the secret, so clearing here wipes only the
                // loader's copy. The finally also clears it if the constructor throws.
                Array.Clear(secretBytes, 0, secretBytes.Length);
            }

            return true;
        }

        /// <summary>
        /// Resolves each referenced path through TryResolveSibling, relative to the configuration
        /// path, in a fixed order. The &amp;&amp; chain stops at the first failure, so error
        /// describes that material and the later outputs stay null.
        /// </summary>
        private static bool TryResolveMaterials(
            string configurationPath,
            PublicServerServerConfiguration configuration,
            out string certificate,
            out string privateKey,
            out string caCertificate,
            out string tlsAttestation,
            out string allowlist,
            out string reloadMarker,
            out string fingerprintSecret,
            out string error)
        {
            // Every out parameter must be assigned before returning, and the short-circuited chain
            // would otherwise leave the later ones unassigned.
            certificate = null;
            privateKey = null;
            caCertificate = null;
            tlsAttestation = null;
            allowlist = null;
            reloadMarker = null;
            fingerprintSecret = null;
            return PublicServerExternalFile.TryResolveSibling(
                    configurationPath,
                    configuration.CertificatePath,
                    "server certificate",
                    out certificate,
                    out error) &&
                PublicServerExternalFile.TryResolveSibling(
                    configurationPath,
                    configuration.PrivateKeyPath,
                    "server private key",
                    out privateKey,
                    out error) &&
                PublicServerExternalFile.TryResolveSibling(
                    configurationPath,
                    configuration.CaCertificatePath,
                    "CA certificate",
                    out caCertificate,
                    out error) &&
                PublicServerExternalFile.TryResolveSibling(
                    configurationPath,
                    configuration.TlsAttestationPath,
                    "TLS attestation",
                    out tlsAttestation,
                    out error) &&
                PublicServerExternalFile.TryResolveSibling(
                    configurationPath,
                    configuration.AllowlistPath,
                    "allowlist",
                    out allowlist,
                    out error) &&
                PublicServerExternalFile.TryResolveSibling(
                    configurationPath,
                    configuration.ReloadMarkerPath,
                    "reload marker",
                    out reloadMarker,
                    out error) &&
                PublicServerExternalFile.TryResolveSibling(
                    configurationPath,
                    configuration.FingerprintSecretPath,
                    "fingerprint secret",
                    out fingerprintSecret,
                    out error);
        }
    }

    /// <summary>
    /// Holds the result of a successful load, with every property set once in the constructor. The
    /// constructor is internal, so instances come from code in the same assembly, such as TryLoad.
    /// </summary>
    public sealed class PublicServerServerRuntimeConfiguration
    {
        internal PublicServerServerRuntimeConfiguration(
            PublicServerAccessMode accessMode,
            string serverName,
            ushort listenPort,
            string certificatePem,
            string privateKeyPem,
            DateTimeOffset certificateValidFromUtc,
            DateTimeOffset certificateValidUntilUtc,
            string allowlistPath,
            string reloadMarkerPath,
            InviteAllowlistSnapshot allowlist,
            byte[] fingerprintSecret,
            PublicServerSecurityLimits securityLimits)
        {
            AccessMode = accessMode;
            ServerName = serverName;
            ListenPort = listenPort;
            CertificatePem = certificatePem;
            PrivateKeyPem = privateKeyPem;
            CertificateValidFromUtc = certificateValidFromUtc;
            CertificateValidUntilUtc = certificateValidUntilUtc;
            AllowlistPath = allowlistPath;
            ReloadMarkerPath = reloadMarkerPath;
            Allowlist = allowlist;
            // Cloned so the caller can clear its own array without affecting the stored secret.
            FingerprintSecret = (byte[])fingerprintSecret.Clone();
            SecurityLimits = securityLimits;
        }

        public ushort ListenPort { get; }
        public PublicServerAccessMode AccessMode { get; }
        public string ServerName { get; }
        public string CertificatePem { get; }
        public string PrivateKeyPem { get; }
        public DateTimeOffset CertificateValidFromUtc { get; }
        public DateTimeOffset CertificateValidUntilUtc { get; }
        public string AllowlistPath { get; }
        public string ReloadMarkerPath { get; }
        public InviteAllowlistSnapshot Allowlist { get; }
        /// <summary>
        /// Returned without copying, so code in the assembly that reads it gets the stored array
        /// itself.
        /// </summary>
        internal byte[] FingerprintSecret { get; }
        public PublicServerSecurityLimits SecurityLimits { get; }
    }
}

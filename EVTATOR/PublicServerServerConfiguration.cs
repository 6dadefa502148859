/*
 * Holds server settings that code in the same assembly can set through the internal setters, while
 * any other code can only read them. It keeps the access mode, the listen port and several file
 * paths for certificates, keys, the allowlist, the reload marker and the fingerprint secret. It
 * also has the same limit integers as PublicServerSecurityLimits. Nothing has a default: strings
 * start as null and numbers start at zero until they are set.
 */
namespace EVTATOR
{
    /// <summary>Server configuration settings.</summary>
    public sealed class PublicServerServerConfiguration
    {
        public int SchemaVersion { get; internal set; }
        public PublicServerAccessMode AccessMode { get; internal set; }
        /// <summary>
        /// Because the type is ushort, the port can only be 0 to 65535.
        /// </summary>
        public ushort ListenPort { get; internal set; }
        public string CertificatePath { get; internal set; }
        public string PrivateKeyPath { get; internal set; }
        public string CaCertificatePath { get; internal set; }
        public string TlsAttestationPath { get; internal set; }
        public string ServerName { get; internal set; }
        public string AllowlistPath { get; internal set; }
        public string ReloadMarkerPath { get; internal set; }
        public string FingerprintSecretPath { get; internal set; }
        public int AdmissionLimit { get; internal set; }
        public int AdmissionWindowSeconds { get; internal set; }
        public int FailedInviteLimit { get; internal set; }
        public int FailedInviteWindowSeconds { get; internal set; }
        public int RefusalSeconds { get; internal set; }
        public int MaximumTrackedSources { get; internal set; }
        public int MaximumTrackedInvites { get; internal set; }
        public int GameplayViolationLimit { get; internal set; }
        public int GameplayViolationWindowSeconds { get; internal set; }
        public int GameplayActionLimit { get; internal set; }
        public int GameplayActionWindowSeconds { get; internal set; }
        public int SecurityEventLimitPerTick { get; internal set; }
    }
}

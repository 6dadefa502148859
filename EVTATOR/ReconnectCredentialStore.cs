/*
 * Defines the saved reconnect record and its self-check, turns endpoints into canonical host:port
 * keys, and computes jittered retry delays. IsValid calls ReconnectEndpointKey.TryCreate and
 * requires the stored key to equal its output, so keys must come from TryCreate before a record is
 * saved. A record may carry one PreviousSession, which is checked recursively but allowed only one
 * level deep.
 */
using System;
using System.Runtime.Serialization;

namespace EVTATOR
{
    [DataContract]
    public sealed class ReconnectCredentialRecord
    {
        // Do not change for a backward-compatible extension; increment and add a migration only for an incompatible layout.
        public const int CurrentSchemaVersion = 2;

        [DataMember(Name = "schemaVersion", IsRequired = true)]
        public int SchemaVersion { get; set; }

        [DataMember(Name = "endpointKey", IsRequired = true)]
        public string EndpointKey { get; set; }

        [DataMember(Name = "credential", IsRequired = true)]
        public string Credential { get; set; }

        [DataMember(Name = "offerIdLow", IsRequired = true)]
        public ulong OfferIdLow { get; set; }

        [DataMember(Name = "offerIdHigh", IsRequired = true)]
        public ulong OfferIdHigh { get; set; }

        [DataMember(Name = "state", IsRequired = true)]
        public ReconnectCredentialState State { get; set; }

        [DataMember(Name = "useIpc", IsRequired = false)]
        public bool UseIpc { get; set; }

        [DataMember(Name = "manualReconnectExpiresUtcTicks", IsRequired = false)]
        public long ManualReconnectExpiresUtcTicks { get; set; }

        [DataMember(Name = "previousSession", IsRequired = false, EmitDefaultValue = false)]
        public ReconnectCredentialRecord PreviousSession { get; set; }

        /// <summary>
        /// Every rule must hold. The key must come back unchanged from TryCreate, so "Host:7777"
        /// fails because it lowercases to "host:7777". The two offer id halves must not both be
        /// zero. A nonzero manual-reconnect expiry is allowed only in Active state. A
        /// PreviousSession is allowed only while PendingCommit, and it must be Active, have no
        /// session of its own, match EndpointKey and UseIpc, and pass IsValid itself.
        /// </summary>
        public bool IsValid() => SchemaVersion == CurrentSchemaVersion
                                 && ReconnectEndpointKey.TryCreate(EndpointKey, ServerBootstrap.DefaultPort, out var canonical)
                                 && string.Equals(EndpointKey, canonical, StringComparison.Ordinal)
                                 && IsCredentialFormatValid(Credential)
                                 && (OfferIdLow != 0 || OfferIdHigh != 0)
                                 && (State == ReconnectCredentialState.Active || State == ReconnectCredentialState.PendingCommit)
                                 && ManualReconnectExpiresUtcTicks >= 0
                                 && ManualReconnectExpiresUtcTicks <= DateTime.MaxValue.Ticks
                                 && (ManualReconnectExpiresUtcTicks == 0
                                     || State == ReconnectCredentialState.Active)
                                 && (PreviousSession == null
                                     || (State == ReconnectCredentialState.PendingCommit
                                         && PreviousSession.PreviousSession == null
                                         && PreviousSession.State == ReconnectCredentialState.Active
                                         && PreviousSession.EndpointKey == EndpointKey
                                         && PreviousSession.UseIpc == UseIpc
                                         && PreviousSession.IsValid()));

        // Unpadded base64url of exactly 32 bytes occupies 43 characters.
        public static bool IsCredentialFormatValid(string credential)
        {
            // Null and any length other than 43 are rejected before the characters are scanned.
            if (credential == null || credential.Length != 43)
                return false;

            foreach (var c in credential)
            {
                // Only the base64url alphabet passes, so '+', '/' and '=' padding from standard
                // base64 all fail.
                var allowed = (c >= 'A' && c <= 'Z')
                              || (c >= 'a' && c <= 'z')
                              || (c >= '0' && c <= '9')
                              || c == '-'
                              || c == '_';
                if (!allowed)
                    return false;
            }

            return true;
        }
    }

    public static class ReconnectEndpointKey
    {
        /// <summary>
        /// Passes defaultPort to the parser, then trims and lowercases the address and joins it
        /// with the port. On every failure key stays null, including an address that is empty or
        /// holds spaces, tabs or line breaks.
        /// </summary>
        public static bool TryCreate(string endpoint, ushort defaultPort, out string key)
        {
            key = null;
            if (!NetworkEndpointParser.TryParse(endpoint, defaultPort, out var parsed))
                return false;

            var address = parsed.Address.Trim().ToLowerInvariant();
            if (address.Length == 0
                || address.IndexOfAny(new[] { '\r', '\n', '\t', ' ' }) >= 0)
            {
                return false;
            }

            key = string.Format("{0}:{1}", address, parsed.Port);
            return true;
        }
    }

    public static class ReconnectRetrySchedule
    {
        /// <summary>
        /// Base delays are 0.5, 1, 2 and 4 seconds for attempts 0 to 3, and 5 seconds from attempt
        /// 4 on; negative attempts count as 0. jitterUnit is clamped to 0..1 and scales the base by
        /// 0.8 to 1.2. For example, attempt 2 with jitter 0.5 gives 2 seconds, and attempt 9 with
        /// jitter 1 gives 6 seconds.
        /// </summary>
        public static double GetDelaySeconds(int attempt, double jitterUnit)
        {
            var baseDelay = Math.Max(0, attempt) switch
            {
                0 => 0.5,
                1 => 1.0,
                2 => 2.0,
                3 => 4.0,
                _ => 5.0
            };
            var bounded = Math.Max(0.0, Math.Min(1.0, jitterUnit));
            return baseDelay * (0.8 + bounded * 0.4);
        }
    }
}

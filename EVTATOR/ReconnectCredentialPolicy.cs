/*
 * Decides, from a stored reconnect credential record, whether a manual reconnect may start,
 * whether its deadline has passed, and how to react to an admission result code. The correlation
 * helpers tie a record to an endpoint by exact string match and tie a pending record to a
 * particular offer. The policy checks reuse IsBoundToEndpoint. Every method is static and keeps no
 * state, and a null record always yields false.
 */
namespace EVTATOR
{
    public static class ReconnectCredentialCorrelation
    {
        public static bool IsBoundToEndpoint(
            ReconnectCredentialRecord record,
            string endpointKey)
        {
            // The ordinal comparison is case- and culture-sensitive, so "Host" does not match
            // "host"; a null endpointKey matches only a record whose EndpointKey is also null.
            return record != null
                && string.Equals(
                    record.EndpointKey,
                    endpointKey,
                    System.StringComparison.Ordinal);
        }

        public static bool Matches(
            ReconnectCredentialRecord record,
            string endpointKey,
            ulong offerIdLow,
            ulong offerIdHigh)
        {
            // Only a PendingCommit record can match, so an Active record with the same endpoint
            // and offer halves still returns false.
            return record != null
                && record.State == ReconnectCredentialState.PendingCommit
                && IsBoundToEndpoint(record, endpointKey)
                && record.OfferIdLow == offerIdLow
                && record.OfferIdHigh == offerIdHigh;
        }
    }

    public static class ReconnectCredentialPolicy
    {
        /// <summary>
        /// Manual reconnect is allowed only with an unexpired active record or a pending record
        /// that still holds a previous session, and only for the same endpoint.
        /// </summary>
        public static bool CanStartManualReconnect(
            bool isReconnectInProgress,
            ReconnectCredentialRecord record,
            string endpointKey,
            long nowUtcTicks)
        {
            if (isReconnectInProgress || record == null)
            {
                return false;
            }

            // The strict comparison means a deadline equal to now is not active: with expiry 100
            // and now 100, this is false while HasManualReconnectExpired returns true.
            bool hasActiveRecord =
                record.State == ReconnectCredentialState.Active
                && record.ManualReconnectExpiresUtcTicks > nowUtcTicks;
            // A pending record with a previous session qualifies whatever its deadline, because
            // the deadline is not checked here.
            bool hasRecoverablePending =
                record.State == ReconnectCredentialState.PendingCommit
                && record.PreviousSession != null;
            return (hasActiveRecord || hasRecoverablePending)
                && ReconnectCredentialCorrelation.IsBoundToEndpoint(
                    record,
                    endpointKey);
        }

        public static bool HasManualReconnectExpired(
            ReconnectCredentialRecord record,
            long nowUtcTicks)
        {
            // A zero deadline means none is set, so it never counts as expired.
            return record != null
                && record.ManualReconnectExpiresUtcTicks > 0
                && record.ManualReconnectExpiresUtcTicks <= nowUtcTicks;
        }

        public static bool ShouldClear(PlayerAdmissionResultCode code)
        {
            // CredentialInUse is not cleared here, because ShouldRetry handles it instead.
            return code == PlayerAdmissionResultCode.CredentialExpired
                || code == PlayerAdmissionResultCode.CredentialInvalid
                || code == PlayerAdmissionResultCode.ProtocolRejected;
        }

        public static bool ShouldRetry(PlayerAdmissionResultCode code)
        {
            return code == PlayerAdmissionResultCode.CredentialInUse;
        }

        /// <summary>
        /// CredentialExpired and CredentialInvalid both clear the record and start over, while
        /// ProtocolRejected only clears it.
        /// </summary>
        public static bool ShouldStartFreshAdmission(
            PlayerAdmissionResultCode code)
        {
            // These codes are a subset of ShouldClear's, so a fresh admission always follows a
            // clear.
            return code == PlayerAdmissionResultCode.CredentialExpired
                || code == PlayerAdmissionResultCode.CredentialInvalid;
        }
    }
}

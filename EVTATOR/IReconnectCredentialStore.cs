namespace EVTATOR
{
    /// <summary>
    /// Persistent store of the reconnect credential: a pending offer is saved, then marked active
    /// once the server confirms it; a team change keeps the previous session to fall back to.
    /// </summary>
    public interface IReconnectCredentialStore
    {
        bool TryLoad(out ReconnectCredentialRecord record, out string error);

        bool TrySavePending(
            string endpointKey,
            string credential,
            ulong offerIdLow,
            ulong offerIdHigh,
            bool useIpc,
            out string error,
            bool preservePreviousSession = false);

        bool TryRestorePreviousSession(long expiresUtcTicks, out string error);

        bool TryMarkActive(string endpointKey, ulong offerIdLow, ulong offerIdHigh, out string error);

        bool TrySetManualReconnectDeadline(long expiresUtcTicks, out string error);

        bool TryClear(out string error);
    }
}

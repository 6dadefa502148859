/*
 * Begins a reconnect at startup only when a stored credential exists and a connection was
 * requested during this run.
 */
namespace EVTATOR.UI
{
    public static class ReconnectStartupPolicy
    {
        public static bool ShouldBeginReconnect(
            bool hasStoredCredential,
            bool connectionWasRequestedThisRun)
        {
            return hasStoredCredential && connectionWasRequestedThisRun;
        }
    }
}

namespace EVTATOR
{
    /// <summary>
    /// Lifecycle of a stored reconnect credential.
    /// </summary>
    public enum ReconnectCredentialState
    {
        PendingCommit,
        Active
    }
}

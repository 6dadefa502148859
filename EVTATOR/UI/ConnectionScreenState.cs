namespace EVTATOR.UI
{
    /// <summary>
    /// What the connection screen shows.
    /// </summary>
    public enum ConnectionScreenState
    {
        NotConnected,
        Connecting,
        Handshake,
        AdmissionPending,
        Reconnecting,
        Connected,
        Cancelled,
        Failure
    }
}

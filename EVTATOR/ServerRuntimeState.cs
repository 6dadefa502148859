namespace EVTATOR
{
    /// <summary>
    /// Lifecycle state of the server process as published in its status snapshot.
    /// </summary>
    public enum ServerRuntimeState
    {
        Starting,
        Ready,
        Degraded,
        Stopping
    }
}

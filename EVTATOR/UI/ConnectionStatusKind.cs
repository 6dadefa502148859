namespace EVTATOR.UI
{
    /// <summary>
    /// Kind of a connection status message.
    /// </summary>
    public enum ConnectionStatusKind
    {
        Information,
        Progress,
        Success,
        Error
    }
}

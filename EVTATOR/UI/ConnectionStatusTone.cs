namespace EVTATOR.UI
{
    /// <summary>
    /// Colour tone of the connection status line.
    /// </summary>
    public enum ConnectionStatusTone
    {
        Neutral,
        Warning,
        Negative
    }
}

namespace EVTATOR.UI
{
    /// <summary>
    /// Connection step that a status line or a watchdog timeout refers to.
    /// </summary>
    public enum ConnectionStatusStage
    {
        Configuration,
        Endpoint,
        AccessKey,
        TeamKey,
        Transport,
        Session,
        Admission,
        Recovery
    }
}

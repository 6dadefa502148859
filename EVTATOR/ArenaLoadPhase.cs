namespace EVTATOR
{
    /// <summary>
    /// Phase of a server load test. Pending until the test starts, then warmup, load and
    /// recovery in turn, and Complete once all three have elapsed.
    /// </summary>
    public enum ArenaLoadPhase
    {
        Pending,
        WaitingForSessions,
        Warmup,
        Load,
        Recovery,
        Complete
    }
}

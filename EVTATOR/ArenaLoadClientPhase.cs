namespace EVTATOR
{
    /// <summary>
    /// Phase of a load-test client run.
    /// </summary>
    public enum ArenaLoadClientPhase
    {
        Warmup,
        Load,
        Recovery,
        PostSummary,
        Complete
    }
}

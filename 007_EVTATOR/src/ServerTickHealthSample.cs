namespace EVTATOR
{
    /// <summary>
    /// Last tick health reading of the operations status system. That system is created
    /// disabled and nothing reads the sample yet, so it holds no values.
    /// </summary>
    public readonly struct ServerTickHealthSample
    {
    }
}

namespace EVTATOR
{
    /// <summary>
    /// Tick health tracking of the operations status system. That system is created disabled
    /// and nothing reads the monitor yet, so it holds no state.
    /// </summary>
    public sealed class ServerTickHealthMonitor
    {
    }
}

namespace EVTATOR
{
    /// <summary>
    /// Where the local warp presentation stands, from the request to the arrival.
    /// </summary>
    public enum ClientWarpPresentationPhase
    {
        None,
        Pending,
        Synchronization,
        Travel,
        Complete
    }
}

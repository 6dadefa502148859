namespace EVTATOR
{
    /// <summary>
    /// Why a fixed-window rate limiter allowed or refused a key.
    /// </summary>
    public enum PublicServerRateLimitReason
    {
        Allowed,
        LimitExceeded,
        DenyActive,
        TrackingCapacityReached
    }
}

namespace EVTATOR
{
    /// <summary>
    /// Direction of a warp presentation: leaving or arriving.
    /// </summary>
    public enum WarpTravelMode
    {
        Departure,
        Arrival
    }
}

namespace EVTATOR.UI
{
    /// <summary>
    /// Icon shown with a major HUD event.
    /// </summary>
    public enum MajorEventIcon
    {
        None,
        Death,
        ShipDestroyed
    }
}

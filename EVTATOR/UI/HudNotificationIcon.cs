namespace EVTATOR.UI
{
    /// <summary>
    /// Icon shown beside a HUD notification.
    /// </summary>
    public enum HudNotificationIcon
    {
        None,
        LevelUp,
        UpgradesReset,
        ShipDestroyed,
        Warning,
        Warp,
        WarpArrival
    }
}

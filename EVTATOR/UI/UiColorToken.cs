namespace EVTATOR.UI
{
    /// <summary>
    /// Theme colour roles that UiThemeDefinition resolves to colours.
    /// </summary>
    public enum UiColorToken
    {
        Backdrop,
        Surface,
        SurfaceElevated,
        Border,
        TextPrimary,
        TextSecondary,
        Accent,
        Positive,
        Warning,
        Negative
    }
}

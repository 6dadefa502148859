namespace EVTATOR
{
    /// <summary>
    /// Colour of a team palette that a visual takes.
    /// </summary>
    public enum TeamVisualColorRole
    {
        Surface,
        Core,
        Accent,
        Light
    }
}

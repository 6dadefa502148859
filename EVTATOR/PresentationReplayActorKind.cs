namespace EVTATOR
{
    /// <summary>
    /// Kind of a recorded replay actor; stored as one byte in the replay file.
    /// </summary>
    public enum PresentationReplayActorKind : byte
    {
        Ship,
        Asteroid,
        Projectile,
        DefenseDrone
    }
}

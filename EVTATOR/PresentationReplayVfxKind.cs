namespace EVTATOR
{
    /// <summary>
    /// Kind of a recorded replay effect; stored as one byte in the replay file.
    /// </summary>
    public enum PresentationReplayVfxKind : byte
    {
        Muzzle,
        Hit,
        AsteroidDestruction
    }
}

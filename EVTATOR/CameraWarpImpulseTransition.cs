namespace EVTATOR
{
    /// <summary>
    /// Change of the camera warp impulse reported by CameraWarpImpulseState.Advance.
    /// </summary>
    public enum CameraWarpImpulseTransition
    {
        None,
        Start,
        Exit
    }
}

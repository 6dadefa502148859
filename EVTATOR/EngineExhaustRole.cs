using System;

namespace EVTATOR
{
    /// <summary>
    /// Thrust directions an engine exhaust fires for; combinable.
    /// </summary>
    [Flags]
    public enum EngineExhaustRole
    {
        Forward = 1 << 0,
        Backward = 1 << 1,
        StrafeLeft = 1 << 2,
        StrafeRight = 1 << 3,
        TurnClockwise = 1 << 4,
        TurnCounterClockwise = 1 << 5
    }
}

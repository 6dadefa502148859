using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Start and exit latches that prevent repeated warp impulses across frames.
    /// </summary>
    public struct CameraWarpImpulseState
    {
        /// <summary>
        /// Both latches only ever go from false to true, so each impulse fires at most once for the
        /// lifetime of this value; a fresh default value is needed for the next warp.
        /// </summary>
        private bool started;
        private bool completed;

        /// <summary>
        /// Advances the start/exit latches for an observed warp phase.
        /// </summary>
        /// <param name="phase">Observed warp presentation phase.</param>
        /// <returns>Start only for the first Travel/Synchronization, Exit only for the first Complete after start, otherwise None.</returns>
        public CameraWarpImpulseTransition Advance(ClientWarpPresentationPhase phase)
        {
            if (!started &&
                (phase == ClientWarpPresentationPhase.Travel ||
                 phase == ClientWarpPresentationPhase.Synchronization))
            {
                started = true;
                return CameraWarpImpulseTransition.Start;
            }

            // Exit requires a prior Start, so a Complete phase seen without an observed travel
            // produces no exit impulse.
            if (started && !completed && phase == ClientWarpPresentationPhase.Complete)
            {
                completed = true;
                return CameraWarpImpulseTransition.Exit;
            }

            return CameraWarpImpulseTransition.None;
        }
    }
}

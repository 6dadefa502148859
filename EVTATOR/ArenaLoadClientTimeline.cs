/*
 * Converts the server's start tick into seconds of load time elapsed at the current tick.
 */
namespace EVTATOR
{
    using Unity.NetCode;

    /// <summary>
    /// Converts the server start tick into elapsed load time.
    /// </summary>
    public static class ArenaLoadClientTimeline
    {
        public static double ElapsedSeconds(
            uint startTickSerialized,
            NetworkTick currentTick,
            int simulationTickRate)
        {
            // An unset start tick, an invalid current tick or a non-positive rate yields 0 instead
            // of failing.
            if (startTickSerialized == 0u || !currentTick.IsValid || simulationTickRate <= 0)
            {
                return 0d;
            }
            var start = new NetworkTick { SerializedData = startTickSerialized };
            int elapsedTicks = currentTick.TicksSince(start);
            // Example: 300 ticks since the start at 60 ticks per second gives 5.0 s; a current
            // tick before the start is clamped to 0.
            return (double)System.Math.Max(0, elapsedTicks) / simulationTickRate;
        }
    }
}

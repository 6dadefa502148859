/*
 * Turns a death event's tick counters into seconds remaining, seconds elapsed and a progress
 * fraction for the major-event overlay.
 */
using Unity.NetCode;

namespace EVTATOR.UI
{
    public readonly struct PlayerMajorEventTiming
    {
        public PlayerMajorEventTiming(
            double remainingSeconds,
            float progress,
            double elapsedSeconds = 0)
        {
            RemainingSeconds = remainingSeconds;
            Progress = progress;
            // Negative elapsed values are stored as 0, and HasElapsed treats a negative
            // requirement as 0.
            ElapsedSeconds = System.Math.Max(0, elapsedSeconds);
        }

        public double RemainingSeconds { get; }
        public float Progress { get; }
        public double ElapsedSeconds { get; }

        public bool HasElapsed(double requiredSeconds)
        {
            return ElapsedSeconds >= System.Math.Max(0, requiredSeconds);
        }
    }

    public static class PlayerMajorEventTimeline
    {
        public static PlayerMajorEventTiming Calculate(
            uint startedAtTick,
            uint durationTicks,
            uint revealDurationTicks,
            NetworkTick currentTick,
            int simulationTickRate)
        {
            // A zero duration or a non-positive tick rate yields an all-zero timing.
            if (durationTicks == 0 || simulationTickRate <= 0)
            {
                return new PlayerMajorEventTiming(0, 0, 0);
            }

            long elapsedTicks = 0;
            // A start tick of 0 or an invalid current tick leaves elapsed at 0; negative tick
            // differences are clamped to 0.
            if (startedAtTick != 0 && currentTick.IsValid)
            {
                var startedTick = new NetworkTick { SerializedData = startedAtTick };
                elapsedTicks = System.Math.Max(0, currentTick.TicksSince(startedTick));
            }

            var remainingTicks = System.Math.Max(0, durationTicks - elapsedTicks);
            // Progress counts down over the part of the duration after the reveal. With duration
            // 600, reveal 120, 60 ticks per second and 300 ticks elapsed, this gives 300 remaining
            // ticks, progress 300/480 = 0.625, 5 s remaining and 5 s elapsed. During the reveal
            // the ratio exceeds 1 and is clamped to 1.
            var totalSeconds = System.Math.Max(
                1,
                (long)durationTicks - revealDurationTicks);
            var remainingSeconds = (double)remainingTicks / simulationTickRate;
            return new PlayerMajorEventTiming(
                remainingSeconds,
                System.Math.Min(
                    1f,
                    (float)(remainingTicks / (double)totalSeconds)),
                (double)elapsedTicks / simulationTickRate);
        }
    }
}

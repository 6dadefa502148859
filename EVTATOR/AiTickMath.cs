using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    public static class AiTickMath
    {
        /// <returns>
        /// The number of whole ticks covering at least <paramref name="seconds"/>.
        /// Zero is returned for non-positive durations.
        /// </returns>
        public static uint SecondsToTicks(float seconds, uint tickRate)
        {
            // Ceil rounds up, so 0.11 s at 60 ticks per second gives 7 ticks. A tick rate of 0 is
            // treated as 1.
            return (uint)math.max(0, (int)math.ceil(math.max(0f, seconds) * math.max(1u, tickRate)));
        }

        /// <summary>
        /// The phase is deterministic and varies by entity across one cadence interval.
        /// </summary>
        public static uint CalculatePhase(Entity entity, uint intervalTicks)
        {
            var sanitizedInterval = math.max(1u, intervalTicks);
            // Hashing index and version spreads entities across the interval so they do not all
            // update on the same tick.
            return math.hash(new uint2((uint)entity.Index, (uint)entity.Version)) % sanitizedInterval;
        }

        /// <summary>
        /// Advances <paramref name="deadline"/> by whole intervals past <paramref name="current"/>.
        /// Catch-up consumes every overdue interval exactly once.
        /// </summary>
        public static NetworkTick AdvanceToFirstFuture(
            NetworkTick deadline,
            NetworkTick current,
            uint intervalTicks)
        {
            var sanitizedInterval = math.max(1u, intervalTicks);
            // If the deadline is not overdue this is 0, and the deadline still moves forward one
            // interval.
            var overdueTicks = (uint)math.max(0, current.TicksSince(deadline));
            // Adding one interval beyond the overdue whole intervals always lands strictly after
            // current. With interval 10 and 25 ticks overdue, this is 3 intervals, ending 5 ticks
            // ahead.
            var periodicAdvances = overdueTicks / sanitizedInterval + 1u;
            deadline.Add(periodicAdvances * sanitizedInterval);
            return deadline;
        }
    }
}

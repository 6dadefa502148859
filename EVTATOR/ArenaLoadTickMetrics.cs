using System;

namespace EVTATOR
{
    /// <summary>
    /// Tick timing arithmetic of the server load test.
    /// </summary>
    public static class ArenaLoadTickMetrics
    {
        /// <summary>
        /// Execution time between two stopwatch timestamps; fails for a missing start, an end
        /// before the start or a non-positive frequency.
        /// </summary>
        public static bool TryCalculateExecutionMilliseconds(
            long startedTimestamp,
            long endTimestamp,
            long frequency,
            out double milliseconds)
        {
            milliseconds = 0;
            if (startedTimestamp <= 0 || endTimestamp < startedTimestamp || frequency <= 0)
                return false;
            milliseconds = (endTimestamp - startedTimestamp) * 1000.0 / frequency;
            return true;
        }

        /// <summary>
        /// Time the server lags behind its nominal tick schedule: each completed interval adds
        /// what it took beyond one nominal tick, and shorter intervals pay the backlog back
        /// down to zero.
        /// </summary>
        public static double AdvanceBacklog(
            double backlogSeconds,
            double completedIntervalSeconds,
            double nominalSeconds)
        {
            if (double.IsNaN(completedIntervalSeconds) || double.IsInfinity(completedIntervalSeconds))
                return backlogSeconds;
            return Math.Max(0, backlogSeconds + completedIntervalSeconds - nominalSeconds);
        }
    }
}

using System;

namespace EVTATOR
{
    /// <summary>
    /// Tick health tracking of the operations status system. Each server tick reports the real
    /// time it ran at and the simulated time it advanced. The server turns degraded once its tick
    /// p99 or its backlog has stayed over the limit for the degradation window, and recovers once
    /// both have stayed within their limits for the recovery window.
    /// </summary>
    public sealed class ServerTickHealthMonitor
    {
        /// <summary>
        /// The p99 and the tick rate are taken over this many recent tick intervals.
        /// </summary>
        public const int SampleCapacity = 256;

        private readonly double maximumTickP99Milliseconds;
        private readonly double maximumBacklogSeconds;
        private readonly double degradationWindowSeconds;
        private readonly double recoveryWindowSeconds;
        private readonly double[] intervals = new double[SampleCapacity];
        private readonly double[] sorted = new double[SampleCapacity];
        private int count;
        private int next;
        private double intervalSum;
        private double lastTickAtSeconds = double.NaN;
        private double backlogSeconds;
        private double unhealthySinceSeconds = double.NaN;
        private double healthySinceSeconds = double.NaN;
        private bool degraded;

        public ServerTickHealthMonitor(
            double maximumTickP99Milliseconds,
            double maximumBacklogSeconds,
            double degradationWindowSeconds,
            double recoveryWindowSeconds)
        {
            this.maximumTickP99Milliseconds = maximumTickP99Milliseconds;
            this.maximumBacklogSeconds = maximumBacklogSeconds;
            this.degradationWindowSeconds = degradationWindowSeconds;
            this.recoveryWindowSeconds = recoveryWindowSeconds;
        }

        /// <summary>
        /// Records one tick. nowSeconds is a monotonic real clock; simulatedSeconds is the world
        /// time the tick advanced. Simulation that runs ahead of real time earns no credit, so the
        /// backlog never drops below zero.
        /// </summary>
        public ServerTickHealthSample RecordTick(double nowSeconds, double simulatedSeconds)
        {
            if (!double.IsNaN(lastTickAtSeconds))
            {
                double interval = Math.Max(0d, nowSeconds - lastTickAtSeconds);
                if (count == SampleCapacity)
                {
                    intervalSum -= intervals[next];
                }
                else
                {
                    count++;
                }

                intervals[next] = interval;
                intervalSum += interval;
                next = (next + 1) % SampleCapacity;
                backlogSeconds = Math.Max(0d, backlogSeconds + interval - Math.Max(0d, simulatedSeconds));
            }

            lastTickAtSeconds = nowSeconds;
            double p99Milliseconds = Percentile99() * 1000d;
            double tickRate = count > 0 && intervalSum > 0d ? count / intervalSum : 0d;
            bool p99Exceeded = p99Milliseconds > maximumTickP99Milliseconds;
            bool backlogExceeded = backlogSeconds > maximumBacklogSeconds;
            if (p99Exceeded || backlogExceeded)
            {
                healthySinceSeconds = double.NaN;
                if (double.IsNaN(unhealthySinceSeconds)) unhealthySinceSeconds = nowSeconds;
                if (!degraded && nowSeconds - unhealthySinceSeconds >= degradationWindowSeconds) degraded = true;
            }
            else
            {
                unhealthySinceSeconds = double.NaN;
                if (double.IsNaN(healthySinceSeconds)) healthySinceSeconds = nowSeconds;
                if (degraded && nowSeconds - healthySinceSeconds >= recoveryWindowSeconds) degraded = false;
            }

            return new ServerTickHealthSample(tickRate, p99Milliseconds, backlogSeconds, p99Exceeded, backlogExceeded, degraded);
        }

        private double Percentile99()
        {
            if (count == 0)
            {
                return 0d;
            }

            Array.Copy(intervals, sorted, count);
            Array.Sort(sorted, 0, count);
            int index = Math.Max(0, (int)Math.Ceiling(count * 0.99d) - 1);
            return sorted[index];
        }
    }
}

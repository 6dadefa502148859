/*
 * Times each server simulation tick for the load telemetry system. It stays disabled until Start
 * allocates arrays sized for the run and sets the shared timing singleton to recording. At the end
 * of each predicted simulation update it reads the tick's start timestamp from that singleton and
 * stores the tick's duration and a running backlog figure at index Count. The telemetry system
 * reads slices through CopyRange and GetMaximumBacklog, and ends recording through Stop.
 */
using System;
using System.Diagnostics;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine.Scripting;

namespace EVTATOR
{
    /// <summary>
    /// Records simulation tick execution time in the server world.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderLast = true)]
    [UpdateAfter(typeof(ArenaLoadServerTickStartSystem))]
    public partial class ArenaLoadServerTickRecorderSystem : SystemBase
    {
        /// <summary>
        /// Parallel arrays: index i holds tick i's duration and the backlog after it; entries from
        /// Count onward are unused.
        /// </summary>
        private double[] durationsMilliseconds;
        private double[] backlogsSeconds;
        private long lastTimestamp;
        private double nominalSeconds;
        private double backlogSeconds;
        private double maximumBacklogSeconds;
        private EntityQuery timingQuery;

        internal int Count { get; private set; }
        internal bool Overflowed { get; private set; }
        internal bool TimingInvalid { get; private set; }
        internal bool IsStarted
        {
            get { return durationsMilliseconds != null && backlogsSeconds != null; }
        }
        internal double MaximumBacklogSeconds
        {
            get { return maximumBacklogSeconds; }
        }

        [Preserve]
        protected override void OnCreate()
        {
            timingQuery = GetEntityQuery(
                ComponentType.ReadWrite<ArenaLoadServerTickTimingState>());
            // The system stays disabled until Start runs.
            Enabled = false;
        }

        internal void Start(double totalDurationSeconds, int simulationTickRate)
        {
            int capacity;
            try
            {
                capacity = checked(
                    (int)Math.Ceiling(totalDurationSeconds * simulationTickRate) + 1);
            }
            catch (OverflowException)
            {
                // A duration times rate too large for an int is reported as an
                // InvalidOperationException.
                throw new InvalidOperationException("Arena load tick storage capacity overflowed.");
            }
            durationsMilliseconds = new double[capacity];
            backlogsSeconds = new double[capacity];
            Count = 0;
            Overflowed = false;
            TimingInvalid = false;
            nominalSeconds = 1.0 / simulationTickRate;
            backlogSeconds = 0;
            maximumBacklogSeconds = 0;
            // The first tick's interval is measured from this call.
            lastTimestamp = Stopwatch.GetTimestamp();
            ArenaLoadServerTickTimingState timingState = GetTimingState();
            // The start timestamp is cleared so a stale value cannot time the first tick.
            timingState.StartedTimestamp = 0;
            timingState.IsRecording = 1;
            timingQuery.SetSingleton(timingState);
            Enabled = true;
        }

        internal void Stop()
        {
            // A missing singleton is tolerated here. The arrays are not freed, so data stays
            // readable after Stop.
            if (!timingQuery.IsEmptyIgnoreFilter)
            {
                ArenaLoadServerTickTimingState timingState = timingQuery.GetSingleton<ArenaLoadServerTickTimingState>();
                timingState.StartedTimestamp = 0;
                timingState.IsRecording = 0;
                timingQuery.SetSingleton(timingState);
            }
            Enabled = false;
        }

        internal double[] CopyRange(int startInclusive, int endExclusive)
        {
            EnsureStarted();
            // The range is clamped to what was recorded. For example, -1..500 with Count 300 reads
            // 0..300, and a start past the end gives an empty array.
            int start = Math.Max(0, Math.Min(startInclusive, Count));
            int end = Math.Max(start, Math.Min(endExclusive, Count));
            double[] values = new double[end - start];
            Array.Copy(durationsMilliseconds, start, values, 0, values.Length);
            return values;
        }

        internal double GetMaximumBacklog(int startInclusive, int endExclusive)
        {
            EnsureStarted();
            int start = Math.Max(0, Math.Min(startInclusive, Count));
            int end = Math.Max(start, Math.Min(endExclusive, Count));
            double maximum = 0;
            for (int i = start; i < end; i++)
                maximum = Math.Max(maximum, backlogsSeconds[i]);
            return maximum;
        }

        [Preserve]
        protected override void OnUpdate()
        {
            if (!IsStarted)
            {
                Enabled = false;
                return;
            }
            // All tracked jobs are completed first, so the end timestamp includes job work
            // scheduled during the tick.
            EntityManager.CompleteAllTrackedJobs();
            long endTimestamp = Stopwatch.GetTimestamp();
            ArenaLoadServerTickTimingState timingState = GetTimingState();
            // A missing start timestamp marks timing invalid and skips the tick; the flag stays
            // set until the next Start.
            if (timingState.IsRecording == 0 || timingState.StartedTimestamp <= 0)
            {
                TimingInvalid = true;
                return;
            }
            // Wall time since the previous recorded tick ended, which feeds the backlog.
            double completedIntervalSeconds = (double)(endTimestamp - lastTimestamp) / Stopwatch.Frequency;
            double durationMilliseconds;
            if (!ArenaLoadTickMetrics.TryCalculateExecutionMilliseconds(
                    timingState.StartedTimestamp,
                    endTimestamp,
                    Stopwatch.Frequency,
                    out durationMilliseconds))
            {
                TimingInvalid = true;
                return;
            }
            lastTimestamp = endTimestamp;
            // The start timestamp is cleared after use, so each tick must supply a fresh one.
            timingState.StartedTimestamp = 0;
            timingQuery.SetSingleton(timingState);
            backlogSeconds = ArenaLoadTickMetrics.AdvanceBacklog(
                backlogSeconds,
                completedIntervalSeconds,
                nominalSeconds);
            maximumBacklogSeconds = Math.Max(maximumBacklogSeconds, backlogSeconds);
            // When the arrays are full, the backlog maximum still updates, but the tick is dropped
            // and Overflowed is set.
            if (Count >= durationsMilliseconds.Length)
            {
                Overflowed = true;
                return;
            }
            durationsMilliseconds[Count] = durationMilliseconds;
            backlogsSeconds[Count] = backlogSeconds;
            Count++;
        }

        private ArenaLoadServerTickTimingState GetTimingState()
        {
            if (timingQuery.IsEmptyIgnoreFilter)
                throw new InvalidOperationException("Arena load tick timing singleton is missing from the server world.");
            return timingQuery.GetSingleton<ArenaLoadServerTickTimingState>();
        }

        private void EnsureStarted()
        {
            if (!IsStarted)
                throw new InvalidOperationException("Arena load tick recorder must be started before samples are read.");
        }
    }
}

/*
 * Tracks a one-shot run through warmup, load and recovery windows, measured from a start time the
 * caller supplies. TryStart arms the clock once the live session count equals the configured
 * count. GetPhase works out the phase from elapsed time on each call, and TryComplete latches the
 * finished state. Callers pass their own clock value to every method, so all three calls must use
 * the same time base.
 */
using System;

namespace EVTATOR
{
    public sealed class ArenaLoadPhaseClock
    {
        /// <summary>
        /// Must be positive. TryStart needs an exact match, so 4 expected and 5 active does not
        /// start.
        /// </summary>
        private readonly int expectedSessions;
        private readonly double warmupSeconds;
        private readonly double loadSeconds;
        private readonly double recoverySeconds;
        private double startedAt;
        private bool started;
        private bool completed;

        public ArenaLoadPhaseClock(
            int expectedSessions,
            double warmupSeconds,
            double loadSeconds,
            double recoverySeconds)
        {
            if (expectedSessions <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(expectedSessions));
            }

            this.expectedSessions = expectedSessions;
            this.warmupSeconds = warmupSeconds;
            this.loadSeconds = loadSeconds;
            this.recoverySeconds = recoverySeconds;
        }

        public ArenaLoadPhase Phase { get; private set; }
        public double StartedAt => startedAt;

        /// <summary>
        /// Returns false on every call after a successful start, so the start time is fixed once
        /// set.
        /// </summary>
        public bool TryStart(int activeSessions, double now)
        {
            if (started || activeSessions != expectedSessions)
            {
                return false;
            }

            started = true;
            startedAt = now;
            Phase = ArenaLoadPhase.Warmup;
            return true;
        }

        public ArenaLoadPhase GetPhase(double now)
        {
            if (!started)
            {
                return ArenaLoadPhase.WaitingForSessions;
            }

            if (completed)
            {
                return ArenaLoadPhase.Complete;
            }

            // Clamped at zero so a time before the start reads as warmup. With warmup 10, load 60
            // and recovery 20, elapsed 65 is Load, 70 is Recovery and 90 is Complete, because each
            // upper bound is exclusive.
            double elapsed = Math.Max(0d, now - startedAt);
            if (elapsed < warmupSeconds)
            {
                Phase = ArenaLoadPhase.Warmup;
                return ArenaLoadPhase.Warmup;
            }

            if (elapsed < warmupSeconds + loadSeconds)
            {
                Phase = ArenaLoadPhase.Load;
                return ArenaLoadPhase.Load;
            }

            if (elapsed < warmupSeconds + loadSeconds + recoverySeconds)
            {
                Phase = ArenaLoadPhase.Recovery;
                return ArenaLoadPhase.Recovery;
            }

            return ArenaLoadPhase.Complete;
        }

        public bool TryComplete(double now)
        {
            // Succeeds only once the recovery window has fully elapsed. After that, GetPhase
            // returns Complete without looking at the time.
            if (completed || GetPhase(now) != ArenaLoadPhase.Complete)
            {
                return false;
            }

            completed = true;
            Phase = ArenaLoadPhase.Complete;
            return true;
        }
    }
}

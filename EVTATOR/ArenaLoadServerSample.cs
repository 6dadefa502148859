/*
 * Describes one sampled row of server load-test telemetry: the phase and time span, tick rate and
 * tick timing, process and cgroup CPU and memory, live session and entity counts, and network byte
 * counters. It is a plain data struct; each telemetry source has an availability flag paired with
 * a status string.
 */
namespace EVTATOR
{
    /// <summary>
    /// One periodic server measurement taken during a load test.
    /// </summary>
    public struct ArenaLoadServerSample
    {
        /// <summary>
        /// Elapsed time of the sample within the run, while SampleDurationSeconds is the span this
        /// sample covers.
        /// </summary>
        public double ElapsedSeconds;
        public double SampleDurationSeconds;
        public ArenaLoadPhase Phase;
        public double TickRate;
        public double TickDurationMilliseconds;
        public double TickDurationP99Milliseconds;
        public double ContinuousCatchupSeconds;
        public bool TickStorageOverflowed;
        public double ProcessCpuPercent;
        public double CgroupCpuPercent;
        public long ProcessWorkingSetBytes;
        public ulong ContainerMemoryBytes;
        public bool CgroupTelemetryAvailable;
        public bool ProcessTelemetryAvailable;
        public string CgroupTelemetryStatus;
        public string ProcessTelemetryStatus;
        public ulong CgroupThrottledCountDelta;
        public ulong CgroupThrottledMicrosecondsDelta;
        public int ActiveSessions;
        public int TransportConnections;
        public int Projectiles;
        public int Pickups;
        public int CombatEvents;
        public int DropRequests;
        public ulong NetworkRxBytesTotal;
        public ulong NetworkTxBytesTotal;
        /// <summary>
        /// Delta fields cover one sample span and can be divided by SampleDurationSeconds to give a
        /// rate, for example 125000 bytes over 1 s is 1 megabit per second.
        /// </summary>
        public ulong NetworkRxBytesDelta;
        public ulong NetworkTxBytesDelta;
        public double AverageRttMilliseconds;
        public double AverageRttDeviationMilliseconds;
        public double AverageSnapshotAckPercent;
    }
}

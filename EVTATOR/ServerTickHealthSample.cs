namespace EVTATOR
{
    /// <summary>
    /// Tick health reading of the operations status system after one server tick: the figures
    /// of the status snapshot, which limits they pass, and whether the server is degraded.
    /// </summary>
    public readonly struct ServerTickHealthSample
    {
        public ServerTickHealthSample(
            double actualTickRate,
            double tickP99Milliseconds,
            double continuousBacklogSeconds,
            bool tickP99Exceeded,
            bool backlogExceeded,
            bool isDegraded)
        {
            ActualTickRate = actualTickRate;
            TickP99Milliseconds = tickP99Milliseconds;
            ContinuousBacklogSeconds = continuousBacklogSeconds;
            TickP99Exceeded = tickP99Exceeded;
            BacklogExceeded = backlogExceeded;
            IsDegraded = isDegraded;
        }

        /// <summary>
        /// Ticks per real second over the recent tick intervals.
        /// </summary>
        public double ActualTickRate { get; }
        /// <summary>
        /// 99th percentile of the real time between recent ticks, in milliseconds.
        /// </summary>
        public double TickP99Milliseconds { get; }
        /// <summary>
        /// Real time the simulation has fallen behind and not yet caught up, in seconds.
        /// </summary>
        public double ContinuousBacklogSeconds { get; }
        public bool TickP99Exceeded { get; }
        public bool BacklogExceeded { get; }
        public bool IsDegraded { get; }
    }
}

using System;

namespace EVTATOR
{
    /// <summary>
    /// The plan of an arena load test, shared by the server and every load client: phase lengths,
    /// what the bots do, the gates the server summary must pass and one entry per client.
    /// Read from JSON by ArenaLoadTestConfigJson.
    /// </summary>
    public sealed class ArenaLoadTestConfig
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// "random" gives each client process a fresh seed; "fixed" uses Client.Seed.
        /// </summary>
        public string SeedMode { get; set; } = "fixed";

        public double WarmupSeconds { get; set; }
        public double LoadSeconds { get; set; }
        public double RecoverySeconds { get; set; }
        public double SampleIntervalSeconds { get; set; }
        public ActionSettings Actions { get; set; } = new ActionSettings();
        public GateSettings Gates { get; set; } = new GateSettings();
        public BandwidthWarningSettings BandwidthWarnings { get; set; } = new BandwidthWarningSettings();
        public Client[] Clients { get; set; } = Array.Empty<Client>();

        public sealed class ActionSettings
        {
            public bool MovementEnabled { get; set; }
            public bool FireEnabled { get; set; }
            public bool PickupEnabled { get; set; }
            public double DirectionChangeIntervalSeconds { get; set; }
            public double AimChangeIntervalSeconds { get; set; }
            public double FirePulseIntervalSeconds { get; set; }
        }

        public sealed class GateSettings
        {
            public double MinimumTickRate { get; set; }
            public double MaximumP99TickDurationMilliseconds { get; set; }
            public double MaximumContinuousCatchupSeconds { get; set; }
            public double MaximumCpuAveragePercent { get; set; }
            public double MaximumCpuP95Percent { get; set; }
            public bool AllowCpuThrottling { get; set; }
            public double MaximumProcessMemoryGigabytes { get; set; }
            public double MaximumContainerMemoryGigabytes { get; set; }
            public double MaximumMemoryGrowthPercent { get; set; }
        }

        public sealed class BandwidthWarningSettings
        {
            public double MaximumOutboundAverageMegabitsPerSecond { get; set; }
            public double MaximumOutboundP95MegabitsPerSecond { get; set; }
            public double MaximumInboundAverageMegabitsPerSecond { get; set; }
            public double MaximumInboundP95MegabitsPerSecond { get; set; }
        }

        public sealed class Client
        {
            public int Seed { get; set; }
        }
    }
}

using System;
using System.Security.Cryptography;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateAfter(typeof(PublicServerAllowlistReloadSystem))]
    public class PublicServerOperationsStatusSystem : SystemBase
    {
        private ServerOperationsRuntimeOptions options;
        private ServerStatusPublisher publisher;
        private PublicServerStatusPublisher publicPublisher;
        private ServerTickHealthMonitor healthMonitor;
        private ServerTickHealthSample lastHealth;
        private Guid serverInstanceId;
        private Entity healthStateEntity;
        private System.DateTimeOffset processStartedUtc;
        private int processId;
        private double nextHeartbeatAt;
        private bool initialized;

        /// <summary>
        /// Disabled at creation, so no status or heartbeat is produced and the fields above are
        /// never set unless something enables the system.
        /// </summary>
        protected override void OnCreate() { Enabled = false; }
        protected override void OnUpdate() { }
        protected override void OnDestroy() { }
    }
}

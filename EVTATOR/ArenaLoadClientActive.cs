using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Singleton of a load-test client: its settings, and the server start tick and tick rate once
    /// the ArenaLoadStartRpc has arrived (RunStarted).
    /// </summary>
    public struct ArenaLoadClientActive : IComponentData
    {
        public int ClientIndex;
        public int Seed;
        public bool IsCapacityProbe;
        public double WarmupSeconds;
        public double LoadSeconds;
        public double RecoverySeconds;
        public bool MovementEnabled;
        public bool FireEnabled;
        public bool PickupEnabled;
        public double DirectionChangeIntervalSeconds;
        public double AimChangeIntervalSeconds;
        public double FirePulseIntervalSeconds;
        public double PickupDecisionIntervalSeconds;
        public bool RunStarted;
        public uint ServerStartTickSerialized;
        public int SimulationTickRate;
    }
}

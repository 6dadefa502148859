using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// One authoritative hangar slot; the Drone entity stays stable for its whole lifecycle.
    /// </summary>
    [GhostComponent(PrefabType = GhostPrefabType.Server)]
    public struct CarrierHangarSlot : IBufferElementData
    {
        public Entity DronePrefab;
        public Entity Drone;
        public float2 LaunchOffset;
        public float2 LaunchDirection;
        public float LaunchDuration;
        public double LaunchUntil;
        public bool Docked;
        public float DockedHealthFraction;
        public float ReplacementCooldown;
        public double ReadyAt;
    }
}

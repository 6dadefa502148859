using Unity.Entities;
using Unity.Netcode;

namespace EVTATOR
{
    /// <summary>
    /// Data-first Carrier parameters applied by each owner session.
    /// </summary>
    [GhostComponent(PrefabType = GhostPrefabType.All)]
    public struct CarrierConfig : IComponentData
    {
        [GhostField]
        public float CommandRadius;
        [GhostField]
        public float SensorRadius;
        [GhostField]
        public float FormationSpacing;
        [GhostField]
        public float AvoidanceRadius;
        public float LaunchSpacingSeconds;
        public float StationaryTargetCursorShift;
        public float MovingTargetCursorShift;
        public float TargetCursorFullMovingSpeed;
    }
}

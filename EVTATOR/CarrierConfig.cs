/*
 * Per-Carrier tuning values stored as an ECS component on every ghost prefab type; only the first
 * four fields are replicated to clients.
 */
using Unity.Entities;
using Unity.NetCode;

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
        /// <summary>
        /// The fields from here on have no GhostField attribute, so snapshots do not carry them.
        /// </summary>
        public float LaunchSpacingSeconds;
        public float StationaryTargetCursorShift;
        public float MovingTargetCursorShift;
        public float TargetCursorFullMovingSpeed;
    }
}

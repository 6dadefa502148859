/*
 * Summarizes a Carrier's drone fleet as a component on all ghost prefab types, with every field
 * replicated: drone count, fleet center, and a priority target with its position and radius.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Replicated fleet state. Carrier has no project-specific proxy.
    /// </summary>
    [GhostComponent(PrefabType = GhostPrefabType.All)]
    public struct CarrierFleetState : IComponentData
    {
        [GhostField]
        public int ActiveDroneCount;
        [GhostField]
        public float2 Center;
        [GhostField]
        public bool HasPriorityTarget;
        [GhostField]
        public Entity PriorityTarget;
        [GhostField]
        public float2 PriorityTargetPosition;
        [GhostField]
        public float PriorityTargetRadius;
    }
}

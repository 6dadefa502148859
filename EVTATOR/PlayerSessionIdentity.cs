/*
 * NextValue is a uint counter kept apart from the replicated uint PlayerSessionId.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public struct PlayerSessionIdAllocator : IComponentData
    {
        public uint NextValue;
    }

    public struct PlayerSessionId : IComponentData
    {
        [GhostField]
        public uint Value;
    }
}

/*
 * ECS component pairing a connection entity with a 64-bit roster signature.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct GroupMateRosterSentState : IComponentData
    {
        public Entity Connection;
        public ulong Signature;
    }
}

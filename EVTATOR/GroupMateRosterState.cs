/*
 * ECS component holding an owner session id and a roster version number.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct GroupMateRosterState : IComponentData
    {
        public uint OwnerSessionId;
        public uint Version;
    }
}

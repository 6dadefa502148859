/*
 * Dynamic buffer element storing one group mate's 32-bit session id.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct GroupMateSessionId : IBufferElementData
    {
        public uint Value;
    }
}

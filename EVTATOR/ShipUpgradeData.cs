/*
 * Buffer elements for ship upgrades: a required level for each depth, and parent-to-child links
 * between definition ids.
 */
using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    public struct ShipUpgradeLevel : IBufferElementData
    {
        public int Depth;
        public int RequiredLevel;
    }

    public struct ShipUpgradeEdge : IBufferElementData
    {
        public FixedString64Bytes ParentDefinitionId;
        public FixedString64Bytes ChildDefinitionId;
    }
}

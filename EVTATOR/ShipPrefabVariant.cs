using Unity.Entities;
using Unity.Collections;

namespace EVTATOR
{
    /// <summary>
    /// Hand-authored ship definitions that are baked as prefab children of an
    /// existing root and looked up by player-selectable ShipDefinitionId.
    /// </summary>
    public struct ShipPrefabVariant : IBufferElementData
    {
        public FixedString64Bytes DefinitionId;
        public Entity Prefab;
        /// <summary>
        /// Depth gives where the variant sits in the prefab hierarchy.
        /// </summary>
        public int Depth;
    }
}

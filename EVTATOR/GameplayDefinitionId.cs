/*
 * Replicates an entity's definition id as a FixedString64Bytes.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    public struct GameplayDefinitionId : IComponentData
    {
        [GhostField]
        public FixedString64Bytes Value;
    }
}

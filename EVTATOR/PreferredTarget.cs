/*
 * Exists only on server prefabs, so clients never have this target choice.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(
        PrefabType=GhostPrefabType.Server)]
    public struct PreferredTarget : IComponentData
    {
        public Entity Value;
        public byte OverrideCategoryPriority;
    }
}

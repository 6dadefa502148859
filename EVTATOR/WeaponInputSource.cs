/*
 * Server-only entity reference; the component is absent from client prefabs.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(
        PrefabType = GhostPrefabType.Server)]
    public struct WeaponInputSource : IComponentData
    {
        public Entity Value;
    }
}

/*
 * Replicated reference to the entity that owns a weapon.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public struct WeaponOwner : IComponentData
    {
        [GhostField]
        public Entity Value;
    }
}

/*
 * Holds the Entity of a projectile prefab, unreplicated.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct ProjectilePrefab : IComponentData
    {
        public Entity Value;
    }
}

/*
 * Clears a ship's player input by overwriting NetworkPlayerInput, ShipMovementInput and FireInput
 * with default values. Each HasComponent check skips a component the entity lacks, so the reset
 * works on ships that carry only some of these components.
 */
using Unity.Entities;

namespace EVTATOR
{
    internal static class PlayerShipInputUtility
    {
        public static void Reset(EntityManager entityManager, Entity ship)
        {
            if (entityManager.HasComponent<NetworkPlayerInput>(ship))
            {
                entityManager.SetComponentData(ship, new NetworkPlayerInput());
            }
            if (entityManager.HasComponent<ShipMovementInput>(ship))
            {
                entityManager.SetComponentData(ship, new ShipMovementInput());
            }
            if (entityManager.HasComponent<FireInput>(ship))
            {
                entityManager.SetComponentData(ship, new FireInput());
            }
        }
    }
}

/*
 * Finds the weapon a projectile came from by indexing its owner's LinkedEntityGroup buffer with
 * the stored index, returning false when the index is negative or too large, the owner is gone or
 * has no buffer, or the linked entity is missing or lacks WeaponTag.
 */
using Unity.Entities;

namespace EVTATOR
{
    // Resolves the weapon linked through the shooter's connection buffer without storing duplicate weapon entities on the projectile.
    public static class ProjectileSourceWeaponResolver
    {
        public static bool TryResolve(EntityManager entityManager, in ProjectileSourceWeapon sourceWeapon, out Entity weapon)
        {
            weapon = Entity.Null;
            if (sourceWeapon.LinkedEntityIndex < 0 || !entityManager.Exists(sourceWeapon.Owner) ||
                !entityManager.HasBuffer<LinkedEntityGroup>(sourceWeapon.Owner))
            {
                return false;
            }

            DynamicBuffer<LinkedEntityGroup> links = entityManager.GetBuffer<LinkedEntityGroup>(
                sourceWeapon.Owner,
                isReadOnly: true);
            if (sourceWeapon.LinkedEntityIndex >= links.Length)
            {
                return false;
            }

            // weapon is set before the final check, so a false result here can still leave a
            // non-null entity in it.
            weapon = links[sourceWeapon.LinkedEntityIndex].Value;
            return entityManager.Exists(weapon) && entityManager.HasComponent<WeaponTag>(weapon);
        }
    }
}

/*
 * Holds the tuning for a projectile-firing weapon effect as an editor-created asset. It stores the
 * muzzle effect and projectile prefabs plus timing, speed, lifetime, damage, collision, recoil and
 * impact values, and exposes them through read-only properties. The overridden validation hook
 * checks the projectile prefab first and the numbers second, and returns the first problem as a
 * message that starts with the asset's name.
 */
using UnityEngine;
using Unity.NetCode;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Fire Effects/Kinetic", fileName = "KineticFireEffect")]
    public sealed class KineticFireEffectDefinition : WeaponFireEffectDefinition
    {
        [Header("Kinetic")]
        [SerializeField]
        [Tooltip("Эффект выстрела в пространстве оружия; создаётся дочерним объектом weapon visual и следует за ним. Можно оставить пустым.")]
        private GameObject gunSpaceMuzzleVfxPrefab;
        /// <summary>
        /// Validation fails unless this prefab carries both ProjectileAuthoring and the Netcode
        /// GhostAuthoringComponent.
        /// </summary>
        [SerializeField] private GameObject projectilePrefab;
        [SerializeField, Min(0.01f)] private float fireInterval = 0.3f;
        [SerializeField, Min(0f)] private float projectileSpeed = 14f;
        [SerializeField, Min(0.01f)] private float projectileLifetime = 2f;
        [SerializeField, Min(0f)] private float projectileDamage = 10f;
        [SerializeField, Min(0f)] private float projectileCollisionRadius = 0.08f;
        [SerializeField, Min(0f)]
        [Tooltip("Линейный импульс отдачи на один принятый выстрел; применяется против направления ствола.")]
        private float recoilImpulse = 0.1f;
        [SerializeField, Min(0f)]
        [Tooltip("Линейный импульс динамической цели при попадании одного снаряда; изменение скорости зависит от массы цели.")]
        private float impactImpulse = 0.2f;

        public GameObject GunSpaceMuzzleVfxPrefab => gunSpaceMuzzleVfxPrefab;
        public GameObject ProjectilePrefab => projectilePrefab;
        public float FireInterval => fireInterval;
        public float ProjectileSpeed => projectileSpeed;
        public float ProjectileLifetime => projectileLifetime;
        public float ProjectileDamage => projectileDamage;
        public float ProjectileCollisionRadius => projectileCollisionRadius;
        public float RecoilImpulse => recoilImpulse;
        public float ImpactImpulse => impactImpulse;

        /// <summary>
        /// The Min attributes clamp only inspector edits, so values set any other way are checked
        /// again here.
        /// </summary>
        protected override bool TryValidateEffect(out string error)
        {
            // The null test comes first, so GetComponent is never called on a missing prefab.
            if (projectilePrefab == null || projectilePrefab.GetComponent<ProjectileAuthoring>() == null
                || projectilePrefab.GetComponent<GhostAuthoringComponent>() == null)
            {
                error = name + " requires a projectile prefab with projectile and ghost authoring.";
                return false;
            }
            // NaN and infinity pass sign comparisons such as recoilImpulse < 0f. The explicit
            // finiteness tests reject them for the two impulses.
            if (fireInterval <= 0f || projectileSpeed < 0f || projectileLifetime <= 0f
                || projectileDamage < 0f || projectileCollisionRadius < 0f
                || recoilImpulse < 0f || impactImpulse < 0f
                || !float.IsFinite(recoilImpulse) || !float.IsFinite(impactImpulse))
            {
                error = name + " contains an invalid kinetic value.";
                return false;
            }
            error = null;
            return true;
        }
    }
}

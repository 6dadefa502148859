/*
 * Copies state from one avatar entity to another and rebuilds ship and weapon stats from upgrade
 * ranks. Copying moves pose, owner, team and aim target. Health moves as a fraction of maximum, so
 * the destination keeps its own maximum. Upgrades sum each definition's rounded bonus per effect
 * into one set of fractions. These are applied to the ship and then to every linked weapon entity.
 * All stats are rebuilt from baseline components and not from current values, so applying the same
 * ranks again gives the same result and never compounds.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    public static partial class PlayerUpgradeApplication
    {
        /// <summary>
        /// Each piece is copied only when both entities carry the component; anything missing on
        /// either side is skipped.
        /// </summary>
        public static void CopyAvatarState(
            EntityManager entityManager,
            Entity source,
            Entity destination)
        {
            CopyPosePreservingAuthoredScale(entityManager, source, destination);
            CopyComponent<Unity.NetCode.GhostOwner>(entityManager, source, destination);
            CopyComponent<TeamId>(entityManager, source, destination);
            CopyComponent<ReplicatedAimTarget>(entityManager, source, destination);

            if (entityManager.HasComponent<Health>(source) &&
                entityManager.HasComponent<Health>(destination))
            {
                Health sourceHealth = entityManager.GetComponentData<Health>(source);
                Health destinationHealth = entityManager.GetComponentData<Health>(destination);
                // Saturate clamps the ratio to 0..1, and a zero source maximum counts as full
                // health. Example: source 50 of 100 with destination maximum 200 gives destination
                // current 100.
                float ratio = sourceHealth.Maximum > 0f
                    ? math.saturate(sourceHealth.Current / sourceHealth.Maximum) : 1f;
                destinationHealth.Current = destinationHealth.Maximum * ratio;
                entityManager.SetComponentData(destination, destinationHealth);
            }
        }

        /// <summary>
        /// Only position and rotation are taken from the source; the destination's own Scale stays
        /// as it was.
        /// </summary>
        private static void CopyPosePreservingAuthoredScale(
            EntityManager entityManager,
            Entity source,
            Entity destination)
        {
            if (!entityManager.HasComponent<LocalTransform>(source) ||
                !entityManager.HasComponent<LocalTransform>(destination))
            {
                return;
            }

            LocalTransform sourceTransform = entityManager.GetComponentData<LocalTransform>(source);
            LocalTransform destinationTransform = entityManager.GetComponentData<LocalTransform>(destination);
            destinationTransform.Position = sourceTransform.Position;
            destinationTransform.Rotation = sourceTransform.Rotation;
            entityManager.SetComponentData(destination, destinationTransform);
        }

        /// <summary>
        /// Fractional bonus per effect, where 0.25 means +25%; each multiplier below is one plus
        /// this value.
        /// </summary>
        private struct UpgradeBonuses
        {
            public float HullDurability;
            public float EnginePower;
            public float Maneuverability;
            public float WeaponDamage;
            public float FireRate;
            public float ProjectileSpeed;
            public float Regeneration;
        }

        /// <summary>
        /// Sums the rounded bonus percent of every ranked upgrade into its effect, the same
        /// rounded values the HUD shows. Ranks without a matching definition add nothing.
        /// </summary>
        private static void CalculateBonuses(
            DynamicBuffer<PlayerUpgradeRank> ranks,
            DynamicBuffer<PlayerUpgradeConfig> definitions,
            out UpgradeBonuses bonuses)
        {
            bonuses = default;
            // The outer loop runs over definitions, not ranks. A definition with no rank entry
            // still adds its rank-0 bonus, and only the first rank entry with a matching id is
            // used.
            for (int definitionIndex = 0; definitionIndex < definitions.Length; definitionIndex++)
            {
                PlayerUpgradeConfig definition = definitions[definitionIndex];
                int rank = 0;
                for (int rankIndex = 0; rankIndex < ranks.Length; rankIndex++)
                {
                    if (ranks[rankIndex].Id.Equals(definition.Id))
                    {
                        rank = ranks[rankIndex].Rank;
                        break;
                    }
                }

                // Dividing by 100 turns the rounded percent into a fraction, so 15 becomes 0.15.
                // Definitions sharing an effect add together.
                float bonus = PlayerUpgradeBonusMath.CalculateRoundedBonusPercent(
                    rank, definition.MaximumRank, definition.MaximumBonusPercent, definition.CurveExponent) / 100f;
                // An effect value not listed here adds nothing.
                switch (definition.Effect)
                {
                    case PlayerUpgradeEffect.HullDurability: bonuses.HullDurability += bonus; break;
                    case PlayerUpgradeEffect.EnginePower: bonuses.EnginePower += bonus; break;
                    case PlayerUpgradeEffect.Maneuverability: bonuses.Maneuverability += bonus; break;
                    case PlayerUpgradeEffect.WeaponDamage: bonuses.WeaponDamage += bonus; break;
                    case PlayerUpgradeEffect.FireRate: bonuses.FireRate += bonus; break;
                    case PlayerUpgradeEffect.ProjectileSpeed: bonuses.ProjectileSpeed += bonus; break;
                    case PlayerUpgradeEffect.Regeneration: bonuses.Regeneration += bonus; break;
                }
            }
        }

        /// <summary>
        /// A null or destroyed ship is ignored. The ship's own stats are updated first, then every
        /// linked entity that carries weapon baseline stats.
        /// </summary>
        public static void ApplyToShip(
            EntityManager entityManager,
            Entity ship,
            DynamicBuffer<PlayerUpgradeRank> ranks,
            DynamicBuffer<PlayerUpgradeConfig> definitions)
        {
            if (ship == Entity.Null || !entityManager.Exists(ship))
            {
                return;
            }

            CalculateBonuses(ranks, definitions, out UpgradeBonuses bonuses);
            ApplyShip(entityManager, ship, bonuses);

            // Without a linked group only the ship's own stats are updated.
            if (!entityManager.HasComponent<LinkedEntityGroup>(ship))
            {
                return;
            }

            DynamicBuffer<LinkedEntityGroup> children =
                entityManager.GetBuffer<LinkedEntityGroup>(ship);
            for (int index = 0; index < children.Length; index++)
            {
                Entity child = children[index].Value;
                // The linked group can list the ship itself, which is excluded here so it is not
                // handled as a weapon.
                if (child != ship && entityManager.Exists(child) &&
                    entityManager.HasComponent<WeaponBaseUpgradeStats>(child))
                {
                    ApplyWeapon(entityManager, child, bonuses);
                }
            }
        }

        /// <summary>
        /// A ship without ShipBaseUpgradeStats is left unchanged, because every value here is
        /// rebuilt from that baseline.
        /// </summary>
        private static void ApplyShip(
            EntityManager entityManager,
            Entity ship,
            in UpgradeBonuses bonuses)
        {
            if (!entityManager.HasComponent<ShipBaseUpgradeStats>(ship))
            {
                return;
            }

            ShipBaseUpgradeStats baseline =
                entityManager.GetComponentData<ShipBaseUpgradeStats>(ship);
            float hullMultiplier = 1f + bonuses.HullDurability;
            float regenerationMultiplier = 1f + bonuses.Regeneration;
            float engineMultiplier = 1f + bonuses.EnginePower;
            float turnMultiplier = 1f + bonuses.Maneuverability;

            if (entityManager.HasComponent<Health>(ship))
            {
                Health health = entityManager.GetComponentData<Health>(ship);
                // The current health fraction is kept across the change. Example: baseline 100
                // with +20% hull while at 50 of 100 becomes 60 of 120.
                float healthRatio = health.Maximum > 0f
                    ? math.saturate(health.Current / health.Maximum) : 1f;
                // The 0.01 floor keeps the maximum positive, so later ratio divisions stay valid.
                health.Maximum = math.max(0.01f, baseline.MaximumHealth * hullMultiplier);
                health.Current = health.Maximum * healthRatio;
                entityManager.SetComponentData(ship, health);
            }

            if (entityManager.HasComponent<ShipMovementConfig>(ship))
            {
                ShipMovementConfig movement = entityManager.GetComponentData<ShipMovementConfig>(ship);
                // The engine bonus scales acceleration and top speed by the same multiplier.
                movement.Acceleration = baseline.Acceleration * engineMultiplier;
                movement.MaxSpeed = baseline.MaximumSpeed * engineMultiplier;
                entityManager.SetComponentData(ship, movement);
            }

            if (entityManager.HasComponent<ShipRegeneration>(ship))
            {
                entityManager.SetComponentData(ship, new ShipRegeneration
                {
                    PercentPerSecond = baseline.RegenerationPercentPerSecond * regenerationMultiplier
                });
            }

            if (entityManager.HasComponent<RotationSpeed>(ship))
            {
                entityManager.SetComponentData(ship, new RotationSpeed
                {
                    RadiansPerSecond = baseline.TurnSpeedRadians * turnMultiplier
                });
            }
        }

        /// <summary>
        /// Callers only pass entities that carry WeaponBaseUpgradeStats; the maneuverability bonus
        /// also scales weapon turn speed.
        /// </summary>
        private static void ApplyWeapon(
            EntityManager entityManager,
            Entity weapon,
            in UpgradeBonuses bonuses)
        {
            WeaponBaseUpgradeStats baseline =
                entityManager.GetComponentData<WeaponBaseUpgradeStats>(weapon);
            float turnMultiplier = 1f + bonuses.Maneuverability;
            float damageMultiplier = 1f + bonuses.WeaponDamage;
            // The tiny floor keeps these multipliers positive because they are used as divisors
            // below.
            float fireRateMultiplier = math.max(0.0001f, 1f + bonuses.FireRate);
            float projectileSpeedMultiplier = math.max(0.0001f, 1f + bonuses.ProjectileSpeed);

            if (entityManager.HasComponent<RotationSpeed>(weapon))
            {
                entityManager.SetComponentData(weapon, new RotationSpeed
                {
                    RadiansPerSecond = baseline.TurnSpeedRadians * turnMultiplier
                });
            }

            if (entityManager.HasComponent<KineticWeaponBaseStats>(weapon))
            {
                KineticWeaponBaseStats kinetic =
                    entityManager.GetComponentData<KineticWeaponBaseStats>(weapon);
                // This block sets four components, so a weapon with kinetic base stats must also
                // carry all of them. Dividing the interval raises the rate: 1.0 s with +25% gives
                // 0.8 s.
                entityManager.SetComponentData(weapon, new WeaponFireInterval
                {
                    Seconds = kinetic.FireInterval / fireRateMultiplier
                });
                entityManager.SetComponentData(weapon, new ProjectileLaunchSpeed
                {
                    Value = kinetic.ProjectileSpeed * projectileSpeedMultiplier
                });
                // Lifetime shrinks as speed grows, so travel distance stays the same: speed 100
                // for 2 s covers 200 units, and with +25% it is 125 for 1.6 s, still 200.
                entityManager.SetComponentData(weapon, new ProjectileLifetimeConfig
                {
                    Seconds = kinetic.ProjectileLifetime / projectileSpeedMultiplier
                });
                entityManager.SetComponentData(weapon, new ProjectileDamageConfig
                {
                    Value = kinetic.ProjectileDamage * damageMultiplier
                });
            }

            // For lasers, the fire-rate bonus shortens the contact ramp, and the projectile-speed
            // bonus stretches falloff start and maximum range.
            if (entityManager.HasComponent<ContinuousLaserBaseStats>(weapon) &&
                entityManager.HasComponent<ContinuousLaserConfig>(weapon))
            {
                ContinuousLaserBaseStats laser =
                    entityManager.GetComponentData<ContinuousLaserBaseStats>(weapon);
                ContinuousLaserConfig laserConfiguration =
                    entityManager.GetComponentData<ContinuousLaserConfig>(weapon);
                laserConfiguration.DamagePerSecond = laser.DamagePerSecond * damageMultiplier;
                laserConfiguration.ContactRampDuration = laser.ContactRampDuration / fireRateMultiplier;
                laserConfiguration.FalloffStartDistance = laser.FalloffStartDistance * projectileSpeedMultiplier;
                laserConfiguration.MaximumRange = laser.MaximumRange * projectileSpeedMultiplier;
                entityManager.SetComponentData(weapon, laserConfiguration);
            }
        }

        /// <summary>
        /// Copies the whole component value only when both entities have T; otherwise nothing
        /// happens.
        /// </summary>
        private static void CopyComponent<T>(
            EntityManager entityManager,
            Entity source,
            Entity destination)
            where T : unmanaged, IComponentData
        {
            if (entityManager.HasComponent<T>(source) &&
                entityManager.HasComponent<T>(destination))
            {
                entityManager.SetComponentData(destination,
                    entityManager.GetComponentData<T>(source));
            }
        }
    }
}

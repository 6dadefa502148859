/*
 * Every server simulation frame, and ahead of the AI weapon decision, aim, fire-gate and brain
 * systems, this recomputes the range of each automatically controlled weapon and derives its
 * targeting radii. Projectile weapons get their range from launch speed and lifetime, and
 * continuous lasers get it from their beam configuration. Both paths ask
 * ResolveMaximumTargetingRadius for a visual cap based on the owner. ApplyRange then writes the
 * range, the acquisition radius and the retention radius.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

// Resolves one effective weapon range and publishes the shared retention radius.

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(AiWeaponDecisionSystem))]
    [UpdateBefore(typeof(AiWeaponAimSystem))]
    [UpdateBefore(typeof(AiWeaponFireGateSystem))]
    [UpdateBefore(typeof(AiActorBrainSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct WeaponEffectiveRangeSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Updates are skipped unless at least one entity has AutomaticWeaponControl and one
            // has EffectiveWeaponRange.
            state.RequireForUpdate<AutomaticWeaponControl>();
            state.RequireForUpdate<EffectiveWeaponRange>();
        }

        /// <summary>
        /// Negative ranges become zero, and a cap of zero or less means no cap. Example: with range
        /// 800 and cap 500, acquisition is 500. Whatever CalculateRetentionRange yields from 800
        /// and the multiplier, say 1000, is then clipped to 500, so the retention radius never
        /// exceeds the visual cap.
        /// </summary>
        static void ApplyRange(
            float resolvedRange,
            float maximumTargetingRadius,
            ref AiTargetingConfig targeting,
            ref EffectiveWeaponRange effectiveRange)
        {
            float range = math.max(0f, resolvedRange);
            bool hasVisualAcquisitionRadius = maximumTargetingRadius > 0f;
            effectiveRange.Value = range;
            targeting.EffectiveRange = range;
            targeting.AcquisitionRadius = hasVisualAcquisitionRadius
                ? math.min(range, maximumTargetingRadius)
                : range;
            float retentionRange = WeaponEffectiveRange.CalculateRetentionRange(
                range,
                targeting.RetentionRangeMultiplier);
            targeting.RetentionRadius = hasVisualAcquisitionRadius
                ? math.min(retentionRange, maximumTargetingRadius)
                : retentionRange;
        }

        /// <summary>
        /// Returns zero, which ApplyRange treats as no cap, when the weapon has no owner, or when
        /// it is player-controlled and its owner is not an AI ship. Otherwise an owner with
        /// ShipViewSize takes its cap from that view size. Failing that, the configured maximum is
        /// used, clamped to zero or above.
        /// </summary>
        static float ResolveMaximumTargetingRadius(
            Entity weapon,
            in AiTargetingConfig targeting,
            ComponentLookup<WeaponOwner> owners,
            ComponentLookup<PlayerWeaponControl> playerWeaponControls,
            ComponentLookup<AiShipTag> aiShips,
            ComponentLookup<ShipViewSize> shipViewSizes)
        {
            if (!owners.TryGetComponent(weapon, out WeaponOwner owner))
            {
                return 0f;
            }

            bool ownerIsAiShip = aiShips.HasComponent(owner.Value);
            // A player-control component on an AI ship's weapon does not lift the cap, so AI ships
            // stay limited by what they can see.
            if (playerWeaponControls.HasComponent(weapon) && !ownerIsAiShip)
            {
                return 0f;
            }

            // The owner's view size takes precedence over the configured MaximumTargetingRadius.
            if (shipViewSizes.TryGetComponent(owner.Value, out ShipViewSize viewSize))
            {
                return AiCombatVisibilityMath.CalculateTargetingRadius(viewSize.Value);
            }

            return math.max(0f, targeting.MaximumTargetingRadius);
        }

        // Reads: AutomaticWeaponControl, ProjectileLaunchSpeed, ProjectileLifetimeConfig,
        //        ContinuousLaserConfig, WeaponOwner, PlayerWeaponControl, AiShipTag, ShipViewSize
        // Writes: AiTargetingConfig.EffectiveRange, AiTargetingConfig.AcquisitionRadius,
        //         AiTargetingConfig.RetentionRadius, EffectiveWeaponRange
        // Transport: single-launch range uses ProjectileLaunchSpeed * LifetimeSeconds;
        //            continuous-laser range uses the existing authoritative beam config.
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // All four lookups are read-only and are fetched once per update, so both loops share
            // them.
            var owners = SystemAPI.GetComponentLookup<WeaponOwner>(true);
            var playerWeaponControls = SystemAPI.GetComponentLookup<PlayerWeaponControl>(true);
            var aiShips = SystemAPI.GetComponentLookup<AiShipTag>(true);
            var shipViewSizes = SystemAPI.GetComponentLookup<ShipViewSize>(true);

            // IgnoreComponentEnabledState makes weapons whose queried components are disabled
            // still get fresh ranges, so the values are already valid when those components are
            // enabled again.
            foreach ((var targetingRef, var effectiveRangeRef, var transportRef, var lifetimeRef, var weapon)
                in SystemAPI.Query<
                    RefRW<AiTargetingConfig>,
                    RefRW<EffectiveWeaponRange>,
                    RefRO<ProjectileLaunchSpeed>,
                    RefRO<ProjectileLifetimeConfig>>()
                    .WithAll<AutomaticWeaponControl>()
                    .WithEntityAccess()
                    .WithOptions(EntityQueryOptions.IgnoreComponentEnabledState))
            {
                // Per the header note, this is launch speed multiplied by lifetime seconds.
                float resolvedRange = WeaponEffectiveRange.CalculateKineticRange(
                    transportRef.ValueRO.Value,
                    lifetimeRef.ValueRO.Seconds);

                float maximumTargetingRadius = ResolveMaximumTargetingRadius(
                    weapon,
                    targetingRef.ValueRO,
                    owners,
                    playerWeaponControls,
                    aiShips,
                    shipViewSizes);

                ApplyRange(resolvedRange, maximumTargetingRadius, ref targetingRef.ValueRW, ref effectiveRangeRef.ValueRW);
            }

            // This loop runs after the projectile loop. A weapon that has both
            // ProjectileLaunchSpeed with ProjectileLifetimeConfig and ContinuousLaserConfig ends
            // up with the laser-derived values.
            foreach ((var targetingRef, var effectiveRangeRef, var laserRef, var weapon)
                in SystemAPI.Query<
                    RefRW<AiTargetingConfig>,
                    RefRW<EffectiveWeaponRange>,
                    RefRO<ContinuousLaserConfig>>()
                    .WithAll<AutomaticWeaponControl>()
                    .WithEntityAccess()
                    .WithOptions(EntityQueryOptions.IgnoreComponentEnabledState))
            {
                float maximumTargetingRadius = ResolveMaximumTargetingRadius(
                    weapon,
                    targetingRef.ValueRO,
                    owners,
                    playerWeaponControls,
                    aiShips,
                    shipViewSizes);

                // The beam's MaximumRange goes through CalculateLaserRange and then the same
                // capping as projectile weapons.
                ApplyRange(
                    WeaponEffectiveRange.CalculateLaserRange(laserRef.ValueRO.MaximumRange),
                    maximumTargetingRadius,
                    ref targetingRef.ValueRW,
                    ref effectiveRangeRef.ValueRW);
            }
        }
    }
}

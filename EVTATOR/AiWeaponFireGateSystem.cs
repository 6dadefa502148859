using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AimRotationSystem))]
    [UpdateAfter(typeof(FollowOwnerRotationSystem))]
    public partial struct AiWeaponFireGateSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // GetSingleton in OnUpdate needs exactly one InteractionRulesConfig, so the system
            // stays idle until it exists.
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<AutomaticWeaponControl>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var rules = SystemAPI.GetSingleton<InteractionRulesConfig>();
            var healthLookup = SystemAPI.GetComponentLookup<Health>(true);
            var categoryLookup = SystemAPI.GetComponentLookup<InteractionCategoryId>(true);
            var teamLookup = SystemAPI.GetComponentLookup<TeamId>(true);
            var projectileLookup = SystemAPI.GetComponentLookup<ProjectileLaunchSpeed>(true);
            var lifetimeLookup = SystemAPI.GetComponentLookup<ProjectileLifetimeConfig>(true);
            var laserLookup = SystemAPI.GetComponentLookup<ContinuousLaserConfig>(true);
            var followOwnerRotationLookup = SystemAPI.GetComponentLookup<FollowOwnerRotation>(true);
            var aiShipLookup = SystemAPI.GetComponentLookup<AiShipTag>(true);
            var suppressedLookup = SystemAPI.GetComponentLookup<GameplaySuppressed>(true);
            var localTransformLookup = SystemAPI.GetComponentLookup<LocalTransform>(true);

            foreach ((
                        var localTransform,
                        var weaponOwner,
                        var targeting,
                        var runtime,
                        var intent,
                        var fireInput,
                        var weaponEntity)
                     in SystemAPI.Query<
                            RefRO<LocalTransform>,
                            RefRO<WeaponOwner>,
                            RefRO<AiTargetingConfig>,
                            RefRO<AiRuntimeState>,
                            RefRO<AiIntent>,
                            RefRW<FireInput>>()
                         .WithAll<AutomaticWeaponControl, InteractionCategoryId, AimTargetPosition>()
                         .WithEntityAccess())
            {
                // --- Fire range: the weapon's own reach (launch speed over projectile lifetime,
                // or the beam length), capped by the acquisition radius as the decision uses it.
                bool hasRange = WeaponEffectiveRange.TryResolve(
                    weaponEntity, projectileLookup, lifetimeLookup, laserLookup, out float effectiveRange);
                float weaponMaxRange = WeaponEffectiveRange.ResolveFiringRadius(targeting.ValueRO, hasRange, effectiveRange);

                Entity owner = weaponOwner.ValueRO.Value;
                // Weapons without FollowOwnerRotation, or whose owner is no AI ship, default to
                // 1 and are never held back here; a zero value means hold fire. A suppressed
                // (hidden) hull uses HiddenAllowed, a visible one VisibleAllowed.
                bool hasVisibility =
                    followOwnerRotationLookup.TryGetComponent(weaponEntity, out var weaponVis) &&
                    aiShipLookup.HasComponent(owner);
                bool hullVisible = !suppressedLookup.HasComponent(owner) || !suppressedLookup.IsComponentEnabled(owner);
                int allowed = hasVisibility
                    ? (hullVisible ? weaponVis.VisibleAllowed : weaponVis.HiddenAllowed)
                    : 1;

                Entity target = runtime.ValueRO.Target;
                bool shouldFire = intent.ValueRO.Fire != 0
                               && target != Entity.Null
                               && allowed != 0;

                // The target is also checked against the rules config and the range worked out
                // above, measured from the owner's hull (the weapon's own transform may be local
                // to it).
                if (shouldFire)
                {
                    float3 origin = localTransformLookup.TryGetComponent(owner, out var ownerTransform)
                        ? ownerTransform.Position
                        : localTransform.ValueRO.Position;
                    shouldFire = IsValidTarget(
                        rules,
                        categoryLookup[weaponEntity].Value,
                        origin,
                        target,
                        owner,
                        weaponMaxRange,
                        healthLookup,
                        categoryLookup,
                        teamLookup,
                        suppressedLookup,
                        localTransformLookup);
                }

                // Written every tick so a shot requested on an earlier tick never persists once
                // the conditions fail.
                fireInput.ValueRW.IsFiring = shouldFire;
            }
        }

        /// <summary>
        /// A target qualifies when it is alive, not suppressed, damageable by this weapon under the
        /// team rules and, with a positive range, no farther than that range.
        /// </summary>
        private static bool IsValidTarget(
            in InteractionRulesConfig rules,
            InteractionCategory sourceCategory,
            float3 origin,
            Entity target,
            Entity owner,
            float range,
            in ComponentLookup<Health> healthLookup,
            in ComponentLookup<InteractionCategoryId> categoryLookup,
            in ComponentLookup<TeamId> teamLookup,
            in ComponentLookup<GameplaySuppressed> suppressedLookup,
            in ComponentLookup<LocalTransform> localTransformLookup)
        {
            if (!localTransformLookup.TryGetComponent(target, out var targetTransform) ||
                !healthLookup.TryGetComponent(target, out var health) || health.Current <= 0f ||
                !categoryLookup.TryGetComponent(target, out var targetCategory) ||
                (suppressedLookup.HasComponent(target) && suppressedLookup.IsComponentEnabled(target)))
                return false;

            byte sourceTeam = teamLookup.TryGetComponent(owner, out var ownerTeam) ? ownerTeam.Value : (byte)0;
            byte targetTeam = teamLookup.TryGetComponent(target, out var team) ? team.Value : (byte)0;
            var relation = TeamInteractionPolicy.ResolveRelation(sourceTeam, targetTeam);
            if (!TeamInteractionPolicy.CanDamage(rules, sourceCategory, targetCategory.Value, relation))
                return false;

            return range <= 0f || math.distancesq(origin.xy, targetTransform.Position.xy) <= range * range;
        }
    }
}

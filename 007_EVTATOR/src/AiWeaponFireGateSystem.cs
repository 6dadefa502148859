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
            var rulesConfig = SystemAPI.GetSingleton<InteractionRulesConfig>().Value;
            var healthLookup = SystemAPI.GetComponentLookup<Health>(true);
            var categoryLookup = SystemAPI.GetComponentLookup<InteractionCategoryId>(true);
            var teamLookup = SystemAPI.GetComponentLookup<TeamId>(true);
            var projectileLookup = SystemAPI.GetComponentLookup<ProjectileLaunchSpeed>(true);
            var lifetimeLookup = SystemAPI.GetComponentLookup<ProjectileLifetimeConfig>(true);
            var laserLookup = SystemAPI.GetComponentLookup<ContinuousLaserConfig>(true);
            var playerWeaponControlLookup = SystemAPI.GetComponentLookup<PlayerWeaponControl>(true);
            var followOwnerRotationLookup = SystemAPI.GetComponentLookup<FollowOwnerRotation>(true);
            var aiShipLookup = SystemAPI.GetComponentLookup<AiShipTag>(true);
            var suppressedLookup = SystemAPI.GetComponentLookup<GameplaySuppressed>(true);
            var localTransformLookup = SystemAPI.GetComponentLookup<LocalTransform>(true);
            const float targetRefreshSeconds = 0.1f;

            foreach ((
                        var localTransform,
                        var weaponOwner,
                        var controlConfig,
                        var runtime,
                        var intent,
                        var aimTarget,
                        var fireInput,
                        var weaponEntity)
                     in SystemAPI.Query<
                            RefRO<LocalTransform>,
                            RefRO<WeaponOwner>,
                            RefRO<AiTargetingConfig>,
                            RefRO<AiRuntimeState>,
                            RefRO<AiIntent>,
                            RefRO<AimTargetPosition>,
                            RefRW<FireInput>>()
                         .WithAll<AutomaticWeaponControl, InteractionCategoryId, LocalTransform, WeaponOwner, AiTargetingConfig, AiRuntimeState, AiIntent, AimTargetPosition>()
                         .WithEntityAccess())
            {
                // --- Fire range clamped to how long the projectile actually lives at
                // its launch speed. Short-lived darts get a short engagement window so
                // the AI holds fire until it can land hits at reasonable distance.
                float weaponMaxRange;
                // Only direct-set weapons firing faster than 1 Hz use the lifetime-clamped range;
                // all others use the configured MaxRange minus the acquire buffer.
                if (controlConfig.ValueRO.UseDirectSetBaseFireRateHz &&
                    controlConfig.ValueRO.DirectSetBaseFireRateHz > 1f)
                {
                    float rawSpeed;
                    if (laserLookup.HasComponent(weaponEntity))
                    {
                        // A beam has no travel speed, so it is treated as covering its MaxRange in
                        // 0.016 s, e.g. MaxRange 50 gives 3125 units/s.
                        rawSpeed = laserLookup[weaponEntity].MaxRange / 0.016f;
                    }
                    else
                    {
                        bool hasSpeed = projectileLookup.TryGetComponent(weaponEntity, out var speedComp);
                        rawSpeed = hasSpeed 
                            ? speedComp.Value 
                            : (controlConfig.ValueRO.UseDirectSetProjectileSpeed
                                ? controlConfig.ValueRO.DirectSetProjectileSpeed
                                : controlConfig.ValueRO.DefaultProjectileSpeed);
                    }

                    float range = controlConfig.ValueRO.DirectSetFireRange;
                    bool hasLifetime = lifetimeLookup.TryGetComponent(weaponEntity, out var lifetimeComp);
                    // A missing or non-positive HardLifetime leaves DirectSetFireRange unclamped.
                    if (hasLifetime && lifetimeComp.HardLifetime > 0f)
                    {
                        // The 0.9 keeps the range 10% short of where the shot expires, e.g. speed
                        // 40 and lifetime 2 s give 72, so a DirectSetFireRange of 100 becomes 72.
                        float maxUsefulRange = rawSpeed * lifetimeComp.HardLifetime * 0.9f;
                        if (range > maxUsefulRange)
                        {
                            range = maxUsefulRange;
                        }
                    }

                    weaponMaxRange = range;
                }
                else
                {
                    float range = controlConfig.ValueRO.MaxRange;
                    if (laserLookup.HasComponent(weaponEntity))
                    {
                        range = laserLookup[weaponEntity].MaxRange;
                    }
                    
                    // A laser's own MaxRange overrides the config's MaxRange before the buffer is
                    // subtracted.
                    weaponMaxRange = range - controlConfig.ValueRO.TargetAcquireRangeBuffer;
                }

                // The blocked check below applies only on ticks where the refresh clock has run
                // out; between refreshes a blocked aim does not stop firing.
                bool scheduledNow = targetRefreshSeconds <= 0f || runtime.ValueRO.TargetRefreshClock <= 0f;
                bool hasVisibility =
                    followOwnerRotationLookup.TryGetComponent(weaponEntity, out var weaponVis) &&
                    aiShipLookup.HasComponent(weaponOwner.ValueRO.Value) &&
                    suppressedLookup.HasComponent(weaponOwner.ValueRO.Value);
                bool hullVisible = !hasVisibility ||
                    (aiShipLookup.HasComponent(weaponOwner.ValueRO.Value) &&
                     suppressedLookup.HasComponent(weaponOwner.ValueRO.Value));
                // Weapons without FollowOwnerRotation, or whose owner lacks either tag, default to
                // 1 and are never held back here; a zero value means hold fire.
                int allowed = hasVisibility
                    ? (hullVisible ? weaponVis.VisibleAllowed : weaponVis.HiddenAllowed)
                    : 1;

                bool shouldFire = intent.ValueRO.Mode == AiCombatMode.Attack
                               && intent.ValueRO.TargetEntity != Entity.Null
                               && aimTarget.ValueRO.HasTarget != 0
                               && allowed != 0
                               && (!scheduledNow || aimTarget.ValueRO.IsBlocked == 0);

                // The target is also checked against the rules config and the range worked out
                // above.
                if (shouldFire
                    && InteractionPolicy.IsValidTargetRules(
                           rulesConfig,
                           localTransform.ValueRO.Position,
                           intent.ValueRO.TargetEntity,
                           weaponOwner.ValueRO.Value,
                           weaponMaxRange,
                           healthLookup,
                           categoryLookup,
                           teamLookup,
                           localTransformLookup))
                {
                    fireInput.ValueRW.Value = 1;
                    continue;
                }

                // Written every tick so a 1 from an earlier tick never persists once the
                // conditions fail.
                fireInput.ValueRW.Value = 0;
            }
        }
    }
}

/*
 * Server-side system that runs each tick after AI weapon decisions and weapon mounting and before
 * aim directions are derived, and sets an aim point for every automatically controlled weapon that
 * has an AI target. It first re-checks the target against the team and category rules. A target
 * that fails the check is cleared from the weapon's runtime state. Otherwise, when the intent asks
 * to aim, it computes a point, optionally led toward an intercept. That point goes to
 * AimTargetPosition and, where present, to ReplicatedAimTarget.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AiWeaponDecisionSystem))]
    [UpdateBefore(typeof(AimDirectionFromTargetSystem))]
    [UpdateAfter(typeof(PredictedSimulationSystemGroup))]
    [UpdateAfter(typeof(WeaponMountSystem))]
    public partial struct AiWeaponAimSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Updates run only once these exist; the GetSingleton call in OnUpdate depends on the
            // rules config being required here.
            state.RequireForUpdate<NetworkTime>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<AutomaticWeaponControl>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var rules = SystemAPI.GetSingleton<InteractionRulesConfig>();
            // Every lookup is read-only except replicatedAims, which is written per weapon.
            var transforms = SystemAPI.GetComponentLookup<LocalTransform>(true);
            var health = SystemAPI.GetComponentLookup<Health>(true);
            var categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true);
            var teams = SystemAPI.GetComponentLookup<TeamId>(true);
            var bodyVelocities = SystemAPI.GetComponentLookup<PhysicsVelocity>(true);
            var projectileVelocities = SystemAPI.GetComponentLookup<ProjectileVelocity>(true);
            var launchSpeeds = SystemAPI.GetComponentLookup<ProjectileLaunchSpeed>(true);
            var predictions = SystemAPI.GetComponentLookup<AiPredictionConfig>(true);
            var replicatedAims = SystemAPI.GetComponentLookup<ReplicatedAimTarget>();
            foreach (var (runtime, intent, aim, owner, category, entity) in SystemAPI
                         .Query<RefRW<AiRuntimeState>, RefRO<AiIntent>, RefRW<AimTargetPosition>, RefRO<WeaponOwner>,
                             RefRO<InteractionCategoryId>>()
                         .WithAll<AutomaticWeaponControl>()
                         .WithEntityAccess())
            {
                // With no target the weapon's aim keeps whatever value it had from earlier ticks.
                Entity target = runtime.ValueRO.Target;
                if (target == Entity.Null)
                {
                    continue;
                }

                // A target that died, vanished or is no longer allowed is dropped between decisions.
                if (!IsHardEligible(target, owner.ValueRO.Value, category.ValueRO.Value, rules, transforms, health, categories,
                        teams, out LocalTransform targetTransform))
                {
                    // The aim is not written on this tick, so the previous aim point stays until a
                    // new target is chosen.
                    ClearTarget(ref runtime.ValueRW);
                    continue;
                }

                // The target is kept even when aiming is off or the weapon has no transform; only
                // the aim update is skipped.
                if (intent.ValueRO.AimAtTarget == 0 || !transforms.TryGetComponent(entity, out LocalTransform weaponTransform))
                {
                    continue;
                }

                // The prediction factor blends from the target's position (0) to the computed
                // intercept point (1); weapons without a launch speed (beams) aim straight at it.
                float2 targetPosition = targetTransform.Position.xy;
                float2 aimPoint = targetPosition;
                if (launchSpeeds.TryGetComponent(entity, out ProjectileLaunchSpeed launchSpeed) &&
                    predictions.TryGetComponent(entity, out AiPredictionConfig prediction))
                {
                    // A target's projectile velocity takes priority over its physics body
                    // velocity; with neither, the target is treated as stationary.
                    float2 targetVelocity = projectileVelocities.TryGetComponent(target, out ProjectileVelocity projectileVelocity)
                        ? projectileVelocity.Value
                        : bodyVelocities.TryGetComponent(target, out PhysicsVelocity bodyVelocity) ? bodyVelocity.Linear.xy : float2.zero;
                    // The shooter's own velocity is passed as zero, so the weapon's motion is not
                    // compensated.
                    InterceptMath.TryCalculatePoint(weaponTransform.Position.xy, float2.zero, targetPosition, targetVelocity,
                        launchSpeed.Value, out float2 interceptPoint, out _);
                    // The factor is clamped to 0..1, e.g. target at (10,0), intercept at (14,0),
                    // factor 0.5 gives an aim point of (12,0); a factor of 3 behaves like 1.
                    aimPoint = math.lerp(targetPosition, interceptPoint, math.saturate(prediction.Factor));
                }

                aim.ValueRW.Value = aimPoint;
                // Only weapons that carry ReplicatedAimTarget receive the replicated copy.
                if (replicatedAims.HasComponent(entity))
                {
                    replicatedAims[entity] = new ReplicatedAimTarget { Value = aimPoint };
                }
            }
        }

        private static bool IsHardEligible(
            Entity target,
            Entity owner,
            InteractionCategory sourceCategory,
            in InteractionRulesConfig rules,
            in ComponentLookup<LocalTransform> transforms,
            in ComponentLookup<Health> health,
            in ComponentLookup<InteractionCategoryId> categories,
            in ComponentLookup<TeamId> teams,
            out LocalTransform targetTransform)
        {
            // The target must have a transform, health above zero (exactly 0 counts as dead) and a
            // category; a missing component fails the check.
            if (!transforms.TryGetComponent(target, out targetTransform) ||
                !health.TryGetComponent(target, out Health targetHealth) ||
                targetHealth.Current <= 0f ||
                !categories.TryGetComponent(target, out InteractionCategoryId targetCategory))
                return false;

            // Teams are read from the weapon's owner, not the weapon entity; a missing TeamId on
            // either side falls back to team 0.
            byte sourceTeam = teams.TryGetComponent(owner, out TeamId owningTeam) ? owningTeam.Value : (byte)0;
            byte targetTeam = teams.TryGetComponent(target, out TeamId candidateTeam) ? candidateTeam.Value : (byte)0;
            // The team relation and both categories are then judged against the rules config.
            var relation = TeamInteractionPolicy.ResolveRelation(sourceTeam, targetTeam);
            return TeamInteractionPolicy.CanTarget(rules, sourceCategory, targetCategory.Value, relation);
        }

        private static void ClearTarget(ref AiRuntimeState runtime)
        {
            // The acquisition and loss ticks and the usable flag are reset too, so a later
            // acquisition starts with no stale timing.
            runtime.Target = Entity.Null;
            runtime.TargetAcquiredTick = NetworkTick.Invalid;
            runtime.TargetLostTick = NetworkTick.Invalid;
            runtime.TargetWasUsable = 0;
        }
    }
}

using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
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
            // The system does not update until network time, interaction rules and automatic
            // weapon control all exist.
            state.RequireForUpdate<NetworkTime>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<AutomaticWeaponControl>();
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
            // A target qualifies only if it has a transform, a health value above zero and an
            // interaction category; missing any of these, or health at or below zero, rejects it
            // before team rules are checked.
            if (!transforms.TryGetComponent(target, out targetTransform) ||
                !health.TryGetComponent(target, out Health targetHealth) ||
                targetHealth.Current <= 0f ||
                !categories.TryGetComponent(target, out InteractionCategoryId targetCategory))
                return false;

            // An owner or target without a team id is treated as team 0, so untagged entities
            // still resolve a relation instead of being skipped.
            byte sourceTeam = teams.TryGetComponent(owner, out TeamId owningTeam) ? owningTeam.Value : (byte)0;
            byte targetTeam = teams.TryGetComponent(target, out TeamId candidateTeam) ? candidateTeam.Value : (byte)0;
            var relation = TeamInteractionPolicy.ResolveRelation(sourceTeam, targetTeam);
            return TeamInteractionPolicy.CanTarget(rules, sourceCategory, targetCategory.Value, relation);
        }

        private static void ClearTarget(ref AiRuntimeState runtime)
        {
            // All tracking fields are reset together so a later acquisition starts without stale
            // acquired or lost ticks.
            runtime.Target = Entity.Null;
            runtime.TargetAcquiredTick = NetworkTick.Invalid;
            runtime.TargetLostTick = NetworkTick.Invalid;
            runtime.TargetWasUsable = 0;
        }
    }
}

/*
 * Drives each actor through Patrol, Chase, Engage and Return states on the server and produces a
 * movement vector and preferred target for it every frame, ahead of
 * AiActorIntentApplicationSystem. OnUpdate first rebuilds a shared candidate list of living,
 * unsuppressed entities. It then resolves each actor's stored target against that list, counts
 * down its reaction and commitment timers, and picks the next state and steering. ResolveTarget,
 * TryFindBestTarget and TrySwitchTarget read only that list, so it must be filled before any actor
 * is processed. Results go back into each actor's AiActorRuntimeState and AiActorIntent
 * components.
 */
using EVTATOR;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(AiActorIntentApplicationSystem))]
    public partial struct AiActorBrainSystem : ISystem
    {
        /// <summary>
        /// Snapshot of possible targets, owned by this system. It is kept across frames and cleared
        /// and refilled at the start of every update, so it starts at capacity 128 and grows as
        /// needed. It is freed in OnDestroy.
        /// </summary>
        private NativeList<ActorTargetCandidate> candidates;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // GetSingleton in OnUpdate needs exactly one rules entity, and requiring AiActorConfig
            // means the system skips frames in which no actor exists.
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<AiActorConfig>();
            candidates = new NativeList<ActorTargetCandidate>(128, Allocator.Persistent);
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state)
        {
            // The IsCreated check keeps Dispose from being called on a list that was never
            // allocated.
            if (candidates.IsCreated) candidates.Dispose();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            InteractionRulesConfig rules = SystemAPI.GetSingleton<InteractionRulesConfig>();
            // Transforms, teams, categories and ranges are opened read-only; only runtime state
            // and intent are written back.
            ComponentLookup<LocalTransform> transforms = SystemAPI.GetComponentLookup<LocalTransform>(true);
            ComponentLookup<TeamId> teams = SystemAPI.GetComponentLookup<TeamId>(true);
            ComponentLookup<InteractionCategoryId> categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true);
            ComponentLookup<AiActorEngagementRange> engagementRanges = SystemAPI.GetComponentLookup<AiActorEngagementRange>(true);
            ComponentLookup<AiActorRuntimeState> runtimeStates = SystemAPI.GetComponentLookup<AiActorRuntimeState>();
            ComponentLookup<AiActorIntent> intents = SystemAPI.GetComponentLookup<AiActorIntent>();

            // Must run before the actor loop, because every targeting helper below scans only this
            // list.
            BuildCandidates(ref state, teams);

            foreach ((RefRO<AiActorConfig> config, RefRO<AiActorCharacter> character, RefRO<AiActorAnchor> anchor,
                      RefRO<LocalTransform> transform, Entity actor) in SystemAPI
                         .Query<RefRO<AiActorConfig>, RefRO<AiActorCharacter>, RefRO<AiActorAnchor>, RefRO<LocalTransform>>()
                         .WithEntityAccess())
            {
                // An actor missing any of these components is skipped outright, so its stored
                // state and intent stay as they were last frame.
                if (!runtimeStates.TryGetComponent(actor, out AiActorRuntimeState runtime)) continue;
                if (!intents.TryGetComponent(actor, out AiActorIntent intent)) continue;
                if (!teams.TryGetComponent(actor, out TeamId actorTeam)) continue;
                if (!categories.TryGetComponent(actor, out InteractionCategoryId actorCategoryId)) continue;
                if (!engagementRanges.TryGetComponent(actor, out AiActorEngagementRange actorEngagement)) continue;

                // The intent is rebuilt from scratch each frame, so PreferredTarget stays
                // Entity.Null and Movement stays zero unless a branch sets them.
                intent = default;
                // A negative frame time is clamped to zero, and both timers stop at zero rather
                // than going negative.
                float deltaTime = math.max(0f, state.WorldUnmanaged.Time.DeltaTime);
                runtime.ReactionRemainingSeconds = math.max(0f, runtime.ReactionRemainingSeconds - deltaTime);
                runtime.CommitmentRemainingSeconds = math.max(0f, runtime.CommitmentRemainingSeconds - deltaTime);

                // If the anchor has no LocalTransform, the actor is forced into Return with zero
                // movement and no target until the anchor becomes readable.
                if (!transforms.TryGetComponent(anchor.ValueRO.Value, out LocalTransform anchorTransform))
                {
                    runtime.State = AiActorStateKind.Return;
                    runtime.Target = Entity.Null;
                    runtimeStates[actor] = runtime;
                    intents[actor] = intent;
                    continue;
                }

                // Only x and y are used, so all distances and steering are planar.
                float2 actorPosition = transform.ValueRO.Position.xy;
                float2 anchorPosition = anchorTransform.Position.xy;
                byte actorTeamValue = actorTeam.Value;
                InteractionCategory actorCategory = actorCategoryId.Value;
                // Gives Entity.Null when the stored target died, was suppressed, left the list or
                // is no longer eligible. In that case currentCandidate is default, with position
                // zero.
                Entity currentTarget = ResolveTarget(runtime.Target, actor, actorTeamValue, actorCategory, rules, out ActorTargetCandidate currentCandidate);
                if (currentTarget == Entity.Null) runtime.Target = Entity.Null;

                bool outsideLeash = AiActorSteeringMath.IsOutsideLeash(actorPosition, anchorPosition, config.ValueRO.ChaseLeashRadius);
                // The 0.01 floor keeps the range positive even if a negative offset exceeds the
                // base range. For example, a base of 3 with an offset of -1 gives 2. With factors
                // 0.5, 1.2 and 1.5, inner is 1, outer is 2.4 and exit is 3. The max chain keeps
                // inner ≤ outer ≤ exit even if the exit factor is smaller.
                float engageRange = math.max(0.01f,
                    actorEngagement.Value + character.ValueRO.PreferredDistanceOffset);
                float innerRange = math.max(0f, engageRange * math.max(0f, config.ValueRO.InnerRangeFactor));
                float outerRange = math.max(innerRange, engageRange * math.max(0f, config.ValueRO.OuterRangeFactor));
                float engageExitRange = math.max(outerRange, engageRange * math.max(0f, config.ValueRO.EngageExitRangeFactor));

                switch (runtime.State)
                {
                    case AiActorStateKind.Patrol:
                        // A new target is only looked for when the actor has no valid one.
                        // Acquiring it restarts both the reaction and the commitment timers.
                        if (currentTarget == Entity.Null &&
                            TryFindBestTarget(actor, actorTeamValue, actorCategory, actorPosition,
                                config.ValueRO.AcquisitionRadius, rules, out ActorTargetCandidate acquiredTarget))
                        {
                            runtime.Target = acquiredTarget.Entity;
                            runtime.ReactionRemainingSeconds = math.max(0f, character.ValueRO.ReactionDelaySeconds);
                            runtime.CommitmentRemainingSeconds = math.max(0f, character.ValueRO.TargetCommitmentSeconds);
                            currentTarget = acquiredTarget.Entity;
                            currentCandidate = acquiredTarget;
                        }
                        // The reaction delay keeps the actor patrolling after it spots a target.
                        // With a 0.3 s delay and 0.1 s frames, it patrols for about three frames
                        // before chasing.
                        if (currentTarget != Entity.Null && runtime.ReactionRemainingSeconds <= 0f)
                        {
                            runtime.State = AiActorStateKind.Chase;
                            intent.PreferredTarget = currentTarget;
                            // The fallback direction (0, 1) is used when the actor sits exactly on
                            // the target and the offset cannot be normalized.
                            intent.Movement = math.normalizesafe(
                                currentCandidate.Position - actorPosition, new float2(0f, 1f));
                        }
                        else
                        {
                            intent.Movement = AiActorSteeringMath.CalculatePatrolIntent(actorPosition,
                                anchorPosition, config.ValueRO.PatrolRadius,
                                character.ValueRO.OrbitDirection, config.ValueRO.PatrolRadialCorrection);
                        }

                        break;

                    case AiActorStateKind.Chase:
                        // A leash breach or a lost target sends the actor home and clears its
                        // timers. The early continue writes the results itself, because it skips
                        // the shared write-back at the end of the loop.
                        if (outsideLeash || currentTarget == Entity.Null)
                        {
                            runtime.State = AiActorStateKind.Return;
                            runtime.Target = Entity.Null;
                            runtime.ReactionRemainingSeconds = 0f;
                            runtime.CommitmentRemainingSeconds = 0f;
                            intent.Movement = math.normalizesafe(anchorPosition - actorPosition, new float2(0f, 1f));
                            runtimeStates[actor] = runtime;
                            intents[actor] = intent;
                            continue;
                        }

                        // May replace the target with a strictly closer one, but only once the
                        // commitment timer has run out.
                        TrySwitchTarget(actor, actorTeamValue, actorCategory, actorPosition, config.ValueRO.AcquisitionRadius,
                            character.ValueRO, rules, ref runtime,
                            ref currentTarget, ref currentCandidate);
                        // Measured after the possible switch, so the range checks use whichever
                        // target the actor now holds.
                        float chaseDistance = math.distance(actorPosition, currentCandidate.Position);
                        intent.PreferredTarget = currentTarget;
                        // Enters Engage at outerRange, but leaves it only beyond
                        // engageExitRange. The gap between the two stops flickering at the
                        // boundary.
                        if (chaseDistance <= outerRange)
                        {
                            // The switch to Engage takes effect in the same frame, so the actor
                            // starts orbiting at once instead of taking one more straight step
                            // toward the target.
                            runtime.State = AiActorStateKind.Engage;
                            intent.Movement = AiActorSteeringMath.CalculateEngageIntent(actorPosition, currentCandidate.Position,
                                innerRange, outerRange, character.ValueRO.OrbitDirection, character.ValueRO.OrbitalBias);
                            runtimeStates[actor] = runtime;
                            intents[actor] = intent;
                            continue;
                        }

                        intent.Movement = math.normalizesafe(
                            currentCandidate.Position - actorPosition, new float2(0f, 1f));
                        break;

                    case AiActorStateKind.Engage:
                        if (outsideLeash || currentTarget == Entity.Null)
                        {
                            runtime.State = AiActorStateKind.Return;
                            runtime.Target = Entity.Null;
                            runtime.ReactionRemainingSeconds = 0f;
                            runtime.CommitmentRemainingSeconds = 0f;
                            intent.Movement = math.normalizesafe(anchorPosition - actorPosition, new float2(0f, 1f));
                            runtimeStates[actor] = runtime;
                            intents[actor] = intent;
                            continue;
                        }

                        TrySwitchTarget(actor, actorTeamValue, actorCategory, actorPosition, config.ValueRO.AcquisitionRadius,
                            character.ValueRO, rules, ref runtime,
                            ref currentTarget, ref currentCandidate);
                        float engageDistance = math.distance(actorPosition, currentCandidate.Position);
                        intent.PreferredTarget = currentTarget;
                        // With outer 2.4 and exit 3, an engaged actor at distance 2.7 keeps
                        // orbiting, while a chasing actor at 2.7 would not yet have entered
                        // Engage.
                        if (engageDistance > engageExitRange)
                        {
                            runtime.State = AiActorStateKind.Chase;
                            intent.Movement = math.normalizesafe(
                                currentCandidate.Position - actorPosition, new float2(0f, 1f));
                            runtimeStates[actor] = runtime;
                            intents[actor] = intent;
                            continue;
                        }

                        intent.Movement = AiActorSteeringMath.CalculateEngageIntent(actorPosition, currentCandidate.Position,
                            innerRange, outerRange, character.ValueRO.OrbitDirection, character.ValueRO.OrbitalBias);
                        break;

                    // Covers Return and any other state value. The target is cleared every
                    // frame here, so nothing is acquired until the actor is back to patrolling.
                    default:
                        runtime.Target = Entity.Null;
                        runtime.ReactionRemainingSeconds = 0f;
                        runtime.CommitmentRemainingSeconds = 0f;
                        float2 toAnchor = anchorPosition - actorPosition;
                        // Squared lengths are compared to avoid a square root. On arrival the
                        // actor switches to Patrol steering in the same frame.
                        if (math.lengthsq(toAnchor) <= config.ValueRO.ReturnArrivalRadius * config.ValueRO.ReturnArrivalRadius)
                        {
                            runtime.State = AiActorStateKind.Patrol;
                            intent.Movement = AiActorSteeringMath.CalculatePatrolIntent(actorPosition,
                                anchorPosition, config.ValueRO.PatrolRadius,
                                character.ValueRO.OrbitDirection, config.ValueRO.PatrolRadialCorrection);
                        }
                        else
                        {
                            intent.Movement = math.normalizesafe(toAnchor, new float2(0f, 1f));
                        }

                        break;
                }

                // Write-back for every branch that ends in break rather than continue.
                runtimeStates[actor] = runtime;
                intents[actor] = intent;
            }
        }

        /// <summary>
        /// Collects every entity with Health, LocalTransform and InteractionCategoryId that has
        /// positive health and no GameplaySuppressed tag. Actors themselves can appear in the list;
        /// IsEligible filters out self. Entities without TeamId are recorded as team 0. Positions
        /// are captured once, before any actor moves its intent.
        /// </summary>
        private void BuildCandidates(ref SystemState state, ComponentLookup<TeamId> teams)
        {
            candidates.Clear();

            foreach ((RefRO<Health> health, RefRO<LocalTransform> transform,
                      RefRO<InteractionCategoryId> category, Entity entity) in SystemAPI
                         .Query<RefRO<Health>, RefRO<LocalTransform>, RefRO<InteractionCategoryId>>()
                         .WithNone<GameplaySuppressed>()
                         .WithEntityAccess())
            {
                // Entities at zero or negative health are never targetable.
                if (health.ValueRO.Current <= 0f) continue;

                candidates.Add(new ActorTargetCandidate
                {
                    Entity = entity,
                    Position = transform.ValueRO.Position.xy,
                    Category = category.ValueRO.Value,
                    Team = teams.TryGetComponent(entity, out TeamId team) ? team.Value : (byte)0
                });
            }
        }

        /// <summary>
        /// Linear search for the stored target. Because no candidate has Entity.Null, a null target
        /// always falls through to the not-found result. A found but ineligible target breaks out
        /// of the loop and is reported the same way as a missing one.
        /// </summary>
        private Entity ResolveTarget(Entity target, Entity actor, byte actorTeam, InteractionCategory actorCategory,
            InteractionRulesConfig rules, out ActorTargetCandidate candidate)
        {
            for (int i = 0; i < candidates.Length; i++)
            {
                candidate = candidates[i];
                if (candidate.Entity != target) continue;

                if (!IsEligible(candidate, actor, actorTeam, actorCategory, rules)) break;

                return candidate.Entity;
            }

            candidate = default;
            return Entity.Null;
        }

        /// <summary>
        /// Picks the nearest eligible candidate within the acquisition radius. Equal distances are
        /// broken by entity order, so the result does not depend on the order of the list. A
        /// negative radius is clamped to zero, which leaves only candidates exactly at the actor's
        /// position. Success is judged by bestTarget.Entity still being Entity.Null or not.
        /// </summary>
        private bool TryFindBestTarget(Entity actor, byte actorTeam, InteractionCategory actorCategory, float2 actorPosition,
            float acquisitionRadius, InteractionRulesConfig rules, out ActorTargetCandidate bestTarget)
        {
            float bestDistance = float.MaxValue;
            bestTarget = default;
            float radiusSq = math.max(0f, acquisitionRadius) * math.max(0f, acquisitionRadius);

            for (int i = 0; i < candidates.Length; i++)
            {
                ActorTargetCandidate candidate = candidates[i];
                if (!IsEligible(candidate, actor, actorTeam, actorCategory, rules)) continue;

                float distanceSq = math.distancesq(actorPosition, candidate.Position);
                if (distanceSq > radiusSq) continue;

                bool closer = distanceSq < bestDistance;
                bool tiedAndOrderedBefore = distanceSq == bestDistance
                    && AiTargetingMath.IsEntityOrderedBefore(candidate.Entity, bestTarget.Entity);

                if (closer || tiedAndOrderedBefore)
                {
                    bestTarget = candidate;
                    bestDistance = distanceSq;
                }
            }

            return bestTarget.Entity != Entity.Null;
        }

        private void TrySwitchTarget(Entity actor, byte actorTeam, InteractionCategory actorCategory, float2 actorPosition,
            float acquisitionRadius, AiActorCharacter character, InteractionRulesConfig rules, ref AiActorRuntimeState runtime,
            ref Entity currentTarget, ref ActorTargetCandidate currentCandidate)
        {
            // The commitment check comes first, so the full scan is skipped while the actor is
            // still committed. The strict less-than means a candidate at the same distance as the
            // current target never causes a switch.
            if (runtime.CommitmentRemainingSeconds <= 0f &&
                TryFindBestTarget(actor, actorTeam, actorCategory, actorPosition, acquisitionRadius, rules, out ActorTargetCandidate betterTarget) &&
                betterTarget.Entity != currentTarget &&
                math.distancesq(actorPosition, betterTarget.Position) <
                    math.distancesq(actorPosition, currentCandidate.Position))
            {
                runtime.Target = betterTarget.Entity;
                // Switching restarts only the commitment timer; the reaction delay is left
                // unchanged, so chasing continues without a pause.
                runtime.CommitmentRemainingSeconds = math.max(0f, character.TargetCommitmentSeconds);
                currentTarget = betterTarget.Entity;
                currentCandidate = betterTarget;
            }
        }

        /// <summary>
        /// Self is excluded first. Otherwise the team relation is derived from both team bytes and
        /// passed, with both categories, to the interaction rules.
        /// </summary>
        private static bool IsEligible(ActorTargetCandidate candidate, Entity actor, byte actorTeam, InteractionCategory actorCategory,
            InteractionRulesConfig rules)
        {
            if (candidate.Entity == actor) return false;

            TeamRelation relation = TeamInteractionPolicy.ResolveRelation(actorTeam, candidate.Team);
            return TeamInteractionPolicy.CanTarget(rules, actorCategory, candidate.Category, relation);
        }

        /// <summary>
        /// Per-frame copy of the data the targeting helpers need, so they can compare targets
        /// without looking up components again.
        /// </summary>
        private struct ActorTargetCandidate
        {
            public Entity Entity;
            public float2 Position;
            public InteractionCategory Category;
            public byte Team;
        }
    }
}

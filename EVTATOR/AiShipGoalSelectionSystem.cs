/*
 * Once per server simulation update, this system snapshots live targets, resource pickups and
 * enemy base danger circles into temporary lists, then picks a goal for every AI agent whose ship
 * still has a transform and health. Each agent's AiShipBrainState carries state across updates:
 * the previous goal and target, a timed suppression of an abandoned enemy, a mining wander lock
 * and the current wander point. A combat or mining target from the last update is kept if it still
 * resolves; otherwise the nearest eligible candidate within an acquisition radius is taken,
 * provided it lies outside every enemy base threat circle. The goal and target written here are
 * read by AiShipIntentSystem, which is ordered to run afterwards.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(WeaponEffectiveRangeSystem))]
    [UpdateBefore(typeof(AiShipIntentSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct AiShipGoalSelectionSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system updates only while all three config singletons exist, so the GetSingleton
            // calls in OnUpdate always find exactly one instance.
            state.RequireForUpdate<AiShipAgentConfig>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<GameFieldConfig>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var config = SystemAPI.GetSingleton<AiShipAgentConfig>();
            var rules = SystemAPI.GetSingleton<InteractionRulesConfig>();
            var fieldSize = SystemAPI.GetSingleton<GameFieldConfig>().FieldSize;
            double now = SystemAPI.Time.ElapsedTime;
            // These lookups are read-only because they read the ship entity the agent points to,
            // not the agent entity that the query iterates.
            var transforms = SystemAPI.GetComponentLookup<LocalTransform>(true);
            var healths = SystemAPI.GetComponentLookup<Health>(true);
            // These are Temp allocations with initial capacities only; the lists grow as needed
            // and are disposed at the end of OnUpdate.
            var targets = new NativeList<TargetSample>(64, Allocator.Temp);
            var pickups = new NativeList<PickupSample>(32, Allocator.Temp);
            var bases = new NativeList<BaseThreatSample>(8, Allocator.Temp);
            // The snapshots are built once and shared by every agent in this update, so each
            // agent's searches are linear scans over the same lists.
            BuildTargets(ref state, targets);
            BuildPickups(ref state, pickups);
            BuildBaseThreats(ref state, config.EnemyBaseSafetyMargin, bases);

            foreach (var (agent, character, home, team, brain, agentEntity) in SystemAPI
                         .Query<RefRO<AiAgent>, RefRO<AiAgentCharacter>, RefRO<AiAgentHome>, RefRO<TeamId>, RefRW<AiShipBrainState>>()
                         .WithEntityAccess())
            {
                // An agent without a ship, or whose ship lacks a transform or health, is skipped,
                // and its brain state stays unchanged for this update.
                Entity ship = agent.ValueRO.Ship;
                if (ship == Entity.Null || !transforms.TryGetComponent(ship, out LocalTransform shipTransform) ||
                    !healths.TryGetComponent(ship, out Health shipHealth))
                {
                    continue;
                }

                ref AiShipBrainState runtime = ref brain.ValueRW;
                float2 position = shipTransform.Position.xy;
                byte teamId = team.ValueRO.Value;
                // The previous goal is captured before anything is rewritten, because the
                // keep-target checks, the wander lock and SelectGoal all compare against last
                // update's choice.
                AiShipGoal previousGoal = runtime.Goal;
                // Suppression ends once the elapsed time reaches SuppressedUntil. Clearing the
                // entity lets that enemy be acquired again.
                if (runtime.SuppressedTarget != Entity.Null && now >= runtime.SuppressedUntil)
                {
                    runtime.SuppressedTarget = Entity.Null;
                }

                // Combat: keep a resolvable enemy inside the pursuit leash, else take the nearest.
                bool hasEnemy = false;
                TargetSample enemy = default;
                // Only an enemy held under Combat is re-validated. It must still be in this
                // update's snapshot as a Ship and still pass IsEligible.
                if (previousGoal == AiShipGoal.Combat && runtime.Target != Entity.Null)
                {
                    hasEnemy = TryResolveTarget(runtime.Target, InteractionCategory.Ship, ship, teamId, rules, targets, out enemy);
                    if (hasEnemy && !IsInsidePursuitLeash(position, runtime.CombatOrigin, character.ValueRO.PursuitPersistence, config))
                    {
                        // An abandoned target is ignored for a while so the ship does not turn
                        // straight back to it.
                        runtime.SuppressedTarget = enemy.Entity;
                        // A negative setting is clamped to zero. With zero, SuppressedUntil equals
                        // now, so the enemy is excluded from this update's search and released on
                        // the next update.
                        runtime.SuppressedUntil = now + math.max(0f, config.AbandonedTargetSuppressionSeconds);
                        hasEnemy = false;
                    }
                }

                // This records whether the previous enemy survived both validation and the leash
                // check. The Combat case uses it to decide whether to restart CombatOrigin.
                bool keptEnemy = hasEnemy;
                if (!hasEnemy)
                {
                    // The search skips SuppressedTarget, so an enemy dropped for leaving the leash
                    // a few lines above cannot be picked again straight away.
                    hasEnemy = TryFindNearestTarget(InteractionCategory.Ship, ship, teamId, position, config.CombatAcquisitionRadius,
                        runtime.SuppressedTarget, rules, targets, bases, out enemy);
                }

                // The pickup search runs for every agent, whatever the goal, because SelectGoal
                // weighs all of the availability flags together.
                bool hasPickup = TryFindNearestPickup(agentEntity, teamId, position, config.MiningAcquisitionRadius, pickups, bases,
                    out PickupSample pickup);

                // After a pickup run ends the ship wanders a set distance before it mines again.
                UpdateMiningWanderLock(ref runtime, position);
                // runtime.Target still holds the previous update's target here, so the lock is
                // armed only when the earlier goal actually had something targeted.
                if (AiShipGoalMath.ShouldStartMiningWanderLock(previousGoal, hasPickup) && runtime.Target != Entity.Null)
                {
                    runtime.MiningWanderDistanceRemaining = math.max(0f, config.MiningWanderResumeDistance);
                    // The progress position is reset so that the wander distance is measured from
                    // where the lock starts.
                    runtime.MiningWanderProgressPosition = position;
                }

                // While the lock is active, asteroids are neither kept nor searched for, so
                // hasAsteroid stays false and Mine cannot be chosen.
                bool miningLocked = runtime.MiningWanderDistanceRemaining > 0f;
                bool hasAsteroid = false;
                TargetSample asteroid = default;
                if (!miningLocked)
                {
                    // A kept asteroid must have been the target under Mine and must still resolve
                    // as an Asteroid. Unlike combat, no leash limits how far away it may be.
                    hasAsteroid = previousGoal == AiShipGoal.Mine && runtime.Target != Entity.Null &&
                                  TryResolveTarget(runtime.Target, InteractionCategory.Asteroid, ship, teamId, rules, targets, out asteroid);
                    if (!hasAsteroid)
                    {
                        // Asteroids have no suppression, so Entity.Null is passed and no candidate
                        // is excluded on that ground.
                        hasAsteroid = TryFindNearestTarget(InteractionCategory.Asteroid, ship, teamId, position, config.MiningAcquisitionRadius,
                            Entity.Null, rules, targets, bases, out asteroid);
                    }
                }

                // A non-positive maximum gives a fraction of 0. Otherwise, for example, 30 of 120
                // gives 0.25, which is compared against the character's retreat threshold.
                float healthFraction = shipHealth.Maximum > 0f ? shipHealth.Current / shipHealth.Maximum : 0f;
                // Both sides are squared to avoid a square root. An arrival radius of 5 means the
                // ship is home within a squared distance of 25.
                bool isAtHome = math.distancesq(position, home.ValueRO.Position) <= config.BaseArrivalRadius * config.BaseArrivalRadius;
                AiShipGoal goal = AiShipGoalMath.SelectGoal(previousGoal, healthFraction, character.ValueRO.RetreatHealthFraction,
                    config.RecoveredHealthFraction, isAtHome, hasEnemy, hasPickup, hasAsteroid);
                if (goal == AiShipGoal.Wander && miningLocked)
                {
                    // The lock is spent while the goal stays Collect (see UpdateMiningWanderLock).
                    goal = AiShipGoal.Collect;
                }

                runtime.Goal = goal;
                switch (goal)
                {
                    case AiShipGoal.Combat:
                        // The leash origin restarts wherever a new pursuit begins, so the leash is
                        // measured from the point where this enemy was taken on rather than from
                        // an older chase.
                        if (!keptEnemy || runtime.Target != enemy.Entity)
                        {
                            runtime.CombatOrigin = position;
                        }

                        runtime.Target = enemy.Entity;
                        break;
                    // Collect without a pickup, which happens when the mining lock forces Collect,
                    // falls through to the default case.
                    case AiShipGoal.Collect when hasPickup:
                        SetTargetPoint(ref runtime, pickup.Entity, position, pickup.Position);
                        break;
                    case AiShipGoal.Mine:
                        SetTargetPoint(ref runtime, asteroid.Entity, position, asteroid.Position);
                        break;
                    case AiShipGoal.Retreat:
                    case AiShipGoal.Recover:
                        // Retreat and Recover clear the target and leave the wander point
                        // untouched.
                        runtime.Target = Entity.Null;
                        break;
                    default:
                        // Wander, and Collect while the mining lock runs, roam the field.
                        runtime.Target = Entity.Null;
                        // A new point is drawn only when ShouldRefreshWanderTarget asks for one;
                        // otherwise the ship keeps heading to the stored WanderTarget across
                        // updates.
                        RefreshWanderTarget(ref runtime, agent.ValueRO.CharacterSeed, position, fieldSize, config.WanderStepDistance,
                            config.WanderArrivalRadius, character.ValueRO.WanderCenterSeeking, config.WanderCenterRoamRadius,
                            character.ValueRO.OrbitDirection);
                        break;
                }
            }

            targets.Dispose();
            pickups.Dispose();
            bases.Dispose();
        }

        /// <summary>
        /// Mine and Collect steer toward WanderTarget (AiShipIntentSystem), so it is pointed at the
        /// target; the next wander picks a fresh point.
        /// </summary>
        private static void SetTargetPoint(ref AiShipBrainState runtime, Entity target, float2 position, float2 targetPosition)
        {
            runtime.Target = target;
            runtime.WanderOrigin = position;
            runtime.WanderTarget = targetPosition;
            // Clearing the flag tells ShouldRefreshWanderTarget that no wander point is held, even
            // though WanderTarget now holds the target position.
            runtime.HasWanderTarget = 0;
        }

        /// <summary>
        /// CalculateMiningWanderDistanceRemaining receives runtime.Goal, which at this point still
        /// holds last update's goal. Moving the progress position afterwards means each update
        /// counts only the newest stretch of travel.
        /// </summary>
        private static void UpdateMiningWanderLock(ref AiShipBrainState runtime, float2 shipPosition)
        {
            runtime.MiningWanderDistanceRemaining = AiShipGoalMath.CalculateMiningWanderDistanceRemaining(
                runtime.MiningWanderDistanceRemaining,
                runtime.MiningWanderProgressPosition,
                shipPosition,
                runtime.Goal);
            runtime.MiningWanderProgressPosition = shipPosition;
        }

        /// <summary>
        /// One living entity with an interaction category. Ships and asteroids share the same list
        /// and are told apart by Category.
        /// </summary>
        private struct TargetSample
        {
            public Entity Entity;
            public float2 Position;
            public InteractionCategory Category;
            public byte Team;
        }

        /// <summary>
        /// Owner marks a pickup claimed by an agent; PreferredOwner reserves an unclaimed pickup
        /// for one agent.
        /// </summary>
        private struct PickupSample
        {
            public Entity Entity;
            public float2 Position;
            public Entity Owner;
            public Entity PreferredOwner;
        }

        /// <summary>
        /// Radius starts as the safe-zone radius, is widened by weapon reach, and finally includes
        /// the safety margin.
        /// </summary>
        private struct BaseThreatSample
        {
            public Entity Entity;
            public float2 Position;
            public float Radius;
            public byte Team;
        }

        private void BuildTargets(ref SystemState state, NativeList<TargetSample> targets)
        {
            var teams = SystemAPI.GetComponentLookup<TeamId>(true);
            foreach (var (health, transform, category, entity) in SystemAPI
                         .Query<RefRO<Health>, RefRO<LocalTransform>, RefRO<InteractionCategoryId>>()
                         .WithNone<GameplaySuppressed>()
                         .WithEntityAccess())
            {
                // Dead entities, with health at or below zero, are left out, so they can be
                // neither kept nor newly acquired.
                if (health.ValueRO.Current <= 0f)
                {
                    continue;
                }

                // An entity without TeamId is recorded as team 0 and passed as such to
                // TeamInteractionPolicy.ResolveRelation.
                targets.Add(new TargetSample
                {
                    Entity = entity,
                    Position = transform.ValueRO.Position.xy,
                    Category = category.ValueRO.Value,
                    Team = teams.TryGetComponent(entity, out var team) ? team.Value : (byte)0
                });
            }
        }

        private void BuildPickups(ref SystemState state, NativeList<PickupSample> pickups)
        {
            foreach (var (transform, pickup, entity) in SystemAPI
                         .Query<RefRO<LocalTransform>, RefRO<ResourcePickupTarget>>()
                         .WithAll<ResourcePickupTag>()
                         .WithEntityAccess())
            {
                pickups.Add(new PickupSample
                {
                    Entity = entity,
                    Position = transform.ValueRO.Position.xy,
                    Owner = pickup.ValueRO.Owner,
                    PreferredOwner = pickup.ValueRO.PreferredOwner
                });
            }
        }

        private void BuildBaseThreats(ref SystemState state, float safetyMargin, NativeList<BaseThreatSample> bases)
        {
            foreach (var (transform, zone, team, entity) in SystemAPI
                         .Query<RefRO<LocalTransform>, RefRO<BaseSafeZone>, RefRO<TeamId>>()
                         .WithAll<BaseTag>()
                         .WithEntityAccess())
            {
                // A negative zone radius is clamped to zero before weapon reach is considered.
                bases.Add(new BaseThreatSample
                {
                    Entity = entity,
                    Position = transform.ValueRO.Position.xy,
                    Team = team.ValueRO.Value,
                    Radius = math.max(0f, zone.ValueRO.Radius)
                });
            }

            // Each base's radius grows to its longest effective weapon range; for example, a zone
            // of 10 with a weapon range of 14 becomes 14. Each weapon is checked against every
            // base.
            foreach (var (owner, reach) in SystemAPI.Query<RefRO<WeaponOwner>, RefRO<EffectiveWeaponRange>>())
            {
                for (var i = 0; i < bases.Length; i++)
                {
                    var item = bases[i];
                    if (item.Entity == owner.ValueRO.Value)
                    {
                        item.Radius = math.max(item.Radius, reach.ValueRO.Value);
                        bases[i] = item;
                    }
                }
            }

            for (var i = 0; i < bases.Length; i++)
            {
                var item = bases[i];
                // The margin is applied once, after widening, so it sits on top of whichever
                // radius was larger.
                item.Radius = AiShipSteeringMath.CalculateBaseThreatRadius(item.Radius, 0f, safetyMargin);
                bases[i] = item;
            }
        }

        /// <summary>
        /// Returns the first snapshot entry that matches the entity. It fails if the target died,
        /// is gameplay-suppressed, has a different category or is no longer eligible.
        /// </summary>
        private static bool TryResolveTarget(Entity target, InteractionCategory requiredCategory, Entity ship, byte team,
            InteractionRulesConfig rules, NativeList<TargetSample> targets, out TargetSample result)
        {
            for (var i = 0; i < targets.Length; i++)
            {
                var item = targets[i];
                if (item.Entity != target || item.Category != requiredCategory || !IsEligible(item, ship, team, rules))
                {
                    continue;
                }

                result = item;
                return true;
            }

            result = default;
            return false;
        }

        private static bool TryFindNearestTarget(InteractionCategory category, Entity ship, byte team,
            float2 position, float radius, Entity suppressed, InteractionRulesConfig rules,
            NativeList<TargetSample> targets, NativeList<BaseThreatSample> bases, out TargetSample result)
        {
            result = default;
            // Starting best at the squared radius admits only candidates within the radius,
            // boundary included. A negative radius becomes 0, so only a candidate at exactly the
            // ship's position can match.
            var best = math.max(0f, radius) * math.max(0f, radius);
            var found = false;
            for (var i = 0; i < targets.Length; i++)
            {
                var candidate = targets[i];
                if (candidate.Category != category || candidate.Entity == suppressed || !IsEligible(candidate, ship, team, rules) ||
                    IsInsideEnemyBaseThreat(candidate.Position, team, bases))
                {
                    continue;
                }

                var distance = math.distancesq(position, candidate.Position);
                // On equal distance, the candidate replaces the current result only if
                // IsEntityOrderedBefore says so. This makes the choice among ties independent of
                // query iteration order.
                if (distance > best || found && distance == best && !AiTargetingMath.IsEntityOrderedBefore(candidate.Entity, result.Entity))
                {
                    continue;
                }

                found = true;
                result = candidate;
                best = distance;
            }

            return found;
        }

        /// <summary>
        /// Owner is the agent entity, not its ship, because pickup ownership is compared against
        /// agents.
        /// </summary>
        private static bool TryFindNearestPickup(Entity owner, byte team, float2 position, float radius,
            NativeList<PickupSample> pickups, NativeList<BaseThreatSample> bases, out PickupSample result)
        {
            result = default;
            var best = math.max(0f, radius) * math.max(0f, radius);
            var found = false;
            for (var i = 0; i < pickups.Length; i++)
            {
                var item = pickups[i];
                // A pickup claimed by another agent is skipped.
                if (item.Owner != Entity.Null && item.Owner != owner) continue;
                // An unclaimed pickup reserved for a different agent is skipped; one with no
                // reservation is open to every agent.
                if (item.Owner == Entity.Null && item.PreferredOwner != Entity.Null && item.PreferredOwner != owner) continue;
                if (IsInsideEnemyBaseThreat(item.Position, team, bases)) continue;
                var distance = math.distancesq(position, item.Position);
                if (distance > best || found && distance == best && !AiTargetingMath.IsEntityOrderedBefore(item.Entity, result.Entity)) continue;
                found = true;
                result = item;
                best = distance;
            }

            return found;
        }

        /// <summary>
        /// The ship never targets itself. Eligibility is asked from the rules with Ship as the
        /// acting category, for asteroids as well as enemy ships.
        /// </summary>
        private static bool IsEligible(TargetSample candidate, Entity ship, byte team, InteractionRulesConfig rules)
        {
            if (candidate.Entity == ship)
            {
                return false;
            }

            var relation = TeamInteractionPolicy.ResolveRelation(team, candidate.Team);
            return TeamInteractionPolicy.CanTarget(rules, InteractionCategory.Ship, candidate.Category, relation);
        }

        private static bool IsInsideEnemyBaseThreat(float2 position, byte team, NativeList<BaseThreatSample> bases)
        {
            for (var i = 0; i < bases.Length; i++)
            {
                var item = bases[i];
                // Bases of team 0 and of the agent's own team never block a target. The comparison
                // is strict, so a point exactly on the edge counts as outside.
                if (item.Team != 0 && item.Team != team && math.distancesq(position, item.Position) < item.Radius * item.Radius)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsInsidePursuitLeash(float2 shipPosition, float2 combatOrigin, float persistence, AiShipAgentConfig config)
        {
            var leash = AiShipGoalMath.CalculatePursuitLeash(
                persistence, config.MinimumPursuitLeash, config.MaximumPursuitLeash);
            // An infinite leash means the pursuit is never abandoned by distance.
            return math.isinf(leash) || math.distancesq(shipPosition, combatOrigin) <= leash * leash;
        }

        private static void RefreshWanderTarget(ref AiShipBrainState runtime, uint seed, float2 position, float2 fieldSize,
            float stepDistance, float arrivalRadius, float centerSeeking, float centerRoamRadius, float orbitDirection)
        {
            if (!AiShipGoalMath.ShouldRefreshWanderTarget(runtime.HasWanderTarget != 0, runtime.WanderOrigin, runtime.WanderTarget, position, arrivalRadius))
            {
                return;
            }

            // The sequence advances on each refresh, so successive wander points for the same seed
            // differ while staying reproducible.
            runtime.DecisionSequence++;
            // Unity.Mathematics Random rejects a zero seed, so both a zero character seed and a
            // zero hash are replaced by 1.
            var hash = math.hash(new uint2(seed == 0 ? 1u : seed, runtime.DecisionSequence));
            var random = new Random(hash == 0 ? 1u : hash);
            var next = AiShipGoalMath.CalculateWanderTarget(
                position, fieldSize, stepDistance, centerSeeking, random.NextFloat(-1f, 1f), random.NextFloat(),
                centerRoamRadius, orbitDirection);
            runtime.WanderOrigin = position;
            runtime.WanderTarget = next;
            runtime.HasWanderTarget = 1;
        }
    }
}

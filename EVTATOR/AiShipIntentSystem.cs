/*
 * Runs on the server after goal selection and turns each AI agent's chosen goal into a movement
 * vector and preferred target for the ship it controls. Each update first fills frame-local
 * containers: a map from ship to its longest weapon range, and one obstacle list holding asteroids
 * plus base zones widened by base weapon range and a safety margin. Each agent then gets a raw
 * direction from its goal, bent around nearby obstacles when it is moving. The result is capped at
 * unit length and written identically into AiShipIntent, ShipMovementInput and PreferredTarget on
 * the ship.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>Drives compact 2D ship intent through the AI-to-flight pipeline.</summary>
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AiShipGoalSelectionSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct AiShipIntentSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // With no config singleton the system does not update, so the GetSingleton call in
            // OnUpdate always has one to read.
            state.RequireForUpdate<AiShipAgentConfig>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var config = SystemAPI.GetSingleton<AiShipAgentConfig>();
            var localTransformLookup = SystemAPI.GetComponentLookup<LocalTransform>(true);
            // This lookup and the two writable ones below target the ship entity, not the agent
            // entity that the query iterates.
            var inputLookup = SystemAPI.GetComponentLookup<ShipMovementInput>(false);
            var collisionLookup = SystemAPI.GetComponentLookup<CollisionRadius>(true);
            var physicsLookup = SystemAPI.GetComponentLookup<PhysicsVelocity>(true);
            var movementConfigLookup = SystemAPI.GetComponentLookup<ShipMovementConfig>(true);
            var viewLookup = SystemAPI.GetComponentLookup<ShipViewSize>(true);
            var writeIntentLookup = SystemAPI.GetComponentLookup<AiShipIntent>(false);
            var preferredTargetLookup = SystemAPI.GetComponentLookup<PreferredTarget>(false);

            // Each weapon adds at most one ship key, so the weapon count is an upper bound for the
            // map size; math.max keeps the capacity at least 1 when there are no weapons.
            var weaponEntityCount = SystemAPI.QueryBuilder().WithAll<WeaponOwner, EffectiveWeaponRange>().Build().CalculateEntityCount();
            using var engagementRanges = new NativeParallelHashMap<Entity, float>(math.max(1, weaponEntityCount), Allocator.Temp);
            using var obstacles = new NativeList<AiSteeringObstacle>(Allocator.Temp);
            BuildEngagementRanges(ref state, engagementRanges);
            BuildObstacles(ref state, obstacles);
            BuildBaseThreats(ref state, config.EnemyBaseSafetyMargin, obstacles);
            // One list is reused for every agent rather than allocated per ship; it is disposed
            // explicitly after the loop because it is not using-declared.
            var relevantObstacles = new NativeList<AiSteeringObstacle>(Allocator.Temp);

            foreach (var (agent, character, home, team, brain) in
                     SystemAPI.Query<RefRO<AiAgent>, RefRO<AiAgentCharacter>, RefRO<AiAgentHome>, RefRO<TeamId>, RefRO<AiShipBrainState>>())
            {
                var ship = agent.ValueRO.Ship;
                // Agents whose ship is gone or lacks any component written at the end are skipped,
                // since indexing a lookup for a missing component throws.
                if (ship == Entity.Null || !localTransformLookup.TryGetComponent(ship, out var shipTransform) || !inputLookup.HasComponent(ship) || !writeIntentLookup.HasComponent(ship) || !preferredTargetLookup.HasComponent(ship))
                    continue;

                var position = shipTransform.Position.xy;
                var steering = float2.zero;
                // Last frame's movement is read before it is overwritten and later passed to
                // avoidance as the previous direction.
                var movement = writeIntentLookup[ship].Movement;
                // Stays Null unless a Combat or EngageTarget goal has a live target, so every
                // other goal clears the ship's PreferredTarget.
                var preferredTarget = Entity.Null;
                switch (brain.ValueRO.Goal)
                {
                    case AiShipGoal.Combat:
                        if (brain.ValueRO.Target != Entity.Null && localTransformLookup.TryGetComponent(brain.ValueRO.Target, out var targetTransform))
                        {
                            // Ships without weapons fall back to 40% of the acquisition radius,
                            // e.g. 50 gives 20; both branches floor at 1 so the range bands are
                            // never zero.
                            var baseRange = engagementRanges.TryGetValue(ship, out var measuredRange)
                                ? math.max(1f, measuredRange)
                                : math.max(1f, config.CombatAcquisitionRadius * 0.4f);
                            if (viewLookup.TryGetComponent(ship, out var view))
                                baseRange = AiCombatVisibilityMath.ClampRange(baseRange, view.Value);
                            var innerRange = baseRange * config.CombatInnerRangeFraction;
                            var outerRange = baseRange * config.CombatOuterRangeFraction;
                            var shipVelocity = physicsLookup.TryGetComponent(ship, out var shipPhysics) ? shipPhysics.Linear.xy : float2.zero;
                            var targetVelocity = physicsLookup.TryGetComponent(brain.ValueRO.Target, out var targetPhysics) ? targetPhysics.Linear.xy : float2.zero;
                            var maxSpeed = movementConfigLookup.TryGetComponent(ship, out var movementConfig) ? movementConfig.MaxSpeed : 0f;
                            // The desired distance is the middle of the band: base 20 with
                            // fractions 0.6 and 1.0 gives 12 and 20, so 16. A missing movement
                            // config passes a max speed of 0.
                            steering = AiShipCombatSteeringMath.CalculateInput(position, shipVelocity, targetTransform.Position.xy, targetVelocity, (innerRange + outerRange) * 0.5f, maxSpeed, config.CombatRadialSpeedGain, config.CombatOrbitSpeedFraction, config.CombatFullThrustVelocityErrorFraction, character.ValueRO.OrbitDirection, character.ValueRO.OrbitalBias);
                            preferredTarget = brain.ValueRO.Target;
                        }
                        break;
                    case AiShipGoal.EngageTarget:
                        if (brain.ValueRO.Target != Entity.Null && localTransformLookup.TryGetComponent(brain.ValueRO.Target, out var engageTarget))
                        {
                            var baseRange = engagementRanges.TryGetValue(ship, out var measuredRange)
                                ? math.max(1f, measuredRange)
                                : math.max(1f, config.CombatAcquisitionRadius * 0.4f);
                            // Engage uses the same range fallback but no view clamp or velocities,
                            // and passes the inner and outer distances rather than their midpoint.
                            steering = AiActorSteeringMath.CalculateEngageIntent(position, engageTarget.Position.xy, baseRange * config.CombatInnerRangeFraction, baseRange * config.CombatOuterRangeFraction, character.ValueRO.OrbitDirection, character.ValueRO.OrbitalBias);
                            preferredTarget = brain.ValueRO.Target;
                        }
                        break;
                    case AiShipGoal.ChaseAttacker:
                        if (brain.ValueRO.Target != Entity.Null && localTransformLookup.TryGetComponent(brain.ValueRO.Target, out var attacker))
                            steering = math.normalizesafe(attacker.Position.xy - position);
                        break;
                    case AiShipGoal.Retreat:
                        // Retreat points straight at the agent's home position, whatever the
                        // distance.
                        steering = math.normalizesafe(home.ValueRO.Position - position);
                        break;
                    case AiShipGoal.Recover:
                        steering = float2.zero;
                        break;
                    default:
                        // Any other goal steers toward the wander target chosen by the brain.
                        steering = math.normalizesafe(brain.ValueRO.WanderTarget - position);
                        break;
                }

                // Avoidance runs only for a nonzero direction outside Recover, so a ship with no
                // heading is never pushed by obstacles.
                if (brain.ValueRO.Goal != AiShipGoal.Recover && math.lengthsq(steering) > math.EPSILON)
                {
                    // A missing collision radius is treated as 0 and negative values are clamped
                    // to 0.
                    var shipRadius = collisionLookup.TryGetComponent(ship, out var collision) ? math.max(0f, collision.Value) : 0f;
                    AiShipSteeringMath.CollectRelevantObstacles(position, shipRadius, config.ObstacleClearance, config.ObstacleLookAhead, obstacles.AsArray(), ref relevantObstacles);
                    steering = ApplyAvoidance(position, steering, brain.ValueRO, team.ValueRO.Value, character.ValueRO.OrbitDirection, movement, shipRadius, config, relevantObstacles);
                }

                // Avoidance output may exceed unit length, so it is capped here before being
                // written to all three components.
                var input = ClampInput(steering);
                var intent = new AiShipIntent { Movement = input, PreferredTarget = preferredTarget };
                writeIntentLookup[ship] = intent;
                inputLookup[ship] = new ShipMovementInput { Value = intent.Movement };
                preferredTargetLookup[ship] = new PreferredTarget { Value = intent.PreferredTarget };
            }

            relevantObstacles.Dispose();
        }

        /// <summary>
        /// Vectors longer than 1 are rescaled to unit length, e.g. (3,4) with squared length 25
        /// becomes (0.6,0.8); shorter vectors, including zero, are returned unchanged.
        /// </summary>
        private static float2 ClampInput(float2 value)
        {
            var lengthSq = math.lengthsq(value);
            return lengthSq > 1f ? value * math.rsqrt(lengthSq) : value;
        }

        /// <summary>Maps each ship to the largest weapon range it mounts for combat spacing.</summary>
        private void BuildEngagementRanges(ref SystemState state, NativeParallelHashMap<Entity, float> ranges)
        {
            // A ship with weapons of range 30 and 45 maps to 45. Negative ranges are stored as 0
            // and later raised to 1 by OnUpdate.
            foreach (var (owner, range) in
                     SystemAPI.Query<RefRO<WeaponOwner>, RefRO<EffectiveWeaponRange>>())
            {
                var ship = owner.ValueRO.Value;
                var effectiveRange = math.max(0f, range.ValueRO.Value);
                if (ranges.TryGetValue(ship, out var existing))
                    ranges[ship] = math.max(existing, effectiveRange);
                else
                    ranges.TryAdd(ship, effectiveRange);
            }
        }

        /// <summary>Collects asteroids as steering obstacles.</summary>
        private void BuildObstacles(ref SystemState state, NativeList<AiSteeringObstacle> obstacles)
        {
            // Asteroid entries leave Team and IsBase at their defaults, which is how later passes
            // tell them from bases.
            foreach (var (transform, radius, entity) in
                     SystemAPI.Query<RefRO<LocalTransform>, RefRO<CollisionRadius>>()
                              .WithAll<AsteroidTag>().WithEntityAccess())
            {
                var obstacle = new AiSteeringObstacle
                {
                    Entity = entity,
                    Position = transform.ValueRO.Position.xy,
                    Radius = math.max(0f, radius.ValueRO.Value)
                };
                obstacles.Add(obstacle);
            }
        }

        /// <summary>Adds base safe zones as obstacles, widened by the base's weapon range and the safety margin.</summary>
        private void BuildBaseThreats(ref SystemState state, float safetyMargin, NativeList<AiSteeringObstacle> obstacles)
        {
            // First pass adds each base at its safe zone radius with its team, flagged IsBase.
            foreach (var (transform, safe, team, entity) in
                     SystemAPI.Query<RefRO<LocalTransform>, RefRO<BaseSafeZone>, RefRO<TeamId>>()
                              .WithAll<BaseTag>().WithEntityAccess())
            {
                var obstacle = new AiSteeringObstacle
                {
                    Entity = entity,
                    Position = transform.ValueRO.Position.xy,
                    Radius = math.max(0f, safe.ValueRO.Radius),
                    Team = team.ValueRO.Value,
                    IsBase = 1
                };
                obstacles.Add(obstacle);
            }

            // Second pass widens each base to the larger of its safe zone and any weapon it owns;
            // it scans the whole list for every weapon, so cost grows with weapons times
            // obstacles.
            foreach (var (owner, range) in SystemAPI.Query<RefRO<WeaponOwner>, RefRO<EffectiveWeaponRange>>())
            {
                for (var i = 0; i < obstacles.Length; i++)
                {
                    var obstacle = obstacles[i];
                    if (obstacle.IsBase != 0 && obstacle.Entity == owner.ValueRO.Value)
                    {
                        obstacle.Radius = math.max(obstacle.Radius, range.ValueRO.Value);
                        obstacles[i] = obstacle;
                    }
                }
            }

            // The margin is applied once per base and only after widening, so it extends the final
            // radius; applying it inside the weapon loop would add it once per weapon.
            for (var i = 0; i < obstacles.Length; i++)
            {
                var obstacle = obstacles[i];
                if (obstacle.IsBase != 0)
                {
                    obstacle.Radius = AiShipSteeringMath.CalculateBaseThreatRadius(obstacle.Radius, 0f, safetyMargin);
                    obstacles[i] = obstacle;
                }
            }
        }

        /// <summary>Picks an obstacle-aware steering direction.</summary>
        private static float2 ApplyAvoidance(float2 position, float2 desired, AiShipBrainState brain, byte team, float preferredSide, float2 previousDirection, float shipRadius, AiShipAgentConfig config, NativeList<AiSteeringObstacle> obstacles)
        {
            // Only EngageTarget passes its target entity through; Combat and every other goal pass
            // Entity.Null.
            var primaryTarget = brain.Goal == AiShipGoal.EngageTarget ? brain.Target : Entity.Null;
            return AiShipSteeringMath.SelectContextDirection(position, desired, previousDirection, shipRadius, config.ObstacleClearance, config.ObstacleLookAhead, config.ObstacleAvoidanceWeight, preferredSide, team, primaryTarget, obstacles.AsArray());
        }
    }
}

/*
 * Runs on the server after HealthSystem and turns every entity whose health has dropped to zero or
 * below into a DestructionEvent on a singleton buffer, then queues the entity's removal on the
 * end-of-simulation command buffer. Entities tagged NeutralDebrisTag are never handled here. Ships
 * that carry both ShipTag and ShipTerminalState are held back first. On the first pass they are
 * marked terminal, stamped with the server tick, suppressed, and stripped of thrust and fire
 * input. On later passes they are destroyed once the configured delay has passed, measured in
 * ticks or, without a valid tick, in accumulated seconds.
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
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(HealthSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct DeathSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // OnUpdate is skipped until both the command buffer system singleton and an entity
            // with CombatEventStreamTag exist.
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
            state.RequireForUpdate<CombatEventStreamTag>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var events = SystemAPI.GetSingletonBuffer<DestructionEvent>();
            var asteroidTags = SystemAPI.GetComponentLookup<AsteroidTag>(true);
            var playerShipTags = SystemAPI.GetComponentLookup<ShipTag>(true);
            var terminalStates = SystemAPI.GetComponentLookup<ShipTerminalState>();
            var gameplaySuppression = SystemAPI.GetComponentLookup<GameplaySuppressed>();
            var thrustStates = SystemAPI.GetComponentLookup<ShipThrustState>();
            var fireInputs = SystemAPI.GetComponentLookup<FireInput>();
            var sources = SystemAPI.GetComponentLookup<LastDamageSourceOwner>(true);
            var radii = SystemAPI.GetComponentLookup<CollisionRadius>(true);
            var masses = SystemAPI.GetComponentLookup<CollisionMass>(true);
            // The velocity lookup starts empty and is filled in only when the first dead entity is
            // found, so the wait on physics jobs happens only on updates that actually destroy
            // something.
            ComponentLookup<PhysicsVelocity> velocities = default;
            var hasVelocityLookup = false;
            var profiles = SystemAPI.GetComponentLookup<FractureProfile>(true);
            var teams = SystemAPI.GetComponentLookup<TeamId>(true);
            var fractureSources = SystemAPI.GetComponentLookup<SpriteFractureSource>(true);
            var ecb = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>()
                .CreateCommandBuffer(state.WorldUnmanaged);
            // A negative configured delay is clamped to zero, and a missing config also gives
            // zero, so ships are destroyed as soon as they are detected.
            var shipTerminalDelaySeconds = SystemAPI.TryGetSingleton(out GameplayBalanceConfig gameplayConfig)
                ? math.max(0f, gameplayConfig.ShipTerminalDelaySeconds)
                : 0f;
            var simulationDeltaTime = math.max(0f, state.WorldUnmanaged.Time.DeltaTime);
            // Without NetworkTime the tick is Invalid, which forces the seconds-based delay path
            // further down.
            var currentTick = SystemAPI.TryGetSingleton(out NetworkTime networkTime)
                ? networkTime.ServerTick
                : NetworkTick.Invalid;
            // Falls back to 60 ticks per second when the tick rate singleton is absent or reports
            // zero or less.
            var tickRate = SystemAPI.TryGetSingleton(out ClientServerTickRate clientServerTickRate)
                && clientServerTickRate.SimulationTickRate > 0
                ? clientServerTickRate.SimulationTickRate
                : 60;

            foreach (var (health, transform, entity) in SystemAPI.Query<RefRO<Health>, RefRO<LocalTransform>>()
                         .WithNone<NeutralDebrisTag>()
                         .WithEntityAccess())
            {
                if (health.ValueRO.Current > 0f)
                {
                    continue;
                }

                // Only ships with a terminal state get the delay; every other dead entity is
                // destroyed on the update it is first seen.
                if (playerShipTags.HasComponent(entity) && terminalStates.HasComponent(entity))
                {
                    if (!terminalStates.IsComponentEnabled(entity))
                    {
                        // ElapsedSeconds is left at zero here, so the seconds fallback always
                        // starts counting from the moment of entry.
                        terminalStates[entity] = new ShipTerminalState
                        {
                            StartedAtTick = currentTick.SerializedData
                        };
                        terminalStates.SetComponentEnabled(entity, true);
                        if (gameplaySuppression.HasComponent(entity))
                        {
                            gameplaySuppression.SetComponentEnabled(entity, true);
                        }

                        if (thrustStates.HasComponent(entity))
                        {
                            // Clearing thrust and fire input keeps the ship from moving or
                            // shooting while it waits to be destroyed.
                            thrustStates[entity] = default;
                        }

                        if (fireInputs.HasComponent(entity))
                        {
                            fireInputs[entity] = default;
                        }

                        // With a zero delay the ship falls through and is destroyed on the same
                        // update it entered the terminal state.
                        if (shipTerminalDelaySeconds > 0f)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        var terminalState = terminalStates[entity];
                        if (currentTick.IsValid && terminalState.StartedAtTick != 0)
                        {
                            var terminalTick = new NetworkTick { SerializedData = terminalState.StartedAtTick };
                            // Example: a delay of 1.5 s at 60 ticks per second gives ceil(90) =
                            // 90, so the ship is destroyed on the first update that is at least 90
                            // ticks after StartedAtTick.
                            if (currentTick.TicksSince(terminalTick) >= (int)math.ceil(shipTerminalDelaySeconds * tickRate))
                            {
                                // Fall through to destruction.
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // The accumulated time is written back so it persists between updates.
                            terminalState.ElapsedSeconds += simulationDeltaTime;
                            terminalStates[entity] = terminalState;
                            // The small epsilon absorbs float rounding, so sixty steps of 1/60
                            // that sum just below 1.0 still meet a 1-second delay.
                            if (terminalState.ElapsedSeconds + 0.000001f < shipTerminalDelaySeconds)
                            {
                                continue;
                            }
                        }
                    }
                }

                if (!hasVelocityLookup)
                {
                    // Waits for any scheduled jobs that write PhysicsVelocity before the lookup is
                    // read on the main thread.
                    state.EntityManager.CompleteDependencyBeforeRO<PhysicsVelocity>();
                    velocities = SystemAPI.GetComponentLookup<PhysicsVelocity>(true);
                    hasVelocityLookup = true;
                }

                // The event holds everything downstream consumers need after the entity is gone. A
                // missing radius becomes 0, a missing mass becomes 1, and only the XY part of the
                // linear velocity is kept.
                events.Add(new DestructionEvent
                {
                    DestroyedEntity = entity,
                    Position = transform.ValueRO.Position,
                    Reason = DestructionReason.Damage,
                    TargetKind = GetTargetKind(entity, asteroidTags, playerShipTags),
                    SourceOwner = sources.HasComponent(entity) ? sources[entity].Value : Entity.Null,
                    CollisionRadius = radii.TryGetComponent(entity, out var radius) ? radius.Value : 0f,
                    CollisionMass = masses.TryGetComponent(entity, out var mass) ? mass.Value : 1f,
                    Velocity = velocities.TryGetComponent(entity, out var velocity)
                        ? velocity.Linear.xy
                        : float2.zero,
                    Rotation = transform.ValueRO.Rotation,
                    Scale = transform.ValueRO.Scale,
                    Team = teams.TryGetComponent(entity, out var team) ? team : default,
                    FractureSource = fractureSources.TryGetComponent(entity, out var fractureSource) ? fractureSource : default,
                    HasFracture = (byte)(fractureSources.HasComponent(entity) ? 1 : 0),
                    Profile = profiles.TryGetComponent(entity, out var profile) ? profile : default
                });

                // Destruction is deferred through the command buffer, so the entity still exists
                // for the rest of this update.
                ecb.DestroyEntity(entity);
            }
        }

        /// <summary>
        /// Asteroid is checked first, so an entity carrying both AsteroidTag and ShipTag is
        /// reported as Asteroid.
        /// </summary>
        private static DestructionTargetKind GetTargetKind(
            Entity entity,
            ComponentLookup<AsteroidTag> asteroidTags,
            ComponentLookup<ShipTag> playerShipTags)
        {
            if (asteroidTags.HasComponent(entity))
            {
                return DestructionTargetKind.Asteroid;
            }

            if (playerShipTags.HasComponent(entity))
            {
                return DestructionTargetKind.Player;
            }

            return DestructionTargetKind.Unknown;
        }
    }
}

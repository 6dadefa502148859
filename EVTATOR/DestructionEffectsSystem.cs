/*
 * Turns the frame's destruction events into physical aftermath on the server: a destroyed player
 * pushes nearby ships, drones and asteroids away, and a fracturable target breaks into 2 to 5
 * debris entities. OnUpdate reads the DestructionEvent singleton buffer and snapshots every live
 * debris entity with its spawn order into one candidate list. For each event it then applies the
 * impulse, picks a fragment count, evicts the oldest debris to respect the profile's cap and
 * spawns the fragments. All entity creation and destruction goes through one end-of-simulation
 * command buffer, so it takes effect only when that buffer plays back.
 */
using EVTATOR;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(DeathSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct DestructionEffectsSystem : ISystem
    {
        /// <summary>
        /// Matches debris carrying both NeutralDebrisTag and DebrisSpawnOrder; only these entities
        /// count toward the active total and can be evicted.
        /// </summary>
        private EntityQuery debrisQuery;
        /// <summary>
        /// Persists across frames and hands each new fragment a rising order; 0 is never issued, so
        /// it starts at 1 and skips 0 on wrap.
        /// </summary>
        private uint nextSpawnOrder;

        /// <summary>
        /// Pairs a debris entity with its spawn order; an evicted slot keeps its place in the list
        /// but has its Entity set to Entity.Null.
        /// </summary>
        struct DebrisCandidate
        {
            public Entity Entity;
            public uint Order;
        }

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Without a combat event stream the system does not update, so OnUpdate can read the
            // DestructionEvent singleton buffer without checking for it.
            state.RequireForUpdate<CombatEventStreamTag>();
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
            debrisQuery = SystemAPI.QueryBuilder()
                .WithAll<NeutralDebrisTag, DebrisSpawnOrder>()
                .Build();
            nextSpawnOrder = 1u;
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            DynamicBuffer<DestructionEvent> destructions =
                SystemAPI.GetSingletonBuffer<DestructionEvent>();
            if (destructions.IsEmpty)
            {
                return;
            }

            EntityCommandBuffer commandBuffer =
                SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>()
                    .CreateCommandBuffer(state.WorldUnmanaged);
            // The count and both arrays come from the same query at the same moment, so index i in
            // each array refers to the same entity.
            int activeDebrisCount = debrisQuery.CalculateEntityCount();
            using NativeArray<Entity> debrisEntities = debrisQuery.ToEntityArray(Allocator.Temp);
            using NativeArray<DebrisSpawnOrder> debrisOrders =
                debrisQuery.ToComponentDataArray<DebrisSpawnOrder>(Allocator.Temp);
            // Capacity covers existing debris plus the most fragments any single event can produce
            // (5), so adds within this frame normally don't grow the list.
            NativeList<DebrisCandidate> candidates = new NativeList<DebrisCandidate>(
                activeDebrisCount + destructions.Length * 5, Allocator.Temp);
            for (int i = 0; i < debrisEntities.Length; i++)
            {
                candidates.Add(new DebrisCandidate
                {
                    Entity = debrisEntities[i],
                    Order = debrisOrders[i].Value,
                });
            }

            SpriteFragmentGeometry geometry = default;
            for (int destructionIndex = 0;
                 destructionIndex < destructions.Length;
                 destructionIndex++)
            {
                DestructionEvent destruction = destructions[destructionIndex];
                FractureProfile profile = destruction.Profile;
                // The impulse runs before the fracture checks, so events with no prefab or no
                // fracture still push their neighbours.
                ApplyImpulse(ref state, destruction);
                if (profile.DebrisPrefab == Entity.Null ||
                    destruction.HasFracture == 0)
                {
                    continue;
                }

                // Multiplication binds tighter than XOR, so the seed is (Index*397) ^
                // (Version*7919) ^ (destructionIndex+1); the same entity destroyed at the same
                // buffer position gives the same fragments.
                Random random = new Random(NormalizeSeed(
                    (uint)(destruction.DestroyedEntity.Index * 397 ^
                           destruction.DestroyedEntity.Version * 7919 ^
                           (destructionIndex + 1))));
                // The minimum is clamped to 2..5 and the maximum to minimum..5, and the upper
                // bound of NextInt is exclusive, hence +1; for a source minimum of 3 and maximum
                // of 8 the range becomes NextInt(3, 6), giving 3, 4 or 5.
                int fragmentCount = random.NextInt(
                    math.clamp((int)destruction.FractureSource.MinimumFragmentCount, 2, 5),
                    math.clamp((int)destruction.FractureSource.MaximumFragmentCount,
                        math.clamp((int)destruction.FractureSource.MinimumFragmentCount, 2, 5),
                        5) + 1);
                if (!DebrisAdmissionPolicy.CanSpawnWholeSet(
                        fragmentCount, profile.MaximumActiveDebris))
                {
                    continue;
                }

                int evictionCount = DebrisAdmissionPolicy.CalculateEvictionCount(
                    activeDebrisCount, fragmentCount, profile.MaximumActiveDebris);
                // Eviction stops early if no live candidate remains; activeDebrisCount drops only
                // for entities actually queued for destruction.
                for (int eviction = 0; eviction < evictionCount; eviction++)
                {
                    if (!TryEvictOldest(commandBuffer, ref candidates))
                    {
                        break;
                    }
                    activeDebrisCount--;
                }

                // A second seed drawn from the event's generator decides the fracture layout and
                // is also stored on each fragment's DebrisVisual.
                uint layoutSeed = NormalizeSeed(random.NextUInt());
                for (int fragmentIndex = 0; fragmentIndex < fragmentCount; fragmentIndex++)
                {
                    // A fragment whose geometry can't be built is skipped, but the others in the
                    // set are still spawned.
                    if (!SpriteFractureLayout.TryBuildFragment((byte)fragmentCount,
                            layoutSeed, (byte)fragmentIndex, out geometry))
                    {
                        continue;
                    }

                    Entity debris = SpawnFractureDebris(commandBuffer, ref random,
                        destruction, profile, geometry, layoutSeed, (byte)fragmentCount,
                        (byte)fragmentIndex);
                    // Post-increment gives this fragment the current value; if the counter then
                    // wraps to 0, it is moved to 1.
                    uint spawnOrder = nextSpawnOrder++;
                    if (nextSpawnOrder == 0u)
                    {
                        nextSpawnOrder = 1u;
                    }
                    // The order is set through the command buffer, so the prefab must already have
                    // a DebrisSpawnOrder component for playback to succeed.
                    commandBuffer.SetComponent(debris, new DebrisSpawnOrder
                    {
                        Value = spawnOrder,
                    });
                    // Fragments spawned now join the candidate list, so a later event in the same
                    // frame can evict them.
                    candidates.Add(new DebrisCandidate
                    {
                        Entity = debris,
                        Order = spawnOrder,
                    });
                }

                activeDebrisCount += fragmentCount;
            }
        }

        void ApplyImpulse(ref SystemState state, in DestructionEvent destruction)
        {
            // Only destroyed players push others; every other target kind leaves velocities
            // untouched.
            if (destruction.TargetKind != DestructionTargetKind.Player)
            {
                return;
            }
            // Affects every ship, defense drone or asteroid that has a collision mass and is not
            // gameplay-suppressed, regardless of distance; range and falloff are left to
            // CalculateVelocityDelta.
            foreach (var (transform, velocity, mass, entity) in SystemAPI.Query<
                RefRO<LocalTransform>, RefRW<PhysicsVelocity>, RefRO<CollisionMass>>()
                .WithAll<CollisionMass>().WithAny<ShipTag, DefenseDroneTag, AsteroidTag>()
                .WithNone<GameplaySuppressed>().WithEntityAccess())
            {
                if (entity == destruction.DestroyedEntity)
                {
                    continue;
                }
                // Only the xy part of linear velocity changes; the offset points from the blast
                // position to the affected body.
                velocity.ValueRW.Linear.xy += DestructionImpulseMath.
                    CalculateVelocityDelta(
                        transform.ValueRO.Position.xy - destruction.Position.xy,
                        destruction.CollisionRadius, destruction.Profile.ImpulseRangeMultiplier,
                        destruction.Profile.ImpulseStrengthMultiplier, mass.ValueRO.Value,
                        destruction.Profile.MaximumImpulseVelocityDelta);
            }
        }

        static Entity SpawnFractureDebris(EntityCommandBuffer commandBuffer,
                                          ref Random random, in DestructionEvent destruction,
                                          in FractureProfile profile,
                                          in SpriteFragmentGeometry fragment, uint layoutSeed,
                                          byte fragmentCount, byte fragmentIndex)
        {
            SpriteFractureSource source = destruction.FractureSource;
            // A zero or negative event scale falls back to 1 so positions and radii don't
            // collapse.
            float formationScale = destruction.Scale > math.EPSILON
                ? destruction.Scale : 1f;
            // Maps the fragment's layout-space center into the source sprite's space through its
            // two axes.
            float2 localCenter = source.Center + source.AxisX * fragment.Center.x +
                                 source.AxisY * fragment.Center.y;
            float collisionRadius = CalculateFragmentCollisionRadius(source,
                fragment, localCenter) * formationScale;
            // Fragments fly outward from the sprite center; when a fragment center sits on that
            // center, the direction falls back to an evenly spaced angle by fragment index.
            float2 direction = math.normalizesafe(localCenter - source.Center,
                DebrisSpawnMath.CalculateDirection(fragmentIndex, fragmentCount, 0f));
            // Lifetime varies by ±20% around the profile value and never drops below 0.1 seconds.
            float lifetime = math.max(0.1f,
                profile.DebrisLifetimeSeconds * random.NextFloat(0.8f, 1.2f));
            float3 offset = math.rotate(destruction.Rotation,
                new float3(localCenter * formationScale, 0f));
            Entity debris = commandBuffer.Instantiate(profile.DebrisPrefab);
            // The fragment's uniform transform scale is its collision radius.
            commandBuffer.SetComponent(debris, LocalTransform.FromPositionRotationScale(
                destruction.Position + offset, destruction.Rotation, collisionRadius));
            commandBuffer.SetComponent(debris, new CollisionRadius
            {
                Value = collisionRadius,
            });
            // Mass is the destroyed body's mass times the profile fraction, floored at 0.0001.
            commandBuffer.SetComponent(debris, new CollisionMass
            {
                Value = math.max(0.0001f, destruction.CollisionMass *
                                           profile.DebrisMassFraction),
            });
            float2 velocity = CalculateInitialDebrisVelocity(ref random, destruction,
                profile, direction);
            commandBuffer.SetComponent(debris, new PhysicsVelocity
            {
                Linear = new float3(velocity, 0f),
                Angular = new float3(0f, 0f,
                    random.NextFloat(-profile.DebrisAngularSpeed,
                                     profile.DebrisAngularSpeed)),
            });
            commandBuffer.SetComponent(debris, new DebrisLifetime { Remaining = lifetime });
            commandBuffer.SetComponent(debris, new DebrisLinearDeceleration
            {
                Value = profile.DebrisLinearDeceleration,
            });
            commandBuffer.SetComponent(debris, new DebrisVisual
            {
                SourceKind = destruction.TargetKind,
                LifetimeSeconds = lifetime,
                DefinitionId = source.DefinitionId,
                LayoutSeed = layoutSeed,
                FragmentCount = fragmentCount,
                FragmentIndex = fragmentIndex,
                TeamId = destruction.Team.Value,
                SourceScale = formationScale,
            });
            return debris;
        }

        /// <summary>
        /// Takes the shortest distance from the fragment center to any polygon edge, after mapping
        /// vertices into source space; the closest point on each edge is found by projecting onto
        /// it and clamping to its ends.
        /// </summary>
        static float CalculateFragmentCollisionRadius(
            in SpriteFractureSource source, in SpriteFragmentGeometry fragment,
            float2 localCenter)
        {
            float result = float.MaxValue;
            for (int index = 0; index < fragment.Vertices.Length; index++)
            {
                float2 a = source.Center + source.AxisX * fragment.Vertices[index].x +
                           source.AxisY * fragment.Vertices[index].y;
                float2 b = source.Center + source.AxisX *
                           fragment.Vertices[(index + 1) % fragment.Vertices.Length].x +
                           source.AxisY *
                           fragment.Vertices[(index + 1) % fragment.Vertices.Length].y;
                float2 edge = b - a;
                float lengthSq = math.lengthsq(edge);
                // An edge with length² at or below EPSILON is treated as the point a, avoiding a
                // division by near zero.
                float amount = lengthSq <= math.EPSILON ? 0f : math.saturate(
                    math.dot(localCenter - a, edge) / lengthSq);
                result = math.min(result, math.distance(localCenter, a + edge * amount));
            }
            // Shrinks the radius by 10% with a floor of 0.02; for a unit square fragment centered
            // on its own center, each edge is 0.5 away, giving 0.45.
            return math.max(0.02f, result * 0.9f);
        }

        static bool TryEvictOldest(EntityCommandBuffer commandBuffer,
                                   ref NativeList<DebrisCandidate> candidates)
        {
            int oldestIndex = -1;
            uint oldestOrder = uint.MaxValue;
            // Linear scan for the smallest order among live slots; with equal orders the earliest
            // slot wins because ties are skipped.
            for (int index = 0; index < candidates.Length; index++)
            {
                DebrisCandidate candidate = candidates[index];
                if (candidate.Entity == Entity.Null ||
                    candidate.Order >= oldestOrder)
                {
                    continue;
                }
                oldestIndex = index;
                oldestOrder = candidate.Order;
            }
            if (oldestIndex < 0)
            {
                return false;
            }

            DebrisCandidate evicted = candidates[oldestIndex];
            commandBuffer.DestroyEntity(evicted.Entity);
            // The slot is nulled instead of removed, keeping indices stable and preventing the
            // same entity from being destroyed twice.
            evicted.Entity = Entity.Null;
            candidates[oldestIndex] = evicted;
            return true;
        }

        static float2 CalculateInitialDebrisVelocity(ref Random random,
                                                     in DestructionEvent destruction,
                                                     in FractureProfile profile,
                                                     float2 direction)
        {
            // Inherited speed is the event's speed times the fraction, capped; with velocity
            // (3,4), fraction 0.5 and cap 2, speed is min(2.5, 2) = 2 and the inherited vector is
            // (1.2, 1.6).
            float inheritedSpeed = math.min(
                math.length(destruction.Velocity) *
                profile.DebrisInheritedVelocityFraction,
                profile.MaximumInheritedDebrisSpeed);
            float2 inherited = math.normalizesafe(destruction.Velocity) * inheritedSpeed;
            // Scatter speed varies between 65% and 115% of the profile value along the outward
            // direction.
            float2 scatter = direction * profile.DebrisScatterSpeed *
                             random.NextFloat(0.65f, 1.15f);
            return inherited + scatter;
        }

        static uint NormalizeSeed(uint seed)
        {
            // Unity.Mathematics.Random rejects a zero seed, so 0 is mapped to 1.
            return seed == 0u ? 1u : seed;
        }
    }
}

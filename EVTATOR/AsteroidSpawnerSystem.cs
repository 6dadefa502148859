/*
 * Runs on the server each simulation tick, after DeathSystem, to keep every asteroid spawn layer
 * near its target count. OnUpdate first reconciles each layer's CurrentCount: it tags asteroids it
 * has not yet seen with AsteroidPopulationMember and releases members that have lost AsteroidTag.
 * It then walks the layer buffer on the GameFieldConfig entity. A layer below target fills its
 * whole deficit in one pass the first time, and after that adds one asteroid each time its respawn
 * cooldown comes due. Candidate positions are sampled inside the layer's circle or rectangle,
 * filtered, and balanced across a spatial grid. All entity changes go through the end-simulation
 * command buffer, and each layer's random state is written back into its config.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Measures asteroid population only in this layer's partition and distributes respawns across the field.
    /// </summary>
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(DeathSystem))]
    public partial struct AsteroidSpawnerSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // OnUpdate reads all three of these unconditionally, so the system stays idle until a
            // field config, a layer buffer and the end-simulation command buffer singleton exist.
            state.RequireForUpdate<GameFieldConfig>();
            state.RequireForUpdate<AsteroidSpawnLayerConfig>();
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // The base spawn points, layer configs and spawn variants are all buffers on this same
            // field entity.
            var fieldEntity = SystemAPI.GetSingletonEntity<GameFieldConfig>();
            var field = SystemAPI.GetComponent<GameFieldConfig>(fieldEntity);
            var baseBuffer = SystemAPI.GetBuffer<BaseSpawnPoint>(fieldEntity);
            var layerBuffer = SystemAPI.GetBuffer<AsteroidSpawnLayerConfig>(fieldEntity);
            var variantBuffer = SystemAPI.GetBuffer<AsteroidSpawnVariant>(fieldEntity);
            // Commands recorded here only play back at the end of simulation, so asteroids spawned
            // this tick stay invisible to this tick's queries.
            var commandBuffer = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>()
                .CreateCommandBuffer(state.WorldUnmanaged);
            var currentTime = state.WorldUnmanaged.Time.ElapsedTime;

            // Counts are reconciled before any deficit is read; both calls adjust CurrentCount in
            // the layer buffer that the loop below then uses.
            TrackNewAsteroids(ref state, commandBuffer, layerBuffer);
            ReleaseDestroyedAsteroids(ref state, commandBuffer, layerBuffer);

            for (int layerIndex = 0; layerIndex < layerBuffer.Length; layerIndex++)
            {
                var layer = layerBuffer[layerIndex];
                // For example, TargetCount 20 with CurrentCount 17 gives a deficit of 3.
                var deficit = layer.TargetCount - layer.CurrentCount;
                // At or above target, the layer is marked populated and its cooldown is disarmed
                // with NextSpawnTime cleared, so the next shortfall starts a fresh cooldown rather
                // than reusing an old deadline.
                if (deficit <= 0)
                {
                    layer.InitialPopulationComplete = 1;
                    layer.RespawnCooldownArmed = 0;
                    layer.NextSpawnTime = 0.0;
                    layerBuffer[layerIndex] = layer;
                    continue;
                }

                var isInitialPopulation = layer.InitialPopulationComplete == 0;
                // After the first fill, the first tick that sees a shortfall only arms the
                // cooldown and spawns nothing. A destroyed asteroid is therefore not replaced on
                // the same tick. With RespawnCooldownSeconds at zero or below, this is skipped and
                // a spawn is tried on every tick.
                if (!isInitialPopulation && layer.RespawnCooldownArmed == 0 && layer.RespawnCooldownSeconds > 0.0f)
                {
                    ArmRespawnCooldown(
                        ref layer,
                        currentTime,
                        layer.CurrentCount,
                        CountActiveShips(ref state));
                    layerBuffer[layerIndex] = layer;
                    continue;
                }

                // The cooldown is armed but not yet due, so the layer waits.
                if (!isInitialPopulation &&
                    layer.RespawnCooldownArmed != 0 &&
                    !GameFieldLayout.IsRespawnDue(currentTime, layer.NextSpawnTime))
                {
                    continue;
                }

                // This is only the hash map's starting capacity, kept at least 1. With
                // CurrentCount 17 and TargetCount 20 it is 20.
                var measuredCount = math.max(1, math.max(layer.CurrentCount, layer.TargetCount));
                // These Temp collections are disposed at the end of each layer iteration through
                // the using declarations.
                using var occupied = CollectOccupiedPositions(ref state, layer.LayerId);
                using var shipPositions = CollectShipPositions(ref state);
                using var grid = new NativeParallelHashMap<int2, int>(measuredCount, Allocator.Temp);

                // The grid is seeded with this layer's existing asteroids only, so balance is
                // measured per layer.
                for (int occupiedIndex = 0; occupiedIndex < occupied.Length; occupiedIndex++)
                    IncrementGridCell(grid, GetGridCell(occupied[occupiedIndex], field.FieldSize, layer));

                // A zero seed is mapped to 1 because Unity.Mathematics Random rejects a zero
                // state.
                var random = new Random(NormalizeSeed(layer.RandomState));
                // The first fill tries once per missing asteroid. Later ticks try exactly once, so
                // refills arrive one per cooldown.
                var attempts = isInitialPopulation ? deficit : 1;
                var spawned = 0;
                for (int attempt = 0; attempt < attempts; attempt++)
                {
                    // If no variant has positive weight or the chosen prefab no longer exists,
                    // further attempts cannot succeed, so the loop stops.
                    if (!TrySelectVariant(ref random, variantBuffer, layer.LayerId, out var variant))
                        break;
                    if (!state.EntityManager.Exists(variant.Prefab))
                        break;

                    if (TryFindSpawnPosition(
                            ref random,
                            field,
                            layer,
                            baseBuffer,
                            occupied,
                            shipPositions,
                            grid,
                            out var position))
                    {
                        // The new position is recorded locally because the command buffer entity
                        // is not yet queryable. This keeps later attempts in the same loop spaced
                        // and balanced against it.
                        occupied.Add(position);
                        IncrementGridCell(grid, GetGridCell(position, field.FieldSize, layer));
                        // The multiplier lies in [1, 1 + saturate(MaximumSizeIncrease)). With
                        // MaximumSizeIncrease 0.5 and a draw of 0.4 it is 1.2.
                        var sizeMultiplier = 1.0f + random.NextFloat() * math.saturate(variant.MaximumSizeIncrease);
                        SpawnAsteroid(commandBuffer, ref random, layer.LayerId, variant, position, sizeMultiplier);
                        spawned++;
                    }
                }

                // Storing the advanced state means the next update continues the sequence instead
                // of repeating the same candidates.
                layer.RandomState = random.state;
                var activeShipCount = CountActiveShips(ref state);

                if (isInitialPopulation)
                {
                    layer.InitialPopulationComplete = 1;
                    // A first fill that fell short arms the cooldown, so the remainder refills
                    // through the timed path. A complete first fill arms nothing.
                    if (spawned < deficit)
                    {
                        ArmRespawnCooldown(
                            ref layer,
                            currentTime,
                            layer.CurrentCount + spawned,
                            activeShipCount);
                    }
                }
                else
                {
                    // Every later spawn tick re-arms the cooldown even when no position was found,
                    // which spaces attempts by the cooldown.
                    ArmRespawnCooldown(
                        ref layer,
                        currentTime,
                        layer.CurrentCount + spawned,
                        activeShipCount);
                }

                // Spawned asteroids already carry AsteroidPopulationMember, so TrackNewAsteroids
                // will not count them again and they must be added here.
                layer.CurrentCount += spawned;
                layerBuffer[layerIndex] = layer;
            }
        }

        private void TrackNewAsteroids(
            ref SystemState state,
            EntityCommandBuffer commandBuffer,
            DynamicBuffer<AsteroidSpawnLayerConfig> layers)
        {
            // Matches asteroids that have no membership yet, such as those created by something
            // other than SpawnAsteroid. Because the membership component is added, each one is
            // counted exactly once.
            foreach (var (layer, entity) in SystemAPI
                         .Query<RefRO<AsteroidSpawnLayer>>()
                         .WithAll<AsteroidTag>()
                         .WithNone<AsteroidPopulationMember>()
                         .WithEntityAccess())
            {
                var layerId = layer.ValueRO.Value;
                IncrementLayerPopulation(layers, layerId, 1);
                // The layer id is stored on the membership so the later decrement finds the right
                // layer without AsteroidSpawnLayer.
                commandBuffer.AddComponent(entity, new AsteroidPopulationMember { LayerId = layerId });
            }
        }

        private void ReleaseDestroyedAsteroids(
            ref SystemState state,
            EntityCommandBuffer commandBuffer,
            DynamicBuffer<AsteroidSpawnLayerConfig> layers)
        {
            // A membership without AsteroidTag marks an asteroid that is gone. Removing the
            // component afterwards ensures the decrement happens only once.
            foreach (var (member, entity) in SystemAPI
                         .Query<RefRO<AsteroidPopulationMember>>()
                         .WithNone<AsteroidTag>()
                         .WithEntityAccess())
            {
                IncrementLayerPopulation(layers, member.ValueRO.LayerId, -1);
                commandBuffer.RemoveComponent<AsteroidPopulationMember>(entity);
            }
        }

        private static void IncrementLayerPopulation(
            DynamicBuffer<AsteroidSpawnLayerConfig> layers,
            byte layerId,
            int delta)
        {
            // Only the first layer with a matching id is updated, and an unknown id changes
            // nothing.
            for (int index = 0; index < layers.Length; index++)
            {
                var layer = layers[index];
                if (layer.LayerId != layerId)
                    continue;
                // Clamped so the count never goes negative; a count of 0 with delta -1 stays 0.
                layer.CurrentCount = math.max(0, layer.CurrentCount + delta);
                layers[index] = layer;
                return;
            }
        }

        /// <summary>
        /// Reads current asteroid locations as a snapshot; the server is the only writer.
        /// </summary>
        private NativeList<float2> CollectOccupiedPositions(ref SystemState state, byte layerId)
        {
            // Returns a Temp list that the caller must dispose. Only xy is kept, because spawning
            // is planar.
            var positions = new NativeList<float2>(Allocator.Temp);
            foreach (var (transform, layer) in SystemAPI
                         .Query<RefRO<LocalTransform>, RefRO<AsteroidSpawnLayer>>()
                         .WithAll<AsteroidTag>())
            {
                if (layer.ValueRO.Value != layerId)
                    continue;
                positions.Add(transform.ValueRO.Position.xy);
            }

            return positions;
        }

        private NativeList<float2> CollectShipPositions(ref SystemState state)
        {
            // Every ship is included regardless of owner, unlike CountActiveShips.
            var positions = new NativeList<float2>(Allocator.Temp);
            foreach (var transform in SystemAPI
                         .Query<RefRO<LocalTransform>>()
                         .WithAll<ShipTag>())
                positions.Add(transform.ValueRO.Position.xy);

            return positions;
        }

        private static void SpawnAsteroid(
            EntityCommandBuffer commandBuffer,
            ref Random random,
            byte layerId,
            AsteroidSpawnVariant variant,
            float2 position,
            float sizeMultiplier)
        {
            // The returned entity is a deferred placeholder, valid only within this command
            // buffer.
            var entity = commandBuffer.Instantiate(variant.Prefab);
            // Negative radii are clamped to 0 before scaling. A radius of 2 with multiplier 1.2
            // gives 2.4.
            var fittedRadius = math.max(0.0f, variant.CollisionRadius) * sizeMultiplier;
            // Layer and membership are added, while the later components use SetComponent, which
            // expects the prefab to already carry them.
            commandBuffer.AddComponent(entity, new AsteroidSpawnLayer { Value = layerId });
            commandBuffer.AddComponent(entity, new AsteroidPopulationMember { LayerId = layerId });
            commandBuffer.SetComponent(entity, new GameplayDefinitionId { Value = variant.DefinitionId });
            // Health is floored at 0.01 so a fresh asteroid never starts at zero.
            commandBuffer.SetComponent(entity, new Health
            {
                Current = math.max(0.01f, variant.MaximumHealth),
                Maximum = math.max(0.01f, variant.MaximumHealth)
            });
            commandBuffer.SetComponent(entity, new CollisionRadius { Value = fittedRadius });
            commandBuffer.SetComponent(entity, new CollisionDamage { Value = math.max(0.0f, variant.CollisionDamage) });
            // Mass is kept above zero.
            commandBuffer.SetComponent(entity, new CollisionMass { Value = math.max(0.0001f, variant.CollisionMass) });
            commandBuffer.SetComponent(entity, variant.Fracture);
            commandBuffer.SetComponent(entity, variant.FractureSource);
            // Pickups scatter across the scaled collision radius, and counts and values are kept
            // non-negative.
            commandBuffer.SetComponent(entity, new AsteroidResourceDrop
            {
                PickupPrefab = variant.ResourcePickupPrefab,
                VisualDefinitionId = variant.DefinitionId,
                Count = math.max(0, variant.ResourcePickupCount),
                ValuePerPickup = math.max(0, variant.ResourceValuePerPickup),
                ScatterRadius = fittedRadius
            });
            // The asteroid sits at z 0 with a random spin about Z, and its uniform scale equals
            // the size multiplier.
            commandBuffer.SetComponent(entity, LocalTransform.FromPositionRotationScale(
                new float3(position, 0.0f),
                quaternion.RotateZ(random.NextFloat(0.0f, math.PI * 2.0f)),
                sizeMultiplier));
        }

        /// <summary>
        /// Performs weighted roulette selection among this layer's variants, treating negative
        /// weights as zero.
        /// </summary>
        private static bool TrySelectVariant(
            ref Random random,
            DynamicBuffer<AsteroidSpawnVariant> variants,
            byte layerId,
            out AsteroidSpawnVariant selectedVariant)
        {
            var totalWeight = 0.0f;
            for (int index = 0; index < variants.Length; index++)
            {
                if (variants[index].LayerId == layerId)
                    totalWeight += math.max(0.0f, variants[index].Weight);
            }

            if (totalWeight <= 0.0f)
            {
                selectedVariant = default;
                return false;
            }

            // With weights 1 and 3 the total is 4. A draw of 2.5 leaves 1.5 after the first
            // variant and -1.5 after the second, so the second is chosen.
            var selection = random.NextFloat(0.0f, totalWeight);
            for (int index = 0; index < variants.Length; index++)
            {
                var candidate = variants[index];
                if (candidate.LayerId != layerId)
                    continue;

                selection -= math.max(0.0f, candidate.Weight);
                if (selection <= 0.0f)
                {
                    selectedVariant = candidate;
                    return true;
                }
            }

            // Reached only if rounding leaves the selection above zero after the last candidate.
            selectedVariant = default;
            return false;
        }

        /// <summary>
        /// Selects the least crowded local grid cell rather than the first random point.
        /// </summary>
        private static bool TryFindSpawnPosition(
            ref Random random,
            GameFieldConfig field,
            AsteroidSpawnLayerConfig layer,
            DynamicBuffer<BaseSpawnPoint> basePoints,
            NativeList<float2> occupiedPositions,
            NativeList<float2> shipPositions,
            NativeParallelHashMap<int2, int> gridOccupancy,
            out float2 position)
        {
            // Squared distances avoid square roots in every comparison below.
            var minimumSquared = layer.MinimumDistance * layer.MinimumDistance;
            var exclusionSquared = layer.CentralExclusionRadius * layer.CentralExclusionRadius;
            // The best count starts at int.MaxValue so the first fully accepted candidate always
            // becomes the best.
            var bestGridCount = int.MaxValue;
            var foundCandidate = false;
            position = float2.zero;

            // At most 32 random candidates are tried per spawn attempt.
            for (int candidateIndex = 0;
                 candidateIndex < 32;
                 candidateIndex++)
            {
                var candidate = GetCandidate(ref random, field.FieldSize, layer);
                var gridCell = GetGridCell(candidate, field.FieldSize, layer);
                var gridCount = gridOccupancy.TryGetValue(gridCell, out var count) ? count : 0;
                // The cell count is checked first: a candidate must be strictly less crowded than
                // the current best before the noise and distance tests run.
                if (gridCount >= bestGridCount)
                    continue;
                if (!IsAcceptedByNoise(ref random, candidate, layer))
                    continue;
                // The central exclusion applies only to rectangular layers.
                if (layer.Shape == AsteroidLayerShape.Rectangle)
                {
                    if (math.lengthsq(candidate - layer.Center) < exclusionSquared)
                        continue;
                }
                // A zero safe radius never excludes anything, because the squared distance is
                // compared with a strict less-than.
                if (IsInsideBaseSafeZone(candidate, basePoints, layer.BaseSafeRadius))
                    continue;
                if (IsInsideShipExclusion(candidate, shipPositions, layer.ShipSpawnExclusionRadius))
                    continue;

                // Minimum spacing is checked against every occupied position of this layer,
                // including those placed earlier this tick.
                var accepted = true;
                for (int occupiedIndex = 0; occupiedIndex < occupiedPositions.Length; occupiedIndex++)
                {
                    if (math.lengthsq(candidate - occupiedPositions[occupiedIndex]) < minimumSquared)
                    {
                        accepted = false;
                        break;
                    }
                }
                if (!accepted)
                    continue;

                position = candidate;
                bestGridCount = gridCount;
                foundCandidate = true;
                // An empty cell cannot be beaten, so the search stops early.
                if (gridCount == 0)
                    return true;
            }

            // Returns false only when none of the 32 candidates passed every filter.
            return foundCandidate;
        }

        private static int2 GetGridCell(
            float2 position,
            float2 fieldSize,
            AsteroidSpawnLayerConfig layer)
        {
            // Cell size is floored at 1. The origin is the lower-left corner of the layer's
            // bounds, so cells index from zero across it.
            var cellSize = math.max(1.0f, layer.SpatialBalanceCellSize);
            var reference = layer.Shape == AsteroidLayerShape.Circle
                ? new float2(layer.Radius)
                : fieldSize * 0.5f;
            var origin = layer.Center - reference;
            // Circle layer at centre (0,0) with radius 50 and cell size 10: position (5,-3)
            // becomes (55,47)/10, which gives cell (5,4).
            return (int2)math.floor((position - origin) / cellSize);
        }

        private static void IncrementGridCell(
            NativeParallelHashMap<int2, int> gridOccupancy,
            int2 gridCell)
        {
            // An existing cell count is incremented, and a new cell starts at 1.
            if (gridOccupancy.TryGetValue(gridCell, out var count))
            {
                gridOccupancy[gridCell] = count + 1;
                return;
            }

            gridOccupancy.TryAdd(gridCell, 1);
        }

        private static bool IsAcceptedByNoise(
            ref Random random,
            float2 position,
            AsteroidSpawnLayerConfig layer)
        {
            // With zero or negative influence every candidate passes without consuming a random
            // draw.
            if (layer.NoiseInfluence <= 0.0f)
                return true;

            // Perlin noise in roughly [-1,1] is remapped to [0,1].
            var noiseValue = noise.cnoise(position * layer.NoiseScale + layer.NoiseOffset) * 0.5f + 0.5f;
            // Acceptance moves from 1 toward the noise value as influence rises. Influence 0.5
            // with noise 0.2 gives acceptance 0.6.
            var acceptance = math.lerp(
                1.0f,
                math.saturate(noiseValue),
                math.saturate(layer.NoiseInfluence));
            return random.NextFloat() <= acceptance;
        }

        private static float2 GetCandidate(
            ref Random random,
            float2 fieldSize,
            AsteroidSpawnLayerConfig layer)
        {
            if (layer.Shape == AsteroidLayerShape.Circle)
            {
                // A square-root radius sample gives area-uniform distribution inside the ring radius.
                var angle = random.NextFloat(0.0f, math.PI * 2.0f);
                var radius = math.sqrt(random.NextFloat()) * layer.Radius;
                return layer.Center + new float2(math.cos(angle), math.sin(angle)) * radius;
            }

            // Rectangular layers sample a box the size of the whole field, centred on the layer
            // centre, which matches the grid origin in GetGridCell.
            var half = fieldSize * 0.5f;
            return random.NextFloat2(layer.Center - half, layer.Center + half);
        }

        private static bool IsInsideBaseSafeZone(
            float2 position,
            DynamicBuffer<BaseSpawnPoint> basePoints,
            float safeRadius)
        {
            var safeSquared = safeRadius * safeRadius;
            for (int index = 0; index < basePoints.Length; index++)
            {
                // The test is strict, so a point exactly on the safe radius is allowed.
                if (math.lengthsq(position - basePoints[index].Position) < safeSquared)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reserves each ship's live position from later asteroid spawns.
        /// </summary>
        private static bool IsInsideShipExclusion(
            float2 position,
            NativeList<float2> shipPositions,
            float exclusionRadius)
        {
            // A non-positive radius disables ship exclusion entirely.
            if (exclusionRadius <= 0.0f)
                return false;

            var exclusionSquared = exclusionRadius * exclusionRadius;
            for (int index = 0; index < shipPositions.Length; index++)
            {
                if (math.lengthsq(position - shipPositions[index]) < exclusionSquared)
                    return true;
            }

            return false;
        }

        private static uint NormalizeSeed(uint seed)
        {
            // Zero is replaced by 1 because Random needs a nonzero state. A default-initialised
            // RandomState therefore still works.
            return seed != 0u ? seed : 1u;
        }

        /// <summary>
        /// Counts ships owned by bot pilots or by players whose session is active.
        /// </summary>
        private int CountActiveShips(ref SystemState state)
        {
            // Read-only lookups are enough here, because owners are only inspected. An owner
            // carrying AiAgent counts as a bot.
            var aiLookup = SystemAPI.GetComponentLookup<AiAgent>(true);
            var sessionLookup = SystemAPI.GetComponentLookup<PlayerSessionState>(true);
            var count = 0;
            foreach (var owner in SystemAPI
                         .Query<RefRO<ActorOwner>>()
                         .WithAll<ShipTag>())
            {
                var actor = owner.ValueRO.Value;
                if (aiLookup.HasComponent(actor) ||
                    (sessionLookup.TryGetComponent(actor, out var session) &&
                     session.Value == PlayerSessionPresence.Active))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Delays refill without letting post-respawn ship growth cancel an already-running cooldown.
        /// </summary>
        private static void ArmRespawnCooldown(
            ref AsteroidSpawnLayerConfig layer,
            double currentTime,
            int currentCount,
            int activeShipCount)
        {
            // The armed flag is set only when a base cooldown is configured, but NextSpawnTime is
            // always set.
            layer.RespawnCooldownArmed = (byte)(layer.RespawnCooldownSeconds > 0.0f ? 1 : 0);
            // The count passed in already includes asteroids spawned this tick, so the cooldown
            // reflects the remaining deficit and the current ship count.
            var cooldown = GameFieldLayout.CalculateDynamicRespawnCooldown(
                layer.RespawnCooldownSeconds,
                layer.MinimumRespawnCooldownSeconds,
                currentCount,
                layer.TargetCount,
                layer.MaximumDeficitRespawnMultiplier,
                activeShipCount,
                layer.AdditionalRespawnMultiplierPerShip);
            layer.NextSpawnTime = currentTime + cooldown;
        }
    }
}

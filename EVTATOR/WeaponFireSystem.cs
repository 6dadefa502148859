/*
 * Spawns projectiles on the server for kinetic weapons whose fire input is held and whose cooldown
 * has run out. Each frame it ticks down each weapon's cooldown and checks suppression, input and
 * config. It then picks a direction, either the weapon's rotation or a replicated direction, and
 * applies spread seeded by the owner's network id, the weapon's index in the owner's linked group
 * and a per-weapon shot counter. The projectile is queued on the end-of-simulation command buffer.
 * Recoil is added to the owner's impulse accumulator, then the cooldown is reset and the shot
 * counter advanced.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AimRotationSystem))]
    [UpdateAfter(typeof(FollowOwnerRotationSystem))]
    [UpdateAfter(typeof(AiWeaponFireGateSystem))]
    public partial struct WeaponFireSystem : ISystem
    {
        /// <summary>
        /// Read-only lookup cached at creation; it goes stale between frames unless refreshed,
        /// which OnUpdate does before use.
        /// </summary>
        BufferLookup<LinkedEntityGroup> linkedEntityGroups;
        /// <summary>
        /// Finds the end-of-simulation command buffer singleton; IncludeSystems is needed because
        /// that singleton lives on a system entity.
        /// </summary>
        EntityQuery commandBufferQuery;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            commandBufferQuery = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<EndSimulationEntityCommandBufferSystem.Singleton>()
                .WithOptions(EntityQueryOptions.IncludeSystems)
                .Build(ref state);

            // The system does not run until the command buffer singleton, at least one WeaponTag
            // entity and NetworkTime all exist.
            state.RequireForUpdate(commandBufferQuery);
            state.RequireForUpdate<WeaponTag>();
            state.RequireForUpdate<NetworkTime>();
            linkedEntityGroups = state.GetBufferLookup<LinkedEntityGroup>(true);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Frame delta, used only to count cooldowns down.
            var deltaTime = state.WorldUnmanaged.Time.DeltaTime;
            // Server tick stamped on each projectile as its ShotTick.
            var networkTick = SystemAPI.GetSingleton<NetworkTime>().ServerTick;
            // Refreshes the cached buffer lookup; using it without this in a later frame would hit
            // stale chunk data.
            linkedEntityGroups.Update(ref state);
            var fireInputLookup = SystemAPI.GetComponentLookup<FireInput>(true);
            var weaponInputSourceLookup = SystemAPI.GetComponentLookup<WeaponInputSource>(true);
            var damageConfigLookup = SystemAPI.GetComponentLookup<ProjectileDamageConfig>(true);
            var radiusConfigLookup = SystemAPI.GetComponentLookup<ProjectileCollisionRadiusConfig>(true);
            var sourceOwnerLookup = SystemAPI.GetComponentLookup<ProjectileSourceOwner>(true);
            var sourceWeaponLookup = SystemAPI.GetComponentLookup<ProjectileSourceWeapon>(true);
            var impactImpulseTemplateLookup = SystemAPI.GetComponentLookup<ProjectileImpactImpulse>(true);
            var weaponImpulseConfigLookup = SystemAPI.GetComponentLookup<WeaponImpulseConfig>(true);
            // Writable because recoil is written back to the owner's accumulator.
            var accumulatorLookup = SystemAPI.GetComponentLookup<WeaponImpulseAccumulator>();
            var resourceMultiplierTemplateLookup = SystemAPI.GetComponentLookup<ResourceYieldMultiplier>(true);
            var ownerLookup = SystemAPI.GetComponentLookup<GhostOwner>(true);
            var actorOwnerLookup = SystemAPI.GetComponentLookup<ActorOwner>(true);
            var teamLookup = SystemAPI.GetComponentLookup<TeamId>(true);
            var definitionLookup = SystemAPI.GetComponentLookup<GameplayDefinitionId>(true);
            var shotSpreadLookup = SystemAPI.GetComponentLookup<WeaponShotSpread>(true);
            // Writable because the shot counter is incremented and stored after each shot.
            var shotSequenceLookup = SystemAPI.GetComponentLookup<WeaponShotSequence>();
            var replicatedDirectionLookup = SystemAPI.GetComponentLookup<ReplicatedWeaponDirection>(true);
            var muzzleOffsetLookup = SystemAPI.GetComponentLookup<WeaponMuzzleOffset>(true);
            var suppressedLookup = SystemAPI.GetComponentLookup<GameplaySuppressed>(true);
            // Commands recorded here are played back at end of simulation, so new projectiles do
            // not exist until after this system finishes.
            var commandBuffer = commandBufferQuery.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>()
                .CreateCommandBuffer(state.WorldUnmanaged);

            foreach (var (transform, owner, interval, cooldown, launchSpeed, lifetime, prefab, weapon)
                in SystemAPI.Query<
                    RefRO<LocalTransform>,
                    RefRO<WeaponOwner>,
                    RefRO<WeaponFireInterval>,
                    RefRW<WeaponCooldown>,
                    RefRO<ProjectileLaunchSpeed>,
                    RefRO<ProjectileLifetimeConfig>,
                    RefRO<ProjectilePrefab>>()
                    .WithAll<WeaponTag>()
                    .WithAll<KineticWeaponTag>()
                    .WithEntityAccess())
            {
                // The skip comes before the cooldown decrement, so these weapons' cooldowns do not
                // tick here at all.
                if (ManualKineticPrediction.IsActiveWeapon(state.EntityManager, weapon))
                {
                    continue;
                }

                // Counts down and clamps at zero, e.g. 0.01 remaining with a 0.016 delta becomes
                // 0, not negative.
                cooldown.ValueRW.Remaining = math.max(0f, cooldown.ValueRO.Remaining - deltaTime);
                // Firing input is read from the entity named by WeaponInputSource, not the weapon;
                // the cooldown above has already ticked even when this gate skips the shot.
                if (GameplaySuppressionUtility.IsSuppressed(owner.ValueRO.Value, ref suppressedLookup)
                    || !weaponInputSourceLookup.TryGetComponent(weapon, out var weaponInputSource)
                    || !fireInputLookup.TryGetComponent(weaponInputSource.Value, out var fireInput)
                    || !fireInput.IsFiring || cooldown.ValueRO.Remaining > 0f)
                {
                    continue;
                }

                // A weapon missing damage, radius or muzzle offset never fires.
                if (!damageConfigLookup.TryGetComponent(weapon, out var damageConfig)
                    || !radiusConfigLookup.TryGetComponent(weapon, out var radiusConfig)
                    || !muzzleOffsetLookup.TryGetComponent(weapon, out var muzzleOffset))
                {
                    continue;
                }

                // If the owner lacks these, TryGetComponent leaves defaults, so actorOwner holds
                // Entity.Null and team is a default TeamId.
                actorOwnerLookup.TryGetComponent(owner.ValueRO.Value, out var actorOwner);
                teamLookup.TryGetComponent(owner.ValueRO.Value, out var team);
                // Rotates local +Y into world space and keeps its XY part; if that is zero-length
                // the direction falls back to (0, 1).
                var baseDirection = math.normalizesafe(math.mul(transform.ValueRO.Rotation, new float3(0f, 1f, 0f)).xy, new float2(0f, 1f));
                // A replicated direction overrides the rotation-based one, falling back to it when
                // the replicated vector is zero-length.
                var direction = replicatedDirectionLookup.TryGetComponent(weapon, out var replicatedDirection)
                    ? math.normalizesafe(replicatedDirection.Value, baseDirection)
                    : baseDirection;

                // Both spread and sequence are required to fire; without them no shot is made,
                // though the cooldown still ticks.
                if (shotSpreadLookup.TryGetComponent(weapon, out var shotSpread)
                    && shotSequenceLookup.TryGetComponent(weapon, out var shotSequence))
                {
                    // Position of this weapon in its owner's LinkedEntityGroup, or -1 if absent.
                    var linkedEntityIndex = FindLinkedEntityIndex(linkedEntityGroups, owner.ValueRO.Value, weapon);
                    // Missing GhostOwner leaves NetworkId at 0.
                    ownerLookup.TryGetComponent(owner.ValueRO.Value, out var sourceOwnerNetwork);
                    // Spread is deterministic from (network id, mount index, sequence), so the
                    // same triple always gives the same deviation; an index of -1 becomes
                    // 0xFFFFFFFF after the cast.
                    var shotHash = math.hash(new uint3(
                        (uint)sourceOwnerNetwork.NetworkId,
                        (uint)linkedEntityIndex,
                        (uint)shotSequence.Value));
                    var shotDirection = ShotSpreadMath.Apply(direction, shotSpread.MaximumRadians, shotHash);
                    definitionLookup.TryGetComponent(weapon, out var shotDefinitionId);
                    resourceMultiplierTemplateLookup.TryGetComponent(weapon, out var shotYieldMultiplier);
                    // Without a config, impact and recoil impulse are both zero.
                    var impulseConfig = weaponImpulseConfigLookup.TryGetComponent(weapon, out var shotOwnImpulse)
                        ? shotOwnImpulse
                        : new WeaponImpulseConfig();

                    // The prefab-has flags tell CreateProjectile whether each optional component
                    // must be set or added.
                    CreateProjectile(
                        ref commandBuffer,
                        WeaponMuzzleMath.ResolveWorldPosition(
                            transform.ValueRO.Position,
                            transform.ValueRO.Rotation,
                            muzzleOffset.Value),
                        shotDirection, launchSpeed.ValueRO.Value, lifetime.ValueRO.Seconds, damageConfig.Value,
                        impulseConfig.ImpactImpulse, radiusConfig.Value,
                        actorOwner.Value, owner.ValueRO.Value, linkedEntityIndex, team,
                        sourceOwnerNetwork.NetworkId, shotSequence.Value, networkTick, shotDefinitionId,
                        sourceOwnerLookup.HasComponent(prefab.ValueRO.Value), sourceWeaponLookup.HasComponent(prefab.ValueRO.Value),
                        impactImpulseTemplateLookup.HasComponent(prefab.ValueRO.Value),
                        resourceMultiplierTemplateLookup.HasComponent(prefab.ValueRO.Value),
                        shotYieldMultiplier.Value, prefab.ValueRO.Value);

                    // Recoil pushes along the unspread aim direction, reversed.
                    if (impulseConfig.RecoilImpulse > 0f
                        && accumulatorLookup.TryGetComponent(owner.ValueRO.Value, out var impulseAccumulator))
                    {
                        WeaponImpulseMath.Accumulate(ref impulseAccumulator, -direction, impulseConfig.RecoilImpulse);
                        // TryGetComponent gave a copy, so the change must be written back.
                        accumulatorLookup[owner.ValueRO.Value] = impulseAccumulator;
                    }

                    // Cooldown restarts at the fire interval; a negative interval is treated as 0,
                    // letting the weapon fire every frame input is held.
                    cooldown.ValueRW.Remaining = math.max(0f, interval.ValueRO.Seconds);
                    // Advancing the counter changes the next shot's spread hash.
                    shotSequence.Value++;
                    shotSequenceLookup[weapon] = shotSequence;
                }
            }
        }

        /// <summary>
        /// Queues one projectile from the prefab and fills its state, using Set for components the
        /// prefab already has and Add for those it lacks.
        /// </summary>
        static void CreateProjectile(
            ref EntityCommandBuffer commandBuffer,
            float3 position,
            float2 direction,
            float speed,
            float lifetime,
            float damage,
            float impactImpulse,
            float collisionRadius,
            Entity sourceOwner,
            Entity sourceWeaponOwner,
            int sourceWeaponLinkedEntityIndex,
            TeamId team,
            int sourceNetworkId,
            uint shotSequence,
            NetworkTick shotTick,
            GameplayDefinitionId definitionId,
            bool prefabHasSourceOwner,
            bool prefabHasSourceWeapon,
            bool prefabHasImpactImpulse,
            bool prefabHasResourceMultiplier,
            float resourceYieldMultiplier,
            Entity projectilePrefab)
        {
            // The returned entity is deferred and only valid within this command buffer until
            // playback.
            var projectile = commandBuffer.Instantiate(projectilePrefab);
            // Subtracting a quarter turn makes local +Y face the direction, e.g. direction (1, 0)
            // gives atan2 = 0, so -π/2 rotates +Y onto +X.
            commandBuffer.SetComponent(projectile, LocalTransform.FromPositionRotationScale(
                position,
                quaternion.RotateZ(math.atan2(direction.y, direction.x) - math.PI * 0.5f),
                1f));
            // Negative speed is clamped so the velocity never points backwards.
            commandBuffer.SetComponent(projectile, new ProjectileVelocity { Value = direction * math.max(0f, speed) });
            commandBuffer.SetComponent(projectile, new ProjectileLifetime { Remaining = math.max(0f, lifetime) });
            // Previous position starts at the spawn point, so the first movement step spans only
            // real travel.
            commandBuffer.SetComponent(projectile, new ProjectilePreviousPosition { Value = position });
            commandBuffer.SetComponent(projectile, new Damage { Value = math.max(0f, damage) });
            var impactImpulseValue = new ProjectileImpactImpulse { Value = math.max(0f, impactImpulse) };
            // SetComponent on a component the prefab lacks would fail at playback, so the flag
            // chooses Add instead.
            if (prefabHasImpactImpulse)
            {
                commandBuffer.SetComponent(projectile, impactImpulseValue);
            }
            else
            {
                commandBuffer.AddComponent(projectile, impactImpulseValue);
            }
            commandBuffer.SetComponent(projectile, new CollisionRadius { Value = math.max(0f, collisionRadius) });
            // A network id of 0 becomes -1 on the ghost owner, while ManualProjectileState below
            // keeps the raw value.
            commandBuffer.SetComponent(projectile, new GhostOwner { NetworkId = sourceNetworkId == 0 ? -1 : sourceNetworkId });
            commandBuffer.SetComponent(projectile, team);
            commandBuffer.SetComponent(projectile, definitionId);
            // Records the shot's identity (network id, mount index, sequence, tick) with Enabled
            // left at 0.
            commandBuffer.SetComponent(projectile, new ManualProjectileState
            {
                Enabled = 0,
                NetworkId = sourceNetworkId,
                MountIndex = sourceWeaponLinkedEntityIndex,
                Sequence = shotSequence,
                ShotTick = shotTick
            });
            var sourceOwnerComponent = new ProjectileSourceOwner { Value = sourceOwner };
            if (prefabHasSourceOwner)
            {
                commandBuffer.SetComponent(projectile, sourceOwnerComponent);
            }
            else
            {
                commandBuffer.AddComponent(projectile, sourceOwnerComponent);
            }

            var sourceWeaponComponent = new ProjectileSourceWeapon
            {
                Owner = sourceWeaponOwner,
                LinkedEntityIndex = sourceWeaponLinkedEntityIndex
            };
            if (prefabHasSourceWeapon)
            {
                commandBuffer.SetComponent(projectile, sourceWeaponComponent);
            }
            else
            {
                commandBuffer.AddComponent(projectile, sourceWeaponComponent);
            }

            // Clamped to at least 1, so a weapon without a multiplier (default 0) yields 1.
            var resourceYield = new ResourceYieldMultiplier
            {
                Value = math.max(1f, resourceYieldMultiplier)
            };
            if (prefabHasResourceMultiplier)
            {
                commandBuffer.SetComponent(projectile, resourceYield);
            }
            else
            {
                commandBuffer.AddComponent(projectile, resourceYield);
            }
        }

        /// <summary>
        /// Linear scan returning the first matching slot, or -1 when the owner has no buffer or the
        /// weapon is not in it.
        /// </summary>
        static int FindLinkedEntityIndex(BufferLookup<LinkedEntityGroup> linkedEntityGroups, Entity owner, Entity weapon)
        {
            if (!linkedEntityGroups.TryGetBuffer(owner, out var linkedEntities))
            {
                return -1;
            }

            for (var i = 0; i < linkedEntities.Length; i++)
            {
                if (linkedEntities[i].Value == weapon)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}

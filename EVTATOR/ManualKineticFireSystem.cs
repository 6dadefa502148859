/*
 * Aims and fires manually controlled kinetic weapons on player ships, inside the predicted
 * simulation on both server and client. On each full tick it walks player ships whose session is
 * in manual fire mode or has no mode component. For each kinetic weapon in a ship's linked entity
 * group it turns the weapon toward the aim point and counts down its cooldown. When fire is held
 * and the cooldown has run out, it queues a projectile spawn in a temporary command buffer that is
 * played back at the end of the update. Spread is keyed by a hash of the owner's network id, the
 * mount index and a per-weapon shot sequence. ManualKineticPrediction repeats the ship and
 * fire-mode checks for a single weapon, reached through its WeaponOwner.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Collections;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
    [UpdateAfter(typeof(PredictedFixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(ManualProjectileSimulationSystem))]
    public partial class ManualKineticFireSystem : SystemBase
    {
        protected override void OnCreate()
        {
            RequireForUpdate<NetworkTime>();
        }

        protected override void OnUpdate()
        {
            var time = SystemAPI.GetSingleton<NetworkTime>();
            // Partial ticks are skipped so that the cooldown, the sequence and the spawns advance
            // only once per full tick.
            if (time.IsPartialTick)
                return;

            var server = World.IsServer();
            // Instantiation is a structural change, so it is deferred until the query loop has
            // finished. A Temp allocation is enough because the buffer is played back and disposed
            // within this update.
            var commands = new EntityCommandBuffer(Allocator.Temp);
            foreach (var (input, transform, links, owner) in SystemAPI
                .Query<RefRO<NetworkPlayerInput>, RefRO<LocalTransform>, DynamicBuffer<LinkedEntityGroup>>()
                .WithAll<ShipTag, Simulate>()
                .WithNone<AiShipTag, GameplaySuppressed>()
                .WithEntityAccess())
            {
                // On clients only the ship whose GhostOwnerIsLocal is both present and enabled is
                // processed, because that is the ship whose input this client holds.
                if (!server)
                {
                    if (!EntityManager.HasComponent<GhostOwnerIsLocal>(owner) ||
                        !EntityManager.IsComponentEnabled<GhostOwnerIsLocal>(owner))
                        continue;
                }

                // A ship without ActorOwner gets Entity.Null as its session. Such a ship, or one
                // whose session lacks PlayerFireControlMode, is handled as manual fire.
                var session = EntityManager.HasComponent<ActorOwner>(owner)
                    ? EntityManager.GetComponentData<ActorOwner>(owner).Value
                    : Entity.Null;
                if (EntityManager.HasComponent<PlayerFireControlMode>(session) &&
                    EntityManager.GetComponentData<PlayerFireControlMode>(session).Value != FireControlMode.Manual)
                    continue;

                // The mount is the weapon's index in the linked entity group. It feeds the shot
                // key, ManualProjectileState and ProjectileSourceWeapon, so reordering the group
                // changes shot identity.
                for (var mount = 0; mount < links.Length; mount++)
                {
                    var weapon = links[mount].Value;
                    if (!EntityManager.HasComponent<KineticWeaponTag>(weapon) ||
                        !EntityManager.HasComponent<ProjectilePrefab>(weapon))
                        continue;

                    FireWeapon(owner, session, weapon, mount, input.ValueRO, transform.ValueRO, time, server, commands);
                }
            }

            if (!commands.IsEmpty)
                commands.Playback(EntityManager);
            commands.Dispose();
        }

        private void FireWeapon(
            Entity owner,
            Entity session,
            Entity weapon,
            int mount,
            NetworkPlayerInput input,
            LocalTransform ownerTransform,
            NetworkTime time,
            bool server,
            EntityCommandBuffer commands)
        {
            var weaponTransform = EntityManager.GetComponentData<LocalTransform>(weapon);
            var mountOffset = EntityManager.GetComponentData<WeaponMountOffset>(weapon).Value;
            // The 2D mount offset is rotated by the ship's rotation before it is added. For
            // example, offset (1,0) on a ship turned 90° about Z lands at ship position plus
            // (0,1).
            weaponTransform.Position = ownerTransform.Position + math.mul(ownerTransform.Rotation, new float3(mountOffset, 0f));
            if (EntityManager.HasComponent<WeaponRelativeRotation>(weapon))
            {
                var relative = EntityManager.GetComponentData<WeaponRelativeRotation>(weapon);
                // The aim vector is moved into ship-local space, so the stored relative rotation
                // stays attached to the hull when the ship turns. RotateToward is given speed and
                // delta time to limit how far the weapon turns each tick.
                var localAim = math.mul(
                        math.inverse(ownerTransform.Rotation),
                        new float3(input.AimWorldPosition - weaponTransform.Position.xy, 0f))
                    .xy;
                relative.Value = AimRotationMath.RotateToward(
                    relative.Value,
                    localAim,
                    EntityManager.GetComponentData<RotationSpeed>(weapon).RadiansPerSecond,
                    CheckedStateRef.WorldUnmanaged.Time.DeltaTime);
                // The world rotation is the ship's rotation composed with the weapon's turned
                // relative rotation.
                weaponTransform.Rotation = math.mul(ownerTransform.Rotation, relative.Value);
                EntityManager.SetComponentData(weapon, relative);
            }
            else
            {
                weaponTransform.Rotation = ownerTransform.Rotation;
            }

            EntityManager.SetComponentData(weapon, weaponTransform);
            // The weapon's local +Y axis is its firing direction. This unspread direction is also
            // used for recoil and replication.
            var fireDirection = math.mul(weaponTransform.Rotation, new float3(0f, 1f, 0f)).xy;
            if (EntityManager.HasComponent<ReplicatedWeaponDirection>(weapon))
                EntityManager.SetComponentData(weapon, new ReplicatedWeaponDirection { Value = fireDirection });

            var cooldown = EntityManager.GetComponentData<WeaponCooldown>(weapon);
            // The cooldown is clamped at zero. For example, 0.02 s remaining with a 0.0167 s step
            // leaves 0.0033 s, and the next step takes it to 0.
            cooldown.Remaining = math.max(0f, cooldown.Remaining - CheckedStateRef.WorldUnmanaged.Time.DeltaTime);
            // The server prefers the owner's FireInput when it has one. Clients always read Fire
            // from the input command.
            var fireHeld = server && EntityManager.HasComponent<FireInput>(owner)
                ? EntityManager.GetComponentData<FireInput>(owner).IsFiring
                : input.Fire;
            // The decremented cooldown is written back even when nothing fires, so the countdown
            // carries over to later ticks.
            if (!fireHeld || cooldown.Remaining > 0f)
            {
                EntityManager.SetComponentData(weapon, cooldown);
                return;
            }

            var projectilePrefab = EntityManager.GetComponentData<ProjectilePrefab>(weapon).Value;
            // A client predicts a shot only while in game and once the ghost collection already
            // maps the projectile prefab's ghost type. Otherwise it returns before any sequence
            // number is used.
            if (!server)
            {
                if (!SystemAPI.HasSingleton<NetworkStreamInGame>() ||
                    !SystemAPI.TryGetSingleton<GhostCollection>(out var ghostCollection) ||
                    !EntityManager.HasComponent<GhostType>(projectilePrefab) ||
                    !ghostCollection.GhostTypeToColletionIndex.ContainsKey(
                        EntityManager.GetComponentData<GhostType>(projectilePrefab)))
                    return;
            }

            var sequence = EntityManager.GetComponentData<WeaponShotSequence>(weapon);
            var recoil = EntityManager.GetComponentData<WeaponImpulseConfig>(weapon);
            var networkId = EntityManager.GetComponentData<GhostOwner>(owner).NetworkId;
            // The key depends only on network id, mount and sequence, so the same shot number on
            // the same mount gives the same spread.
            var shotKey = math.hash(new uint3(
                (uint)networkId,
                (uint)mount,
                sequence.Value));
            var spreadDirection = ShotSpreadMath.Apply(
                fireDirection,
                EntityManager.GetComponentData<WeaponShotSpread>(weapon).MaximumRadians,
                shotKey);

            if (EntityManager.HasComponent<WeaponImpulseAccumulator>(owner))
            {
                var accumulator = EntityManager.GetComponentData<WeaponImpulseAccumulator>(owner);
                // Recoil is applied opposite the unspread fire direction and collected on the
                // owning ship.
                WeaponImpulseMath.Accumulate(ref accumulator, -fireDirection, recoil.RecoilImpulse);
                EntityManager.SetComponentData(owner, accumulator);
            }

            // The server always spawns. A client spawns only the first time it fully predicts a
            // tick, so rollback re-simulation of that tick adds no duplicate projectiles, while
            // the sequence and cooldown below still advance on every pass.
            if (server || time.IsFirstTimeFullyPredictingTick)
            {
                var spawnPosition = WeaponMuzzleMath.ResolveWorldPosition(
                    weaponTransform.Position,
                    weaponTransform.Rotation,
                    EntityManager.GetComponentData<WeaponMuzzleOffset>(weapon).Value);
                var projectile = commands.Instantiate(projectilePrefab);
                // Projectiles face along their local +Y axis. atan2 measures the angle from +X, so
                // π/2 is subtracted; direction (0,1) gives atan2 = π/2 and therefore a zero
                // rotation.
                commands.SetComponent(projectile, LocalTransform.FromPositionRotation(
                    spawnPosition,
                    quaternion.RotateZ(math.atan2(spreadDirection.y, spreadDirection.x) - math.PI / 2f)));
                commands.SetComponent(projectile, new ProjectileVelocity
                {
                    Value = spreadDirection *
                        EntityManager.GetComponentData<ProjectileLaunchSpeed>(weapon).Value
                });
                // The previous position starts at the spawn point instead of the value copied from
                // the prefab.
                commands.SetComponent(projectile, new ProjectilePreviousPosition { Value = spawnPosition });
                commands.SetComponent(projectile, new ProjectileLifetime
                {
                    Remaining = EntityManager.GetComponentData<ProjectileLifetimeConfig>(weapon).Seconds
                });
                commands.SetComponent(projectile, new Damage
                {
                    Value = EntityManager.GetComponentData<ProjectileDamageConfig>(weapon).Value
                });
                commands.SetComponent(projectile, new CollisionRadius
                {
                    Value = EntityManager.GetComponentData<ProjectileCollisionRadiusConfig>(weapon).Value
                });
                commands.SetComponent(projectile, new ProjectileImpactImpulse
                {
                    Value = recoil.ImpactImpulse
                });
                commands.SetComponent(projectile, new ProjectileSourceOwner { Value = session });
                commands.SetComponent(projectile, new ProjectileSourceWeapon { Owner = owner, LinkedEntityIndex = mount });
                commands.SetComponent(projectile, new GhostOwner { NetworkId = networkId });
                commands.SetComponent(projectile, EntityManager.GetComponentData<TeamId>(owner));
                commands.SetComponent(projectile, EntityManager.GetComponentData<GameplayDefinitionId>(weapon));
                // SetComponent fails at playback if the component is missing, so the multiplier is
                // added when the prefab does not already carry it.
                if (EntityManager.HasComponent<ResourceYieldMultiplier>(weapon))
                {
                    var multiplier = EntityManager.GetComponentData<ResourceYieldMultiplier>(weapon);
                    if (EntityManager.HasComponent<ResourceYieldMultiplier>(projectilePrefab))
                        commands.SetComponent(projectile, multiplier);
                    else
                        commands.AddComponent(projectile, multiplier);
                }

                // The network id, mount, sequence and server tick stored here identify the shot.
                commands.SetComponent(projectile, new ManualProjectileState
                {
                    Enabled = 1,
                    NetworkId = networkId,
                    MountIndex = mount,
                    Sequence = sequence.Value,
                    ShotTick = time.ServerTick
                });
            }

            // The sequence is incremented only after the key has been hashed, so the next shot
            // gets a new key.
            sequence.Value++;
            const float minimumPredictionInterval = 0.01f;
            // An interval of zero becomes 0.01 s. A 60 Hz step (about 0.0167 s) clears that by the
            // next tick, which caps firing at one shot per tick.
            cooldown.Remaining = math.max(
                minimumPredictionInterval,
                EntityManager.GetComponentData<WeaponFireInterval>(weapon).Seconds);
            EntityManager.SetComponentData(weapon, sequence);
            EntityManager.SetComponentData(weapon, cooldown);
        }
    }

    public static class ManualKineticPrediction
    {
        /// <summary>
        /// Returns true for a kinetic weapon whose WeaponOwner is a player ship with
        /// NetworkPlayerInput and no AiShipTag, in manual or unset fire mode. Unlike the system's
        /// query, it does not check Simulate, GameplaySuppressed, ProjectilePrefab or local
        /// ownership.
        /// </summary>
        public static bool IsActiveWeapon(EntityManager manager, Entity weapon)
        {
            if (!manager.HasComponent<KineticWeaponTag>(weapon) ||
                !manager.HasComponent<WeaponOwner>(weapon))
                return false;

            var owner = manager.GetComponentData<WeaponOwner>(weapon).Value;
            if (!manager.HasComponent<ShipTag>(owner) ||
                !manager.HasComponent<NetworkPlayerInput>(owner) ||
                manager.HasComponent<AiShipTag>(owner))
                return false;

            var session = manager.HasComponent<ActorOwner>(owner)
                ? manager.GetComponentData<ActorOwner>(owner).Value
                : Entity.Null;
            return !manager.HasComponent<PlayerFireControlMode>(session) ||
                manager.GetComponentData<PlayerFireControlMode>(session).Value == FireControlMode.Manual;
        }
    }
}

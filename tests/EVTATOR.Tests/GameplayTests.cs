/*
 * Tests server gameplay jobs in a baked arena. InArena builds the arena, lets a test change it
 * before the host starts, bakes it into the server world, runs 0.1 s of frames and then the test
 * body, and finally shuts the host down and deletes the temporary root. The helpers stand in for
 * networking. Join creates a connection, a session and a ship the way the spawn commit leaves
 * them. Damage queues a hit on the combat event stream, and Receive creates an incoming RPC
 * entity. HoldRpcs stops the send group so Sent can read outgoing RPCs. Time only moves through
 * Run, which turns seconds into a whole number of frames.
 */
using System;
using System.IO;
using System.Linq;
using EVTATOR;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.StandIn;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityPlayer;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>Server gameplay jobs, each run by the dedicated server's world in a baked arena.</summary>
    public class GameplayTests
    {
        /// <summary>A player as the server's spawn system leaves it: connection, session and ship from the baked prefabs.</summary>
        private readonly struct Player
        {
            /// <summary>
            /// These are the three entities Join creates. Connection is the source of received
            /// RPCs, Session holds resources, team and level, and Ship is the controlled body.
            /// </summary>
            public readonly Entity Connection, Session, Ship;

            public Player(Entity connection, Entity session, Entity ship)
            {
                Connection = connection;
                Session = session;
                Ship = ship;
            }
        }

        /// <summary>Starts a dedicated server (Host.Start), bakes the arena (changed by <paramref name="setup"/>) and runs a few frames first.</summary>
        private static void InArena(Action<Arena> setup, Action<Host, EntityManager> run)
        {
            var root = Directory.CreateTempSubdirectory("evtator-gameplay").FullName;
            var arena = ArenaBuilder.Build();
            // Setup may be null. It runs before Host.Start, so its edits to the arena are in place
            // when the arena is baked.
            setup?.Invoke(arena);
            var host = Host.Start(new HostOptions { Server = true, Root = root });
            try
            {
                // The server world is read only after the host has started, and the arena is baked
                // into that world.
                arena.BakeInto(ClientServerBootstrap.ServerWorld);
                // A 0.1 s warm-up lets the baked arena settle before the test body looks at it.
                Run(host, 0.1f);
                run(host, ClientServerBootstrap.ServerWorld.EntityManager);
            }
            finally
            {
                host.Shutdown();
                // The root is deleted recursively, and only after Shutdown.
                Directory.Delete(root, true);
            }
        }

        private static void Run(Host host, float seconds)
        {
            // The frame count is round(seconds / Host.FrameSeconds). For example, with a 0.05 s
            // frame, Run(0.95) runs 19 frames and Run(0.02) runs none, so very short runs can
            // round to zero.
            for (int frame = 0; frame < (int)math.round(seconds / Host.FrameSeconds); frame++)
                host.Frame();
        }

        /// <summary>
        /// This counter is shared by every test in the class and goes up on each Join. Every joined
        /// player gets a distinct network id, which also serves as its GhostOwner and its session
        /// id.
        /// </summary>
        private static int nextNetworkId = 100;

        /// <summary>Creates a connected player of the team at the position, as ServerPlayerSpawnSystem's commit does.</summary>
        private static Player Join(EntityManager manager, byte team, float2 position, int resources = 0)
        {
            // GetSingleton throws unless exactly one spawner config exists, so the arena must have
            // been baked first.
            var config = Singleton<NetworkPlayerSpawnerConfig>(manager);
            int networkId = nextNetworkId++;
            Entity connection = manager.CreateEntity();
            manager.AddComponentData(connection, new NetworkId { Value = networkId });
            manager.AddComponent<NetworkStreamInGame>(connection);
            Entity session = manager.Instantiate(config.PlayerSessionPrefab);
            manager.SetComponentData(session, new GhostOwner { NetworkId = networkId });
            manager.SetComponentData(session, new PlayerSessionId { Value = (uint)networkId });
            // IsAssigned is 1 so the session counts as already named, with the name derived from
            // its id.
            manager.SetComponentData(session, new PlayerName { Value = PlayerName.Normalize(default, (uint)networkId), IsAssigned = 1 });
            manager.SetComponentData(session, new ActorResources { Value = resources });
            manager.SetComponentData(session, new PlayerSessionState { Value = PlayerSessionPresence.Active });
            manager.SetComponentData(session, new PlayerSessionConnection { Value = connection });
            manager.SetComponentData(session, new TeamId { Value = team });
            // Session and ship point at each other through ActorOwner and PlayerSessionShip, and
            // both carry the same team and owner.
            Entity ship = manager.Instantiate(config.PlayerPrefab);
            manager.SetComponentData(ship, new GhostOwner { NetworkId = networkId });
            manager.SetComponentData(ship, new TeamId { Value = team });
            manager.SetComponentData(ship, new ActorOwner { Value = session });
            manager.SetComponentData(ship, LocalTransform.FromPosition(new float3(position, 0f)));
            manager.SetComponentData(session, new PlayerSessionShip { Value = ship });
            // The connection points at the ship through CommandTarget and at the session through
            // PlayerSessionBinding, and Receive uses this connection as the RPC's source.
            manager.AddComponentData(connection, new CommandTarget { targetEntity = ship });
            manager.AddComponentData(connection, new PlayerSessionBinding { Value = session });
            return new Player(connection, session, ship);
        }

        private static T Singleton<T>(EntityManager manager) where T : unmanaged, IComponentData =>
            manager.CreateEntityQuery(typeof(T)).GetSingleton<T>();

        private static Entity[] All(EntityManager manager, params ComponentType[] types) =>
            manager.CreateEntityQuery(types).ToEntityArray(Allocator.Temp).ToArray();

        /// <summary>Queues damage on the combat event stream, as a weapon hit does.</summary>
        private static void Damage(EntityManager manager, Entity target, Entity source, float value)
        {
            // Damage goes into the DamageEvent buffer on the single stream entity, not onto the
            // target directly. Source is the entity the hit is credited to.
            Entity stream = manager.CreateEntityQuery(typeof(CombatEventStreamTag)).GetSingletonEntity();
            manager.GetBuffer<DamageEvent>(stream).Add(new DamageEvent { Target = target, Source = source, Value = value });
        }

        /// <summary>An RPC as the server receives it from the connection.</summary>
        private static void Receive<T>(EntityManager manager, Entity connection, T rpc) where T : unmanaged, IComponentData
        {
            // ReceiveRpcCommandRequest marks the entity as an RPC that has arrived from the given
            // connection.
            Entity entity = manager.CreateEntity();
            manager.AddComponentData(entity, rpc);
            manager.AddComponentData(entity, new ReceiveRpcCommandRequest { SourceConnection = connection });
        }

        /// <summary>Keeps the RPCs the server sends as entities (the send group is stopped) so a test can read them.</summary>
        private static void HoldRpcs() =>
            ClientServerBootstrap.ServerWorld.GetExistingSystemManaged<RpcCommandRequestSystemGroup>().Enabled = false;

        /// <summary>
        /// Sent matches only entities that carry both the RPC and SendRpcCommandRequest, which
        /// remain only while HoldRpcs is in effect.
        /// </summary>
        private static T[] Sent<T>(EntityManager manager) where T : unmanaged, IComponentData =>
            manager.CreateEntityQuery(typeof(T), typeof(SendRpcCommandRequest)).ToComponentDataArray<T>(Allocator.Temp).ToArray();

        /// <summary>
        /// Takes the first asteroid with Health in query order. Later lookups by index rely on the
        /// same order.
        /// </summary>
        private static Entity Asteroid(EntityManager manager) => All(manager, typeof(AsteroidTag), typeof(Health))[0];

        private static float2 At(EntityManager manager, Entity entity) => manager.GetComponentData<LocalTransform>(entity).Position.xy;

        /// <summary>
        /// Placing a body also clears its PhysicsVelocity, so it does not drift away from the spot
        /// it was put on.
        /// </summary>
        private static void Place(EntityManager manager, Entity entity, float2 position)
        {
            manager.SetComponentData(entity, LocalTransform.FromPosition(new float3(position, 0f)));
            if (manager.HasComponent<PhysicsVelocity>(entity))
                manager.SetComponentData(entity, new PhysicsVelocity());
        }

        /// <summary>
        /// Counts only projectiles still alive whose source weapon's owner is this ship.
        /// </summary>
        private static int ShotsOf(EntityManager manager, Entity ship) =>
            All(manager, typeof(ProjectileTag), typeof(ProjectileSourceWeapon))
                .Count(p => manager.GetComponentData<ProjectileSourceWeapon>(p).Owner == ship);

        /// <summary>The player's fire-control toggle: sessions start with automatic fire.</summary>
        private static void Manual(EntityManager manager, Player player) =>
            manager.SetComponentData(player.Session, new PlayerFireControlMode { Value = FireControlMode.Manual });

        /// <summary>
        /// This is a read-modify-write of the ship's input. Fire stays set until the input is
        /// overwritten, as the reset with default(NetworkPlayerInput) does later.
        /// </summary>
        private static void Fire(EntityManager manager, Entity ship, float2 aim)
        {
            var input = manager.GetComponentData<NetworkPlayerInput>(ship);
            input.Fire = true;
            input.AimWorldPosition = aim;
            manager.SetComponentData(ship, input);
        }

        [Fact]
        public void ManualKineticWeaponFiresAtItsIntervalAndAHitLowersAnAsteroidsHealth()
        {
            // With a 0.25 s interval and the trigger held for 0.95 s, shots are expected at about
            // 0, 0.25, 0.5 and 0.75 s, which is four. They are aimed upward at y = 1000.
            InArena(arena => ArenaBuilder.AddWeapon(arena.Ship, ArenaBuilder.Set(ArenaBuilder.NewKinetic(), "fireInterval", 0.25f)), (host, manager) =>
            {
                var player = Join(manager, 1, new float2(0f, 200f));
                Manual(manager, player);
                Fire(manager, player.Ship, new float2(0f, 1000f));
                Run(host, 0.95f);
                Assert.Equal(4, ShotsOf(manager, player.Ship));

                Entity asteroid = Asteroid(manager);
                float before = manager.GetComponentData<Health>(asteroid).Current;
                // The ship sits 3 units below the asteroid's centre and aims at that centre.
                Place(manager, player.Ship, At(manager, asteroid) - new float2(0f, 3f));
                Fire(manager, player.Ship, At(manager, asteroid));
                Run(host, 0.5f);
                Assert.True(manager.GetComponentData<Health>(asteroid).Current < before);

                // A shot on its last tick, automatic or manual, still hits along the segment it moves.
                manager.SetComponentData(player.Ship, default(NetworkPlayerInput));
                Run(host, 0.5f);
                // A kinetic projectile is baked as a prefab so shots can be placed by hand with
                // chosen values.
                Entity prefab = BakingRunner.Bake(ClientServerBootstrap.ServerWorld, ArenaBuilder.NewKinetic().ProjectilePrefab, asPrefab: true);
                // Manual is 0, then 1, and selects the asteroid at index manual + 1, so the arena
                // needs at least three asteroids.
                foreach (byte manual in new byte[] { 0, 1 })
                {
                    NetworkTick tick = Singleton<NetworkTime>(manager).ServerTick;
                    // ShotTick is set one tick before the current server tick.
                    tick.Subtract(1);
                    Entity target = All(manager, typeof(AsteroidTag), typeof(Health))[manual + 1];
                    float radius = manager.GetComponentData<CollisionRadius>(target).Value;
                    Place(manager, player.Ship, At(manager, target) + new float2(radius + 6f, 0f)); // wakes the asteroid
                    Run(host, 0.2f);
                    // The shot starts 1 unit outside the target's radius, directly below its
                    // centre.
                    float2 start = At(manager, target) - new float2(0f, radius + 1f);
                    Entity shot = manager.Instantiate(prefab);
                    Place(manager, shot, start);
                    manager.SetComponentData(shot, new ProjectilePreviousPosition { Value = new float3(start, 0f) });
                    manager.SetComponentData(shot, new ManualProjectileState { Enabled = manual, ShotTick = tick });
                    manager.SetComponentData(shot, new TeamId { Value = 1 });
                    manager.SetComponentData(shot, new Damage { Value = 10f });
                    manager.SetComponentData(shot, new ProjectileVelocity { Value = new float2(0f, 120f) });
                    // At 120 units/s, the 0.01 s of life left carries the shot about 1.2 units,
                    // past the 1-unit gap to the surface. The hit can only come from the segment
                    // it sweeps on this last tick.
                    manager.SetComponentData(shot, new ProjectileLifetime { Remaining = 0.01f });
                    before = manager.GetComponentData<Health>(target).Current;
                    Run(host, 0.05f);
                    // A kill counts as a hit too, since the target may have been destroyed.
                    Assert.True(!manager.Exists(target) || manager.GetComponentData<Health>(target).Current < before);
                }
            });
        }

        [Fact]
        public void ShipThrownAtAnEnemyShipDoesImpactDamage()
        {
            InArena(null, (host, manager) =>
            {
                // The target is 4 units to the right of the thrown ship, and they are on different
                // teams.
                Entity target = Join(manager, 1, new float2(4f, 0f)).Ship, thrown = Join(manager, 2, new float2(0f, 0f)).Ship;
                manager.SetComponentData(thrown, new PhysicsVelocity { Linear = new float3(24f, 0f, 0f) });
                float before = manager.GetComponentData<Health>(target).Current;
                Run(host, 0.3f);
                Assert.True(before - manager.GetComponentData<Health>(target).Current > 10f); // far above the pressure of a resting contact
            });
        }

        [Fact]
        public void MissileFliesToItsTargetAndItsBlastDamagesBodiesInRadius()
        {
            InArena(null, (host, manager) =>
            {
                Entity prefab = BakingRunner.Bake(ClientServerBootstrap.ServerWorld, ArenaBuilder.NewMissile(), asPrefab: true);
                Entity target = Asteroid(manager);
                float2 at = At(manager, target);
                // Near is 1.5 units from the asteroid and far is 5 units away. Both are team 2
                // ships from the same prefab, so both start with the same health.
                Entity near = Join(manager, 2, at + new float2(1.5f, 0f)).Ship, far = Join(manager, 2, at + new float2(5f, 0f)).Ship;
                var shooter = Join(manager, 1, at - new float2(0f, 30f));
                Entity missile = manager.Instantiate(prefab);
                Place(manager, missile, at - new float2(0f, 6f));
                manager.SetComponentData(missile, new ProjectilePreviousPosition { Value = new float3(at - new float2(0f, 6f), 0f) });
                manager.SetComponentData(missile, new TeamId { Value = 1 });
                manager.SetComponentData(missile, new Damage { Value = 40f });
                // The 5 s lifetime is longer than the 4 s run, so if the missile is gone
                // afterwards, the lifetime did not run out.
                manager.SetComponentData(missile, new ProjectileLifetime { Remaining = 5f });
                manager.SetComponentData(missile, new ProjectileSourceWeapon { Owner = shooter.Ship });
                manager.SetComponentData(missile, new ProjectileVelocity { Value = new float2(0f, manager.GetComponentData<MissileFlightConfig>(missile).InitialSpeed) });
                // HasLocked = 1 means the missile starts locked on the asteroid.
                manager.SetComponentData(missile, new MissileFlightState { Target = target, HasLocked = 1 });
                float targetHealth = manager.GetComponentData<Health>(target).Current, nearHealth = manager.GetComponentData<Health>(near).Current;
                Run(host, 4f);
                Assert.False(manager.Exists(missile));
                Assert.True(!manager.Exists(target) || manager.GetComponentData<Health>(target).Current < targetHealth);
                Assert.True(!manager.Exists(near) || manager.GetComponentData<Health>(near).Current < nearHealth);
                // Far's health is compared with near's starting health, which is also far's
                // starting health.
                Assert.Equal(nearHealth, manager.GetComponentData<Health>(far).Current); // outside the 3-unit blast
            });
        }

        [Fact]
        public void LaserDamagesWhatItTouches()
        {
            InArena(arena => ArenaBuilder.AddWeapon(arena.Ship, ArenaBuilder.NewLaser()), (host, manager) =>
            {
                Entity asteroid = Asteroid(manager);
                float before = manager.GetComponentData<Health>(asteroid).Current;
                // The ship starts 3 units below the asteroid and fires at its centre in manual
                // mode.
                var player = Join(manager, 1, At(manager, asteroid) - new float2(0f, 3f));
                Manual(manager, player);
                Fire(manager, player.Ship, At(manager, asteroid));
                Run(host, 0.5f);
                Assert.True(manager.GetComponentData<Health>(asteroid).Current < before);
                // Single requires exactly one laser weapon owned by this ship. Its ContactTarget
                // must be the asteroid.
                Entity laser = All(manager, typeof(ContinuousLaserState), typeof(WeaponOwner))
                    .Single(w => manager.GetComponentData<WeaponOwner>(w).Value == player.Ship);
                Assert.Equal(asteroid, manager.GetComponentData<ContinuousLaserState>(laser).ContactTarget);
            });
        }

        [Fact]
        public void ShipAtZeroHealthBurnsForTheTerminalDelayThenLeavesDebrisAndADestructionNotice()
        {
            InArena(null, (host, manager) =>
            {
                // RPCs are held first so the destruction notices are still there to read at the
                // end.
                HoldRpcs();
                var victim = Join(manager, 1, new float2(0f, 200f));
                var killer = Join(manager, 2, new float2(0f, 190f));
                float delay = Singleton<GameplayBalanceConfig>(manager).ShipTerminalDelaySeconds;
                Damage(manager, victim.Ship, killer.Ship, 1000f);
                // At half the terminal delay, the ship still exists with ShipTerminalState enabled
                // and no debris yet.
                Run(host, delay * 0.5f);
                Assert.True(manager.Exists(victim.Ship));
                Assert.True(manager.IsComponentEnabled<ShipTerminalState>(victim.Ship));
                Assert.Empty(All(manager, typeof(DebrisLifetime)));

                // This run covers the full delay plus 0.2 s on top of the half already run.
                Run(host, delay + 0.2f);
                Assert.False(manager.Exists(victim.Ship));
                Assert.NotEmpty(All(manager, typeof(DebrisLifetime)));
                var notices = Sent<ShipDestructionNotificationV2Rpc>(manager);
                Assert.Equal(2, notices.Length); // one to each player in game
                Assert.All(notices, n => Assert.Equal(manager.GetComponentData<PlayerSessionId>(killer.Session).Value, n.KillerSessionId));
                Assert.Contains(Sent<DestructionVfxRpc>(manager), v => v.TargetKind == DestructionTargetKind.Player);
            });
        }

        [Fact]
        public void DestroyedAsteroidDropsPickupsThatANearbyShipCollectsForResources()
        {
            InArena(null, (host, manager) =>
            {
                Entity asteroid = Asteroid(manager);
                var player = Join(manager, 1, At(manager, asteroid) - new float2(0f, 2f));
                // The damage is credited to the player's ship, which sits 2 units below the
                // asteroid. The test then allows 3 s for the pickups to be collected.
                Damage(manager, asteroid, player.Ship, 100000f);
                Run(host, 0.1f);
                Assert.False(manager.Exists(asteroid));
                Assert.NotEmpty(All(manager, typeof(ResourcePickupTag)));
                Run(host, 3f);
                Assert.True(manager.GetComponentData<ActorResources>(player.Session).Value > 0);
            });
        }

        [Fact]
        public void DeathLosesResourcesByTheCurveAndTheEnemyKillerGetsItsShare()
        {
            InArena(null, (host, manager) =>
            {
                // The killer starts with 0 resources, so afterwards it holds exactly its transfer.
                // The two players are on different teams.
                var victim = Join(manager, 1, new float2(0f, 200f), 1000);
                var killer = Join(manager, 2, new float2(0f, 190f), 0);
                var balance = Singleton<GameplayBalanceConfig>(manager);
                // The expected loss is computed with the same math and balance values that the
                // server is expected to use, then checked to be above zero.
                int loss = PlayerDeathResourceMath.CalculateLoss(1000, balance.MaximumDeathResourceLossPercent,
                    balance.DeathResourceFullRiskThreshold, balance.DeathResourceLossExponent, balance.MinimumDeathResourceLoss);
                Assert.True(loss > 0);
                Damage(manager, victim.Ship, killer.Ship, 1000f);
                Run(host, balance.ShipTerminalDelaySeconds + 0.3f);
                Assert.Equal(1000 - loss, manager.GetComponentData<ActorResources>(victim.Session).Value);
                Assert.Equal(PlayerDeathResourceMath.CalculateTransfer(loss, balance.KillerTransferPercent),
                    manager.GetComponentData<ActorResources>(killer.Session).Value);
            });
        }

        [Fact]
        public void PurchasedUpgradeRaisesItsRankAndTheShipsStat()
        {
            InArena(null, (host, manager) =>
            {
                // The player starts with 100 resources, and after one short run it is expected to
                // have one unspent point.
                var player = Join(manager, 1, new float2(0f, 200f), 100);
                Run(host, 0.05f);
                Assert.Equal(1, manager.GetComponentData<PlayerLevelState>(player.Session).UnspentPoints);
                float maximum = manager.GetComponentData<Health>(player.Ship).Maximum;
                Receive(manager, player.Connection, new UpgradeRpc { UpgradeId = "upgrade.hull" });
                Run(host, 0.05f);
                // The hull upgrade is expected at rank 1, with the point spent and maximum health
                // raised.
                Assert.Equal(1, manager.GetBuffer<PlayerUpgradeRank>(player.Session).AsNativeArray().ToArray().Single(r => r.Id == "upgrade.hull").Rank);
                Assert.Equal(0, manager.GetComponentData<PlayerLevelState>(player.Session).UnspentPoints);
                Assert.True(manager.GetComponentData<Health>(player.Ship).Maximum > maximum);
            });
        }

        [Fact]
        public void ShipSelectionDownTheTreeSwapsTheShipAndAStaleOneIsRefused()
        {
            InArena(arena =>
            {
                // The setup adds "ship.heavy", makes it an upgrade option of the default ship,
                // lists both ships in the catalog and sets the ship upgrade level to 2.
                var heavy = ArenaBuilder.NewShip(arena, "ship.heavy");
                ArenaBuilder.Set(arena.Ship, "upgradeOptions", new[] { heavy });
                ArenaBuilder.Set(arena.Catalog, "ships", new[] { arena.Ship, heavy });
                ArenaBuilder.Set(arena.Catalog.LevelProgression, "shipUpgradeLevels", new[] { 2 });
            }, (host, manager) =>
            {
                HoldRpcs();
                // The large balance of 100000 is meant to give the player enough level for the
                // upgrade.
                var player = Join(manager, 1, new float2(0f, 200f), 100000);
                // The request claims "ship.heavy" is the current ship, which it is not, so it is
                // refused as stale and the original ship remains.
                Receive(manager, player.Connection, new ShipSelectionRpc { ExpectedCurrentDefinitionId = "ship.heavy", RequestedDefinitionId = "ship.heavy" });
                Run(host, 0.05f);
                Assert.Equal(ShipSelectionResultCode.StaleRequest, Assert.Single(Sent<ShipSelectionResultRpc>(manager)).Code);
                Assert.True(manager.Exists(player.Ship));

                // This time the expected current id matches the default ship, "ship.scout". The
                // session's ship reference is replaced by a new entity with the heavy definition.
                Receive(manager, player.Connection, new ShipSelectionRpc { ExpectedCurrentDefinitionId = "ship.scout", RequestedDefinitionId = "ship.heavy" });
                Run(host, 0.05f);
                Assert.Contains(Sent<ShipSelectionResultRpc>(manager), r => r.Code == ShipSelectionResultCode.Accepted);
                Entity ship = manager.GetComponentData<PlayerSessionShip>(player.Session).Value;
                Assert.NotEqual(player.Ship, ship);
                Assert.Equal("ship.heavy", manager.GetComponentData<GameplayDefinitionId>(ship).Value.ToString());
            });
        }

        [Fact]
        public void DeadPlayerRespawnsAtItsBaseThroughAWarpEntry()
        {
            InArena(null, (host, manager) =>
            {
                var player = Join(manager, 1, new float2(0f, 200f));
                var killer = Join(manager, 2, new float2(0f, 190f));
                Damage(manager, player.Ship, killer.Ship, 1000f);
                var balance = Singleton<GameplayBalanceConfig>(manager);
                Run(host, balance.ShipTerminalDelaySeconds + 0.3f);
                Assert.False(manager.Exists(player.Ship));
                // The death sequence is read from the session, and the respawn RPC must quote it
                // back.
                uint sequence = manager.GetComponentData<PlayerDeathEventState>(player.Session).Sequence;
                Assert.True(sequence > 0);

                // This waits 3 s plus the respawn delay plus a 0.2 s margin before asking to
                // respawn.
                Run(host, 3f + balance.RespawnDelaySeconds + 0.2f);
                Receive(manager, player.Connection, new PlayerRespawnRpc { DeathSequence = sequence });
                Run(host, 0.1f);
                Entity ship = manager.GetComponentData<PlayerSessionShip>(player.Session).Value;
                Assert.True(manager.Exists(ship) && ship != player.Ship);
                var warp = manager.GetComponentData<WarpEntryState>(ship);
                // The expected point is the team 1 entry in the BaseSpawnPoint buffer on the
                // GameFieldConfig entity.
                var home = manager.GetBuffer<BaseSpawnPoint>(manager.CreateEntityQuery(typeof(GameFieldConfig)).GetSingletonEntity())
                    .AsNativeArray().ToArray().Single(p => p.Team.Value == 1).Position;
                // The warp must end within the scatter radius of the base point, with a 0.01
                // tolerance. While it warps, the new ship has GameplaySuppressed enabled.
                Assert.True(math.distance(warp.EndPosition, home) <= Singleton<GameFieldConfig>(manager).BaseSpawnScatterRadius + 0.01f);
                Assert.True(manager.IsComponentEnabled<GameplaySuppressed>(ship));
            });
        }

        [Fact]
        public void BotsPickGoalsMoveAndFire()
        {
            InArena(arena => ArenaBuilder.AddWeapon(arena.Ship, ArenaBuilder.NewKinetic()), (host, manager) =>
            {
                // Bot ships and their start positions are matched by index in these two arrays.
                var bots = All(manager, typeof(AiAgent)).Select(a => manager.GetComponentData<AiAgent>(a).Ship).ToArray();
                var starts = bots.Select(b => At(manager, b)).ToArray();
                Run(host, 8f);
                Assert.All(All(manager, typeof(AiAgent), typeof(AiShipBrainState)), a =>
                {
                    var brain = manager.GetComponentData<AiShipBrainState>(a);
                    // Each brain needs a target or a wander point, and the goal is shown in the
                    // failure message.
                    Assert.True(brain.Target != Entity.Null || brain.HasWanderTarget != 0, $"{brain.Goal}");
                });
                // At least one bot ship must still exist and have moved more than 1 unit from its
                // start.
                Assert.Contains(bots, b => manager.Exists(b) && math.distance(At(manager, b), starts[Array.IndexOf(bots, b)]) > 1f);
                // Counted by the bots' weapons: the shots still in flight may all have expired or hit by now.
                Assert.Contains(All(manager, typeof(WeaponOwner), typeof(WeaponShotSequence)), w =>
                    bots.Contains(manager.GetComponentData<WeaponOwner>(w).Value) && manager.GetComponentData<WeaponShotSequence>(w).Value > 0);
            });
        }

        [Fact]
        public void DefenseDronesEngageAnIntruder()
        {
            InArena(null, (host, manager) =>
            {
                Entity home = All(manager, typeof(BaseTag)).Single(b => manager.GetComponentData<TeamId>(b).Value == 1);
                var intruder = Join(manager, 2, At(manager, home) + new float2(3f, 0f));
                Run(host, 2f);
                // Some defence drone must be targeting the intruder, which stands 3 units from
                // team 1's base, and must have left Patrol.
                Assert.Contains(All(manager, typeof(DefenseDroneTag), typeof(AiActorRuntimeState)), d =>
                    manager.GetComponentData<AiActorRuntimeState>(d).Target == intruder.Ship
                    && manager.GetComponentData<AiActorRuntimeState>(d).State != AiActorStateKind.Patrol);
            });
        }

        [Fact]
        public void CarrierLaunchesItsDronesAndDocksAndRelaunchesThemOnCommand()
        {
            // The carrier is given two drones.
            InArena(arena => ArenaBuilder.AddCarrier(arena, arena.Ship, 2), (host, manager) =>
            {
                var player = Join(manager, 1, new float2(0f, 20f));
                Entity[] Drones() => All(manager, typeof(CarrierDroneTag), typeof(CarrierDroneLink))
                    .Where(d => manager.GetComponentData<CarrierDroneLink>(d).Carrier == player.Ship).ToArray();
                // The dock toggle is set for exactly one frame and then cleared, so each call
                // gives one press.
                void ToggleDock()
                {
                    var input = manager.GetComponentData<NetworkPlayerInput>(player.Ship);
                    input.ToggleDroneDock.Set();
                    manager.SetComponentData(player.Ship, input);
                    host.Frame();
                    input.ToggleDroneDock = default;
                    manager.SetComponentData(player.Ship, input);
                }

                Run(host, 2f);
                Assert.Equal(2, Drones().Length);
                Assert.All(Drones(), d => Assert.Equal(player.Session, manager.GetComponentData<ActorOwner>(d).Value));

                ToggleDock();
                // After that one frame, the carrier's mode is already Returning. The next 10 s are
                // given for the drones to dock.
                Assert.Equal(CarrierCommand.DroneMode.Returning, manager.GetComponentData<CarrierCommand>(player.Ship).Mode);
                Run(host, 10f);
                Assert.Empty(Drones());
                Assert.Equal(CarrierCommand.DroneMode.Docked, manager.GetComponentData<CarrierCommand>(player.Ship).Mode);

                // A second press from Docked launches both drones again.
                ToggleDock();
                Run(host, 2f);
                Assert.Equal(2, Drones().Length);
            });
        }

        [Fact]
        public void TeamScoresSumTheirMembersResources()
        {
            InArena(null, (host, manager) =>
            {
                // The joined players alone give team 1 320 and team 2 100. The expected sum
                // includes every session that has these components, not only the joined ones.
                Join(manager, 1, new float2(0f, 200f), 300);
                Join(manager, 1, new float2(5f, 200f), 20);
                Join(manager, 2, new float2(0f, -200f), 100);
                Run(host, 0.05f);
                foreach (Entity baseEntity in All(manager, typeof(BaseTag), typeof(TeamScore)))
                {
                    long expected = All(manager, typeof(PlayerSessionId), typeof(ActorResources), typeof(TeamId))
                        .Where(s => manager.GetComponentData<TeamId>(s).Value == manager.GetComponentData<TeamId>(baseEntity).Value)
                        .Sum(s => (long)manager.GetComponentData<ActorResources>(s).Value);
                    Assert.Equal(expected, manager.GetComponentData<TeamScore>(baseEntity).Value);
                    // Every base with a TeamScore must reach at least 100.
                    Assert.True(expected >= 100);
                }
            });
        }
    }
}

/*
 * Checks the game's authoring definitions and their bakers against a test arena from ArenaBuilder.
 * Each test either bakes into a fresh World and inspects the resulting entities, or changes one
 * definition field and compares the exact TryValidate error text. CaptureErrors swaps
 * Console.Error out while a bake or frame loop runs, so logged errors become a string the tests
 * can assert on; an empty string means nothing was logged. Every World is disposed in a finally
 * block. The last test starts a server host in a temporary folder, and it shuts the host down and
 * deletes the folder even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.StandIn;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using World = Unity.Entities.World;

namespace EVTATOR.Tests
{
    /// <summary>The designer's definitions and bakers, and the server's world setup that the baked arena starts.</summary>
    public class AuthoringTests
    {
        [Fact]
        public void ValidCatalogBakesOneSpawnerWithEverySingletonAndBuffer()
        {
            // A private World per test, so entity counts below see only what this bake produced.
            var world = new World("Bake");
            try
            {
                // An empty capture proves that the default arena's catalog passed validation and
                // that no baker logged an error.
                string errors = CaptureErrors(() => ArenaBuilder.BakeInto(world));
                Assert.Equal("", errors);
                var manager = world.EntityManager;
                var query = manager.CreateEntityQuery(typeof(NetworkPlayerSpawnerConfig));
                // Exactly one spawner entity must exist; GetSingletonEntity on the next line would
                // throw otherwise.
                Assert.Equal(1, query.CalculateEntityCount());
                var spawner = query.GetSingletonEntity();
                // Every listed singleton and buffer must sit on the spawner entity itself. Passing
                // type.Name as the message makes a failure name the missing type.
                foreach (var type in new[] { typeof(PlayerSessionIdAllocator), typeof(AiShipAgentConfig), typeof(GameplayBalanceConfig),
                             typeof(ShipMovementGlobalConfig), typeof(InteractionRulesConfig), typeof(LevelProgressionConfig),
                             typeof(ShipPrefabVariant), typeof(ShipUpgradeEdge), typeof(ShipUpgradeLevel), typeof(PlayerUpgradeConfig),
                             typeof(BotNicknameEntry) })
                    Assert.True(manager.HasComponent(spawner, type), type.Name);
                // The three baked nickname entries are the same three names the server test
                // expects bots to carry.
                Assert.Equal(3, manager.GetBuffer<BotNicknameEntry>(spawner).Length);
                // A fresh bake leaves the session id allocator at NextValue 1.
                Assert.Equal(1u, manager.GetComponentData<PlayerSessionIdAllocator>(spawner).NextValue);

                // The prefabs it references are baked as owned ghost prefabs.
                var config = manager.GetComponentData<NetworkPlayerSpawnerConfig>(spawner);
                // Both the ship prefab and the session prefab must come out as owned ghost prefabs
                // that can be instantiated.
                foreach (var prefab in new[] { config.PlayerPrefab, config.PlayerSessionPrefab })
                {
                    Assert.True(manager.HasComponent<Prefab>(prefab));
                    Assert.True(manager.HasComponent<GhostType>(prefab));
                    Assert.True(manager.HasComponent<GhostOwner>(prefab));
                    // Entities requires the root entity as the first LinkedEntityGroup element, so
                    // instantiating the prefab copies the whole group with it.
                    Assert.Equal(prefab, manager.GetBuffer<LinkedEntityGroup>(prefab)[0].Value);
                }
                Assert.True(manager.HasComponent<ShipTag>(config.PlayerPrefab));
                Assert.True(manager.HasComponent<PlayerSessionState>(config.PlayerSessionPrefab));
            }
            finally
            {
                world.Dispose();
            }
        }

        [Fact]
        public void CatalogRejectsAnUpgradeCycleOrAMissingDefaultShipAndTheSpawnerBakesNothing()
        {
            var arena = ArenaBuilder.Build();
            var heavy = ArenaBuilder.NewShip(arena, "ship.heavy");
            // Scout upgrades to heavy and heavy upgrades back to scout: a two-ship cycle, reported
            // at ship.scout.
            ArenaBuilder.Set(arena.Ship, "upgradeOptions", new[] { heavy });
            ArenaBuilder.Set(heavy, "upgradeOptions", new[] { arena.Ship });
            // Both ships are listed in the catalog, so validation walks the heavy ship too.
            ArenaBuilder.Set(arena.Catalog, "ships", new[] { arena.Ship, heavy });
            Assert.False(arena.Catalog.TryValidate(out var error));
            Assert.Equal("Ship tree contains a cycle at ship.scout.", error);

            var world = new World("Bake");
            try
            {
                // With the invalid catalog, both the player spawner and the asteroid spawner
                // bakers log an error naming the catalog. The next two asserts show that neither
                // baked its config entity.
                string errors = CaptureErrors(() => arena.BakeInto(world));
                Assert.Contains("NetworkPlayerSpawnerAuthoring requires a valid GameBalanceCatalog: Ship tree contains a cycle", errors);
                Assert.Contains("AsteroidSpawnerAuthoring requires a valid GameBalanceCatalog", errors);
                Assert.Equal(0, world.EntityManager.CreateEntityQuery(typeof(NetworkPlayerSpawnerConfig)).CalculateEntityCount());
                Assert.Equal(0, world.EntityManager.CreateEntityQuery(typeof(GameFieldConfig)).CalculateEntityCount());
            }
            finally
            {
                world.Dispose();
            }

            // The cycle is still in place here, yet the error now names the missing default
            // prefab. The default-ship check is therefore reported before the cycle check.
            ArenaBuilder.Set(arena.Ship, "prefab", null);
            Assert.False(arena.Catalog.TryValidate(out error));
            Assert.Equal("Catalog requires a default ship with a prefab.", error);
        }

        [Fact]
        public void ShipPrefabWithoutAGhostIsRejectedAndNotBakedAsAShip()
        {
            var arena = ArenaBuilder.Build();
            var prefab = arena.Ship.Prefab;
            // DestroyImmediate removes the ghost component at once, so the validation right after
            // sees the prefab without it.
            Object.DestroyImmediate(prefab.GetComponent<GhostAuthoringComponent>());
            Assert.False(arena.Ship.TryValidate(out var error));
            Assert.Equal("ship.scout requires a ship or defense drone ghost prefab.", error);

            var world = new World("Bake");
            try
            {
                Entity entity = Entity.Null;
                // Bakes the prefab alone, as a prefab. The entity is assigned inside the lambda so
                // the assertions can read it afterwards.
                string errors = CaptureErrors(() => entity = BakingRunner.Bake(world, prefab, asPrefab: true));
                Assert.Contains("ShipAuthoring requires a valid ShipDefinition: ship.scout requires a ship or defense drone ghost prefab.", errors);
                // The baker still produced an entity, but the rejected definition left it without
                // ShipTag.
                Assert.False(world.EntityManager.HasComponent<ShipTag>(entity));
            }
            finally
            {
                world.Dispose();
            }
        }

        [Fact]
        public void AiBehaviorRejectsATransitionAfterAnUnconditionalOne()
        {
            var behavior = ArenaBuilder.Definition<AiBehaviorDefinition>("ai.turret");
            // A transition to state 0 with no conditions, which makes it unconditional.
            var always = ArenaBuilder.Set(new AiBehaviorDefinition.Transition(), "destinationStateIndex", 0);
            var condition = ArenaBuilder.Set(new AiBehaviorDefinition.Condition(), "kind", AiConditionKind.StateTimeAtLeast);
            // The same transition to state 0, with one StateTimeAtLeast condition added.
            var conditional = ArenaBuilder.Set(always, "conditions", new[] { condition });
            var state = ArenaBuilder.Set(new AiBehaviorDefinition.State(), "name", "Idle");
            // Conditional first and unconditional last is accepted; the error is passed as the
            // message so an unexpected rejection shows its reason.
            ArenaBuilder.Set(behavior, "states", new[] { ArenaBuilder.Set(state, "transitions", new[] { conditional, always }) });
            Assert.True(behavior.TryValidate(out var error), error);

            // Reversed, the conditional transition comes after the unconditional one. This is
            // rejected, and the message names the state by its index, 0.
            ArenaBuilder.Set(behavior, "states", new[] { ArenaBuilder.Set(state, "transitions", new[] { always, conditional }) });
            Assert.False(behavior.TryValidate(out error));
            Assert.Equal("ai.turret state 0 has a transition after an unconditional transition.", error);
        }

        [Fact]
        public void LaserNeedsTwoToSixtyFourSegmentsAndFalloffWithinRange()
        {
            var laser = ArenaBuilder.Definition<ContinuousLaserEffectDefinition>("laser.mining");
            ArenaBuilder.Set(laser, "hitVfxPrefab", UnityEngine.StandIn.Prefabs.Create("LaserHit"));
            // One segment is below the allowed 2 to 64.
            ArenaBuilder.Set(laser, "visualSegments", 1);
            Assert.False(laser.TryValidate(out var error));
            Assert.Equal("laser.mining has invalid laser value: visualSegments=1 must be between 2 and 64.", error);

            // Sixteen is within range, so the next failure can only come from the falloff value.
            ArenaBuilder.Set(laser, "visualSegments", 16);
            // The falloff start is one unit past the laser's own MaximumRange. StartsWith is used
            // because the message goes on after the field name.
            ArenaBuilder.Set(laser, "falloffStartDistance", laser.MaximumRange + 1f);
            Assert.False(laser.TryValidate(out error));
            Assert.StartsWith("laser.mining has invalid laser configuration: falloffStartDistance=", error);
        }

        [Fact]
        public void ServerWorldWithTheBakedArenaSpawnsBasesDronesAsteroidsAndBots()
        {
            // A temporary root folder for the server host, deleted in the finally block.
            var root = Directory.CreateTempSubdirectory("evtator-arena").FullName;
            var host = UnityPlayer.Host.Start(new UnityPlayer.HostOptions { Server = true, Root = root });
            try
            {
                var world = ClientServerBootstrap.ServerWorld;
                string errors = CaptureErrors(() =>
                {
                    // The arena is baked after the host starts. The five frames let the server's
                    // spawn systems create bases, drones, asteroids and bots.
                    ArenaBuilder.BakeInto(world);
                    for (int frame = 0; frame < 5; frame++)
                        host.Frame();
                });
                Assert.Equal("", errors);

                var manager = world.EntityManager;
                var field = manager.CreateEntityQuery(typeof(GameFieldConfig)).GetSingletonEntity();
                var points = manager.GetBuffer<BaseSpawnPoint>(field).AsNativeArray().ToArray();
                // The baked field defines two base spawn points.
                Assert.Equal(2, points.Length);

                // A base at each spawn point, with its team and five defense drones anchored to it.
                var bases = manager.CreateEntityQuery(typeof(BaseTag)).ToEntityArray(Allocator.Temp).ToArray();
                // The sorted team lists must match, giving one base per spawn point team and no
                // extras.
                Assert.Equal(points.Select(p => p.Team.Value).OrderBy(t => t), bases.Select(b => manager.GetComponentData<TeamId>(b).Value).OrderBy(t => t));
                foreach (var baseEntity in bases)
                {
                    var team = manager.GetComponentData<TeamId>(baseEntity).Value;
                    var point = points.Single(p => p.Team.Value == team);
                    // Only x and y are compared, because the spawn point holds a 2D position.
                    Assert.Equal(point.Position, manager.GetComponentData<LocalTransform>(baseEntity).Position.xy);
                    // Drones are matched to this base through their AiActorAnchor, so each base
                    // must own exactly five drones of its own team.
                    var drones = manager.CreateEntityQuery(typeof(DefenseDroneTag)).ToEntityArray(Allocator.Temp).ToArray()
                        .Where(d => manager.GetComponentData<AiActorAnchor>(d).Value == baseEntity).ToArray();
                    Assert.Equal(5, drones.Length);
                    Assert.All(drones, d => Assert.Equal(team, manager.GetComponentData<TeamId>(d).Value));
                }

                // Each asteroid layer is filled towards the count its density gives.
                var asteroids = manager.CreateEntityQuery(typeof(AsteroidTag), typeof(AsteroidSpawnLayer))
                    .ToComponentDataArray<AsteroidSpawnLayer>(Allocator.Temp).ToArray();
                foreach (var layer in manager.GetBuffer<AsteroidSpawnLayerConfig>(field).AsNativeArray())
                {
                    // Each layer's CurrentCount must equal the number of asteroids tagged with
                    // that layer's id.
                    Assert.Equal(layer.CurrentCount, asteroids.Count(a => a.Value == layer.LayerId));
                    // Spawning may stop short of the target by up to 10%, using integer division:
                    // a TargetCount of 40 allows 36 to 40.
                    Assert.InRange(layer.CurrentCount, layer.TargetCount * 9 / 10, layer.TargetCount);
                }
                var central = manager.GetBuffer<AsteroidSpawnLayerConfig>(field)[1];
                // The second layer's target must equal CalculateTargetCount applied to
                // GetCircleArea(14f) and 6f.
                Assert.Equal(GameFieldLayout.CalculateTargetCount(GameFieldLayout.GetCircleArea(14f), 6f), central.TargetCount);

                // One bot a team (the AI behaviour's ShipsPerTeam), each flying a ship with a named bot session.
                var agents = manager.CreateEntityQuery(typeof(AiAgent)).ToEntityArray(Allocator.Temp).ToArray();
                // Two agents, one for each of the two teams.
                Assert.Equal(2, agents.Length);
                foreach (var agent in agents)
                {
                    var ship = manager.GetComponentData<AiAgent>(agent).Ship;
                    Assert.True(manager.HasComponent<ShipTag>(ship));
                    // The bot ship's owner id is -1, which is not the id of any player connection,
                    // since NetCode connection ids start at 1.
                    Assert.Equal(-1, manager.GetComponentData<GhostOwner>(ship).NetworkId);
                    var session = manager.GetComponentData<BotSessionLink>(agent).Session;
                    Assert.True(manager.HasComponent<BotSessionTag>(session));
                    Assert.Equal(ship, manager.GetComponentData<PlayerSessionShip>(session).Value);
                    // The bot session's name is one of the three baked nicknames.
                    Assert.Contains(manager.GetComponentData<PlayerName>(session).Value.ToString(), new[] { "Vega", "Orion", "Lyra" });
                    // The agent and its session must be on the same team.
                    Assert.Equal(manager.GetComponentData<TeamId>(agent).Value, manager.GetComponentData<TeamId>(session).Value);
                }
            }
            finally
            {
                // The host is shut down before its folder is deleted.
                host.Shutdown();
                Directory.Delete(root, true);
            }
        }

        /// <summary>What the game logs as errors (Debug.LogError writes to the error stream) while the action runs.</summary>
        private static string CaptureErrors(Action action)
        {
            // Collects everything written to the error stream while the action runs.
            var errors = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(errors);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a throwing action still hands the real error stream back
                // to later tests.
                Console.SetError(stderr);
            }
            return errors.ToString();
        }
    }
}

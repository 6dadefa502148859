using System;
using System.IO;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Xunit;

namespace EVTATOR.Tests
{
    public class AuthoringTests
    {
        [Fact]
        public void ValidCatalogBakesOneSpawnerWithEverySingletonAndBuffer()
        {
            var world = new World("Bake");
            var errors = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(errors);
            try
            {
                var arena = ArenaBuilder.BakeInto(world);
                var manager = world.EntityManager;
                var query = manager.CreateEntityQuery(typeof(NetworkPlayerSpawnerConfig));
                Assert.Equal(1, query.CalculateEntityCount());
                var spawner = query.GetSingletonEntity();
                foreach (var type in new[] { typeof(PlayerSessionIdAllocator), typeof(AiShipAgentConfig), typeof(GameplayBalanceConfig),
                             typeof(ShipMovementGlobalConfig), typeof(InteractionRulesConfig), typeof(LevelProgressionConfig),
                             typeof(ShipPrefabVariant), typeof(ShipUpgradeEdge), typeof(ShipUpgradeLevel), typeof(PlayerUpgradeConfig),
                             typeof(BotNicknameEntry) })
                    Assert.True(manager.HasComponent(spawner, type), type.Name);
                Assert.Equal(3, manager.GetBuffer<BotNicknameEntry>(spawner).Length);
                Assert.Equal("", errors.ToString());
            }
            finally
            {
                Console.SetError(stderr);
                world.Dispose();
            }
        }
    }
}

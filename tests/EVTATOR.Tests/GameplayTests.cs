using System;
using System.IO;
using System.Linq;
using EVTATOR;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine.StandIn;
using UnityPlayer;
using Xunit;

namespace EVTATOR.Tests
{
    /// <summary>Server gameplay systems, run by the dedicated server's own world on entities built by hand.</summary>
    public class GameplayTests
    {
        /// <summary>
        /// Starts the dedicated server's worlds as Host.Start does, minus its RuntimeInitializeOnLoad scan, which
        /// stops on a test-runner assembly it cannot read; frames run the worlds as Host.Frame does.
        /// </summary>
        private static void RunServer(Action<EntityManager> build, int frames, Action<EntityManager> check)
        {
            string root = Path.Combine(Path.GetTempPath(), "evtator-gameplay-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            HostApplication.SetRoot(root);
            ClientServerBootstrap.RequestedPlayType = ClientServerBootstrap.PlayType.Server;
            DefaultWorldInitialization.Initialize("Default World");
            try
            {
                EntityManager manager = ClientServerBootstrap.ServerWorld.EntityManager;
                build(manager);
                for (int i = 0; i < frames; i++)
                {
                    PlayerLoop.BeginFrame(Host.FrameSeconds);
                    foreach (World world in World.All.ToList())
                        if (world.IsCreated)
                            world.Update();
                    PlayerLoop.EndFrame();
                }
                check(manager);
            }
            finally
            {
                foreach (World world in World.All.ToList())
                    if (world.IsCreated)
                        world.Dispose();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void BotsMoveByShipMovementInputWhilePlayerShipsAreLeftToTheirCommand()
        {
            Entity bot = Entity.Null, player = Entity.Null;
            RunServer(manager =>
            {
                manager.CreateSingleton(new ShipMovementGlobalConfig { StrafeEfficiency = 1f, ReverseEfficiency = 1f, ExhaustInitialPower = 0.5f });
                var config = new ShipMovementConfig { Acceleration = 6f, MaxSpeed = 10f, VelocityResponsiveness = 2f, Braking = 3f };
                bot = manager.CreateEntity(typeof(AiShipTag), typeof(NetworkPlayerInput), typeof(ShipThrustState), typeof(PhysicsVelocity));
                player = manager.CreateEntity(typeof(ShipTag), typeof(NetworkPlayerInput), typeof(PhysicsVelocity));
                foreach (Entity ship in new[] { bot, player })
                {
                    manager.AddComponentData(ship, LocalTransform.FromPosition(float3.zero));
                    manager.AddComponentData(ship, config);
                    manager.AddComponentData(ship, new ShipMovementInput { Value = new float2(1f, 0f) });
                }
            }, 30, manager =>
            {
                float2 botVelocity = manager.GetComponentData<PhysicsVelocity>(bot).Linear.xy;
                Assert.True(botVelocity.x > 1f, $"bot velocity {botVelocity}");
                Assert.Equal(0f, botVelocity.y, 4);
                Assert.True(manager.GetComponentData<ShipThrustState>(bot).Linear.x > 0f);
                Assert.Equal(float2.zero, manager.GetComponentData<PhysicsVelocity>(player).Linear.xy);
            });
        }

        [Fact]
        public void NearbyPickupIsAttractedAndCollectedIntoTheOwnersResources()
        {
            Entity actor = Entity.Null, near = Entity.Null, far = Entity.Null;
            RunServer(manager =>
            {
                manager.CreateSingleton(new GameplayBalanceConfig { ResourcePickupAttractionSpeed = 20f, ResourcePickupLifetimeSeconds = 60f });
                actor = manager.CreateEntity(typeof(ActorResources));
                Entity ship = manager.CreateEntity(typeof(ShipTag));
                manager.AddComponentData(ship, LocalTransform.FromPosition(float3.zero));
                manager.AddComponentData(ship, new Health { Current = 10f, Maximum = 10f });
                manager.AddComponentData(ship, new ActorOwner { Value = actor });
                manager.AddComponentData(ship, ShipResourcePickupRange.FromDefinition(1f, 9f, 0.5f));
                near = CreatePickup(manager, new float3(6f, 0f, 0f), 7);
                far = CreatePickup(manager, new float3(40f, 0f, 0f), 5);
            }, 40, manager =>
            {
                Assert.Equal(7, manager.GetComponentData<ActorResources>(actor).Value);
                Assert.False(manager.Exists(near));
                Assert.True(manager.Exists(far));
                Assert.Equal(new float3(40f, 0f, 0f), manager.GetComponentData<LocalTransform>(far).Position);
            });
        }

        private static Entity CreatePickup(EntityManager manager, float3 position, int value)
        {
            Entity pickup = manager.CreateEntity(typeof(ResourcePickupTag));
            manager.AddComponentData(pickup, LocalTransform.FromPosition(position));
            manager.AddComponentData(pickup, new ResourcePickup { Value = value });
            manager.AddComponentData(pickup, new ResourcePickupTarget { InitialClaimPending = 1 });
            manager.AddComponentData(pickup, new ResourcePickupLifetime { RemainingSeconds = 60f });
            return pickup;
        }
    }
}

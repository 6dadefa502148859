/*
 * Spawns the game's bases and their defense drones once per game-field config, in server
 * simulation and default worlds, at the very start of the simulation group. The config singleton
 * supplies prefabs, the spawn-point buffer, the drone count per base and a random state. Each
 * spawn point becomes one team-tagged base with a danger-zone radius, surrounded by drones that
 * are anchored to it. Entities are created through the end-of-simulation command buffer, and the
 * config's flag stops any further runs.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    public partial struct BaseSpawnerSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<GameFieldConfig>();
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var configEntity = SystemAPI.GetSingletonEntity<GameFieldConfig>();
            var gameFieldConfig = SystemAPI.GetComponent<GameFieldConfig>(configEntity);
            // Returning here leaves BasesSpawned at zero, so the check repeats on every update
            // until both prefabs exist and the drone prefab carries AiActorConfig.
            if (gameFieldConfig.BasesSpawned != 0 ||
                gameFieldConfig.BasePrefab == Entity.Null ||
                gameFieldConfig.DefenseDronePrefab == Entity.Null ||
                !state.EntityManager.Exists(gameFieldConfig.BasePrefab) ||
                !state.EntityManager.Exists(gameFieldConfig.DefenseDronePrefab) ||
                !state.EntityManager.HasComponent<AiActorConfig>(gameFieldConfig.DefenseDronePrefab))
            {
                return;
            }

            var spawnPoints = SystemAPI.GetBuffer<BaseSpawnPoint>(configEntity);
            var droneConfig = state.EntityManager.GetComponentData<AiActorConfig>(gameFieldConfig.DefenseDronePrefab);
            // One radius is shared by every base, taken from the drone prefab's patrol and
            // acquisition radii.
            var dangerRadius = BaseDefenseBoundaryMath.CalculateDangerRadius(droneConfig.PatrolRadius, droneConfig.AcquisitionRadius);

            var ecb = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>().CreateCommandBuffer(state.WorldUnmanaged);
            for (var baseIndex = 0; baseIndex < spawnPoints.Length; baseIndex++)
            {
                var baseEntity = ecb.Instantiate(gameFieldConfig.BasePrefab);
                ecb.SetComponent(baseEntity, spawnPoints[baseIndex].Team);
                ecb.SetComponent(baseEntity, new BaseDefenseZone { Radius = dangerRadius });
                ecb.SetComponent(baseEntity, LocalTransform.FromPositionRotation(new float3(spawnPoints[baseIndex].Position, 0f), quaternion.identity));

                for (var droneIndex = 0; droneIndex < gameFieldConfig.DefenseDroneCountPerBase; droneIndex++)
                {
                    var seed = math.hash(new uint3(gameFieldConfig.BaseRandomState, (uint)(baseIndex + 1), (uint)(droneIndex + 1)));
                    // Falls back to a non-zero index-based seed; for example, base 1 and drone 2
                    // with 3 drones per base gives 1*3+2+1 = 6.
                    if (seed == 0u)
                        seed = (uint)(baseIndex * gameFieldConfig.DefenseDroneCountPerBase + droneIndex + 1);
                    var character = AiActorCharacterMath.Create(seed, droneConfig.GetCharacterRanges());
                    // Places the drone on a circle around the base at its character's orbit phase.
                    // For example, phase 0 and patrol radius 5 gives an offset of (5, 0), and a
                    // negative radius is clamped so the drone sits on the base.
                    var offset = new float2(
                        math.cos(character.OrbitPhaseRadians),
                        math.sin(character.OrbitPhaseRadians)) * math.max(0f, droneConfig.PatrolRadius);

                    var drone = ecb.Instantiate(gameFieldConfig.DefenseDronePrefab);
                    ecb.SetComponent(drone, spawnPoints[baseIndex].Team);
                    ecb.SetComponent(drone, new AiActorAnchor { Value = baseEntity });
                    ecb.SetComponent(drone, character);
                    ecb.SetComponent(drone, LocalTransform.FromPositionRotation(
                        new float3(spawnPoints[baseIndex].Position + offset, 0f),
                        quaternion.identity));
                }
            }

            // The flag is written at once, even though the entities only appear when the buffer
            // plays back.
            gameFieldConfig.BasesSpawned = 1;
            SystemAPI.SetComponent(configEntity, gameFieldConfig);
        }
    }
}

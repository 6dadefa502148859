/*
 * Starts the load run on a thin client when the server's start RPC arrives. Each update it takes
 * every received ArenaLoadStartRpc and copies the start tick and tick rate from the first valid
 * one into the ArenaLoadClientActive singleton. It logs a JSON start event and destroys all the
 * RPC entities, so none is handled twice.
 */
namespace EVTATOR
{
    using Unity.Collections;
    using Unity.Entities;
    using Unity.NetCode;
    using Unity.Transforms;
    using UnityEngine;

    [WorldSystemFilter(WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial struct ArenaLoadClientStartSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<ArenaLoadClientActive>();
        }

        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            EntityQuery query = SystemAPI.QueryBuilder()
                .WithAll<ArenaLoadStartRpc, ReceiveRpcCommandRequest>()
                .Build();
            using NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp);
            if (entities.Length == 0)
            {
                return;
            }

            Entity request = SystemAPI.GetSingletonEntity<ArenaLoadClientActive>();
            ArenaLoadClientActive active = entityManager.GetComponentData<ArenaLoadClientActive>(request);
            for (int index = 0; index < entities.Length; index++)
            {
                Entity entity = entities[index];
                ArenaLoadStartRpc rpc = entityManager.GetComponentData<ArenaLoadStartRpc>(entity);
                // Once RunStarted is set, later RPCs are consumed without effect, as are any with
                // a zero start tick or a non-positive rate; ArenaLoadClientInputSystem waits on
                // RunStarted.
                if (!active.RunStarted && rpc.ServerStartTickSerialized != 0u && rpc.SimulationTickRate > 0)
                {
                    active.RunStarted = true;
                    active.ServerStartTickSerialized = rpc.ServerStartTickSerialized;
                    active.SimulationTickRate = rpc.SimulationTickRate;
                    Debug.Log(
                        "{\"event\":\"arena_load_client_started\"," +
                        $"\"client_index\":{active.ClientIndex}," +
                        $"\"server_tick\":{rpc.ServerStartTickSerialized}," +
                        $"\"tick_rate\":{rpc.SimulationTickRate}}}");
                }
                entityManager.DestroyEntity(entity);
            }
            // Written back once after the loop, because active is a local copy of the component.
            entityManager.SetComponentData(request, active);
        }
    }
}

/*
 * On client worlds, keeps one roster entity, created at startup, that holds a state component and
 * a buffer of group-mate session ids. Each update, every incoming roster RPC entity overwrites the
 * buffer and the owner id, increments Version, and is queued for destruction. Destruction is
 * deferred to a command buffer that plays back once the loop ends.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace EVTATOR
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.Default)]
    public partial struct GroupMateRosterClientSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            Entity entity = state.EntityManager.CreateEntity(typeof(GroupMateRosterState));
            // The entity created here is the one GetSingletonEntity finds in OnUpdate, which
            // requires exactly one such entity.
            state.EntityManager.AddBuffer<GroupMateSessionId>(entity);
        }

        public void OnUpdate(ref SystemState state)
        {
            EntityManager manager = state.EntityManager;
            Entity rosterEntity = SystemAPI.GetSingletonEntity<GroupMateRosterState>();
            using EntityCommandBuffer commands = new EntityCommandBuffer(Allocator.Temp);
            foreach ((
                RefRO<GroupMateRosterRpc> rosterRpc,
                Entity rpcEntity) in SystemAPI.Query<RefRO<GroupMateRosterRpc>>().WithEntityAccess())
            {
                GroupMateRosterRpc roster = rosterRpc.ValueRO;
                DynamicBuffer<GroupMateSessionId> buffer = manager.GetBuffer<GroupMateSessionId>(rosterEntity);
                // Clearing first replaces the roster wholesale, so if several RPCs arrive in one
                // frame the last one processed wins, though Version still rises once per RPC.
                buffer.Clear();
                for (int i = 0; i < roster.MateSessionIds.Length; i++)
                {
                    buffer.Add(new GroupMateSessionId { Value = roster.MateSessionIds[i] });
                }

                GroupMateRosterState data = manager.GetComponentData<GroupMateRosterState>(rosterEntity);
                data.OwnerSessionId = roster.OwnerSessionId;
                data.Version++;
                manager.SetComponentData(rosterEntity, data);
                // The destroy is recorded rather than done directly because structural changes
                // inside a SystemAPI query loop would invalidate the iteration.
                commands.DestroyEntity(rpcEntity);
            }

            commands.Playback(manager);
        }
    }
}

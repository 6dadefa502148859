/*
 * Runs on every client simulation update and points each connection's CommandTarget at the ship
 * entity whose GhostOwner id matches that connection's NetworkId.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Collections;
using Unity.NetCode;
using Unity.Burst;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial struct ClientConnectionInitializationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // Nothing is cached, so the match is redone every frame.
            foreach (var (networkId, entityId) in SystemAPI.Query<RefRO<GhostOwner>>().WithAll<ShipTag>().WithEntityAccess())
            {
                foreach (var (localNetworkIdRO, commandTarget) in SystemAPI.Query<RefRO<NetworkId>, RefRW<CommandTarget>>())
                {
                    // If several ships carry the local id, the last one iterated wins. If none
                    // match, the target stays unchanged.
                    if (networkId.ValueRO.NetworkId == localNetworkIdRO.ValueRO.Value)
                    {
                        commandTarget.ValueRW.targetEntity = entityId;
                    }
                }
            }
        }
    }
}

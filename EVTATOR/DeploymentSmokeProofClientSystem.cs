/*
 * Works on a copy of the proof singleton each frame. Incoming result RPC entities are read,
 * destroyed and copied into it, then at most one request is sent, and the copy is written back at
 * the end. BeginSent and CompletionSent keep each request to a single send. The begin and
 * completion branches exclude each other within one update, so the completion request can only
 * follow a begin request sent in an earlier frame.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// The client side of the deployment smoke proof: asks the server to begin once the load
    /// client owns its ship, asks for completion once the load phase has run, and logs each result
    /// the server answers with the evidence it observed.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(ArenaLoadClientStartSystem))]
    public partial class DeploymentSmokeProofClientSystem : SystemBase
    {
        private EntityQuery localShips;

        protected override void OnCreate()
        {
            // The system skips its update until both singletons exist, so the GetSingleton calls
            // below cannot fail for lack of either.
            RequireForUpdate<DeploymentSmokeProofClientState>();
            RequireForUpdate<ArenaLoadClientActive>();
            // Ships owned by this client; a non-empty result is what lets the begin request go
            // out.
            localShips = GetEntityQuery(ComponentType.ReadOnly<ShipTag>(), ComponentType.ReadOnly<GhostOwnerIsLocal>());
        }

        protected override void OnUpdate()
        {
            DeploymentSmokeProofClientState proof = SystemAPI.GetSingleton<DeploymentSmokeProofClientState>();
            ArenaLoadClientActive active = SystemAPI.GetSingleton<ArenaLoadClientActive>();
            EntityQuery results = SystemAPI.QueryBuilder().WithAll<DeploymentSmokeProofResultRpc, ReceiveRpcCommandRequest>().Build();
            using (NativeArray<Entity> entities = results.ToEntityArray(Allocator.Temp))
            {
                foreach (Entity entity in entities)
                {
                    // Each result entity is destroyed once read, so it is handled only once; with
                    // several results in one frame, the last one read decides the stored values.
                    DeploymentSmokeProofResultRpc result = EntityManager.GetComponentData<DeploymentSmokeProofResultRpc>(entity);
                    EntityManager.DestroyEntity(entity);
                    proof.ResultFinal = result.IsFinal;
                    proof.Succeeded = result.Succeeded;
                    proof.Evidence = result.Evidence;
                    // One JSON line per result, logged whether the result is final or not.
                    Debug.Log(
                        "{\"event\":\"deployment_smoke_result\"," +
                        $"\"client_index\":{result.ClientIndex}," +
                        $"\"final\":{(result.IsFinal != 0 ? "true" : "false")}," +
                        $"\"succeeded\":{(result.Succeeded != 0 ? "true" : "false")}," +
                        $"\"evidence\":\"{result.Evidence}\"}}");
                }
            }

            // Requests go only over an in-game connection, the only kind the server answers.
            if (SystemAPI.TryGetSingletonEntity<NetworkStreamInGame>(out Entity connection))
            {
                if (proof.BeginSent == 0 && !localShips.IsEmpty)
                {
                    proof.BeginSent = 1;
                    Send(connection, proof.ClientIndex, false);
                }
                else if (proof.BeginSent != 0 && proof.CompletionSent == 0 && active.RunStarted &&
                    SystemAPI.TryGetSingleton(out NetworkTime networkTime) &&
                    ArenaLoadClientTimeline.ElapsedSeconds(active.ServerStartTickSerialized, networkTime.ServerTick, active.SimulationTickRate)
                        >= active.WarmupSeconds + active.LoadSeconds)
                {
                    // Reached only when begin went out in an earlier frame, the run has started
                    // and elapsed server time covers warm-up plus load, e.g. 10 s + 60 s = 70 s.
                    proof.CompletionSent = 1;
                    Send(connection, proof.ClientIndex, true);
                }
            }
            // Without this write-back, the flags and result fields set on the local copy above
            // would be lost.
            SystemAPI.SetSingleton(proof);
        }

        private void Send(Entity connection, int clientIndex, bool completion)
        {
            Entity request = EntityManager.CreateEntity(typeof(DeploymentSmokeProofRequestRpc), typeof(SendRpcCommandRequest));
            // One RPC type carries both requests: CompletionRequested 0 means begin and 1 means
            // completion.
            EntityManager.SetComponentData(request, new DeploymentSmokeProofRequestRpc
            {
                ClientIndex = clientIndex,
                CompletionRequested = completion ? (byte)1 : (byte)0
            });
            EntityManager.SetComponentData(request, new SendRpcCommandRequest { TargetConnection = connection });
        }
    }
}

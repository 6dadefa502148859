/*
 * Sends DestructionVfxRpc requests through Netcode's RPC command path. OnCreate sets up the
 * RpcCommandRequest helper, and each OnUpdate schedules a chunk job over the helper's query that
 * passes every matching chunk to the helper's send data.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    [CreateAfter(typeof(RpcSystem))]
    [BurstCompile]
    public partial struct DestructionVfxRpcRequestSystem : ISystem
    {
        private RpcCommandRequest<DestructionVfxRpc, DestructionVfxRpc> request;

        public void OnCreate(ref SystemState state) => request.OnCreate(ref state);

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Job data is rebuilt from the helper on every update. The job is chained on
            // state.Dependency so it runs after earlier scheduled work.
            state.Dependency = new SendRpcJob { Data = request.InitJobData(ref state) }
                .Schedule(request.Query, state.Dependency);
        }

        [BurstCompile]
        internal struct SendRpcJob : IJobChunk
        {
            public RpcCommandRequest<DestructionVfxRpc, DestructionVfxRpc>.SendRpcData Data;

            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask,
                in Unity.Burst.Intrinsics.v128 chunkEnabledMask) => Data.Execute(chunk, unfilteredChunkIndex);
        }
    }
}

/*
 * Sends GroupMateRosterRpc requests through its own chunk job, scheduled in the RPC command
 * request group. Each update builds send data from an RpcCommandRequest helper and runs the job
 * over that helper's query, chained onto the existing dependency.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Sends roster replacements outside Unity Netcode's RPC send-command scheduler.
    /// The receive system still uses Unity's permanent RPC path.
    /// </summary>
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    [CreateAfter(typeof(RpcSystem))]
    [BurstCompile]
    public partial struct GroupMateRosterRpcRequestSystem : ISystem
    {
        private RpcCommandRequest<GroupMateRosterRpc, GroupMateRosterRpc> request;

        /// <summary>
        /// The helper must be initialized here before OnUpdate uses InitJobData or Query;
        /// CreateAfter guarantees RpcSystem has been created first.
        /// </summary>
        public void OnCreate(ref SystemState state)
        {
            request.OnCreate(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var job = new SendRpcJob
            {
                Data = request.InitJobData(ref state),
            };

            state.Dependency = job.Schedule(
                request.Query,
                state.Dependency);
        }

        [BurstCompile]
        internal partial struct SendRpcJob : IJobChunk
        {
            public RpcCommandRequest<GroupMateRosterRpc, GroupMateRosterRpc>.SendRpcData Data;

            public void Execute(
                in ArchetypeChunk chunk,
                int unfilteredChunkIndex,
                bool useEnabledMask,
                in Unity.Burst.Intrinsics.v128 chunkEnabledMask)
            {
                // The enabled mask is ignored, so the helper processes the whole chunk.
                Data.Execute(chunk, unfilteredChunkIndex);
            }
        }
    }
}

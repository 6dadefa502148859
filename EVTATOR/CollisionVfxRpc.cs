/*
 * Network RPC carrying a collision visual effect: the contact position and normal, the ghost ids
 * of the two bodies and a particle count. Serialize writes only X and Y of each vector, and
 * Deserialize reads the same order and sets Z to zero, so the two methods must change together. On
 * receipt, InvokeExecute has RpcExecutor create a request entity holding the component. The
 * request system sends pending request entities through a chunk job each update.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    [BurstCompile]
    public struct CollisionVfxRpc : IComponentData, IQueryTypeParameter, IRpcCommandSerializer<CollisionVfxRpc>
    {
        public float3 Position;
        public float3 Normal;
        public int FirstGhostId;
        public int SecondGhostId;
        public byte ParticleCount;

        /// <summary>
        /// Wire layout is four floats, two ints and one byte, 25 bytes in all; Z is not sent.
        /// </summary>
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in CollisionVfxRpc data)
        {
            writer.WriteFloat(data.Position.x);
            writer.WriteFloat(data.Position.y);
            writer.WriteFloat(data.Normal.x);
            writer.WriteFloat(data.Normal.y);
            writer.WriteInt(data.FirstGhostId);
            writer.WriteInt(data.SecondGhostId);
            writer.WriteByte(data.ParticleCount);
        }

        /// <summary>
        /// The read order must mirror Serialize exactly, or every later field is misread.
        /// </summary>
        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref CollisionVfxRpc data)
        {
            data.Position = new float3(reader.ReadFloat(), reader.ReadFloat(), 0f);
            data.Normal = new float3(reader.ReadFloat(), reader.ReadFloat(), 0f);
            data.FirstGhostId = reader.ReadInt();
            data.SecondGhostId = reader.ReadInt();
            data.ParticleCount = reader.ReadByte();
        }

        /// <summary>
        /// The function pointer is built once, statically, and handed out by CompileExecute.
        /// </summary>
        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer =
            new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);
        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }
        /// <summary>
        /// DisableDirectCall is set because the method is only reached through the function
        /// pointer; MonoPInvokeCallback lets it serve as a native callback under AOT.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            RpcExecutor.ExecuteCreateRequestComponent<CollisionVfxRpc, CollisionVfxRpc>(ref parameters);
        }
    }

    [BurstCompile]
    [CreateAfter(typeof(RpcSystem))]
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    public partial struct CollisionVfxRpcRequestSystem : ISystem
    {
        /// <summary>
        /// Owns the query and send logic and must be initialised in OnCreate before OnUpdate uses
        /// it.
        /// </summary>
        private RpcCommandRequest<CollisionVfxRpc, CollisionVfxRpc> request;

        public void OnCreate(ref SystemState state)
        {
            request.OnCreate(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var sendJob = new SendRpcJob
            {
                Data = request.InitJobData(ref state),
            };
            // Chaining onto state.Dependency makes the send wait for earlier jobs that touch the
            // same components.
            state.Dependency = sendJob.Schedule(request.Query, state.Dependency);
        }

        [BurstCompile]
        internal struct SendRpcJob : IJobChunk
        {
            public RpcCommandRequest<CollisionVfxRpc, CollisionVfxRpc>.SendRpcData Data;

            /// <summary>
            /// The enabled mask is not used; Data.Execute handles the whole chunk.
            /// </summary>
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                Data.Execute(chunk, unfilteredChunkIndex);
            }
        }
    }
}

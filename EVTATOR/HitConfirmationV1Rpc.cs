/*
 * Defines two server-to-client Netcode RPCs and the systems that send them. HitConfirmationV1Rpc
 * packs a target kind into one byte. WeaponHitVfxRpc carries a weapon definition id, a world
 * position, a team and the identity of the shot. In each struct, Serialize and Deserialize must
 * keep the same field order, and InvokeExecute turns a received message into a request-component
 * entity on the receiving side. The paired request systems run in RpcCommandRequestSystemGroup
 * after RpcSystem exists; each frame they schedule a chunk job that passes pending send requests
 * of their type to the RPC queue.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>Server-authored confirmation that a shot hit a target.
    /// It carries only the kind of target that was hit.</summary>
    [BurstCompile]
    public struct HitConfirmationV1Rpc : IComponentData, IRpcCommandSerializer<HitConfirmationV1Rpc>
    {
        public DestructionTargetKind TargetKind;

        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state,
            in HitConfirmationV1Rpc data)
        {
            // The kind travels as one byte, so its values must fit in 0–255. On the receiver a
            // byte with no matching name still casts, and simply becomes an unnamed enum value.
            writer.WriteByte((byte)data.TargetKind);
        }

        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state,
            ref HitConfirmationV1Rpc data)
        {
            data.TargetKind = (DestructionTargetKind)reader.ReadByte();
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            // ExecuteCreateRequestComponent creates an entity in the receiving world that holds
            // the deserialized struct, which is how the rest of the game sees the incoming RPC.
            RpcExecutor.ExecuteCreateRequestComponent<HitConfirmationV1Rpc, HitConfirmationV1Rpc>(
                ref parameters);
        }

        /// <summary>
        /// The function pointer is built once in a static field and handed out by CompileExecute,
        /// so every registration of this RPC shares one Burst-compiled entry point.
        /// </summary>
        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate>
            InvokeExecuteFunctionPointer =
            new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);

        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }
    }

    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    [CreateAfter(typeof(RpcSystem))]
    [BurstCompile]
    public partial struct HitConfirmationV1RpcRequestSystem : ISystem
    {
        private RpcCommandRequest<HitConfirmationV1Rpc, HitConfirmationV1Rpc> request;

        public void OnCreate(ref SystemState state)
        {
            // request.OnCreate builds the query for pending send requests of this RPC type. The
            // CreateAfter attribute ensures RpcSystem already exists when this runs.
            request.OnCreate(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var job = new SendRpcJob { Data = request.InitJobData(ref state) };
            // Chaining onto state.Dependency orders the send job after earlier jobs that write
            // these request entities.
            state.Dependency = job.Schedule(request.Query, state.Dependency);
        }

        [BurstCompile]
        internal struct SendRpcJob : IJobChunk
        {
            public RpcCommandRequest<HitConfirmationV1Rpc, HitConfirmationV1Rpc>.SendRpcData Data;

            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask,
                in v128 chunkEnabledMask)
            {
                // SendRpcData.Execute queues the RPC of each request entity in the chunk to its
                // destination connection.
                Data.Execute(chunk, unfilteredChunkIndex);
            }
        }
    }

    /// <summary>Position and shot identity of a weapon hit, sent to clients for
    /// impact presentation only.</summary>
    [BurstCompile]
    public struct WeaponHitVfxRpc : IComponentData, IRpcCommandSerializer<WeaponHitVfxRpc>
    {
        public FixedString64Bytes WeaponDefinitionId;
        public float3 Position;
        public byte TeamId;
        public int SourceGhostId;
        public int ShotNetworkId;
        public int ShotMountIndex;
        public uint ShotSequence;

        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state,
            in WeaponHitVfxRpc data)
        {
            // This write order is the wire format. Deserialize reads fields in exactly this
            // sequence, so any added or reordered field must be changed in both methods together.
            writer.WriteFixedString64(data.WeaponDefinitionId);
            writer.WriteFloat(data.Position.x);
            writer.WriteFloat(data.Position.y);
            writer.WriteFloat(data.Position.z);
            writer.WriteByte(data.TeamId);
            writer.WriteInt(data.SourceGhostId);
            writer.WriteInt(data.ShotNetworkId);
            writer.WriteInt(data.ShotMountIndex);
            writer.WriteUInt(data.ShotSequence);
        }

        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state,
            ref WeaponHitVfxRpc data)
        {
            data.WeaponDefinitionId = reader.ReadFixedString64();
            // C# evaluates constructor arguments left to right, so the three reads fill x, y and z
            // in the order they were written.
            data.Position = new float3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
            data.TeamId = reader.ReadByte();
            data.SourceGhostId = reader.ReadInt();
            data.ShotNetworkId = reader.ReadInt();
            data.ShotMountIndex = reader.ReadInt();
            data.ShotSequence = reader.ReadUInt();
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            RpcExecutor.ExecuteCreateRequestComponent<WeaponHitVfxRpc, WeaponHitVfxRpc>(ref parameters);
        }

        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate>
            InvokeExecuteFunctionPointer =
            new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);

        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }
    }

    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    [CreateAfter(typeof(RpcSystem))]
    [BurstCompile]
    public partial struct WeaponHitVfxRpcRequestSystem : ISystem
    {
        private RpcCommandRequest<WeaponHitVfxRpc, WeaponHitVfxRpc> request;

        public void OnCreate(ref SystemState state)
        {
            request.OnCreate(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var job = new SendRpcJob { Data = request.InitJobData(ref state) };
            // Same scheduling pattern as the hit-confirmation system, here over pending
            // WeaponHitVfxRpc send requests.
            state.Dependency = job.Schedule(request.Query, state.Dependency);
        }

        [BurstCompile]
        internal struct SendRpcJob : IJobChunk
        {
            public RpcCommandRequest<WeaponHitVfxRpc, WeaponHitVfxRpc>.SendRpcData Data;

            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask,
                in v128 chunkEnabledMask)
            {
                Data.Execute(chunk, unfilteredChunkIndex);
            }
        }
    }
}

/*
 * Defines a network RPC carrying a destruction effect: an identifier, a full 3D position, a
 * collision radius, a source network id, a target kind and a phase. Serialize and Deserialize move
 * these fields through the stream in one fixed order. On receipt, the cached function pointer lets
 * the RPC system turn each message into a request entity holding the struct as a component.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// A destruction effect message carrying a full 3D position.
    /// </summary>
    [BurstCompile]
    public struct DestructionVfxRpc : IComponentData, IQueryTypeParameter, IRpcCommandSerializer<DestructionVfxRpc>
    {
        public FixedString64Bytes DefinitionId;
        public float3 Position;
        public float CollisionRadius;
        public int SourceNetworkId;
        public DestructionTargetKind TargetKind;
        public DestructionVfxPhase Phase;

        /// <summary>
        /// The field order must match Deserialize. Enums are sent as bytes, so their values must
        /// fit in 0 to 255.
        /// </summary>
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in DestructionVfxRpc data)
        {
            writer.WriteFixedString64(data.DefinitionId);
            writer.WriteFloat(data.Position.x);
            writer.WriteFloat(data.Position.y);
            // Unlike the 2D collision message, z is sent too, so the height survives the trip.
            writer.WriteFloat(data.Position.z);
            writer.WriteFloat(data.CollisionRadius);
            writer.WriteInt(data.SourceNetworkId);
            writer.WriteByte((byte)data.TargetKind);
            writer.WriteByte((byte)data.Phase);
        }

        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref DestructionVfxRpc data)
        {
            // Reads run in the same order Serialize writes; if one side is reordered without the
            // other, every later field is read from the wrong bytes.
            data.DefinitionId = reader.ReadFixedString64();
            data.Position.x = reader.ReadFloat();
            data.Position.y = reader.ReadFloat();
            data.Position.z = reader.ReadFloat();
            data.CollisionRadius = reader.ReadFloat();
            data.SourceNetworkId = reader.ReadInt();
            data.TargetKind = (DestructionTargetKind)reader.ReadByte();
            data.Phase = (DestructionVfxPhase)reader.ReadByte();
        }

        /// <summary>
        /// Cached once so every CompileExecute call returns the same pointer.
        /// </summary>
        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer =
            new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);
        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            // Creates a request entity that holds the received message as a component.
            RpcExecutor.ExecuteCreateRequestComponent<DestructionVfxRpc, DestructionVfxRpc>(ref parameters);
        }
    }
}

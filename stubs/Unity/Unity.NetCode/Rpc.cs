// Part of the Unity stand-in: Unity.NetCode RPCs, their serializers, execution and send requests (see README, stubs/).
using System;
using Unity.Collections;
using Unity.Entities;

namespace Unity.NetCode
{
    /// <summary>A component sent once to a connection, as an entity that also has <see cref="SendRpcCommandRequest"/>.</summary>
    public interface IRpcCommand : IComponentData
    {
    }

    /// <summary>On an RPC entity to send: the connection it goes to (Entity.Null: every connection).</summary>
    public struct SendRpcCommandRequest : IComponentData
    {
        public Entity TargetConnection;
    }

    /// <summary>On a received RPC entity: the connection it came from.</summary>
    public struct ReceiveRpcCommandRequest : IComponentData
    {
        public Entity SourceConnection;
    }

    public struct RpcSerializerState
    {
    }

    public struct RpcDeserializerState
    {
    }

    /// <summary>Writes and reads one RPC type, and gives the function that turns a received one into an entity.</summary>
    public interface IRpcCommandSerializer<T> where T : struct, IComponentData
    {
        void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in T data);
        void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref T data);
        PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute();
    }

    /// <summary>A function pointer that works with and without Burst: here, the delegate itself.</summary>
    public struct PortableFunctionPointer<T> where T : Delegate
    {
        internal readonly T Delegate;

        public PortableFunctionPointer(T executeDelegate)
        {
            Delegate = executeDelegate;
        }
    }

    public static class RpcExecutor
    {
        /// <summary>What a received RPC is executed with: its bytes and the connection it came on.</summary>
        public struct Parameters
        {
            public DataStreamReader Reader;
            public Entity Connection;
            public RpcDeserializerState DeserializerState;
            internal EntityManager EntityManager;
        }

        public delegate void ExecuteDelegate(ref Parameters parameters);

        /// <summary>Reads the RPC and creates an entity with it and a <see cref="ReceiveRpcCommandRequest"/> naming the connection.</summary>
        public static Entity ExecuteCreateRequestComponent<TActionSerializer, TActionRequest>(ref Parameters parameters)
            where TActionRequest : struct, IComponentData
            where TActionSerializer : struct, IRpcCommandSerializer<TActionRequest>
        {
            var rpc = default(TActionRequest);
            default(TActionSerializer).Deserialize(ref parameters.Reader, in parameters.DeserializerState, ref rpc);
            var entity = parameters.EntityManager.CreateEntity();
            parameters.EntityManager.AddComponentData(entity, rpc);
            parameters.EntityManager.AddComponentData(entity, new ReceiveRpcCommandRequest { SourceConnection = parameters.Connection });
            return entity;
        }
    }

    /// <summary>
    /// The send side of one RPC type, kept by its request system: a query of the pending RPC entities and the
    /// job data that serializes each, hands the bytes to the link of its target connection and destroys it.
    /// </summary>
    public struct RpcCommandRequest<TActionSerializer, TActionRequest>
        where TActionRequest : struct, IComponentData
        where TActionSerializer : struct, IRpcCommandSerializer<TActionRequest>
    {
        EntityQuery m_Query;

        public EntityQuery Query => m_Query;

        public void OnCreate(ref SystemState state)
        {
            m_Query = state.GetEntityQuery(ComponentType.ReadOnly<SendRpcCommandRequest>(), ComponentType.ReadOnly<TActionRequest>());
            NetWorld.Get(state.World).SerializedRpcTypes.Add(typeof(TActionRequest));
            state.RequireForUpdate(m_Query);
        }

        public SendRpcData InitJobData(ref SystemState state)
        {
            return new SendRpcData { m_Net = NetWorld.Get(state.World) };
        }

        public struct SendRpcData
        {
            internal NetWorld m_Net;

            public void Execute(ArchetypeChunk chunk, int orderIndex)
            {
                var manager = chunk.EntityManager;
                foreach (var entity in chunk.Entities)
                {
                    if (!manager.Exists(entity))
                        continue;
                    var rpc = manager.GetComponentData<TActionRequest>(entity);
                    var request = manager.GetComponentData<SendRpcCommandRequest>(entity);
                    var writer = new DataStreamWriter(NetWorld.MaxRpcSize, Allocator.Temp);
                    default(TActionSerializer).Serialize(ref writer, default(RpcSerializerState), in rpc);
                    if (writer.HasFailedWrites)
                        throw new InvalidOperationException($"{typeof(TActionRequest).Name} does not fit in an RPC of {NetWorld.MaxRpcSize} bytes.");
                    var message = new RpcMessage
                    {
                        RpcType = typeof(TActionRequest),
                        Payload = writer.AsNativeArray().ToArray(),
                        Execute = default(TActionSerializer).CompileExecute().Delegate,
                    };
                    m_Net.SendRpc(request.TargetConnection, message);
                    manager.DestroyEntity(entity);
                }
            }
        }
    }

    /// <summary>One RPC on its way: serialized bytes and the receiver's execute function, or a copy of its components.</summary>
    internal sealed class RpcMessage
    {
        internal Type RpcType;
        internal byte[] Payload;
        internal RpcExecutor.ExecuteDelegate Execute;
        internal (Type type, object value)[] Components;
    }
}

// Part of the Unity stand-in: Unity.NetCode inputs and commands (see README, stubs/).
using System;
using Unity.Collections;
using Unity.Entities;

namespace Unity.NetCode
{
    /// <summary>An input component: the client's copy on its command target reaches the server's copy each tick.</summary>
    public interface IInputComponentData : IComponentData
    {
    }

    /// <summary>An input that happened (Count times) rather than a held state.</summary>
    public struct InputEvent
    {
        public uint Count;

        public bool IsSet => Count > 0;

        public void Set() => Count++;
    }

    /// <summary>A buffer element holding one tick's command.</summary>
    public interface ICommandData : IBufferElementData
    {
        NetworkTick Tick { get; set; }
    }

    /// <summary>The per-tick history of an input component.</summary>
    public struct InputBufferData<T> : ICommandData where T : unmanaged, IInputComponentData
    {
        public NetworkTick Tick { get; set; }
        public T InternalInput;
    }

    public interface ICommandDataSerializer<T> where T : unmanaged, ICommandData
    {
        void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in T data);
        void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref T data);
        void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in T data, in T baseline, StreamCompressionModel compressionModel);
        void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref T data, in T baseline, StreamCompressionModel compressionModel);
        uint CalculateChangeMask(in T snapshot, in T baseline);
    }

    public interface IInputEventHelper<T> where T : unmanaged, IInputComponentData
    {
        void DecrementEvents(ref T input, in T prevInput);
        void IncrementEvents(ref T input, in T lastInput);
    }

    /// <summary>Client singleton: input ticks that carry a new command (key and value: the tick).</summary>
    public struct UniqueInputTickMap : IComponentData
    {
        public NativeParallelHashMap<NetworkTick, NetworkTick>.ParallelWriter Value;
    }

    /// <summary>
    /// The client side of one command type: the local command target's latest command goes through the
    /// serializer to the server each tick.
    /// </summary>
    public struct CommandSendSystem<TCommandDataSerializer, TCommandData>
        where TCommandData : unmanaged, ICommandData
        where TCommandDataSerializer : unmanaged, ICommandDataSerializer<TCommandData>
    {
        EntityQuery m_Query;

        public EntityQuery Query => m_Query;

        public void OnCreate(ref SystemState state)
        {
            m_Query = state.GetEntityQuery(ComponentType.ReadOnly<TCommandData>());
        }

        /// <summary>True while the world has a connection in game with a command target.</summary>
        public bool ShouldRunCommandJob(ref SystemState state) => NetWorld.Get(state.World).HasInGameCommandTarget();

        public SendJobData InitJobData(ref SystemState state) => new SendJobData { m_Net = NetWorld.Get(state.World) };

        public struct SendJobData
        {
            internal NetWorld m_Net;

            public void Execute(ArchetypeChunk chunk, int orderIndex)
            {
                var manager = chunk.EntityManager;
                foreach (var entity in chunk.Entities)
                {
                    if (!m_Net.IsLocalCommandTarget(entity))
                        continue;
                    var buffer = manager.GetBuffer<TCommandData>(entity, true);
                    if (buffer.Length == 0)
                        continue;
                    var latest = buffer[0];
                    for (int i = 1; i < buffer.Length; i++)
                        if (buffer[i].Tick.IsValid && (!latest.Tick.IsValid || buffer[i].Tick.IsNewerThan(latest.Tick)))
                            latest = buffer[i];
                    var writer = new DataStreamWriter(NetWorld.MaxRpcSize, Allocator.Temp);
                    writer.WriteUInt(latest.Tick.SerializedData);
                    default(TCommandDataSerializer).Serialize(ref writer, default(RpcSerializerState), in latest);
                    m_Net.SendCommand(typeof(TCommandData), writer.AsNativeArray().ToArray());
                }
            }
        }
    }

    /// <summary>The server side of one command type: received commands join the connection's command target's buffer.</summary>
    public struct CommandReceiveSystem<TCommandDataSerializer, TCommandData>
        where TCommandData : unmanaged, ICommandData
        where TCommandDataSerializer : unmanaged, ICommandDataSerializer<TCommandData>
    {
        EntityQuery m_Query;

        public EntityQuery Query => m_Query;

        public void OnCreate(ref SystemState state)
        {
            m_Query = state.GetEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>(), ComponentType.ReadOnly<CommandTarget>());
        }

        public ReceiveJobData InitJobData(ref SystemState state) => new ReceiveJobData { m_Net = NetWorld.Get(state.World) };

        public struct ReceiveJobData
        {
            internal NetWorld m_Net;

            public void Execute(ArchetypeChunk chunk, int orderIndex)
            {
                var manager = chunk.EntityManager;
                foreach (var connection in chunk.Entities)
                {
                    var target = manager.GetComponentData<CommandTarget>(connection).targetEntity;
                    foreach (var payload in m_Net.TakeCommands(connection, typeof(TCommandData)))
                    {
                        if (target == Entity.Null || !manager.Exists(target) || !manager.HasBuffer<TCommandData>(target))
                            continue;
                        var reader = new DataStreamReader(new NativeArray<byte>(payload, Allocator.Temp));
                        var command = default(TCommandData);
                        command.Tick = new NetworkTick { SerializedData = reader.ReadUInt() };
                        default(TCommandDataSerializer).Deserialize(ref reader, default(RpcDeserializerState), ref command);
                        var buffer = manager.GetBuffer<TCommandData>(target);
                        buffer.Add(command);
                        while (buffer.Length > NetWorld.CommandBufferLength)
                            buffer.RemoveAt(0);
                    }
                }
            }
        }
    }

    /// <summary>Client singleton: the smoothing actions registered per component type.</summary>
    public struct GhostPredictionSmoothing : IComponentData
    {
        public delegate void SmoothingActionDelegate(IntPtr currentData, IntPtr previousData, IntPtr userData);

        internal NetWorld m_Net;

        /// <summary>Registers the action for T (once; false when T has one already).</summary>
        public bool RegisterSmoothingAction<T, TUserParam>(EntityManager entityManager, PortableFunctionPointer<SmoothingActionDelegate> action)
            where T : struct, IComponentData
            where TUserParam : struct, IComponentData
        {
            return m_Net.SmoothingActions.TryAdd(typeof(T), (typeof(TUserParam), action.Delegate));
        }
    }

    /// <summary>The default smoothing of a predicted translation.</summary>
    public static class DefaultTranslationSmoothingAction
    {
        static readonly PortableFunctionPointer<GhostPredictionSmoothing.SmoothingActionDelegate> s_Action =
            new PortableFunctionPointer<GhostPredictionSmoothing.SmoothingActionDelegate>(SmoothingAction);

        public static PortableFunctionPointer<GhostPredictionSmoothing.SmoothingActionDelegate> Action => s_Action;

        // Corrections come only from a rollback, which the in-process link never makes; the action has nothing to blend.
        static void SmoothingAction(IntPtr currentData, IntPtr previousData, IntPtr userData)
        {
        }
    }
}

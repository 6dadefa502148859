/*
 * Packs a player input (move and aim vectors, a fire flag and a toggle counter) into Unity NetCode
 * command streams, either in full or as deltas against a baseline input. The send and receive
 * systems hand each chunk to the NetCode CommandSendSystem and CommandReceiveSystem helpers, which
 * call back into the serializer struct. The event helper shifts the toggle counter up or down by a
 * neighbouring input's count. The compare system reuses the serializer's change mask to find ticks
 * whose input differs from the tick before and writes them into the shared UniqueInputTickMap
 * singleton.
 */
using System;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
namespace PridaLor
{
    /// <summary>
    /// Only ToggleFireControlMode.Count is adjusted. Decrement subtracts the previous input's count
    /// and Increment adds the last input's count. For example, a count of 5 with a previous count
    /// of 3 becomes 2, and adding 3 back gives 5. The subtraction uses unchecked uint arithmetic,
    /// so a larger previous count wraps around, and adding the same amount later still restores the
    /// original value.
    /// </summary>
    internal struct PridaLor_NetworkPlayerInputEventHelper : Unity.NetCode.IInputEventHelper<EVTATOR.NetworkPlayerInput>
    {
        public void DecrementEvents(ref EVTATOR.NetworkPlayerInput input, in EVTATOR.NetworkPlayerInput prevInput)
        {
            input.ToggleFireControlMode.Count -= prevInput.ToggleFireControlMode.Count;
        }

        public void IncrementEvents(ref EVTATOR.NetworkPlayerInput input, in EVTATOR.NetworkPlayerInput lastInput)
        {
            input.ToggleFireControlMode.Count += lastInput.ToggleFireControlMode.Count;
        }

        /// <summary>
        /// The explicit interface members forward to the public methods, so calls through the
        /// interface and direct calls run the same code.
        /// </summary>
        void Unity.NetCode.IInputEventHelper<EVTATOR.NetworkPlayerInput>.DecrementEvents(ref EVTATOR.NetworkPlayerInput inputData, in EVTATOR.NetworkPlayerInput prevInputData)
        {
            DecrementEvents(ref inputData, in prevInputData);
        }

        void Unity.NetCode.IInputEventHelper<EVTATOR.NetworkPlayerInput>.IncrementEvents(ref EVTATOR.NetworkPlayerInput inputData, in EVTATOR.NetworkPlayerInput lastInputData)
        {
            IncrementEvents(ref inputData, in lastInputData);
        }
    }
    /// <summary>
    /// The full and the delta form each write the six fields in one fixed order: Move.x, Move.y,
    /// AimWorldPosition.x, AimWorldPosition.y, Fire, then the toggle count. Each Deserialize must
    /// read them back in exactly that order, or every later field is decoded from the wrong bits.
    /// </summary>
    internal struct PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataSerializer : Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>
    {
        /// <summary>
        /// A full write takes 4 floats at 4 bytes each, 1 byte for Fire and 4 bytes for the count,
        /// so 21 bytes per input regardless of content.
        /// </summary>
        public void Serialize(ref Unity.Collections.DataStreamWriter writer, in Unity.NetCode.RpcSerializerState state, in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> data)
        {
            writer.WriteFloat(data.InternalInput.Move.x);
            writer.WriteFloat(data.InternalInput.Move.y);
            writer.WriteFloat(data.InternalInput.AimWorldPosition.x);
            writer.WriteFloat(data.InternalInput.AimWorldPosition.y);
            // Fire goes out as byte 1 or 0, and the reader below treats any nonzero byte as true.
            writer.WriteByte((byte)(data.InternalInput.Fire ? 1 : 0));
            writer.WriteUInt(data.InternalInput.ToggleFireControlMode.Count);
        }
        /// <summary>
        /// Overwrites the fields of data in place with values read in the order Serialize wrote
        /// them.
        /// </summary>
        public void Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.NetCode.RpcDeserializerState state, ref Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> data)
        {
            data.InternalInput.Move.x = reader.ReadFloat();
            data.InternalInput.Move.y = reader.ReadFloat();
            data.InternalInput.AimWorldPosition.x = reader.ReadFloat();
            data.InternalInput.AimWorldPosition.y = reader.ReadFloat();
            data.InternalInput.Fire = reader.ReadByte() != 0;
            data.InternalInput.ToggleFireControlMode.Count = reader.ReadUInt();
        }
        /// <summary>
        /// Each float and the count is encoded as a packed delta from the matching baseline field
        /// through the compression model, so values equal to the baseline take fewer bits than
        /// changed ones.
        /// </summary>
        public void Serialize(ref Unity.Collections.DataStreamWriter writer, in Unity.NetCode.RpcSerializerState state, in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> data,
            in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> baseline, Unity.Collections.StreamCompressionModel compressionModel)
        {
            writer.WritePackedFloatDelta(data.InternalInput.Move.x, baseline.InternalInput.Move.x, ref compressionModel);
            writer.WritePackedFloatDelta(data.InternalInput.Move.y, baseline.InternalInput.Move.y, ref compressionModel);
            writer.WritePackedFloatDelta(data.InternalInput.AimWorldPosition.x, baseline.InternalInput.AimWorldPosition.x, ref compressionModel);
            writer.WritePackedFloatDelta(data.InternalInput.AimWorldPosition.y, baseline.InternalInput.AimWorldPosition.y, ref compressionModel);
            // Fire is not delta-coded. It always costs exactly one raw bit, written at the same
            // position in the stream.
            writer.WriteRawBits((uint)(data.InternalInput.Fire ? 1 : 0), 1);
            writer.WritePackedUIntDelta(data.InternalInput.ToggleFireControlMode.Count, baseline.InternalInput.ToggleFireControlMode.Count, ref compressionModel);
        }
        /// <summary>
        /// Decoding only works if the reader uses the same baseline and compression model the
        /// writer used, because each value is rebuilt from its delta against the baseline field.
        /// </summary>
        public void Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.NetCode.RpcDeserializerState state, ref Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> data,
            in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> baseline, Unity.Collections.StreamCompressionModel compressionModel)
        {
            data.InternalInput.Move.x = reader.ReadPackedFloatDelta(baseline.InternalInput.Move.x, ref compressionModel);
            data.InternalInput.Move.y = reader.ReadPackedFloatDelta(baseline.InternalInput.Move.y, ref compressionModel);
            data.InternalInput.AimWorldPosition.x = reader.ReadPackedFloatDelta(baseline.InternalInput.AimWorldPosition.x, ref compressionModel);
            data.InternalInput.AimWorldPosition.y = reader.ReadPackedFloatDelta(baseline.InternalInput.AimWorldPosition.y, ref compressionModel);
            data.InternalInput.Fire = reader.ReadRawBits(1) != 0;
            data.InternalInput.ToggleFireControlMode.Count = reader.ReadPackedUIntDelta(baseline.InternalInput.ToggleFireControlMode.Count, ref compressionModel);
        }
        /// <summary>
        /// Every comparison is ORed into bit 0, so the result is only 0 or 1 and tells whether any
        /// field differs, not which one. Example: equal vectors with a different Fire give 1.
        /// Floats are compared with !=, so a NaN always counts as changed, while +0 and -0 count as
        /// equal.
        /// </summary>
        public uint CalculateChangeMask(in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> snapshot, in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> baseline)
        {
            uint changeMask = (snapshot.InternalInput.Move.x != baseline.InternalInput.Move.x) ? 1u : 0;
            changeMask |= (snapshot.InternalInput.Move.y != baseline.InternalInput.Move.y) ? 1u : 0;
            changeMask |= (snapshot.InternalInput.AimWorldPosition.x != baseline.InternalInput.AimWorldPosition.x) ? 1u : 0;
            changeMask |= (snapshot.InternalInput.AimWorldPosition.y != baseline.InternalInput.AimWorldPosition.y) ? 1u : 0;
            changeMask |= (snapshot.InternalInput.Fire != baseline.InternalInput.Fire) ? 1u : 0;
            changeMask |= (snapshot.InternalInput.ToggleFireControlMode.Count != baseline.InternalInput.ToggleFireControlMode.Count) ? 1u : 0;
            return changeMask;
        }
        /// <summary>
        /// Returns a fixed label naming the input type; it does not depend on any field values.
        /// </summary>
        public Unity.Collections.FixedString64Bytes ToFixedString()
        {
            return "EVTATOR.NetworkPlayerInput";
        }
        /// <summary>
        /// Each explicit interface member calls the public overload with the same arguments, so
        /// both routes encode identically.
        /// </summary>
        void Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>.Serialize(ref Unity.Collections.DataStreamWriter writer, in Unity.NetCode.RpcSerializerState state, in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> data)
        {
            Serialize(ref writer, in state, in data);
        }

        void Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>.Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.NetCode.RpcDeserializerState state, ref Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> data)
        {
            Deserialize(ref reader, in state, ref data);
        }

        void Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>.Serialize(ref Unity.Collections.DataStreamWriter writer, in Unity.NetCode.RpcSerializerState state, in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> data, in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> baseline, Unity.Collections.StreamCompressionModel compressionModel)
        {
            Serialize(ref writer, in state, in data, in baseline, compressionModel);
        }

        void Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>.Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.NetCode.RpcDeserializerState state, ref Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> data, in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> baseline, Unity.Collections.StreamCompressionModel compressionModel)
        {
            Deserialize(ref reader, in state, ref data, in baseline, compressionModel);
        }

        uint Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>.CalculateChangeMask(in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> snapshot, in Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput> baseline)
        {
            return CalculateChangeMask(in snapshot, in baseline);
        }
    }
    /// <summary>
    /// Runs in CommandSendSystemGroup and drives the NetCode send helper with this file's
    /// serializer and input buffer type.
    /// </summary>
    [UpdateInGroup(typeof(CommandSendSystemGroup))]
    [BurstCompile]
    internal struct PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataSendCommandSystem : ISystem
    {
        /// <summary>
        /// Holds the helper's state. Its OnCreate must run before InitJobData or Query are used in
        /// OnUpdate.
        /// </summary>
        private Unity.NetCode.CommandSendSystem<PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataSerializer, Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>> m_CommandSend;
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            m_CommandSend.OnCreate(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // The helper decides whether there is anything to send this update; when it says no,
            // nothing is scheduled.
            if (!m_CommandSend.ShouldRunCommandJob(ref state))
                return;
            var job = new SendJob { data = m_CommandSend.InitJobData(ref state) };
            // Writing the job handle back into state.Dependency makes later systems that touch the
            // same data wait for this job.
            state.Dependency = job.Schedule(m_CommandSend.Query, state.Dependency);
        }

        [BurstCompile]
        internal unsafe struct SendJob : IJobChunk
        {
            public Unity.NetCode.CommandSendSystem<PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataSerializer, Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>.SendJobData data;
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                data.Execute(chunk, unfilteredChunkIndex);
            }
            void IJobChunk.Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                Execute(in chunk, unfilteredChunkIndex, useEnabledMask, in chunkEnabledMask);
            }
        }
    }
    /// <summary>
    /// Runs in CommandReceiveSystemGroup and decodes incoming commands with the same serializer.
    /// Unlike the send side, it schedules its job on every update without a should-run check.
    /// </summary>
    [UpdateInGroup(typeof(CommandReceiveSystemGroup))]
    [BurstCompile]
    internal struct PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataReceiveCommandSystem : ISystem
    {
        private Unity.NetCode.CommandReceiveSystem<PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataSerializer, Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>> m_CommandRecv;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            m_CommandRecv.OnCreate(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // InitJobData is taken fresh on each update, and the job is chained onto
            // state.Dependency so it runs after earlier writers.
            var job = new ReceiveJob{data = m_CommandRecv.InitJobData(ref state)};
            state.Dependency = job.Schedule(m_CommandRecv.Query, state.Dependency);
        }

        [BurstCompile]
        internal unsafe struct ReceiveJob : IJobChunk
        {
            public Unity.NetCode.CommandReceiveSystem<PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataSerializer, Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>.ReceiveJobData data;
            /// <summary>
            /// Like SendJob, the enabled-mask arguments are ignored and the whole chunk goes to
            /// ReceiveJobData.
            /// </summary>
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                data.Execute(chunk, unfilteredChunkIndex);
            }
            void IJobChunk.Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                Execute(in chunk, unfilteredChunkIndex, useEnabledMask, in chunkEnabledMask);
            }
        }
    }
    [UpdateInGroup(typeof(CompareCommandSystemGroup))]
    [BurstCompile]
    internal partial struct PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataCompareCommandSystem : ISystem
    {
        /// <summary>
        /// Selects every entity carrying an input buffer of this type.
        /// </summary>
        EntityQuery m_Query;
        /// <summary>
        /// Reaches the UniqueInputTickMap singleton that the job writes into.
        /// </summary>
        EntityQuery m_TickMapQuery;
        private Unity.Entities.BufferTypeHandle<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>> m_PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataHandle;
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // One builder serves both queries: Reset clears the first query's requirement before
            // the tick map component is added for the second query.
            var entityQueryBuilder = new EntityQueryBuilder(Allocator.Temp).WithAllRW<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>();
            m_Query = state.GetEntityQuery(entityQueryBuilder);
            entityQueryBuilder.Reset();
            entityQueryBuilder.WithAllRW<Unity.NetCode.UniqueInputTickMap>();
            m_TickMapQuery = state.GetEntityQuery(entityQueryBuilder);
            // The handle is requested read-only (true) because the compare job only reads the
            // buffers.
            m_PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataHandle = state.GetBufferTypeHandle<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>>(true);
            // With both requirements set, OnUpdate is skipped when no entity has input buffers or
            // the tick map singleton is absent.
            state.RequireForUpdate(m_Query);
            state.RequireForUpdate<Unity.NetCode.UniqueInputTickMap>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // The type handle must be refreshed every update before it is given to a job, or it no
            // longer matches the current world state.
            m_PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataHandle.Update(ref state);
            var job = new CompareJob();
            var map = m_TickMapQuery.GetSingletonRW<Unity.NetCode.UniqueInputTickMap>().ValueRW.Value;
            job.inputTypeHandle = m_PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataHandle;
            job.map = map;
            // ScheduleParallel lets chunks run at the same time, so the map is written only
            // through its parallel writer with TryAdd.
            state.Dependency = job.ScheduleParallel(m_Query, state.Dependency);
        }

        [BurstCompile]
        internal unsafe partial struct CompareJob : IJobChunk
        {
            public NativeParallelHashMap<Unity.NetCode.NetworkTick, Unity.NetCode.NetworkTick>.ParallelWriter map;
            [ReadOnly] public Unity.Entities.BufferTypeHandle<Unity.NetCode.InputBufferData<EVTATOR.NetworkPlayerInput>> inputTypeHandle;
            /// <summary>
            /// Inside each entity's buffer, every entry is compared against whichever entry holds
            /// the tick just before it. For example, with entries at ticks 10 and 11 where tick 11
            /// changes Fire, tick 11 is added. An entry whose preceding tick is absent from the
            /// buffer is never recorded. The search over k makes the cost grow with the square of
            /// the buffer length.
            /// </summary>
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                // A tick whose input differs from the input of the tick before it is recorded once.
                var serializer = default(PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataSerializer);
                var buffers = chunk.GetBufferAccessor(ref inputTypeHandle);
                for (int i = 0; i < buffers.Length; ++i)
                {
                    var inputs = buffers[i];
                    for (int j = 0; j < inputs.Length; ++j)
                    {
                        var previousTick = inputs[j].Tick;
                        // Entries without a valid tick are skipped, so they are neither checked
                        // nor used as a preceding tick.
                        if (!previousTick.IsValid)
                            continue;
                        // previousTick is a local copy, so Subtract moves only the copy back one
                        // tick and leaves the buffer entry unchanged.
                        previousTick.Subtract(1);
                        for (int k = 0; k < inputs.Length; ++k)
                        {
                            // Entry j is passed as the snapshot and entry k as the baseline, so
                            // any difference in the six serialized fields makes the mask nonzero.
                            if (inputs[k].Tick == previousTick && serializer.CalculateChangeMask(inputs[j], inputs[k]) != 0)
                                map.TryAdd(inputs[j].Tick, inputs[j].Tick);
                        }
                    }
                }
            }
            /// <summary>
            /// Forwards the interface call to the public Execute above.
            /// </summary>
            void IJobChunk.Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                Execute(in chunk, unfilteredChunkIndex, useEnabledMask, in chunkEnabledMask);
            }
        }
    }
}

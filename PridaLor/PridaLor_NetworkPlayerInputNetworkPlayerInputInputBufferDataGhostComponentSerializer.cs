/*
 * Serializes one player's buffered input (a move vector, an aim point, a fire flag, a toggle
 * counter and a tick) for Unity NetCode ghost snapshots, converting between the
 * InputBufferData<NetworkPlayerInput> component and a flat Snapshot struct. On the sending side,
 * component values are copied into a Snapshot. A change mask is built against a baseline, and only
 * the flagged fields are written as compressed deltas. The receiving side reads the same fields,
 * in the same order, against the same baseline and copies them back into the component. GetState
 * builds a shared static State once and fills it with function pointers to the Burst entry points
 * at the bottom, and NetCode drives every step through those pointers.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Transforms;
using UnityEngine.Scripting;
using EVTATOR;

#region Component Ghost Serializer Registration

namespace PridaLor
{
    /// <summary>
    /// Stateless serializer: the struct has only a const and static fields, so any
    /// default-constructed value behaves the same, which the entry points further down rely on.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// One bit per field group: bit 0 covers both Move components, bit 1 both AimWorldPosition
        /// components, bit 2 Fire, bit 3 the toggle count, bit 4 Tick. Adding a field group means
        /// raising this and keeping every mask expression below in step.
        /// </summary>
        private const int ChangeMaskBits = 5;
        /// <summary>
        /// Flattened wire form of the component: vectors are split into scalar floats and the bool
        /// becomes a uint, so each field can be compared and delta-coded on its own.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Move and AimWorldPosition are stored as separate x and y floats, but each pair
            /// shares one change-mask bit, so both halves are sent whenever either one changes.
            /// </summary>
            public float InternalInput_Move_x;
            public float InternalInput_Move_y;
            public float InternalInput_AimWorldPosition_x;
            public float InternalInput_AimWorldPosition_y;
            /// <summary>
            /// Holds 1 for true and 0 for false, which lets it travel as a single raw bit.
            /// </summary>
            public uint InternalInput_Fire;
            /// <summary>
            /// Only the Count of ToggleFireControlMode is carried; nothing else from that member
            /// reaches the snapshot.
            /// </summary>
            public uint InternalInput_ToggleFireControlMode_Count;
            /// <summary>
            /// Raw NetworkTick.SerializedData, rebuilt into a NetworkTick on the receiving side.
            /// </summary>
            public uint Tick;
        }

        /// <summary>
        /// Set only once SetupFunctionPointers succeeds; until then GetState rebuilds s_State on
        /// every call.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// Cached State shared by every caller in the process, because both fields are static.
        /// </summary>
        private static GhostComponentSerializer.State s_State;

        public int ChangeMaskSizeInBits => ChangeMaskBits;

        public bool HasGhostFields => true;

        /// <summary>
        /// Snapshot bytes per element; GetState reports the same figure as SnapshotSize.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        /// <summary>
        /// Sender side: component to snapshot, field by field. Fire maps true to 1 and false to 0;
        /// Tick keeps its raw serialized bits.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref InputBufferData<NetworkPlayerInput> component)
        {
            snapshot.InternalInput_Move_x = component.InternalInput.Move.x;
            snapshot.InternalInput_Move_y = component.InternalInput.Move.y;
            snapshot.InternalInput_AimWorldPosition_x = component.InternalInput.AimWorldPosition.x;
            snapshot.InternalInput_AimWorldPosition_y = component.InternalInput.AimWorldPosition.y;
            snapshot.InternalInput_Fire = component.InternalInput.Fire ? (uint)1 : 0;
            snapshot.InternalInput_ToggleFireControlMode_Count = component.InternalInput.ToggleFireControlMode.Count;
            snapshot.Tick = component.Tick.SerializedData;
        }

        /// <summary>
        /// Every field is taken straight from snapshotBefore, with no blending between the two
        /// snapshots. For example, a Fire value of 1 becomes true, and any non-zero value would
        /// also read as true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref InputBufferData<NetworkPlayerInput> component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            component.InternalInput.Move = new float2(snapshotBefore.InternalInput_Move_x,snapshotBefore.InternalInput_Move_y);
            component.InternalInput.AimWorldPosition = new float2(snapshotBefore.InternalInput_AimWorldPosition_x,snapshotBefore.InternalInput_AimWorldPosition_y);
            component.InternalInput.Fire = snapshotBefore.InternalInput_Fire!=0;
            component.InternalInput.ToggleFireControlMode.Count = snapshotBefore.InternalInput_ToggleFireControlMode_Count;
            component.Tick = new NetworkTick{SerializedData = snapshotBefore.Tick};
        }

        /// <summary>
        /// Copies every field from the backup over the live component, reverting the whole input
        /// state, Tick included.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref InputBufferData<NetworkPlayerInput> component, ref InputBufferData<NetworkPlayerInput> backup)
        {
            component.InternalInput.Move.x = backup.InternalInput.Move.x;
            component.InternalInput.Move.y = backup.InternalInput.Move.y;
            component.InternalInput.AimWorldPosition.x = backup.InternalInput.AimWorldPosition.x;
            component.InternalInput.AimWorldPosition.y = backup.InternalInput.AimWorldPosition.y;
            component.InternalInput.Fire = backup.InternalInput.Fire;
            component.InternalInput.ToggleFireControlMode.Count = backup.InternalInput.ToggleFireControlMode.Count;
            component.Tick = backup.Tick;
        }

        /// <summary>
        /// Only the toggle count and Tick are run through the predictor, via int casts; the floats
        /// and Fire stay as they are. Callers must pass the snapshot to be predicted by reference,
        /// because this method overwrites it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            snapshot.InternalInput_ToggleFireControlMode_Count = (uint) predictor.PredictInt((int)(snapshot.InternalInput_ToggleFireControlMode_Count), (int)(baseline1.InternalInput_ToggleFireControlMode_Count), (int)(baseline2.InternalInput_ToggleFireControlMode_Count));
            snapshot.Tick = (uint) predictor.PredictInt((int)(snapshot.Tick), (int)(baseline1.Tick), (int)(baseline2.Tick));
        }

        /// <summary>
        /// ORs one bit per differing field group and stores the 5 bits at startOffset. For example,
        /// if only Move.y and Tick differ from the baseline, the mask is 1 | 16 = 17.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]nint changeMaskData, int startOffset)
        {
            uint changeMask = (snapshot.InternalInput_Move_x != baseline.InternalInput_Move_x?(uint)1:(uint)0) | (snapshot.InternalInput_Move_y != baseline.InternalInput_Move_y?(uint)1:(uint)0) | (snapshot.InternalInput_AimWorldPosition_x != baseline.InternalInput_AimWorldPosition_x?(uint)2:(uint)0) | (snapshot.InternalInput_AimWorldPosition_y != baseline.InternalInput_AimWorldPosition_y?(uint)2:(uint)0) | (snapshot.InternalInput_Fire != baseline.InternalInput_Fire?(uint)4:(uint)0) | (snapshot.InternalInput_ToggleFireControlMode_Count != baseline.InternalInput_ToggleFireControlMode_Count?(uint)8:(uint)0) | (snapshot.Tick != baseline.Tick?(uint)16:(uint)0);
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Second half of the two-step path: it reads the mask that CalculateChangeMaskGenerated
        /// stored and writes only the flagged fields. With mask 17, it writes deltas for Move.x and
        /// Move.y (x with a zero delta) and for Tick, and nothing else. The write order here must
        /// match DeserializeGenerated exactly, or the reader falls out of step with the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_Move_x, baseline.InternalInput_Move_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_Move_y, baseline.InternalInput_Move_y, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_AimWorldPosition_x, baseline.InternalInput_AimWorldPosition_x, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_AimWorldPosition_y, baseline.InternalInput_AimWorldPosition_y, compressionModel);
            // Fire needs no baseline or compression: one raw bit carries the whole 0/1 value.
            if ((changeMask & (1 << 2)) != 0)
                writer.WriteRawBits(snapshot.InternalInput_Fire, 1);
            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_ToggleFireControlMode_Count, baseline.InternalInput_ToggleFireControlMode_Count, compressionModel);
            if ((changeMask & (1 << 4)) != 0)
                writer.WritePackedUIntDelta(snapshot.Tick, baseline.Tick, compressionModel);
        }

        /// <summary>
        /// Single-pass path: each group's bits are computed right before its fields are written,
        /// and the full mask is stored only at the end. The resulting mask equals what
        /// CalculateChangeMaskGenerated would produce, and the field order matches
        /// SerializeGenerated, so the same DeserializeGenerated reads both outputs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = (snapshot.InternalInput_Move_x != baseline.InternalInput_Move_x?(uint)1:(uint)0) | (snapshot.InternalInput_Move_y != baseline.InternalInput_Move_y?(uint)1:(uint)0);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_Move_x, baseline.InternalInput_Move_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_Move_y, baseline.InternalInput_Move_y, compressionModel);
            changeMask |= (snapshot.InternalInput_AimWorldPosition_x != baseline.InternalInput_AimWorldPosition_x?(uint)2:(uint)0) | (snapshot.InternalInput_AimWorldPosition_y != baseline.InternalInput_AimWorldPosition_y?(uint)2:(uint)0);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_AimWorldPosition_x, baseline.InternalInput_AimWorldPosition_x, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_AimWorldPosition_y, baseline.InternalInput_AimWorldPosition_y, compressionModel);
            changeMask |= (snapshot.InternalInput_Fire != baseline.InternalInput_Fire?(uint)4:(uint)0);
            if ((changeMask & (1 << 2)) != 0)
                writer.WriteRawBits(snapshot.InternalInput_Fire, 1);
            changeMask |= (snapshot.InternalInput_ToggleFireControlMode_Count != baseline.InternalInput_ToggleFireControlMode_Count?(uint)8:(uint)0);
            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_ToggleFireControlMode_Count, baseline.InternalInput_ToggleFireControlMode_Count, compressionModel);
            changeMask |= (snapshot.Tick != baseline.Tick?(uint)16:(uint)0);
            if ((changeMask & (1 << 4)) != 0)
                writer.WritePackedUIntDelta(snapshot.Tick, baseline.Tick, compressionModel);
            // The mask is stored after the fields are written, so it reflects exactly which groups
            // went onto the stream.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Mirror of the writers: for each flagged group it reads a delta against the baseline, and
        /// otherwise it copies the baseline value. That way every Snapshot field is set on return,
        /// whatever the mask.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
                snapshot.InternalInput_Move_x = reader.ReadPackedFloatDelta(baseline.InternalInput_Move_x, compressionModel);
            else
                snapshot.InternalInput_Move_x = baseline.InternalInput_Move_x;
            if ((changeMask & (1 << 0)) != 0)
                snapshot.InternalInput_Move_y = reader.ReadPackedFloatDelta(baseline.InternalInput_Move_y, compressionModel);
            else
                snapshot.InternalInput_Move_y = baseline.InternalInput_Move_y;
            if ((changeMask & (1 << 1)) != 0)
                snapshot.InternalInput_AimWorldPosition_x = reader.ReadPackedFloatDelta(baseline.InternalInput_AimWorldPosition_x, compressionModel);
            else
                snapshot.InternalInput_AimWorldPosition_x = baseline.InternalInput_AimWorldPosition_x;
            if ((changeMask & (1 << 1)) != 0)
                snapshot.InternalInput_AimWorldPosition_y = reader.ReadPackedFloatDelta(baseline.InternalInput_AimWorldPosition_y, compressionModel);
            else
                snapshot.InternalInput_AimWorldPosition_y = baseline.InternalInput_AimWorldPosition_y;
            // Reads back the single raw bit written for Fire, giving 0 or 1.
            if ((changeMask & (1 << 2)) != 0)
                snapshot.InternalInput_Fire = reader.ReadRawBits(1);
            else
                snapshot.InternalInput_Fire = baseline.InternalInput_Fire;
            if ((changeMask & (1 << 3)) != 0)
                snapshot.InternalInput_ToggleFireControlMode_Count = reader.ReadPackedUIntDelta(baseline.InternalInput_ToggleFireControlMode_Count, compressionModel);
            else
                snapshot.InternalInput_ToggleFireControlMode_Count = baseline.InternalInput_ToggleFireControlMode_Count;
            if ((changeMask & (1 << 4)) != 0)
                snapshot.Tick = reader.ReadPackedUIntDelta(baseline.Tick, compressionModel);
            else
                snapshot.Tick = baseline.Tick;
        }

        /// <summary>
        /// The public interface methods below only reinterpret raw pointers as the concrete types
        /// and forward to the static helpers above. The pointers must address a Snapshot or an
        /// InputBufferData&lt;NetworkPlayerInput&gt;, as each parameter name indicates.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias]nint snapshot, [NoAlias][ReadOnly]nint component)
        {
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<InputBufferData<NetworkPlayerInput>>(component));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly]nint snapshotBefore, [NoAlias][ReadOnly]nint snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<InputBufferData<NetworkPlayerInput>>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly]nint snapshot, [NoAlias][ReadOnly]nint baseline, [NoAlias]nint changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        /// <summary>
        /// Predicts in place into the memory at snapshotData, using the two older baselines.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]nint snapshotData, [NoAlias]nint baseline1Data, [NoAlias]nint baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// Predicts a baseline from baseline0 with the help of baseline1 and baseline2, then
        /// delta-writes the snapshot against that prediction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias]nint snapshot, [ReadOnly][NoAlias]nint baseline0, [ReadOnly][NoAlias]nint baseline1, [ReadOnly][NoAlias]nint baseline2, ref GhostDeltaPredictor predictor, [NoAlias][ReadOnly]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Declared with var, not ref var, so this is a copy: the prediction below changes only
            // the local value and leaves the memory behind baseline0 untouched.
            var serverCmp = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            PredictDeltaGenerated(ref serverCmp, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref serverCmp, changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Single-pass variant that computes the mask and writes the fields together.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias]nint snapshot, [ReadOnly][NoAlias]nint baseline, [NoAlias][ReadOnly]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Two-step variant: it expects CalculateChangeMask to have already stored the mask at
        /// startOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias]nint snapshot, [ReadOnly][NoAlias]nint baseline, [NoAlias][ReadOnly]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Here changeMask is a pointer to stored mask data, not a mask value; it is read at
        /// startOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMask, int startOffset, [NoAlias]nint snapshot, [NoAlias][ReadOnly]nint baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias]nint component, [NoAlias][ReadOnly]nint backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<InputBufferData<NetworkPlayerInput>>(component), ref GhostComponentSerializer.TypeCast<InputBufferData<NetworkPlayerInput>>(backup));
        }

        // AOT entry points: These are Burst-compiled functions that get called by delegates bellow, to ensure in AOT platforms that code is properly generated.
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerializeBuffer(nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits, int count, nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit, nint snapshotDynamicDataPtr, nint dynamicSizePerEntity, int dynamicSnapshotMaxOffset)
        {
            // Hands the buffer-level work to BufferSerializationHelper, with this serializer as a
            // type argument and a fresh instance. Since the struct carries no instance data, a new
            // value is as good as any other.
            BufferSerializationHelper<InputBufferData<NetworkPlayerInput>, Snapshot, PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer>.PostSerializeBuffers(snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, changeMaskBits, count, baselines, ref writer, compressionModel, entityStartBit, snapshotDynamicDataPtr, dynamicSizePerEntity, dynamicSnapshotMaxOffset, new PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer());
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_SerializeBuffer(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits, nint componentData, nint componentDataLen, int count, [NoAlias]nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit, nint snapshotDynamicDataPtr, ref int dynamicSnapshotDataOffset, nint dynamicSizePerEntity, int dynamicSnapshotMaxOffset)
        {
            // Forwards the whole argument list unchanged. dynamicSnapshotDataOffset goes by ref,
            // so the helper's updates reach the caller.
            BufferSerializationHelper<InputBufferData<NetworkPlayerInput>, Snapshot, PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer>.SerializeBuffers(stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, changeMaskBits, componentData, componentDataLen, count, baselines, ref writer, compressionModel, entityStartBit, snapshotDynamicDataPtr, ref dynamicSnapshotDataOffset, dynamicSizePerEntity, dynamicSnapshotMaxOffset, new PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer());
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            // The same CopyToFromSnapshotDelegate signature serves both copy directions; this one
            // calls CopyBuffersToSnapshot.
            BufferSerializationHelper<InputBufferData<NetworkPlayerInput>, Snapshot, PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer>.CopyBuffersToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer());
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            // Reverse direction: it calls CopyBuffersFromSnapshot with identical arguments.
            BufferSerializationHelper<InputBufferData<NetworkPlayerInput>, Snapshot, PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer>.CopyBuffersFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer());
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(nint componentData, nint backupData)
        {
            // Works on a single element: it delegates to the public RestoreFromBackup through a
            // default instance.
            var reinterpretSer = new PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer();
            reinterpretSer.RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(nint snapshotData, nint baseline1Data, nint baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Forwards to the public PredictDelta, which predicts in place into the memory at
            // snapshotData.
            PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer reinterpretedSerializer = new PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer();
            reinterpretedSerializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(nint snapshotData, nint baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, nint changeMaskData, int startOffset)
        {
            // The delegate passes the snapshot and baseline first, but Deserialize takes the
            // reader first, so the arguments are reordered here.
            PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer reinterpretedSerializer = new PridaLor_NetworkPlayerInputNetworkPlayerInputInputBufferDataGhostComponentSerializer();
            reinterpretedSerializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// Builds the State lazily. ComponentType, sizes, mask width and send settings are fixed
        /// values, while the function pointers depend on the world passed in.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // Every call before the first success rebuilds s_State from scratch, so a failed setup
            // leaves no partial state behind.
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 4742408958970626499,
                    ComponentType = ComponentType.ReadWrite<InputBufferData<NetworkPlayerInput>>(),
                    ComponentSize = UnsafeUtility.SizeOf<InputBufferData<NetworkPlayerInput>>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.Client | GhostPrefabType.Server,
                    SendMask = GhostSendType.AllClients | GhostSendType.OnlyPredictedClients,
                    SendToOwner = SendToOwnerType.SendToNonOwner,
                    VariantHash = 15264548151606062908,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // Zero-sized component types report a size of 0 instead of the SizeOf result.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The flag turns true only when SetupFunctionPointers returns true, so a world
                // that is not server, client or thin client gets a State without function
                // pointers, and a later call retries.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            // Returns a copy of the cached struct, so changes made by a caller don't touch
            // s_State.
            return s_State;
        }

        /// <summary>
        /// Fills the State's delegates with pointers to the entry points above and reports whether
        /// it did.
        /// </summary>
        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each flag is tested as a full bit pattern. Setup goes ahead if the world has any one
            // of GameServer, GameClient or GameThinClient; otherwise it returns false and assigns
            // nothing.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
                return false;

            // Initialize explicit serializer
            state.PostSerializeBuffer = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeBufferDelegate>(AOT_PostSerializeBuffer);
            // Each pointer wraps the matching entry point above, and NetCode calls this serializer
            // only through these pointers.
            state.SerializeBuffer = new PortableFunctionPointer<GhostComponentSerializer.SerializeBufferDelegate>(AOT_SerializeBuffer);
            // Both copy pointers use the same delegate type, so what tells them apart is only
            // which entry point each one wraps.
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            // True tells GetState it may mark the State as initialized and stop rebuilding it.
            return true;
        }
    }
}

#endregion

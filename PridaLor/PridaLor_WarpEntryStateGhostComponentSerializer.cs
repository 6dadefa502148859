/*
 * Replicates a warp-entry component made of two float2 positions, two float timings and two uint
 * tick counts through Unity Netcode ghost snapshots. On send, component values are copied into the
 * flat Snapshot struct and compared with a baseline to build a 6-bit change mask, and only the
 * flagged fields are written as packed deltas. On receive, the same mask drives reads in the same
 * field order, and fields whose bit is clear are taken from the baseline. GetState caches a
 * description of the component in static fields and registers Burst-compiled AOT entry points as
 * function pointers, each of which forwards to the instance methods through a default struct
 * value.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using UnityEngine.Scripting;
using System.Runtime.CompilerServices;
namespace PridaLor
{
    /// <summary>
    /// This is the Netcode ghost serializer for EVTATOR.WarpEntryState. It copies the component
    /// into a flat Snapshot, delta-encodes changed fields against baselines, and writes them back
    /// into the component on receive.
    /// </summary>
    [BurstCompile]
    public unsafe struct PridaLor_WarpEntryStateGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Six bits cover eight snapshot fields because each float2 position shares one bit across
        /// its x and y halves: bit 0 is StartPosition, bit 1 is EndPosition, and bits 2 to 5 are
        /// the four scalar fields.
        /// </summary>
        private const int ChangeMaskBits = 6;
        /// <summary>
        /// Set only once SetupFunctionPointers succeeds, so a call from a world that is neither
        /// server, client nor thin client leaves it false, and the state is rebuilt on the next
        /// GetState call.
        /// </summary>
        static bool s_StateInitialized;
        /// <summary>
        /// Shared by every caller of GetState and returned by value, so callers receive a copy of
        /// the struct.
        /// </summary>
        private static GhostComponentSerializer.State s_State;
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// GetState stores this same size as SnapshotSize, so the two stay in agreement when fields
        /// are added to Snapshot.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        /// <summary>
        /// Flat, per-axis copy of the component as it is stored in a snapshot buffer; the float2
        /// positions are split into separate x and y floats so each axis can be delta-encoded on
        /// its own. Adding a field here also means extending every copy, mask, write and read
        /// method below, and possibly ChangeMaskBits.
        /// </summary>
        internal struct Snapshot
        {
            public float StartPosition_x;
            public float StartPosition_y;
            public float EndPosition_x;
            public float EndPosition_y;
            public float StartedAt;
            public float Duration;
            public uint StartedAtTick;
            public uint DurationTicks;
        }
        /// <summary>
        /// Plain field-by-field copy from the live component into the snapshot with no
        /// quantization, so the floats keep full precision and are later compared exactly when the
        /// change mask is built.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static private void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.WarpEntryState component)
        {
            snapshot.StartPosition_x = component.StartPosition.x;
            snapshot.StartPosition_y = component.StartPosition.y;
            snapshot.EndPosition_x = component.EndPosition.x;
            snapshot.EndPosition_y = component.EndPosition.y;
            snapshot.StartedAt = component.StartedAt;
            snapshot.Duration = component.Duration;
            snapshot.StartedAtTick = component.StartedAtTick;
            snapshot.DurationTicks = component.DurationTicks;
        }
        /// <summary>
        /// Writes the snapshot back into the component using only snapshotBefore; snapshotAfter and
        /// both interpolation factors are accepted but not read, so the component steps from one
        /// snapshot's values to the next with no blending.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref EVTATOR.WarpEntryState component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Positions are rebuilt from their split x and y floats in the same pairing that
            // CopyToSnapshotGenerated used to split them.
            component.StartPosition = new Unity.Mathematics.float2(snapshotBefore.StartPosition_x, snapshotBefore.StartPosition_y);
            component.EndPosition = new Unity.Mathematics.float2(snapshotBefore.EndPosition_x, snapshotBefore.EndPosition_y);
            component.StartedAt = snapshotBefore.StartedAt;
            component.Duration = snapshotBefore.Duration;
            component.StartedAtTick = snapshotBefore.StartedAtTick;
            component.DurationTicks = snapshotBefore.DurationTicks;
        }
        /// <summary>
        /// Overwrites every member of the live component with the backup, axis by axis for the
        /// positions, so all six component members return to their backed-up values.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref EVTATOR.WarpEntryState component, ref EVTATOR.WarpEntryState backup)
        {
            component.StartPosition.x = backup.StartPosition.x;
            component.StartPosition.y = backup.StartPosition.y;
            component.EndPosition.x = backup.EndPosition.x;
            component.EndPosition.y = backup.EndPosition.y;
            component.StartedAt = backup.StartedAt;
            component.Duration = backup.Duration;
            component.StartedAtTick = backup.StartedAtTick;
            component.DurationTicks = backup.DurationTicks;
        }
        /// <summary>
        /// Only the two uint tick fields take part in prediction; the float fields of the first
        /// argument are left as they already were.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // Each uint goes through int because PredictInt works on int; in C#'s default
            // unchecked context these casts keep the same 32 bits in both directions.
            snapshot.StartedAtTick = (uint)predictor.PredictInt((int)snapshot.StartedAtTick, (int)baseline1.StartedAtTick, (int)baseline2.StartedAtTick);
            snapshot.DurationTicks = (uint)predictor.PredictInt((int)snapshot.DurationTicks, (int)baseline1.DurationTicks, (int)baseline2.DurationTicks);
        }
        /// <summary>
        /// Builds the 6-bit mask by exact comparison of each snapshot field with the baseline, then
        /// stores it at startOffset in the change-mask buffer, where SerializeGenerated later reads
        /// it. Example: if only StartPosition_y and Duration differ, the mask is 1 | 8 = 9.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Both StartPosition axes OR in the value 1, so a change in either axis sets bit 0;
            // the EndPosition pair below does the same with 2 for bit 1.
            uint changeMask = (uint) (snapshot.StartPosition_x == baseline.StartPosition_x ? 0 : 1);
            changeMask |= (uint) (snapshot.StartPosition_y == baseline.StartPosition_y ? 0 : 1);
            changeMask |= (uint) (snapshot.EndPosition_x != baseline.EndPosition_x ? 2 : 0);
            changeMask |= (uint) (snapshot.EndPosition_y != baseline.EndPosition_y ? 2 : 0);
            // StartedAt, Duration, StartedAtTick and DurationTicks take bits 2 to 5 through the
            // values 4, 8, 16 and 32.
            changeMask |= (uint) (snapshot.StartedAt != baseline.StartedAt ? 4 : 0);
            changeMask |= (uint) (snapshot.Duration != baseline.Duration ? 8 : 0);
            changeMask |= (uint) (snapshot.StartedAtTick != baseline.StartedAtTick ? 16 : 0);
            changeMask |= (uint) (snapshot.DurationTicks != baseline.DurationTicks ? 32 : 0);
            // Exactly 6 bits are stored, matching ChangeMaskBits; the highest value ORed in above
            // is 32, so nothing falls outside that width.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 6);
        }
        /// <summary>
        /// Writes only the fields whose mask bit is set, reading the mask that CalculateChangeMask
        /// stored earlier, so both calls must use the same buffer and startOffset. The write order
        /// here is the read order in DeserializeGenerated, and changing one without the other puts
        /// the stream out of step.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 6);
            // Bit 0 gates both StartPosition axes, so with mask 9 from the earlier example
            // StartPosition_x is still written, as a delta against an equal baseline value,
            // followed by StartPosition_y and Duration.
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.StartPosition_x, baseline.StartPosition_x, compressionModel);
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.StartPosition_y, baseline.StartPosition_y, compressionModel);
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.EndPosition_x, baseline.EndPosition_x, compressionModel);
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.EndPosition_y, baseline.EndPosition_y, compressionModel);
            }
            if ((changeMask & (1 << 2)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.StartedAt, baseline.StartedAt, compressionModel);
            }
            if ((changeMask & (1 << 3)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Duration, baseline.Duration, compressionModel);
            }
            if ((changeMask & (1 << 4)) != 0)
            {
                // Tick counters use the unsigned packed delta writer, while every field above uses
                // the float one; the reader must pair each field with the matching read method.
                writer.WritePackedUIntDelta(snapshot.StartedAtTick, baseline.StartedAtTick, compressionModel);
            }
            if ((changeMask & (1 << 5)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.DurationTicks, baseline.DurationTicks, compressionModel);
            }
        }
        /// <summary>
        /// Computes the mask and writes the flagged fields in a single pass, storing the mask at
        /// the end, so no prior CalculateChangeMask call is needed. Each group's bit is ORed in
        /// just before its test, and since bits only accumulate and each test checks only its own
        /// bit, the running mask gives the same result as the final one would.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Cleared first; the next line then overwrites it with the bit 0 value anyway.
            uint changeMask = 0;
            changeMask = (uint) (snapshot.StartPosition_x == baseline.StartPosition_x ? 0 : 1);
            changeMask |= (uint) (snapshot.StartPosition_y == baseline.StartPosition_y ? 0 : 1);
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.StartPosition_x, baseline.StartPosition_x, compressionModel);
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.StartPosition_y, baseline.StartPosition_y, compressionModel);
            }
            // EndPosition is folded in only after the StartPosition writes, which does not change
            // their outcome because those tests look at bit 0 alone.
            changeMask |= (uint) (snapshot.EndPosition_x != baseline.EndPosition_x ? 2 : 0);
            changeMask |= (uint) (snapshot.EndPosition_y != baseline.EndPosition_y ? 2 : 0);
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.EndPosition_x, baseline.EndPosition_x, compressionModel);
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.EndPosition_y, baseline.EndPosition_y, compressionModel);
            }
            changeMask |= (uint) (snapshot.StartedAt != baseline.StartedAt ? 4 : 0);
            if ((changeMask & (1 << 2)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.StartedAt, baseline.StartedAt, compressionModel);
            }
            changeMask |= (uint) (snapshot.Duration != baseline.Duration ? 8 : 0);
            if ((changeMask & (1 << 3)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Duration, baseline.Duration, compressionModel);
            }
            changeMask |= (uint) (snapshot.StartedAtTick != baseline.StartedAtTick ? 16 : 0);
            if ((changeMask & (1 << 4)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.StartedAtTick, baseline.StartedAtTick, compressionModel);
            }
            changeMask |= (uint) (snapshot.DurationTicks != baseline.DurationTicks ? 32 : 0);
            if ((changeMask & (1 << 5)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.DurationTicks, baseline.DurationTicks, compressionModel);
            }
            // Stored only after all writes, with the same 6-bit width, so the mask recorded for
            // this entity matches exactly what was just sent.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 6);
        }
        /// <summary>
        /// Mirror of SerializeGenerated: it reads deltas in the same field order under the same
        /// bits, and for a clear bit copies the baseline value, so every snapshot field is assigned
        /// on either path. Example: mask 9 reads three floats (StartPosition x, StartPosition y and
        /// Duration) and copies the other five fields from the baseline.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The reader consumes values strictly in the order the bits dictate, so this mask must
            // be the one matching what the sender wrote for this entity.
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 6);
            if ((changeMask & (1 << 0)) != 0)
            {
                snapshot.StartPosition_x = reader.ReadPackedFloatDelta(baseline.StartPosition_x, compressionModel);
            }
            else
            {
                // Unchanged fields inherit the baseline, so an all-zero mask reads nothing from
                // the stream and reproduces the baseline snapshot exactly.
                snapshot.StartPosition_x = baseline.StartPosition_x;
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                snapshot.StartPosition_y = reader.ReadPackedFloatDelta(baseline.StartPosition_y, compressionModel);
            }
            else
            {
                snapshot.StartPosition_y = baseline.StartPosition_y;
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                snapshot.EndPosition_x = reader.ReadPackedFloatDelta(baseline.EndPosition_x, compressionModel);
            }
            else
            {
                snapshot.EndPosition_x = baseline.EndPosition_x;
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                snapshot.EndPosition_y = reader.ReadPackedFloatDelta(baseline.EndPosition_y, compressionModel);
            }
            else
            {
                snapshot.EndPosition_y = baseline.EndPosition_y;
            }
            if ((changeMask & (1 << 2)) != 0)
            {
                snapshot.StartedAt = reader.ReadPackedFloatDelta(baseline.StartedAt, compressionModel);
            }
            else
            {
                snapshot.StartedAt = baseline.StartedAt;
            }
            if ((changeMask & (1 << 3)) != 0)
            {
                snapshot.Duration = reader.ReadPackedFloatDelta(baseline.Duration, compressionModel);
            }
            else
            {
                snapshot.Duration = baseline.Duration;
            }
            if ((changeMask & (1 << 4)) != 0)
            {
                snapshot.StartedAtTick = reader.ReadPackedUIntDelta(baseline.StartedAtTick, compressionModel);
            }
            else
            {
                snapshot.StartedAtTick = baseline.StartedAtTick;
            }
            if ((changeMask & (1 << 5)) != 0)
            {
                snapshot.DurationTicks = reader.ReadPackedUIntDelta(baseline.DurationTicks, compressionModel);
            }
            else
            {
                snapshot.DurationTicks = baseline.DurationTicks;
            }
        }
        /// <summary>
        /// The public methods from here on reinterpret raw pointers as Snapshot or component
        /// references with TypeCast and forward to the generated methods, so each pointer must
        /// address memory with the layout and size that GetState reports.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr component)
        {
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<EVTATOR.WarpEntryState>(component));
        }
        /// <summary>
        /// Both snapshotBefore and snapshotAfter are cast here, though only the first is read
        /// downstream.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] IntPtr snapshotBefore, [NoAlias, ReadOnly] IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<EVTATOR.WarpEntryState>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        /// <summary>
        /// Fills the mask that Serialize later reads; SerializeCombined and
        /// SerializeWithPredictedBaseline do both steps themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }
        /// <summary>
        /// Prediction writes through snapshotData, so the tick fields in the memory at that pointer
        /// are overwritten in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }
        /// <summary>
        /// Serializes against a predicted baseline rather than against baseline0 directly:
        /// prediction runs on a local copy, then the combined writer diffs the snapshot against
        /// that copy and stores the resulting mask.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline0, [NoAlias, ReadOnly] IntPtr baseline1, [NoAlias, ReadOnly] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // var takes a copy of the struct rather than a reference, so the prediction below
            // changes only this local and leaves the buffer at baseline0 untouched.
            var baselineTyped = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // Only the tick fields of the copy change; its float fields still hold baseline0's
            // values.
            PredictDeltaGenerated(ref baselineTyped, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // The change mask stored by this call reflects differences from the predicted copy,
            // not from baseline0 itself.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baselineTyped, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Unlike SerializeCombined, this depends on a mask already written at startOffset by
        /// CalculateChangeMask.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// changeMask is a pointer to the mask buffer, not a mask value; it is passed on together
        /// with startOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias, ReadOnly] IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<EVTATOR.WarpEntryState>(component), ref GhostComponentSerializer.TypeCast<EVTATOR.WarpEntryState>(backup));
        }

        /// <summary>
        /// Returns the cached serializer description; the first call made from a server, client or
        /// thin-client world also fills in its function pointers. Both hash values are fixed
        /// literals, not computed at runtime.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // Until setup succeeds, every call rebuilds s_State from scratch, replacing any
            // earlier contents.
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State{
                    GhostFieldsHash = 14287352905177907273,
                    ComponentType = ComponentType.ReadWrite<EVTATOR.WarpEntryState>(),
                    ComponentSize = UnsafeUtility.SizeOf<EVTATOR.WarpEntryState>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.OnlyInterpolatedClients | GhostSendType.OnlyPredictedClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 3275642101607920284,
                    SerializationStrategyIndex = -1, // Not used
                    SerializesEnabledBit = 0,
                };
                // A zero-sized component reports size 0 instead of the SizeOf result, which is at
                // least 1 for any struct.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // |= keeps the flag true once it is set; a false return leaves the fields filled
                // but without function pointers, and the next call repeats this whole block.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            // Returned whether or not setup succeeded, so callers in other worlds get the state
            // without function pointers.
            return s_State;
        }

        /// <summary>
        /// Assigns seven function pointers, each wrapping one of the AOT_ methods below, and
        /// returns true; nothing is assigned when the world flag check fails.
        /// </summary>
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Function pointers are only set up in client or server worlds; elsewhere fail gracefully
            // so that setup is retried on a later call.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
                return false;
            // PortableFunctionPointer wraps each static method so it can be kept in the State
            // struct as a pointer instead of a managed delegate.
            state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }

        /// <summary>
        /// Each AOT_ method is Burst-compiled with direct calls disabled, and MonoPInvokeCallback
        /// marks it as a callback for its delegate type so it can be invoked through the stored
        /// pointer. They all use default(...) because the serializer struct holds no instance
        /// fields.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride,
            int maskOffsetInBits,
            int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Batch work across count entities, strides and baselines is left to the generic
            // helper, which receives this serializer type as a parameter so it can reach the
            // per-entity methods above.
            ComponentSerializationHelper<EVTATOR.WarpEntryState, Snapshot, PridaLor_WarpEntryStateGhostComponentSerializer>.PostSerializeComponents(default(PridaLor_WarpEntryStateGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride,
                maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride,
            int maskOffsetInBits,
            IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Same forwarding pattern as AOT_PostSerialize, adding stateData and the component
            // array; compressionModel arrives by ref and is passed on without ref.
            ComponentSerializationHelper<EVTATOR.WarpEntryState, Snapshot, PridaLor_WarpEntryStateGhostComponentSerializer>.SerializeComponents(default(PridaLor_WarpEntryStateGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits,
                componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride,
            IntPtr componentData, int componentStride, int count)
        {
            // Here the serializer value is the last argument, while the two serialize forwards
            // above pass it first.
            ComponentSerializationHelper<EVTATOR.WarpEntryState, Snapshot, PridaLor_WarpEntryStateGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData,
                componentStride, count, default(PridaLor_WarpEntryStateGhostComponentSerializer));
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData,
            int componentStride, int count)
        {
            ComponentSerializationHelper<EVTATOR.WarpEntryState, Snapshot, PridaLor_WarpEntryStateGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData,
                componentStride, count, default(PridaLor_WarpEntryStateGhostComponentSerializer));
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            // Goes through the public RestoreFromBackup, which casts both pointers to the
            // component type.
            default(PridaLor_WarpEntryStateGhostComponentSerializer).RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // snapshotData is predicted in place, as in the public PredictDelta.
            default(PridaLor_WarpEntryStateGhostComponentSerializer).PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
             // Argument order changes here: the delegate takes the snapshot and baseline pointers
             // first, while Deserialize expects them last.
             default(PridaLor_WarpEntryStateGhostComponentSerializer).Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }


        /// <summary>
        /// Explicit interface implementations forward to the public methods of the same name, so a
        /// call through IGhostSerializer and a direct call run the same code; CalculateChangeMask,
        /// PredictDelta and RestoreFromBackup have no explicit form here and are matched through
        /// their public methods.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component) => CopyToSnapshot(serializerState, snapshot, component);
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter) => CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) => SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) => SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) => Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline) => Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
    }
}

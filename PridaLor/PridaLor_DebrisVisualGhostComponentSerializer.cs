/*
 * Converts an EVTATOR.DebrisVisual component to and from a fixed Snapshot record, and encodes that
 * record against a baseline for Unity Netcode ghost replication. Values flow from the component
 * through CopyToSnapshot into a Snapshot. From there, either CalculateChangeMask followed by
 * Serialize, or SerializeCombined in one pass, writes only the fields whose change bit is set.
 * Deserialize reverses this using the same bit order, and CopyFromSnapshot writes a received
 * Snapshot back into the component. GetState builds one static descriptor whose function pointers
 * lead to the Burst-compiled AOT_ callbacks, and each callback forwards to an instance method on a
 * fresh default struct. The eight fields keep one fixed order, which ties together the Snapshot
 * layout, the eight change-mask bits and every read and write path.
 */
using PridaLor;

namespace PridaLor
{
    using System.Runtime.CompilerServices;
    using Unity.Burst;
    using Unity.Burst.Intrinsics;
    using Unity.Collections;
    using Unity.Collections.LowLevel.Unsafe;
    using Unity.Entities;
    using Unity.NetCode;
    using Unity.Transforms;


    /// <summary>
    /// The struct has no instance fields, so any default instance, such as those the AOT_ callbacks
    /// create with new, behaves the same as any other.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_DebrisVisualGhostComponentSerializer : Unity.NetCode.IGhostSerializer
    {
        /// <summary>
        /// One change-mask bit per Snapshot field. GetState repeats the value 8, and every
        /// CopyToChangeMask and CopyFromChangeMask call passes 8. Adding or removing a field
        /// therefore means updating all of these together with the bit values 1 through 128.
        /// </summary>
        private const int ChangeMaskBits = 8;

        public int ChangeMaskSizeInBits => ChangeMaskBits;
        /// <summary>
        /// Reports the in-memory size of Snapshot, so any field added to Snapshot changes the space
        /// reserved for this component in each snapshot.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
        /// <summary>
        /// True because Snapshot carries eight replicated fields; every serialize and deserialize
        /// path below depends on them.
        /// </summary>
        public bool HasGhostFields => true;

        /// <summary>
        /// Wire-side record of one component. Small integer and enum values are widened to uint so
        /// they all share the packed uint delta calls, while the float and string fields keep their
        /// component types. Field order here matches change-mask bits 0 through 7.
        /// </summary>
        internal struct Snapshot
        {
            public uint SourceKind;
            public float LifetimeSeconds;
            /// <summary>
            /// Fixed-capacity string stored inline, so Snapshot keeps a constant size. Its change
            /// bit is decided with Equals rather than with !=.
            /// </summary>
            public Unity.Collections.FixedString64Bytes DefinitionId;
            public uint LayoutSeed;
            /// <summary>
            /// FragmentCount, FragmentIndex and TeamId are held as uint here but are cast to byte
            /// when copied back into the component.
            /// </summary>
            public uint FragmentCount;
            public uint FragmentIndex;
            public uint TeamId;
            public float SourceScale;
        }

        /// <summary>
        /// Fills a Snapshot from the live component field by field. The enum is cast to byte and
        /// then widened to uint, so only its low eight bits reach the snapshot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CopyToSnapshotGenerated(in Unity.NetCode.GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.DebrisVisual component)
        {
            snapshot.SourceKind = (byte)component.SourceKind;
            snapshot.LifetimeSeconds = component.LifetimeSeconds;
            snapshot.DefinitionId = component.DefinitionId;
            snapshot.LayoutSeed = component.LayoutSeed;
            snapshot.FragmentCount = component.FragmentCount;
            snapshot.FragmentIndex = component.FragmentIndex;
            snapshot.TeamId = component.TeamId;
            snapshot.SourceScale = component.SourceScale;
        }

        /// <summary>
        /// Writes received values back into the component, taking every field from snapshotBefore.
        /// The component therefore takes that snapshot's values as they are, with no blending
        /// towards snapshotAfter.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CopyFromSnapshotGenerated(in Unity.NetCode.GhostDeserializerState deserializerState, ref EVTATOR.DebrisVisual component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // SourceKind passes through byte before becoming the enum again, mirroring the byte
            // cast in CopyToSnapshotGenerated.
            component.SourceKind = (EVTATOR.DestructionTargetKind)(byte)snapshotBefore.SourceKind;
            component.LifetimeSeconds = snapshotBefore.LifetimeSeconds;
            component.DefinitionId = snapshotBefore.DefinitionId;
            component.LayoutSeed = snapshotBefore.LayoutSeed;
            // The byte cast reverses the widening to uint. In the default unchecked context a
            // snapshot value above 255 wraps, for example 300 becomes 44.
            component.FragmentCount = (byte)snapshotBefore.FragmentCount;
            component.FragmentIndex = (byte)snapshotBefore.FragmentIndex;
            component.TeamId = (byte)snapshotBefore.TeamId;
            component.SourceScale = snapshotBefore.SourceScale;
        }

        /// <summary>
        /// Overwrites all eight fields of component with those of backup, leaving backup unchanged.
        /// A field added to the component but not listed here would keep its current value after a
        /// restore.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void RestoreFromBackupGenerated(ref EVTATOR.DebrisVisual component, ref EVTATOR.DebrisVisual backup)
        {
            component.SourceKind = backup.SourceKind;
            component.LifetimeSeconds = backup.LifetimeSeconds;
            component.DefinitionId = backup.DefinitionId;
            component.LayoutSeed = backup.LayoutSeed;
            component.FragmentCount = backup.FragmentCount;
            component.FragmentIndex = backup.FragmentIndex;
            component.TeamId = backup.TeamId;
            component.SourceScale = backup.SourceScale;
        }

        /// <summary>
        /// Replaces each integer field of snapshot with the value predictor.PredictInt derives from
        /// it and the two older baselines. LifetimeSeconds, DefinitionId and SourceScale are left
        /// untouched, so on the predicted path they are encoded against the unpredicted baseline
        /// values.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // The uint-to-int casts and the cast back reinterpret bits without checking, so a
            // value of 2^31 or more passes through as a negative int.
            snapshot.SourceKind = (uint)predictor.PredictInt((int)snapshot.SourceKind, (int)baseline1.SourceKind, (int)baseline2.SourceKind);
            snapshot.LayoutSeed = (uint)predictor.PredictInt((int)snapshot.LayoutSeed, (int)baseline1.LayoutSeed, (int)baseline2.LayoutSeed);
            snapshot.FragmentCount = (uint)predictor.PredictInt((int)snapshot.FragmentCount, (int)baseline1.FragmentCount, (int)baseline2.FragmentCount);
            snapshot.FragmentIndex = (uint)predictor.PredictInt((int)snapshot.FragmentIndex, (int)baseline1.FragmentIndex, (int)baseline2.FragmentIndex);
            snapshot.TeamId = (uint)predictor.PredictInt((int)snapshot.TeamId, (int)baseline1.TeamId, (int)baseline2.TeamId);
        }

        /// <summary>
        /// Builds the eight-bit mask of fields that differ between snapshot and baseline, and
        /// stores it in changeMaskData at bit offset startOffset for SerializeGenerated to read
        /// later. Example: if only SourceKind and TeamId differ, the mask is 1 | 64 = 65.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = 0;
            changeMask |= (uint)(snapshot.SourceKind != baseline.SourceKind ? 1 : 0);
            // Float comparison is exact. A NaN sets the bit even against an identical NaN, while 0
            // and -0 count as equal and send nothing.
            changeMask |= (uint)(snapshot.LifetimeSeconds != baseline.LifetimeSeconds ? 2 : 0);
            // The ternary is inverted relative to the other lines: Equals true gives 0, and a
            // differing string gives bit value 4.
            changeMask |= (uint)(snapshot.DefinitionId.Equals(baseline.DefinitionId) ? 0 : 4);
            changeMask |= (uint)(snapshot.LayoutSeed != baseline.LayoutSeed ? 8 : 0);
            changeMask |= (uint)(snapshot.FragmentCount != baseline.FragmentCount ? 16 : 0);
            changeMask |= (uint)(snapshot.FragmentIndex != baseline.FragmentIndex ? 32 : 0);
            changeMask |= (uint)(snapshot.TeamId != baseline.TeamId ? 64 : 0);
            changeMask |= (uint)(snapshot.SourceScale != baseline.SourceScale ? 128 : 0);
            // Writes exactly 8 bits. SerializeGenerated and DeserializeGenerated read the same 8
            // bits back from the same offset, so all three must agree on offset and width.
            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 8);
        }

        /// <summary>
        /// Writes each field flagged in the stored mask as a packed delta from its baseline value,
        /// in bit order 0 to 7. Fields with a clear bit add nothing to the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, [ReadOnly] in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // The mask is read back rather than recomputed, so it must already have been stored at
            // startOffset for this same snapshot and baseline.
            uint changeMask = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 8);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedUIntDelta(snapshot.SourceKind, baseline.SourceKind, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFloatDelta(snapshot.LifetimeSeconds, baseline.LifetimeSeconds, compressionModel);
            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedFixedString64Delta(snapshot.DefinitionId, baseline.DefinitionId, compressionModel);
            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedUIntDelta(snapshot.LayoutSeed, baseline.LayoutSeed, compressionModel);
            if ((changeMask & (1 << 4)) != 0)
                writer.WritePackedUIntDelta(snapshot.FragmentCount, baseline.FragmentCount, compressionModel);
            if ((changeMask & (1 << 5)) != 0)
                writer.WritePackedUIntDelta(snapshot.FragmentIndex, baseline.FragmentIndex, compressionModel);
            if ((changeMask & (1 << 6)) != 0)
                writer.WritePackedUIntDelta(snapshot.TeamId, baseline.TeamId, compressionModel);
            if ((changeMask & (1 << 7)) != 0)
                writer.WritePackedFloatDelta(snapshot.SourceScale, baseline.SourceScale, compressionModel);
        }

        /// <summary>
        /// Does the work of CalculateChangeMaskGenerated and SerializeGenerated in one pass: each
        /// field is compared and written at once if it differs, and the finished mask is stored at
        /// the end. Write order and bit values match the split path, so both paths produce the same
        /// bytes and the same mask for the same inputs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, [ReadOnly] in Unity.Collections.StreamCompressionModel compressionModel)
        {
            uint changeMask = 0;
            // Each following test checks only the bit just set, because changeMask starts at zero
            // and gains at most one bit per step.
            changeMask |= (uint)(snapshot.SourceKind != baseline.SourceKind ? 1 : 0);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedUIntDelta(snapshot.SourceKind, baseline.SourceKind, compressionModel);
            changeMask |= (uint)(snapshot.LifetimeSeconds != baseline.LifetimeSeconds ? 2 : 0);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFloatDelta(snapshot.LifetimeSeconds, baseline.LifetimeSeconds, compressionModel);
            changeMask |= (uint)(snapshot.DefinitionId.Equals(baseline.DefinitionId) ? 0 : 4);
            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedFixedString64Delta(snapshot.DefinitionId, baseline.DefinitionId, compressionModel);
            changeMask |= (uint)(snapshot.LayoutSeed != baseline.LayoutSeed ? 8 : 0);
            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedUIntDelta(snapshot.LayoutSeed, baseline.LayoutSeed, compressionModel);
            changeMask |= (uint)(snapshot.FragmentCount != baseline.FragmentCount ? 16 : 0);
            if ((changeMask & (1 << 4)) != 0)
                writer.WritePackedUIntDelta(snapshot.FragmentCount, baseline.FragmentCount, compressionModel);
            changeMask |= (uint)(snapshot.FragmentIndex != baseline.FragmentIndex ? 32 : 0);
            if ((changeMask & (1 << 5)) != 0)
                writer.WritePackedUIntDelta(snapshot.FragmentIndex, baseline.FragmentIndex, compressionModel);
            changeMask |= (uint)(snapshot.TeamId != baseline.TeamId ? 64 : 0);
            if ((changeMask & (1 << 6)) != 0)
                writer.WritePackedUIntDelta(snapshot.TeamId, baseline.TeamId, compressionModel);
            changeMask |= (uint)(snapshot.SourceScale != baseline.SourceScale ? 128 : 0);
            if ((changeMask & (1 << 7)) != 0)
                writer.WritePackedFloatDelta(snapshot.SourceScale, baseline.SourceScale, compressionModel);
            // The full mask is stored only after all field data is written. It goes to the same
            // offset and width that DeserializeGenerated reads.
            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 8);
        }

        /// <summary>
        /// Rebuilds snapshot from the stream. For each set bit, a packed delta is read against the
        /// baseline; for each clear bit, the baseline value is copied. Every field of snapshot is
        /// therefore assigned. The stream holds no field tags, so fields must be read in exactly
        /// the order they were written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void DeserializeGenerated(ref Unity.Collections.DataStreamReader reader, [ReadOnly] in Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The mask comes from changeMaskData, not from the reader, so it has to be in place
            // before this call.
            uint changeMask = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 8);
            if ((changeMask & (1 << 0)) != 0)
                snapshot.SourceKind = reader.ReadPackedUIntDelta(baseline.SourceKind, compressionModel);
            else
                snapshot.SourceKind = baseline.SourceKind;
            if ((changeMask & (1 << 1)) != 0)
                snapshot.LifetimeSeconds = reader.ReadPackedFloatDelta(baseline.LifetimeSeconds, compressionModel);
            else
                snapshot.LifetimeSeconds = baseline.LifetimeSeconds;
            if ((changeMask & (1 << 2)) != 0)
                snapshot.DefinitionId = reader.ReadPackedFixedString64Delta(baseline.DefinitionId, compressionModel);
            else
                snapshot.DefinitionId = baseline.DefinitionId;
            if ((changeMask & (1 << 3)) != 0)
                snapshot.LayoutSeed = reader.ReadPackedUIntDelta(baseline.LayoutSeed, compressionModel);
            else
                snapshot.LayoutSeed = baseline.LayoutSeed;
            if ((changeMask & (1 << 4)) != 0)
                snapshot.FragmentCount = reader.ReadPackedUIntDelta(baseline.FragmentCount, compressionModel);
            else
                snapshot.FragmentCount = baseline.FragmentCount;
            if ((changeMask & (1 << 5)) != 0)
                snapshot.FragmentIndex = reader.ReadPackedUIntDelta(baseline.FragmentIndex, compressionModel);
            else
                snapshot.FragmentIndex = baseline.FragmentIndex;
            if ((changeMask & (1 << 6)) != 0)
                snapshot.TeamId = reader.ReadPackedUIntDelta(baseline.TeamId, compressionModel);
            else
                snapshot.TeamId = baseline.TeamId;
            if ((changeMask & (1 << 7)) != 0)
                snapshot.SourceScale = reader.ReadPackedFloatDelta(baseline.SourceScale, compressionModel);
            else
                snapshot.SourceScale = baseline.SourceScale;
        }

        /// <summary>
        /// Public entry points cast raw snapshot and component pointers to typed refs. The caller
        /// must pass memory laid out as Snapshot or EVTATOR.DebrisVisual, because TypeCast does no
        /// checking.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in Unity.NetCode.GhostSerializerState serializerState, [NoAlias] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr component)
        {
            // TypeCast returns references into the passed memory, so the helper writes straight
            // into the snapshot buffer and reads the component where it lies.
            CopyToSnapshotGenerated(serializerState, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.DebrisVisual>(component));
        }

        /// <summary>
        /// Typed wrapper over CopyFromSnapshotGenerated, which writes into the component memory
        /// through the cast reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in Unity.NetCode.GhostDeserializerState serializerState, [NoAlias] System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly] System.IntPtr snapshotBefore, [NoAlias][ReadOnly] System.IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.DebrisVisual>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        /// <summary>
        /// Casts both pointers to Snapshot and stores only the resulting mask. Nothing is written
        /// to any stream here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        /// <summary>
        /// The three refs point into the caller's buffers, so the prediction overwrites the
        /// snapshot at snapshotData in place. The two baselines are only read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]System.IntPtr snapshotData, [NoAlias]System.IntPtr baseline1Data, [NoAlias]System.IntPtr baseline2Data, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// Encodes snapshot against a baseline predicted from baseline0, baseline1 and baseline2,
        /// instead of against baseline0 directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias][ReadOnly] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline0, [NoAlias][ReadOnly] System.IntPtr baseline1, [NoAlias][ReadOnly] System.IntPtr baseline2,
                ref Unity.NetCode.GhostDeltaPredictor predictor, [NoAlias][ReadOnly] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, [ReadOnly] in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Assigning the referenced Snapshot to a plain local makes a copy.
            // PredictDeltaGenerated then changes only this copy, and the memory behind baseline0
            // keeps its values.
            Snapshot baselinePredicted = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // After this call the integer fields hold predicted values, while the float and string
            // fields still hold baseline0's values.
            PredictDeltaGenerated(ref baselinePredicted, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Every field is written as a delta from baselinePredicted, so decoding gives the
            // right values only when it starts from the same predicted baseline.
            SerializeCombinedGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baselinePredicted, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Single-pass variant: computes and stores the change mask while writing, so no prior
        /// CalculateChangeMask call is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias][ReadOnly] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline, [NoAlias][ReadOnly] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, [ReadOnly] in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Two-pass variant: expects CalculateChangeMask to have already stored the mask for this
        /// snapshot and baseline at startOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias][ReadOnly] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline, [NoAlias][ReadOnly] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, [ReadOnly] in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// The parameter named changeMask is the pointer to mask storage, read at startOffset, and
        /// not a mask value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref Unity.Collections.DataStreamReader reader, [ReadOnly] in Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, [NoAlias] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline)
        {
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        /// <summary>
        /// Both pointers are cast to EVTATOR.DebrisVisual, so they must both address memory with
        /// that component's layout.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] System.IntPtr component, [NoAlias][ReadOnly] System.IntPtr backup)
        {
            RestoreFromBackupGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.DebrisVisual>(component), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.DebrisVisual>(backup));
        }

        /// <summary>
        /// Stays false until SetupFunctionPointers succeeds. Until then, GetState rebuilds s_State
        /// on every call.
        /// </summary>
        static bool s_StateInitialized;
        /// <summary>
        /// Static storage for the descriptor, shared by every caller once it is initialized.
        /// </summary>
        static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;

        /// <summary>
        /// Builds the descriptor on first successful use and returns the cached one afterwards. The
        /// two hash values, the sizes and the send settings are fixed for this component, and
        /// SetupFunctionPointers fills in the callbacks.
        /// </summary>
        internal static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if(!s_StateInitialized)
            {
                // A new descriptor replaces s_State on each uninitialized call, so a failed setup
                // leaves no callbacks from an earlier attempt. ChangeMaskBits here must equal the
                // constant ChangeMaskBits and the eight mask bits used above.
                s_State = new Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State
                {
                    GhostFieldsHash = 13160860237396028571,
                    ComponentType = Unity.Entities.ComponentType.ReadWrite<EVTATOR.DebrisVisual>(),
                    ComponentSize = UnsafeUtility.SizeOf<EVTATOR.DebrisVisual>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = 8,
                    PrefabType = Unity.NetCode.GhostPrefabType.All,
                    SendMask = Unity.NetCode.GhostSendType.OnlyInterpolatedClients | Unity.NetCode.GhostSendType.OnlyPredictedClients,
                    SendToOwner = Unity.NetCode.SendToOwnerType.All,
                    VariantHash = 11454041980986409980,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A zero-sized component type is recorded with ComponentSize 0 instead of the
                // value SizeOf reported.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The |= keeps a true result. A false result leaves the flag false, so the next
                // GetState call tries the setup again.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// Returns false without touching state unless the world's flags contain every bit of
        /// GameClient, GameServer or GameThinClient. Otherwise it stores the seven callbacks and
        /// returns true.
        /// </summary>
        static bool SetupFunctionPointers(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref SystemState systemState)
        {
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient && (systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer && (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
            {
                return false;
            }
            // Each pointer wraps one of the AOT_ static methods below. The delegate type must
            // match that method's signature for the pointer to be created.
            state.PostSerialize = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }
        /// <summary>
        /// Reached through the pointer SetupFunctionPointers stores in PostSerialize.
        /// MonoPInvokeCallback allows it to be called from native code in AOT builds, and
        /// DisableDirectCall turns off Burst's direct-call path for it.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // Passes a fresh default serializer and all batch arguments, unchanged, to
            // ComponentSerializationHelper.PostSerializeComponents.
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.DebrisVisual, Snapshot, PridaLor_DebrisVisualGhostComponentSerializer>.PostSerializeComponents(new PridaLor_DebrisVisualGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias]System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // Same pattern for the main serialize callback, except that compressionModel is passed
            // on by value here rather than by ref.
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.DebrisVisual, Snapshot, PridaLor_DebrisVisualGhostComponentSerializer>.SerializeComponents(new PridaLor_DebrisVisualGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            // Batch copy from components into snapshots. Unlike the serialize callbacks, the
            // serializer instance is passed as the last argument.
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.DebrisVisual, Snapshot, PridaLor_DebrisVisualGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_DebrisVisualGhostComponentSerializer());
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            // Batch copy in the other direction, with the same argument order as
            // AOT_CopyToSnapshot.
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.DebrisVisual, Snapshot, PridaLor_DebrisVisualGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_DebrisVisualGhostComponentSerializer());
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
            // Single-entity callbacks like this one call the public instance method directly
            // instead of going through ComponentSerializationHelper.
            new PridaLor_DebrisVisualGhostComponentSerializer().RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Forwards to PredictDelta, which overwrites the snapshot at snapshotData in place.
            new PridaLor_DebrisVisualGhostComponentSerializer().PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref Unity.Collections.DataStreamReader reader, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
        {
            // The delegate supplies snapshot and baseline first, while Deserialize takes the
            // reader first, so the arguments are reordered here. Swapping snapshotData and
            // baselineData would decode into the baseline buffer.
            new PridaLor_DebrisVisualGhostComponentSerializer().Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// The explicit IGhostSerializer members forward to the public methods of the same name, so
        /// interface calls and AOT_ callbacks share one implementation.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.CopyToSnapshot(
            in Unity.NetCode.GhostSerializerState serializerState,
            System.IntPtr snapshot,
            System.IntPtr component)
        {
            CopyToSnapshot(serializerState, snapshot, component);
        }

        /// <summary>
        /// Forwards all six arguments unchanged; the public method does the pointer casting.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.CopyFromSnapshot(
            in Unity.NetCode.GhostDeserializerState serializerState,
            System.IntPtr component,
            float snapshotInterpolationFactor,
            float snapshotInterpolationFactorRaw,
            System.IntPtr snapshotBefore,
            System.IntPtr snapshotAfter)
        {
            CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        /// <summary>
        /// Interface form of the single-pass serializer, which stores the change mask itself.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.SerializeCombined(
            System.IntPtr snapshot,
            System.IntPtr baseline,
            System.IntPtr changeMaskData,
            int startOffset,
            ref Unity.Collections.DataStreamWriter writer,
            in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Interface form of the predicted-baseline path. Because baseline0 is copied before
        /// prediction, the three baseline buffers passed in are not modified.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(
            System.IntPtr snapshot,
            System.IntPtr baseline0,
            System.IntPtr baseline1,
            System.IntPtr baseline2,
            ref Unity.NetCode.GhostDeltaPredictor predictor,
            System.IntPtr changeMaskData,
            int startOffset,
            ref Unity.Collections.DataStreamWriter writer,
            in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Interface form of the two-pass serializer, which relies on a mask already stored by
        /// CalculateChangeMask.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.Serialize(
            System.IntPtr snapshot,
            System.IntPtr baseline,
            System.IntPtr changeMaskData,
            int startOffset,
            ref Unity.Collections.DataStreamWriter writer,
            in Unity.Collections.StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Interface form of Deserialize. Here too, changeMask is the pointer to mask storage
        /// rather than a mask value.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.Deserialize(
            ref Unity.Collections.DataStreamReader reader,
            in Unity.Collections.StreamCompressionModel compressionModel,
            System.IntPtr changeMask,
            int startOffset,
            System.IntPtr snapshot,
            System.IntPtr baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}

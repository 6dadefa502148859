/*
 * Converts the PlayerDeathEventState component of a replicated ghost to and from a fixed-size
 * Snapshot record, and writes or reads that record as a delta against a baseline for Unity
 * NetCode. On send, component values are copied into a Snapshot. A ten-bit change mask then marks
 * which fields differ from the baseline, and only those fields are packed into the stream. On
 * receive, the same mask decides which fields are read and which are copied from the baseline. The
 * public pointer methods reinterpret raw buffers and forward to the private Snapshot methods, the
 * AOT_ entry points wrap them for use as function pointers, and GetState builds the registration
 * record once and caches it in static fields.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Burst;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Collections;
using Unity.Transforms;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Assertions;
using Unity.Entities.Serialization;
using Unity.NetCode.LowLevel.Unsafe;

namespace PridaLor
{
    /// <summary>
    /// The struct has no instance fields, only a constant and static fields, so any new instance
    /// behaves like any other; this is why each AOT_ entry point just creates a fresh one.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_PlayerDeathEventStateGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Per-ghost record kept for each snapshot; its size, not the component's, is reported as
        /// SizeInSnapshot and SnapshotSize. Both strings are FixedString64Bytes, so the record has
        /// the same size whatever the string contents.
        /// </summary>
        internal struct Snapshot
        {
            public uint Sequence;
            public FixedString64Bytes SourceName;
            /// <summary>
            /// Stored as uint so the unsigned delta writers and PredictInt can treat it like the
            /// other counters, while CopyFromSnapshotGenerated narrows it back to byte for the
            /// component.
            /// </summary>
            public uint HasSource;
            public int Level;
            public int PeakResources;
            public int DestroyedEnemyShips;
            public FixedString64Bytes WeaponDefinitionId;
            public uint StartedAtTick;
            public uint RevealDurationTicks;
            public uint DurationTicks;
        }

        /// <summary>
        /// One bit per Snapshot field, ten in all. The bit values 1 through 512 tested in
        /// CalculateChangeMaskGenerated, SerializeGenerated, SerializeCombinedGenerated and
        /// DeserializeGenerated must all fit in this count. Adding a field needs a new bit here and
        /// in all four methods.
        /// </summary>
        private const int ChangeMaskBits = 10;

        public int ChangeMaskSizeInBits => ChangeMaskBits;
        /// <summary>
        /// True because the component has replicated fields, so NetCode calls the copy and
        /// serialize methods below.
        /// </summary>
        public bool HasGhostFields => true;
        /// <summary>
        /// Taken from the Snapshot layout, so it follows any change to the record's fields.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        /// <summary>
        /// Process-wide cache shared by every world; it turns true only after SetupFunctionPointers
        /// succeeded.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// Registration record returned by GetState, built once and reused on later calls.
        /// </summary>
        private static GhostComponentSerializer.State s_State;

        /// <summary>
        /// Copies each component field into the snapshot one to one. HasSource widens here to the
        /// uint that Snapshot stores.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState,
            ref Snapshot snapshot,
            ref global::EVTATOR.PlayerDeathEventState component)
        {
            snapshot.Sequence = component.Sequence;
            snapshot.SourceName = component.SourceName;
            snapshot.HasSource = component.HasSource;
            snapshot.Level = component.Level;
            snapshot.PeakResources = component.PeakResources;
            snapshot.DestroyedEnemyShips = component.DestroyedEnemyShips;
            snapshot.WeaponDefinitionId = component.WeaponDefinitionId;
            snapshot.StartedAtTick = component.StartedAtTick;
            snapshot.RevealDurationTicks = component.RevealDurationTicks;
            snapshot.DurationTicks = component.DurationTicks;
        }

        /// <summary>
        /// Writes the received snapshot back into the component on the receiving side.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState,
            ref global::EVTATOR.PlayerDeathEventState component,
            float snapshotInterpolationFactor,
            float snapshotInterpolationFactorRaw,
            ref Snapshot snapshotBefore,
            ref Snapshot snapshotAfter)
        {
            // Every field is taken as is from snapshotBefore, with no blending between snapshots.
            component.Sequence = snapshotBefore.Sequence;
            component.SourceName = snapshotBefore.SourceName;
            // The unchecked byte cast keeps only the low eight bits of the stored uint, which
            // matches the value copied in, since it came from the component.
            component.HasSource = (byte)snapshotBefore.HasSource;
            component.Level = snapshotBefore.Level;
            component.PeakResources = snapshotBefore.PeakResources;
            component.DestroyedEnemyShips = snapshotBefore.DestroyedEnemyShips;
            component.WeaponDefinitionId = snapshotBefore.WeaponDefinitionId;
            component.StartedAtTick = snapshotBefore.StartedAtTick;
            component.RevealDurationTicks = snapshotBefore.RevealDurationTicks;
            component.DurationTicks = snapshotBefore.DurationTicks;
        }

        /// <summary>
        /// Rolls the component back to a saved copy of the same component type, so HasSource needs
        /// no cast here, unlike in CopyFromSnapshotGenerated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref global::EVTATOR.PlayerDeathEventState component, ref global::EVTATOR.PlayerDeathEventState backup)
        {
            component.Sequence = backup.Sequence;
            component.SourceName = backup.SourceName;
            component.HasSource = backup.HasSource;
            component.Level = backup.Level;
            component.PeakResources = backup.PeakResources;
            component.DestroyedEnemyShips = backup.DestroyedEnemyShips;
            component.WeaponDefinitionId = backup.WeaponDefinitionId;
            component.StartedAtTick = backup.StartedAtTick;
            component.RevealDurationTicks = backup.RevealDurationTicks;
            component.DurationTicks = backup.DurationTicks;
        }

        /// <summary>
        /// Replaces each numeric field of snapshot with a value PredictInt derives from the two
        /// older baselines; the delta is then written against this prediction instead of a plain
        /// baseline.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // Only the eight numeric fields are predicted, while SourceName and WeaponDefinitionId
            // keep the values already in snapshot. Unsigned fields are cast to int and back in an
            // unchecked context, so a tick such as 3000000000 goes through PredictInt as a
            // negative int and is cast back to uint afterwards.
            snapshot.Sequence = (uint)predictor.PredictInt((int)snapshot.Sequence, (int)baseline1.Sequence, (int)baseline2.Sequence);
            snapshot.HasSource = (uint)predictor.PredictInt((int)snapshot.HasSource, (int)baseline1.HasSource, (int)baseline2.HasSource);
            snapshot.Level = predictor.PredictInt(snapshot.Level, baseline1.Level, baseline2.Level);
            snapshot.PeakResources = predictor.PredictInt(snapshot.PeakResources, baseline1.PeakResources, baseline2.PeakResources);
            snapshot.DestroyedEnemyShips = predictor.PredictInt(snapshot.DestroyedEnemyShips, baseline1.DestroyedEnemyShips, baseline2.DestroyedEnemyShips);
            snapshot.StartedAtTick = (uint)predictor.PredictInt((int)snapshot.StartedAtTick, (int)baseline1.StartedAtTick, (int)baseline2.StartedAtTick);
            snapshot.RevealDurationTicks = (uint)predictor.PredictInt((int)snapshot.RevealDurationTicks, (int)baseline1.RevealDurationTicks, (int)baseline2.RevealDurationTicks);
            snapshot.DurationTicks = (uint)predictor.PredictInt((int)snapshot.DurationTicks, (int)baseline1.DurationTicks, (int)baseline2.DurationTicks);
        }

        /// <summary>
        /// Compares snapshot with baseline field by field and stores the resulting bits in the
        /// shared change-mask buffer for SerializeGenerated to read later.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot,[NoAlias] ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Bit values are 1 Sequence, 2 SourceName, 4 HasSource, 8 Level, 16 PeakResources, 32
            // DestroyedEnemyShips, 64 WeaponDefinitionId, 128 StartedAtTick, 256
            // RevealDurationTicks and 512 DurationTicks. If only Level and DurationTicks differ,
            // the mask is 8 | 512 = 520.
            uint changeMask = 0;
            // Plain assignment rather than |=, so the mask starts from this bit alone. Each later
            // line only ORs in a higher bit.
            changeMask = (uint)((snapshot.Sequence != baseline.Sequence) ? 1 : 0);
            // The string test runs the other way round from the numeric ones: Equals true gives 0,
            // and a difference sets 2.
            changeMask |= (uint)((snapshot.SourceName.Equals(baseline.SourceName)) ? 0 : 2);
            changeMask |= (uint)((snapshot.HasSource != baseline.HasSource) ? 4 : 0);
            changeMask |= (uint)((snapshot.Level != baseline.Level) ? 8 : 0);
            changeMask |= (uint)((snapshot.PeakResources != baseline.PeakResources) ? 16 : 0);
            changeMask |= (uint)((snapshot.DestroyedEnemyShips != baseline.DestroyedEnemyShips) ? 32 : 0);
            changeMask |= (uint)((snapshot.WeaponDefinitionId.Equals(baseline.WeaponDefinitionId)) ? 0 : 64);
            changeMask |= (uint)((snapshot.StartedAtTick != baseline.StartedAtTick) ? 128 : 0);
            changeMask |= (uint)((snapshot.RevealDurationTicks != baseline.RevealDurationTicks) ? 256 : 0);
            changeMask |= (uint)((snapshot.DurationTicks != baseline.DurationTicks) ? 512 : 0);
            // Stores exactly ChangeMaskBits bits at startOffset, so neighbouring components' bits
            // in the same buffer are not affected.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Writes one packed delta for each set mask bit, in ascending bit order.
        /// DeserializeGenerated must read in that same order, because no field tags are written.
        /// With mask 520 it writes the Level delta and then the DurationTicks delta, and nothing
        /// else.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot,[NoAlias] ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer,
            [ReadOnly] in StreamCompressionModel compressionModel)
        {
            // Reads the bits CalculateChangeMaskGenerated stored for this component. Both methods
            // must see the same snapshot and baseline, or a field could be skipped or sent without
            // need.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedUIntDelta(snapshot.Sequence, baseline.Sequence, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFixedString64Delta(snapshot.SourceName, baseline.SourceName, compressionModel);
            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedUIntDelta(snapshot.HasSource, baseline.HasSource, compressionModel);
            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedIntDelta(snapshot.Level, baseline.Level, compressionModel);
            if ((changeMask & (1 << 4)) != 0)
                writer.WritePackedIntDelta(snapshot.PeakResources, baseline.PeakResources, compressionModel);
            if ((changeMask & (1 << 5)) != 0)
                writer.WritePackedIntDelta(snapshot.DestroyedEnemyShips, baseline.DestroyedEnemyShips, compressionModel);
            if ((changeMask & (1 << 6)) != 0)
                writer.WritePackedFixedString64Delta(snapshot.WeaponDefinitionId, baseline.WeaponDefinitionId, compressionModel);
            if ((changeMask & (1 << 7)) != 0)
                writer.WritePackedUIntDelta(snapshot.StartedAtTick, baseline.StartedAtTick, compressionModel);
            if ((changeMask & (1 << 8)) != 0)
                writer.WritePackedUIntDelta(snapshot.RevealDurationTicks, baseline.RevealDurationTicks, compressionModel);
            if ((changeMask & (1 << 9)) != 0)
                writer.WritePackedUIntDelta(snapshot.DurationTicks, baseline.DurationTicks, compressionModel);
        }

        /// <summary>
        /// Does the work of CalculateChangeMaskGenerated and SerializeGenerated in a single pass:
        /// each bit is computed and its field written at once. The stream order matches
        /// SerializeGenerated, so DeserializeGenerated can read the output of either method.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot,[NoAlias] ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer,
            [ReadOnly] in StreamCompressionModel compressionModel)
        {
            uint changeMask = 0;
            changeMask = (uint)((snapshot.Sequence != baseline.Sequence) ? 1 : 0);
            // Testing the running mask against only this bit is correct because the bit was set
            // just before, and later fields only add higher bits.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedUIntDelta(snapshot.Sequence, baseline.Sequence, compressionModel);
            changeMask |= (uint)((snapshot.SourceName.Equals(baseline.SourceName)) ? 0 : 2);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFixedString64Delta(snapshot.SourceName, baseline.SourceName, compressionModel);
            changeMask |= (uint)((snapshot.HasSource != baseline.HasSource) ? 4 : 0);
            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedUIntDelta(snapshot.HasSource, baseline.HasSource, compressionModel);
            changeMask |= (uint)((snapshot.Level != baseline.Level) ? 8 : 0);
            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedIntDelta(snapshot.Level, baseline.Level, compressionModel);
            changeMask |= (uint)((snapshot.PeakResources != baseline.PeakResources) ? 16 : 0);
            if ((changeMask & (1 << 4)) != 0)
                writer.WritePackedIntDelta(snapshot.PeakResources, baseline.PeakResources, compressionModel);
            changeMask |= (uint)((snapshot.DestroyedEnemyShips != baseline.DestroyedEnemyShips) ? 32 : 0);
            if ((changeMask & (1 << 5)) != 0)
                writer.WritePackedIntDelta(snapshot.DestroyedEnemyShips, baseline.DestroyedEnemyShips, compressionModel);
            // Same inverted Equals test as for SourceName: equal strings leave bit 64 clear.
            changeMask |= (uint)((snapshot.WeaponDefinitionId.Equals(baseline.WeaponDefinitionId)) ? 0 : 64);
            if ((changeMask & (1 << 6)) != 0)
                writer.WritePackedFixedString64Delta(snapshot.WeaponDefinitionId, baseline.WeaponDefinitionId, compressionModel);
            changeMask |= (uint)((snapshot.StartedAtTick != baseline.StartedAtTick) ? 128 : 0);
            if ((changeMask & (1 << 7)) != 0)
                writer.WritePackedUIntDelta(snapshot.StartedAtTick, baseline.StartedAtTick, compressionModel);
            changeMask |= (uint)((snapshot.RevealDurationTicks != baseline.RevealDurationTicks) ? 256 : 0);
            if ((changeMask & (1 << 8)) != 0)
                writer.WritePackedUIntDelta(snapshot.RevealDurationTicks, baseline.RevealDurationTicks, compressionModel);
            changeMask |= (uint)((snapshot.DurationTicks != baseline.DurationTicks) ? 512 : 0);
            if ((changeMask & (1 << 9)) != 0)
                writer.WritePackedUIntDelta(snapshot.DurationTicks, baseline.DurationTicks, compressionModel);
            // The mask is stored only after all fields are written, so the buffer afterwards
            // records exactly which fields went into the stream.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Rebuilds a full Snapshot from the stream and the baseline, using the change mask the
        /// caller has already filled in.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader,
            [ReadOnly] in StreamCompressionModel compressionModel,
            IntPtr changeMaskData,
            int startOffset,
            ref Snapshot snapshot,
            ref Snapshot baseline)
        {
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // A clear bit copies the baseline value, so every snapshot field is assigned whatever
            // the mask holds. Bits 0 to 9 are handled in the same order the writers used.
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Sequence = reader.ReadPackedUIntDelta(baseline.Sequence, compressionModel);
            else
                snapshot.Sequence = baseline.Sequence;
            if ((changeMask & (1 << 1)) != 0)
                snapshot.SourceName = reader.ReadPackedFixedString64Delta(baseline.SourceName, compressionModel);
            else
                snapshot.SourceName = baseline.SourceName;
            if ((changeMask & (1 << 2)) != 0)
                snapshot.HasSource = reader.ReadPackedUIntDelta(baseline.HasSource, compressionModel);
            else
                snapshot.HasSource = baseline.HasSource;
            if ((changeMask & (1 << 3)) != 0)
                snapshot.Level = reader.ReadPackedIntDelta(baseline.Level, compressionModel);
            else
                snapshot.Level = baseline.Level;
            if ((changeMask & (1 << 4)) != 0)
                snapshot.PeakResources = reader.ReadPackedIntDelta(baseline.PeakResources, compressionModel);
            else
                snapshot.PeakResources = baseline.PeakResources;
            if ((changeMask & (1 << 5)) != 0)
                snapshot.DestroyedEnemyShips = reader.ReadPackedIntDelta(baseline.DestroyedEnemyShips, compressionModel);
            else
                snapshot.DestroyedEnemyShips = baseline.DestroyedEnemyShips;
            if ((changeMask & (1 << 6)) != 0)
                snapshot.WeaponDefinitionId = reader.ReadPackedFixedString64Delta(baseline.WeaponDefinitionId, compressionModel);
            else
                snapshot.WeaponDefinitionId = baseline.WeaponDefinitionId;
            if ((changeMask & (1 << 7)) != 0)
                snapshot.StartedAtTick = reader.ReadPackedUIntDelta(baseline.StartedAtTick, compressionModel);
            else
                snapshot.StartedAtTick = baseline.StartedAtTick;
            if ((changeMask & (1 << 8)) != 0)
                snapshot.RevealDurationTicks = reader.ReadPackedUIntDelta(baseline.RevealDurationTicks, compressionModel);
            else
                snapshot.RevealDurationTicks = baseline.RevealDurationTicks;
            if ((changeMask & (1 << 9)) != 0)
                snapshot.DurationTicks = reader.ReadPackedUIntDelta(baseline.DurationTicks, compressionModel);
            else
                snapshot.DurationTicks = baseline.DurationTicks;
        } 

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState,[NoAlias] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr component)
        {
            // TypeCast at offset 0 reinterprets the raw pointers as refs to Snapshot and to the
            // component, so the caller must pass buffers with exactly those layouts.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<global::EVTATOR.PlayerDeathEventState>(component, 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]  IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly] IntPtr snapshotBefore, [NoAlias][ReadOnly] IntPtr snapshotAfter)
        {
            // Forwards the interpolation factors and both snapshot pointers unchanged.
            CopyFromSnapshotGenerated(in serializerState,
                ref GhostComponentSerializer.TypeCast<global::EVTATOR.PlayerDeathEventState>(component, 0),
                snapshotInterpolationFactor,
                snapshotInterpolationFactorRaw,
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0),
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Both pointers are read as Snapshot records, and only changeMaskData is written.
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // These are refs, so the prediction writes straight into the buffer at snapshotData.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly] [NoAlias] IntPtr snapshot, [ReadOnly] [NoAlias] IntPtr baseline0, [ReadOnly] [NoAlias] IntPtr baseline1, [ReadOnly] [NoAlias] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias] [ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer,
            [ReadOnly] in StreamCompressionModel compressionModel)
        {
            // Assigning TypeCast's ref result to var makes a local copy of baseline0, so the
            // prediction changes only this copy and the stored baseline stays as it was.
            var predictedBaselinePtr = GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            PredictDeltaGenerated(ref predictedBaselinePtr, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
            // Deltas are then taken against the predicted values. If the prediction for a counter
            // equals its new value, that bit stays clear and nothing is written for the field.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref predictedBaselinePtr,changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly] [NoAlias] IntPtr snapshot, [ReadOnly] [NoAlias] IntPtr baseline, [NoAlias] [ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [ReadOnly] in StreamCompressionModel compressionModel)
        {
            // Single-pass path that fills in the change mask while writing, with a plain baseline
            // and no prediction.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly] [NoAlias] IntPtr snapshot, [ReadOnly] [NoAlias] IntPtr baseline, [NoAlias] [ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer,
            [ReadOnly] in StreamCompressionModel compressionModel)
        {
            // Two-pass path that relies on CalculateChangeMask having filled changeMaskData for
            // the same snapshot and baseline.
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader,
            [ReadOnly] in StreamCompressionModel compressionModel,
            IntPtr changeMask,
            int startOffset,
            [NoAlias] IntPtr snapshot,
            [ReadOnly] [NoAlias] IntPtr baseline)
        {
            // The snapshot pointer is written and the baseline pointer is only read.
            DeserializeGenerated(ref reader,
                compressionModel,
                changeMask,
                startOffset,
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0),
                ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [ReadOnly] [NoAlias] IntPtr backup)
        {
            // Both pointers are reinterpreted as the component type, since the backup has the
            // component's layout rather than the Snapshot's.
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<global::EVTATOR.PlayerDeathEventState>(component, 0), ref GhostComponentSerializer.TypeCast<global::EVTATOR.PlayerDeathEventState>(backup, 0));
        }

        /// <summary>
        /// Returns the registration record, building it on first use and caching it for later
        /// calls.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // The flag becomes true only when SetupFunctionPointers succeeds. In a world without
            // server or client flags, the record is rebuilt on each call and returned without
            // function pointers. The |= keeps the flag true once it has been set.
            if (!s_StateInitialized)
            {
                // Sizes and the mask width come from the structs and the ChangeMaskBits constant,
                // so they stay consistent with the methods above. Sending is to all clients and
                // predicted clients, including the owner.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 7828016157329632824ul,
                    ComponentType = ComponentType.ReadWrite<global::EVTATOR.PlayerDeathEventState>(),
                    ComponentSize = UnsafeUtility.SizeOf<global::EVTATOR.PlayerDeathEventState>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients | GhostSendType.OnlyPredictedClients,
                    SendToOwner = SendToOwnerType.SendToOwner,
                    VariantHash = 5130815712663405578ul,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // Zero-sized component types report a size of 0 in place of the value from SizeOf.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// Attaches the AOT_ entry points to the record and reports whether it did so.
        /// </summary>
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Returns false unless the world carries the GameServer, GameClient or GameThinClient
            // flag. Each test requires every bit of that flag to be set.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer
                && (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) !=
                WorldFlags.GameClient
                && (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) !=
                WorldFlags.GameThinClient)
                return false;
            // Each pointer wraps a static AOT_ method. The Burst and MonoPInvokeCallback
            // attributes on those methods let them be called through function pointers.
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
        /// Burst-compiled with DisableDirectCall and marked as a MonoPInvokeCallback, so it can be
        /// called through a function pointer. The helper processes count entries, stepping through
        /// the buffers by the given offsets and strides.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer,
            ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            ComponentSerializationHelper<global::EVTATOR.PlayerDeathEventState, Snapshot, PridaLor_PlayerDeathEventStateGhostComponentSerializer>.PostSerializeComponents(new PridaLor_PlayerDeathEventStateGhostComponentSerializer(),
                snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit
                );
        }
        
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer,
            ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Batch serialization over count entries. Each entry's delta is taken against its
            // matching baseline from the baselines buffer.
            ComponentSerializationHelper<global::EVTATOR.PlayerDeathEventState, Snapshot, PridaLor_PlayerDeathEventStateGhostComponentSerializer>.SerializeComponents(new PridaLor_PlayerDeathEventStateGhostComponentSerializer(),
                stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit
                );
        }
        
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Copies count components into their snapshot slots. componentStride and
            // snapshotStride give the spacing between entries.
            ComponentSerializationHelper<global::EVTATOR.PlayerDeathEventState, Snapshot, PridaLor_PlayerDeathEventStateGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_PlayerDeathEventStateGhostComponentSerializer());
        }
        
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Reverse of AOT_CopyToSnapshot: fills count components from the snapshot slots.
            ComponentSerializationHelper<global::EVTATOR.PlayerDeathEventState, Snapshot, PridaLor_PlayerDeathEventStateGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_PlayerDeathEventStateGhostComponentSerializer());
        }
        
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            // A fresh instance is enough because the struct carries no instance state.
            var serializer = new PridaLor_PlayerDeathEventStateGhostComponentSerializer();
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            var serializer = new PridaLor_PlayerDeathEventStateGhostComponentSerializer();
            // Runs the prediction in place on snapshotData.
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);

        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
    private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, 
        ref DataStreamReader reader,
        ref StreamCompressionModel compressionModel,
        IntPtr changeMaskData, int startOffset)
    {
        // Like the other entry points, creates a fresh stateless instance and forwards to it.
        var serializer = new PridaLor_PlayerDeathEventStateGhostComponentSerializer();

        
        // Deserialize expects the mask before the snapshot and baseline, while this entry point
        // receives snapshotData and baselineData first. The arguments are reordered here to fit.
        serializer.Deserialize(ref reader, compressionModel,
            changeMaskData, startOffset, 
                snapshotData, baselineData);
    }
}
}

/*
 * Converts one ghost component holding a float2 between its live form and a two-float snapshot,
 * and writes or reads that snapshot as packed float deltas against a baseline. The public IntPtr
 * methods reinterpret raw memory as Snapshot or component references and forward to the static
 * helpers that do the work. GetState builds one process-wide State once and fills it with function
 * pointers to the AOT_ wrappers, which hand whole batches to ComponentSerializationHelper.
 * Serialize needs CalculateChangeMask to have written the mask first; SerializeCombined computes
 * and stores the mask itself. Deserialize must read fields in the same order and under the same
 * mask as the writer.
 */
using System;
using System.Runtime.CompilerServices;
using AOT;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;

namespace PridaLor
{
    /// <summary>
    /// Snapshot serializer for EVTATOR.WeaponMountOffset. It copies the float2 into a snapshot,
    /// builds a one-bit change mask, and writes and reads packed float deltas against a baseline.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_WeaponMountOffsetGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Holds the two float lanes of the component side by side. Its size feeds both
        /// SizeInSnapshot and State.SnapshotSize, so adding a field changes the snapshot layout and
        /// needs matching changes in the mask, serialize and deserialize helpers.
        /// </summary>
        internal struct Snapshot
        {
            public float Value_x;
            public float Value_y;
        }
        
        /// <summary>
        /// Both fields share this single bit, so every mask read and write below uses width 1 at
        /// startOffset + 0; raising this value requires changing those calls to match.
        /// </summary>
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// Static, so shared by every instance and every world in the process; it only turns true
        /// once SetupFunctionPointers has succeeded.
        /// </summary>
        private static bool          s_StateInitialized;
        /// <summary>
        /// Cached result of GetState, returned by value on every call after the first build.
        /// </summary>
        private static GhostComponentSerializer.State s_State;
        public int   ChangeMaskSizeInBits{ get => ChangeMaskBits; }
        public bool  HasGhostFields { get => true; }
        public int   SizeInSnapshot { get => UnsafeUtility.SizeOf<Snapshot>(); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.WeaponMountOffset component)
        {
            // Splits the float2 into two plain floats so each lane can be compared and
            // delta-encoded separately.
            snapshot.Value_x = component.Value.x;
            snapshot.Value_y = component.Value.y;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref EVTATOR.WeaponMountOffset component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Reads only snapshotBefore; neither interpolation factor nor snapshotAfter is used,
            // so the component takes the earlier snapshot's value exactly.
            component.Value = new float2(snapshotBefore.Value_x, snapshotBefore.Value_y);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void RestoreFromBackupGenerated(ref EVTATOR.WeaponMountOffset component, ref EVTATOR.WeaponMountOffset backup)
        {
            // Copies both lanes from the backup, restoring the whole float2.
            component.Value.x = backup.Value.x;
            component.Value.y = backup.Value.y;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Either lane differing sets the same bit 0. For example, x equal and y changed gives
            // mask 1, and both equal gives mask 0. Comparison is exact float equality.
            uint changeMask = (0
                  | (snapshot.Value_x == baseline.Value_x ? 0 : (1u << 0))
                  | (snapshot.Value_y == baseline.Value_y ? 0 : (1u << 0))
                );
            // Stores the single bit at startOffset so that Serialize can read it back at the same
            // position.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset + 0, 1);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Depends on CalculateChangeMask having already written this bit for the same
            // changeMaskData and startOffset; a stale bit would write the wrong set of values.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset + 0, 1);
            // With the bit set, both lanes are written even if only one changed; an unchanged x is
            // then encoded as a zero delta against its baseline.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Same comparison as CalculateChangeMaskGenerated, done inline so this path needs no
            // earlier mask pass.
            uint changeMask = (0
                  | (snapshot.Value_x == baseline.Value_x ? 0 : (1u << 0))
                  | (snapshot.Value_y == baseline.Value_y ? 0 : (1u << 0))
                );
            // Writes x before y; DeserializeGenerated reads in that same order, so swapping one
            // side desynchronises the stream.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
            // The mask is stored after the data has been written, so the recorded bit matches
            // exactly what went into the stream.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset + 0, 1);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, [NoAlias] IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The bit here must equal the one the writer used, or the reader would consume a
            // different number of packed values than were written.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset + 0, 1);
            // When the bit is set, each lane is rebuilt by adding the decoded delta to its
            // baseline value.
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Value_x = reader.ReadPackedFloatDelta(baseline.Value_x, compressionModel);
            else
                snapshot.Value_x = baseline.Value_x;
            // Reads y after x, matching the writer's order.
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Value_y = reader.ReadPackedFloatDelta(baseline.Value_y, compressionModel);
            else
                snapshot.Value_y = baseline.Value_y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias] [ReadOnly] IntPtr component)
        {
            // TypeCast reinterprets the raw pointers as references with no checks, so callers must
            // pass memory laid out as Snapshot and as the component respectively.
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<EVTATOR.WeaponMountOffset>(component));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias] [ReadOnly] IntPtr snapshotBefore, [NoAlias] [ReadOnly] IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<EVTATOR.WeaponMountOffset>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias] [ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // The three references alias the caller's memory, so any change the predictor makes
            // lands in snapshotData directly.
            ref Snapshot snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref Snapshot baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref Snapshot baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias] [ReadOnly] IntPtr baseline0, [NoAlias] [ReadOnly] IntPtr baseline1, [NoAlias] [ReadOnly] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias] [ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Copies baseline0 by value so that prediction works on a local Snapshot and leaves
            // the baseline memory untouched.
            Snapshot predictedBaseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // Baselines 1 and 2 are the inputs to the prediction; with PredictDeltaGenerated
            // empty, predictedBaseline stays equal to baseline0.
            PredictDeltaGenerated(ref predictedBaseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Encodes against the predicted baseline and writes the mask in the same pass, so no
            // separate CalculateChangeMask call is needed here.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref predictedBaseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias] [ReadOnly] IntPtr baseline, [NoAlias] [ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Entry point for computing the mask and writing the data in a single step.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias] [ReadOnly] IntPtr baseline, [NoAlias] [ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Entry point for writing only; it relies on the mask already present in
            // changeMaskData.
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias] [ReadOnly] IntPtr baseline)
        {
            // Parameter order differs from the helper's: the reader and model come first, and the
            // snapshot and baseline come last.
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias] [ReadOnly] IntPtr backup)
        {
            // Both pointers are read as the component type, not as Snapshot, since a backup holds
            // a raw component copy.
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<EVTATOR.WeaponMountOffset>(component), ref GhostComponentSerializer.TypeCast<EVTATOR.WeaponMountOffset>(backup));
        }
        /// <summary>
        /// Builds the State once per process. The numeric hashes identify the field layout and
        /// variant and are kept as literals. SendMask combines two send types, and
        /// SerializationStrategyIndex is left at -1.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                    {
                        GhostFieldsHash = 12191065282861156174,
                        ComponentType = ComponentType.ReadWrite<EVTATOR.WeaponMountOffset>(),
                        ComponentSize = UnsafeUtility.SizeOf<EVTATOR.WeaponMountOffset>(),
                        SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                        ChangeMaskBits = ChangeMaskBits,
                        PrefabType = GhostPrefabType.All,
                        SendMask = GhostSendType.AllClients | GhostSendType.OnlyPredictedClients,
                        SendToOwner = SendToOwnerType.All,
                        VariantHash = 17330857944337432750UL,
                        SerializationStrategyIndex = -1,
                        SerializesEnabledBit = 0,
                    };
                // Forces the size to 0 when the component type has no data, so nothing is copied
                // for it.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The |= only sets the flag once setup succeeds. If the world is not a client or
                // server, the flag stays false and the next call rebuilds the State. s_State is
                // still returned, but without function pointers.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }
        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Returns false unless the world carries at least one of the GameServer, GameClient or
            // GameThinClient flags. For example, a world with none of the three skips the pointer
            // setup.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
                return false;
            // Each pointer wraps one static AOT_ method below, so the batch code can call into
            // this type through a portable function pointer instead of through an interface.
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
        /// DisableDirectCall keeps the method reachable only through its function pointer, and
        /// MonoPInvokeCallback marks it as callable from native code on AOT platforms.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // A fresh default instance is passed because the struct has no instance fields; all
            // state it needs comes in through the pointers and counts.
            ComponentSerializationHelper<EVTATOR.WeaponMountOffset, Snapshot, PridaLor_WeaponMountOffsetGhostComponentSerializer>.PostSerializeComponents(new PridaLor_WeaponMountOffsetGhostComponentSerializer(),  snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // The helper walks count entities spaced snapshotStride apart and uses this type's
            // methods for each entity.
            ComponentSerializationHelper<EVTATOR.WeaponMountOffset, Snapshot, PridaLor_WeaponMountOffsetGhostComponentSerializer>.SerializeComponents(new PridaLor_WeaponMountOffsetGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Copies count components spaced componentStride apart into snapshots spaced
            // snapshotStride apart, starting at snapshotOffset.
            ComponentSerializationHelper<EVTATOR.WeaponMountOffset, Snapshot, PridaLor_WeaponMountOffsetGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_WeaponMountOffsetGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Reverse of the batch above: it fills components from their snapshots through
            // CopyFromSnapshot.
            ComponentSerializationHelper<EVTATOR.WeaponMountOffset, Snapshot, PridaLor_WeaponMountOffsetGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_WeaponMountOffsetGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            // A default instance is enough because the serializer carries no per-instance data.
            PridaLor_WeaponMountOffsetGhostComponentSerializer impl = default;
            impl.RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Forwards to PredictDelta, which changes snapshotData in place when prediction does
            // anything.
            PridaLor_WeaponMountOffsetGhostComponentSerializer impl = default;
            impl.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            // Swaps the argument order from the delegate's shape into the one Deserialize expects.
            PridaLor_WeaponMountOffsetGhostComponentSerializer impl = default;
            impl.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// Explicit interface members forward to the public methods of the same name; the casts
        /// leave the pointers unchanged.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(serializerState, (IntPtr) snapshot, (IntPtr) component);
        }
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            // Passes both interpolation factors through unchanged, though only snapshotBefore is
            // used further down.
            CopyFromSnapshot(serializerState, (IntPtr) component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, (IntPtr) snapshotBefore, (IntPtr) snapshotAfter);
        }
        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Callers reaching this struct through the interface get the same behaviour as a
            // direct call.
            SerializeCombined((IntPtr) snapshot, (IntPtr) baseline, (IntPtr) changeMaskData, startOffset, ref writer, in compressionModel);
        }
        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Keeps the baseline0, baseline1, baseline2 order that SerializeWithPredictedBaseline
            // uses for prediction.
            SerializeWithPredictedBaseline((IntPtr) snapshot, (IntPtr) baseline0, (IntPtr) baseline1, (IntPtr) baseline2, ref predictor, (IntPtr) changeMaskData, startOffset, ref writer, in compressionModel);
        }
        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Like the direct Serialize, this needs the mask to be present already.
            Serialize((IntPtr) snapshot, (IntPtr) baseline, (IntPtr) changeMaskData, startOffset, ref writer, in compressionModel);
        }
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline)
        {
            // Must be paired with the writer that used the same mask layout and field order.
            Deserialize(ref reader, in compressionModel, (IntPtr)changeMask, startOffset, (IntPtr) snapshot, (IntPtr) baseline);
        }
    }
}

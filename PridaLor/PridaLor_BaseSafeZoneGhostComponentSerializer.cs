/*
 * Replicates one float, Radius, of EVTATOR.BaseSafeZone by way of a fixed-layout Snapshot. When
 * sending, Radius is copied from the component into a Snapshot. A one-bit change mask then records
 * whether it differs from a baseline snapshot, and the value is written as a packed delta only
 * when that bit is set. When receiving, the same bit chooses between decoding the delta and
 * copying the baseline, and the snapshot value is later copied back into the component. GetState
 * builds a descriptor once, caches it in static fields, and attaches the static AOT_ entry points,
 * which forward to the instance methods or to ComponentSerializationHelper.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.NetCode.LowLevel.Unsafe;

namespace PridaLor
{
    /// <summary>
    /// Serializer that replicates the Radius field of EVTATOR.BaseSafeZone. The struct holds no
    /// instance state, so the static entry points below use default or newly built instances.
    /// </summary>
    [BurstCompile]
    public unsafe struct PridaLor_BaseSafeZoneGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Wire-side copy of the component: its single field is the only data stored per entity, so
        /// SizeInSnapshot and the State's SnapshotSize both equal the size of one float field.
        /// </summary>
        internal struct Snapshot
        {
            
                /// <summary>
                /// Compared, delta-encoded and restored by every method below; adding a field here
                /// means extending each of them and ChangeMaskBits together.
                /// </summary>
                public float Radius;
        }
        /// <summary>
        /// One bit per replicated field; bit 0 stands for Radius.
        /// </summary>
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// Static entry points like this one exist so a function pointer can be made from them in
        /// SetupFunctionPointers; because the struct has no state, a default instance is passed
        /// through to the helper.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            ComponentSerializationHelper<global::EVTATOR.BaseSafeZone, Snapshot, PridaLor_BaseSafeZoneGhostComponentSerializer>.PostSerializeComponents(default(PridaLor_BaseSafeZoneGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        /// <summary>
        /// Serializes a batch of count components through the helper, handing it this serializer so
        /// the per-entity calls land in CopyToSnapshot, CalculateChangeMask and the Serialize
        /// variants below.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            ComponentSerializationHelper<global::EVTATOR.BaseSafeZone, Snapshot, PridaLor_BaseSafeZoneGhostComponentSerializer>.SerializeComponents(default(PridaLor_BaseSafeZoneGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        /// <summary>
        /// Batch copy from component memory into snapshot slots spaced snapshotStride apart, each
        /// entity going through CopyToSnapshot.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<global::EVTATOR.BaseSafeZone, Snapshot, PridaLor_BaseSafeZoneGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_BaseSafeZoneGhostComponentSerializer));
        }

        /// <summary>
        /// Batch copy from snapshot slots back into components spaced componentStride apart, each
        /// entity going through CopyFromSnapshot.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<global::EVTATOR.BaseSafeZone, Snapshot, PridaLor_BaseSafeZoneGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_BaseSafeZoneGhostComponentSerializer));
        }

        /// <summary>
        /// Builds a fresh instance and forwards to RestoreFromBackup, which overwrites the live
        /// Radius with the backed-up one.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
            new PridaLor_BaseSafeZoneGhostComponentSerializer().RestoreFromBackup(componentData, backupData);
        }
        /// <summary>
        /// Forwards to PredictDelta; the prediction body for this component is empty, so the
        /// predictor is left as it came in.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            new PridaLor_BaseSafeZoneGhostComponentSerializer().PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        /// <summary>
        /// Argument order differs from the instance method: reader and compression model come first
        /// there, and snapshot and baseline last.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, [NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            new PridaLor_BaseSafeZoneGhostComponentSerializer().Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// Size of this component's share of the change mask, so the caller can place the next
        /// component's bits after it.
        /// </summary>
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// Depends only on the Snapshot layout, so it matches the SnapshotSize recorded in
        /// GetState.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        /// <summary>
        /// Reinterprets raw pointers as typed references; the caller must pass memory laid out as
        /// Snapshot and as BaseSafeZone respectively.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr component)
        {
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<global::EVTATOR.BaseSafeZone>(component));
        }

        /// <summary>
        /// Both interpolation factors and snapshotAfter are handed on, but
        /// CopyFromSnapshotGenerated reads only snapshotBefore.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly] System.IntPtr snapshotBefore, [NoAlias][ReadOnly] System.IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<global::EVTATOR.BaseSafeZone>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        /// <summary>
        /// Writes this component's single bit at startOffset inside the shared mask buffer, which
        /// Serialize later reads back from the same offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        /// <summary>
        /// Takes typed references without copying, so any change the prediction made would land
        /// directly in the caller's snapshot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] System.IntPtr snapshotData, [NoAlias] System.IntPtr baseline1Data, [NoAlias] System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// Predicts against the three baselines, then serializes the snapshot against the predicted
        /// baseline while computing and storing the change mask in the same pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline0, [ReadOnly][NoAlias] System.IntPtr baseline1, [ReadOnly][NoAlias] System.IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly][NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref readonly var snapshotTyped = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            // Held by value, not by ref, so prediction works on a local copy and the caller's
            // baseline0 memory is never altered.
            var baselineTyped0 = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            ref var baseline1Typed = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1);
            ref var baseline2Typed = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2);
            // The snapshot copy is the prediction target here, and it is then used as the baseline
            // in the next call.
            PredictDeltaGenerated(ref baselineTyped0, ref baseline1Typed, ref baseline2Typed, ref predictor);
            SerializeCombinedGenerated(snapshotTyped, baselineTyped0, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Unlike Serialize, needs no prior CalculateChangeMask call, because the mask is worked
        /// out and stored inside this call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline, [ReadOnly][NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(GhostComponentSerializer.TypeCast<Snapshot>(snapshot), GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Requires the change mask for this startOffset to have been written already, for example
        /// by CalculateChangeMask; otherwise the bit read back does not match the data.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline, [ReadOnly][NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(GhostComponentSerializer.TypeCast<Snapshot>(snapshot), GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// The change mask must already be read from the stream into changeMask; this method only
        /// reads the bits and the field values that follow.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, [NoAlias] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        /// <summary>
        /// Restores predicted state by copying the backed-up component's Radius into the live
        /// component.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] System.IntPtr component, [NoAlias][ReadOnly] System.IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<global::EVTATOR.BaseSafeZone>(component), ref GhostComponentSerializer.TypeCast<global::EVTATOR.BaseSafeZone>(backup));
        }

        /// <summary>
        /// Cache flag for GetState; it turns true only once function pointers were attached, so a
        /// failed setup is retried on the next call.
        /// </summary>
        static bool s_StateInitialized = false;
        static GhostComponentSerializer.State s_State;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref global::EVTATOR.BaseSafeZone component)
        {
            // serializerState is not consulted; the value is copied verbatim with no quantization.
            snapshot.Radius = component.Radius;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref global::EVTATOR.BaseSafeZone component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // No interpolation or extrapolation: with snapshotBefore.Radius = 5,
            // snapshotAfter.Radius = 7 and factor 0.5, the component still gets 5.
            component.Radius = snapshotBefore.Radius;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref global::EVTATOR.BaseSafeZone component, ref global::EVTATOR.BaseSafeZone backup)
        {
            component.Radius = backup.Radius;
        }

        /// <summary>
        /// Empty body: no field is handed to the predictor, so snapshot, both baselines and
        /// predictor stay unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
        {


            // Exact float comparison: 4.0 against a baseline of 3.5 gives 1, while 3.5 against 3.5
            // gives 0; a NaN radius compares unequal to everything, so it always sets the bit.
            uint changeMask = (snapshot.Radius != baseline.Radius) ? 1u : 0;

            // Only ChangeMaskBits bits are written at startOffset, leaving the neighbouring
            // components' bits in the buffer untouched.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(in Snapshot snapshot, in Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {


            // Reads back the bit stored by CalculateChangeMask at the same offset.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // A clear bit writes nothing, so an unchanged radius costs no payload beyond the mask
            // bit itself.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Radius, baseline.Radius, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(in Snapshot snapshot, in Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {


            // Same test as CalculateChangeMaskGenerated, so the mask stored below always matches
            // what was written.
            uint changeMask = (snapshot.Radius != baseline.Radius) ? 1u : 0;

            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Radius, baseline.Radius, compressionModel);

            // Stored after writing the value; the mask buffer is kept apart from the payload, so
            // this order does not change the bytes in the stream.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The receiver relies on the sender's bit layout: bit 0 must mean Radius on both
            // sides, or the reader consumes the wrong bits.
            uint changeMask = (uint)GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            {
                // Set bit: decode the delta against the same baseline the sender used, e.g.
                // baseline 3.5 plus the encoded change gives 4.0. Clear bit: copy the baseline, so
                // the snapshot is fully defined either way.
                if ((changeMask & (1 << 0)) != 0)
                    snapshot.Radius = reader.ReadPackedFloatDelta(baseline.Radius, compressionModel);
                else
                    snapshot.Radius = baseline.Radius;
            }

        }

        /// <summary>
        /// Returns the descriptor that registers this serializer; the hash values tie it to the
        /// field layout and variant and are left as stated.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // Until setup succeeds, each call rebuilds the whole State, including the function
            // pointers below.
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 3910220762410735400,
                    ComponentType = ComponentType.ReadWrite<global::EVTATOR.BaseSafeZone>(),
                    ComponentSize = UnsafeUtility.SizeOf<global::EVTATOR.BaseSafeZone>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 17611911567495637630,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0
                };
                // A tag-like component with no data is recorded with size 0 rather than the size
                // UnsafeUtility reports.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // OR-ing keeps the flag false when SetupFunctionPointers fails, so the caller gets
                // a State without function pointers and the next call tries again.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// Attaches the static entry points only when the world's flags hold all bits of at least
        /// one of three masks, and returns whether it did.
        /// </summary>
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Nested fall-through: if the flags hold every bit of 513 but not of 257, the second
            // test is false, so execution skips the final return and goes on to attach the
            // pointers.
            if (((int)systemState.WorldUnmanaged.Flags & 257) != 257)
            {
                if (((int)systemState.WorldUnmanaged.Flags & 513) != 513)
                {
                    if (((int)systemState.WorldUnmanaged.Flags & 1025) != 1025)
                    {
                        return false;
                    }
                }
            }

            // Each pointer wraps one of the AOT_ methods above, which forward to this struct's
            // instance methods or to ComponentSerializationHelper.
            state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }
    }
}

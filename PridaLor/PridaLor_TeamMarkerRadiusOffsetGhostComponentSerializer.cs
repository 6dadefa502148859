/*
 * Replicates the single float Value of the EVTATOR TeamMarkerRadiusOffset component through Unity
 * Netcode ghost snapshots. On send, the value is copied into a one-float Snapshot and compared
 * with a baseline snapshot to set one change-mask bit. It is written as a packed float delta only
 * when that bit is set. On receive, Deserialize reads the delta or falls back to the baseline, and
 * CopyFromSnapshot puts the earlier snapshot's value into the component without blending. GetState
 * builds a cached State holding sizes, send rules and Burst function pointers that route batches
 * through ComponentSerializationHelper into the typed methods here.
 */
using System.Runtime.CompilerServices;
using AOT;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
namespace PridaLor
{
    /// <summary>
    /// The struct has no instance fields, so every entry point can use a fresh or default instance;
    /// per-call data must come in through parameters.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Snapshot layout holds one float at offset 0, and its size feeds SizeInSnapshot and
        /// State.SnapshotSize, so adding a field changes both and needs another change-mask bit.
        /// </summary>
        internal struct Snapshot
        {
            public float Value;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref global::EVTATOR.TeamMarkerRadiusOffset component)
        {
            // Plain copy with no quantization, so the snapshot keeps the exact float bits and
            // later comparisons against baselines are bitwise exact in practice.
            snapshot.Value = component.Value;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref global::EVTATOR.TeamMarkerRadiusOffset component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Only snapshotBefore is read and both interpolation factors are ignored, so the value
            // steps between snapshots; with before 1.0, after 2.0 and factor 0.5 the component
            // still gets 1.0.
            component.Value = snapshotBefore.Value;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        
        private static void RestoreFromBackupGenerated(ref global::EVTATOR.TeamMarkerRadiusOffset component, ref global::EVTATOR.TeamMarkerRadiusOffset backup)
        {
            // Rolls the component back to the saved copy by reassigning its only field.
            component.Value = backup.Value;
        }
        
        /// <summary>
        /// Empty body leaves the snapshot untouched, so in SerializeWithPredictedBaseline the
        /// predicted baseline stays identical to baseline0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]nint changeMaskData, int startOffset)
        {
            uint changeMask = (uint) 0;
            // Exact float inequality sets bit 0: 1.5 against 1.5 gives 0 and nothing is sent,
            // while 1.5 against 1.25 gives 1; a NaN value always compares unequal and so is always
            // marked changed.
            changeMask = (snapshot.Value != baseline.Value) ? 1u : 0;
            // Stores the one bit at startOffset in a mask buffer shared with other components,
            // which is why the write is offset-based rather than at bit 0 of the buffer.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, (uint)changeMask, startOffset+0, (1));
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Reads back the bit that CalculateChangeMask stored, so that method must have run for
            // this same snapshot and baseline first, or the written data would disagree with the
            // mask the receiver gets.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset+0, (1));
            // When the bit is clear no bits are written; the receiver uses the same mask bit to
            // know it must not read anything for this field.
            if ((changeMask & (1u << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value, baseline.Value, compressionModel);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = (uint) 0;
            // Computes the mask inline instead of reading it, so this path does not depend on an
            // earlier CalculateChangeMask call.
            changeMask = (snapshot.Value != baseline.Value) ? 1u : 0;
            if ((changeMask & (1u << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value, baseline.Value, compressionModel);
            // The mask is stored after writing so the buffer records exactly what went into the
            // stream for this field.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, (uint)changeMask, startOffset+0, (1));
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The mask must already hold the bits received for this entity at startOffset; a clear
            // bit consumes no stream data and copies the baseline, keeping the reader aligned for
            // the next field.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset+0, (1));
            if ((changeMask & (1u << 0)) != 0)
                snapshot.Value = reader.ReadPackedFloatDelta(baseline.Value, compressionModel);
            else
                snapshot.Value = baseline.Value;
        }
        
        /// <summary>
        /// Must match the number of mask bits read and written above (one); it is reported through
        /// ChangeMaskSizeInBits and State.ChangeMaskBits.
        /// </summary>
        const int ChangeMaskBits = 1;

        
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// For a Snapshot holding one float this is 4 bytes per entity.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias]nint snapshot, [NoAlias][ReadOnly]nint component)
        {
            // TypeCast at offset 0 reinterprets the raw addresses as typed references, so callers
            // must pass pointers to valid Snapshot and component memory; no size or null check
            // happens here.
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<global::EVTATOR.TeamMarkerRadiusOffset>(component, 0));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly]nint snapshotBefore, [NoAlias][ReadOnly]nint snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<global::EVTATOR.TeamMarkerRadiusOffset>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0)); 
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly]nint snapshot, [NoAlias][ReadOnly]nint baseline, [NoAlias]nint changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]nint snapshotData, [NoAlias]nint baseline1Data, [NoAlias]nint baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // The three raw snapshot addresses are reinterpreted in place, so any change the
            // predictor made would land in the caller's snapshot memory.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias][ReadOnly]nint snapshot, [NoAlias][ReadOnly]nint baseline0, [NoAlias][ReadOnly]nint baseline1, [NoAlias][ReadOnly]nint baseline2, ref GhostDeltaPredictor predictor, [NoAlias][ReadOnly]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Copies baseline0 by value so the prediction step works on a local and never alters
            // the stored baseline.
            var predictedBaseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            PredictDeltaGenerated(ref predictedBaseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
            // Serializes against the predicted local baseline; with the empty prediction this
            // equals a combined serialize against baseline0.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot,0), ref predictedBaseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias][ReadOnly]nint snapshot, [NoAlias][ReadOnly]nint baseline, [NoAlias][ReadOnly]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot,0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias][ReadOnly]nint snapshot, [NoAlias][ReadOnly]nint baseline, [NoAlias][ReadOnly]nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot,0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMask, int startOffset, [NoAlias]nint snapshot, [NoAlias][ReadOnly]nint baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot,0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias]nint component, [NoAlias][ReadOnly]nint backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<global::EVTATOR.TeamMarkerRadiusOffset>(component, 0), ref GhostComponentSerializer.TypeCast<global::EVTATOR.TeamMarkerRadiusOffset>(backup, 0));
        }

        /// <summary>
        /// Set only after function pointers are assigned; in a world that is not server, client or
        /// thin client it stays false and GetState rebuilds the State on every call.
        /// </summary>
        static bool s_StateInitialized;
        /// <summary>
        /// Shared by every world in the process once initialized, so the first qualifying world's
        /// setup is reused by later ones.
        /// </summary>
        static GhostComponentSerializer.State s_State;
        /// <summary>
        /// Returns the State by value, so callers get a copy and cannot change the cached one.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
                    ComponentType = ComponentType.ReadWrite<global::EVTATOR.TeamMarkerRadiusOffset>(),
                    ComponentSize = UnsafeUtility.SizeOf<global::EVTATOR.TeamMarkerRadiusOffset>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    GhostFieldsHash = 3312372620220047417,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 7290544554787357406,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A component type reporting itself zero-sized gets ComponentSize 0 instead of the
                // SizeOf result.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The OR keeps the flag true once set, and a false return leaves initialization to
                // be retried on the next call.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);

            }
            return s_State;
        }

        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each flag is tested with a masked equality, so any world carrying the full server,
            // client or thin-client flag set qualifies for function pointers.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) == WorldFlags.GameServer
                || (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) == WorldFlags.GameClient
                || (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) == WorldFlags.GameThinClient)
            {
                // Each pointer wraps one of the static methods below, so native or Burst code can
                // call into this serializer without a managed delegate.
                state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
                state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
                state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
                state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
                state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
                state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
                state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
                return true;
            }
            return false;
        }


        /// <summary>
        /// DisableDirectCall makes these methods reachable only through the function pointers, and
        /// MonoPInvokeCallback marks them as callable from native code on AOT platforms.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit)
        {
            // The helper loops over count entities, using snapshotStride and maskOffsetInBits to
            // find each entity's snapshot and mask bits, and calls back into a new serializer
            // instance.
            ComponentSerializationHelper<global::EVTATOR.TeamMarkerRadiusOffset, Snapshot, PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer>.PostSerializeComponents(new PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias]nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, nint componentData, int count, nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit)
        {
            // Batch send path: the helper walks count entities through componentData and their
            // baselines, copying and writing each one through this serializer's typed methods.
            ComponentSerializationHelper<global::EVTATOR.TeamMarkerRadiusOffset, Snapshot, PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer>.SerializeComponents(new PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            // Batch copy from component memory into snapshot memory, stepping by the two given
            // strides for count entities.
            ComponentSerializationHelper<global::EVTATOR.TeamMarkerRadiusOffset, Snapshot, PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            // Batch copy from snapshots into components, which ends in CopyFromSnapshotGenerated
            // and so applies the no-interpolation rule per entity.
            ComponentSerializationHelper<global::EVTATOR.TeamMarkerRadiusOffset, Snapshot, PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(nint componentData, nint backupData)
        {
            // A default instance is enough because the struct keeps no state between calls.
            PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer ser = default(PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer);
            ser.RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(nint snapshotData, nint baseline1Data, nint baseline2Data, ref GhostDeltaPredictor predictor)
        {
            PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer ser = default(PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer);
            ser.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(nint snapshotData, nint baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, nint changeMaskData, int startOffset)
        {
            PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer ser = default(PridaLor_TeamMarkerRadiusOffsetGhostComponentSerializer);
            // The delegate passes snapshot and baseline first, while Deserialize takes them last,
            // so the arguments are reordered here.
            ser.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        /// <summary>
        /// Explicit interface members forward to the public methods of the same name, so calls
        /// through IGhostSerializer and through the concrete struct reach the same code.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, nint snapshot, nint component) => CopyToSnapshot(serializerState, snapshot, component);
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, nint snapshotBefore, nint snapshotAfter) => CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        void IGhostSerializer.SerializeCombined(nint snapshot, nint baseline, nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) => SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        void IGhostSerializer.SerializeWithPredictedBaseline(nint snapshot, nint baseline0, nint baseline1, nint baseline2, ref GhostDeltaPredictor predictor, nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) => SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        void IGhostSerializer.Serialize(nint snapshot, nint baseline, nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) => Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMask, int startOffset, nint snapshot, nint baseline) => Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
    }
}

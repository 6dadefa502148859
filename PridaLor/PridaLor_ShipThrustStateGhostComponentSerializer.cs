/*
 * Converts ShipThrustState components to and from a compact fixed-point Snapshot for Unity Netcode
 * ghost replication, and writes and reads those snapshots as delta-compressed bits. When sending,
 * CopyToSnapshot turns the floats into integers. CalculateChangeMask with Serialize, or
 * SerializeCombined, or SerializeWithPredictedBaseline, then compares the snapshot with a baseline
 * and writes only the field groups that changed. When receiving, Deserialize rebuilds the snapshot
 * from the baseline and the change mask, and CopyFromSnapshot turns it back into floats. GetState
 * fills one static State whose function pointers send the netcode's batched calls through the AOT_
 * wrappers into these methods.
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
using UnityEngine.Scripting;
using Unity.Transforms;
using Unity.Physics;
using EVTATOR;
namespace PridaLor
{
    /// <summary>
    /// The struct holds no instance fields, so each wrapper below can create it with new at no cost
    /// and pass it to the netcode helpers as the serializer for this component.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_ShipThrustStateGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Wire form of one ShipThrustState: each float is stored as an integer count of
        /// hundredths. This makes equality checks exact and lets values be delta-packed as ints.
        /// The field order here is the order in which the fields are written and read.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Holds round(Linear.x * 100). For example, 1.234 becomes 123 and decodes to 1.23.
            /// Only magnitudes up to about 21,474,836 fit in an int.
            /// </summary>
            public int Linear_x;
            /// <summary>
            /// Holds round(Linear.y * 100), with the same scale and range as Linear_x.
            /// </summary>
            public int Linear_y;
            /// <summary>
            /// Holds round(Angular * 100). For example, -0.456 becomes -46 and decodes to -0.46.
            /// </summary>
            public int Angular;
        }
        /// <summary>
        /// Two bits are enough because the two Linear components share bit 0 and Angular uses bit
        /// 1.
        /// </summary>
        const int ChangeMaskBits = 2;
        /// <summary>
        /// Becomes true only after function pointers have been installed. Until then, each GetState
        /// call rebuilds s_State.
        /// </summary>
        static bool s_StateInitialized = false;
        /// <summary>
        /// Cached serializer description, shared by every caller in the process once initialized.
        /// </summary>
        static GhostComponentSerializer.State s_State = default;
        /// <summary>
        /// Reports ChangeMaskBits so the netcode reserves two bits per entity for this component in
        /// the change-mask area.
        /// </summary>
        public int ChangeMaskSizeInBits
        {
            get { return ChangeMaskBits; }
        }

        public bool HasGhostFields
        {
            get { return true; }
        }
        /// <summary>
        /// Three 4-byte ints give 12 bytes of snapshot storage per entity for this component.
        /// </summary>
        public int SizeInSnapshot
        {
            get { return UnsafeUtility.SizeOf<Snapshot>();}
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.ShipThrustState component)
        {
            // math.round rounds to the nearest integer before the cast, so 0.995 becomes 99.5 and
            // then 100, rather than being truncated to 99.
            snapshot.Linear_x = (int)math.round(component.Linear.x * 100f);
            snapshot.Linear_y = (int)math.round(component.Linear.y * 100f);
            snapshot.Angular = (int)math.round(component.Angular * 100f);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref EVTATOR.ShipThrustState component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Only snapshotBefore is read, and the interpolation factors are not used. The
            // component therefore jumps to each received value, within the 0.01 precision of the
            // scale.
            component.Linear = new float2(snapshotBefore.Linear_x * 0.01f, snapshotBefore.Linear_y * 0.01f);
            component.Angular = snapshotBefore.Angular * 0.01f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref EVTATOR.ShipThrustState component, ref EVTATOR.ShipThrustState backup)
        {
            // Copies the full-precision floats from the backup, so a restore brings back exact
            // values and not the rounded snapshot values.
            component.Linear.x = backup.Linear.x;
            component.Linear.y = backup.Linear.y;
            component.Angular = backup.Angular;
        }

        /// <summary>
        /// Overwrites each field of snapshot, which enters as the newest baseline, with
        /// predictor.PredictInt of that value and the two older baselines. The result is then used
        /// as the reference for delta coding.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            snapshot.Linear_x = predictor.PredictInt(snapshot.Linear_x, baseline1.Linear_x, baseline2.Linear_x);
            snapshot.Linear_y = predictor.PredictInt(snapshot.Linear_y, baseline1.Linear_y, baseline2.Linear_y);
            snapshot.Angular = predictor.PredictInt(snapshot.Angular, baseline1.Angular, baseline2.Angular);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = (uint) 0;
            {
                // This assignment, and not |=, starts the mask fresh. A Linear_x change sets bit
                // 0.
                changeMask = (uint) ((snapshot.Linear_x != baseline.Linear_x) ? 1 : 0);
                // A Linear_y change also sets bit 0, so if either component moves, both are sent.
                // For example, x going from 120 to 125 with y unchanged writes both, and y's delta
                // is 0.
                changeMask |= (uint) ((snapshot.Linear_y != baseline.Linear_y) ? 1 : 0);
                // Angular has its own bit 1. A mask value of 3 means both groups changed.
                changeMask |= (uint) ((snapshot.Angular != baseline.Angular) ? 1 << 1 : 0);
            }
            // Stores the two bits at startOffset so that a later Serialize call, which reads the
            // mask back instead of comparing again, can use them.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Relies on CalculateChangeMask having stored the mask for this snapshot and baseline
            // at the same offset. A stale mask would write fields that do not match what the
            // reader expects.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // Bit 0 is tested twice, once for each Linear component. The write order Linear_x,
            // Linear_y, Angular must match the read order in DeserializeGenerated.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.Linear_x, baseline.Linear_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.Linear_y, baseline.Linear_y, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.Angular, baseline.Angular, compressionModel);
        }

        /// <summary>
        /// Compares and writes in one pass, then stores the resulting mask at the end, so no
        /// separate CalculateChangeMask call is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = (uint) 0;
            {
                changeMask = (uint) ((snapshot.Linear_x != baseline.Linear_x) ? 1 : 0);
                changeMask |= (uint) ((snapshot.Linear_y != baseline.Linear_y) ? 1 : 0);
                // Both Linear comparisons finish before any write, because a Linear_y change alone
                // must still cause Linear_x to be written under the shared bit 0.
                if ((changeMask & (1 << 0)) != 0)
                {
                    writer.WritePackedIntDelta(snapshot.Linear_x, baseline.Linear_x, compressionModel);
                }
                if ((changeMask & (1 << 0)) != 0)
                {
                    writer.WritePackedIntDelta(snapshot.Linear_y, baseline.Linear_y, compressionModel);
                }
                // Angular's bit is added only after the Linear writes. The order on the wire is
                // the same as in SerializeGenerated.
                changeMask |= (uint) ((snapshot.Angular != baseline.Angular) ? 1 << 1 : 0);
                if ((changeMask & (1 << 1)) != 0)
                {
                    writer.WritePackedIntDelta(snapshot.Angular, baseline.Angular, compressionModel);
                }
            }
            // The mask is stored after the field bits have been written, so the caller's
            // change-mask area ends up matching what was sent.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Reads the same two bits the sender stored. A cleared bit means the field is copied
            // from the baseline and no bits are read for it.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // Reads must follow the sender's order exactly, or every later field in the stream
            // would be decoded from the wrong bits.
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Linear_x = reader.ReadPackedIntDelta(baseline.Linear_x, compressionModel);
            else
                snapshot.Linear_x = baseline.Linear_x;
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Linear_y = reader.ReadPackedIntDelta(baseline.Linear_y, compressionModel);
            else
                snapshot.Linear_y = baseline.Linear_y;
            if ((changeMask & (1 << 1)) != 0)
                snapshot.Angular = reader.ReadPackedIntDelta(baseline.Angular, compressionModel);
            else
                snapshot.Angular = baseline.Angular;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr component)
        {
            // TypeCast reinterprets the raw pointers as refs to Snapshot and ShipThrustState. The
            // caller must pass memory laid out as those structs.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<ShipThrustState>(component));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] IntPtr snapshotBefore, [NoAlias, ReadOnly] IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<ShipThrustState>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // The three pointers are turned into refs, and the first one is predicted in place.
            // Whatever snapshotData points to is overwritten with the predicted values.
            ref Snapshot snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref Snapshot baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref Snapshot baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline0, [ReadOnly, NoAlias] IntPtr baseline1, [ReadOnly, NoAlias] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Copying into a local lets the prediction overwrite the copy and leaves the stored
            // baseline0 as it was.
            Snapshot predictor_baseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // Predicts from baseline0, baseline1 and baseline2. The receiving side needs the same
            // predicted baseline for the deltas to decode to the same values.
            PredictDeltaGenerated(ref predictor_baseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Encodes the snapshot as deltas against the predicted values. A good prediction gives
            // small deltas, and small deltas pack into fewer bits.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref predictor_baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias, ReadOnly] IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<ShipThrustState>(component), ref GhostComponentSerializer.TypeCast<ShipThrustState>(backup));
        }

        /// <summary>
        /// Called with the system's state, so the world flags decide whether the function pointers
        /// are set.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // The two hash constants are stored as they stand and are compared by the netcode,
                // so any change to the snapshot fields and this serializer must be made together.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 12323246282518932710,
                    ComponentType = ComponentType.ReadWrite<ShipThrustState>(),
                    ComponentSize = UnsafeUtility.SizeOf<ShipThrustState>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 18404328425242698268,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A type without fields is given a size of zero here, instead of the byte size
                // reported for an empty struct.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // |= keeps the flag true once it is set. In a world that is not a server or
                // client, this returns false, and the state is returned without function pointers
                // and built again on the next call.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }

            return s_State;
        }

        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Only server, client and thin-client worlds get function pointers. Any other world
            // returns false, so initialization is tried again later.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer && (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient && (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
                return false;
            // Each static AOT_ method is wrapped in a PortableFunctionPointer so that the netcode
            // can call it through State without knowing this type.
            state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(new GhostComponentSerializer.PostSerializeDelegate(AOT_PostSerialize));
            state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(new GhostComponentSerializer.SerializeDelegate(AOT_Serialize));
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(new GhostComponentSerializer.CopyToFromSnapshotDelegate(AOT_CopyFromSnapshot));
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(new GhostComponentSerializer.CopyToFromSnapshotDelegate(AOT_CopyToSnapshot));
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(new GhostComponentSerializer.RestoreFromBackupDelegate(AOT_RestoreFromBackup));
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(new GhostComponentSerializer.PredictDeltaDelegate(AOT_PredictDelta));
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(new GhostComponentSerializer.DeserializeDelegate(AOT_Deserialize));
            // Returning true here is the only path that marks s_State as initialized.
            return true;
        }

        /// <summary>
        /// MonoPInvokeCallback lets ahead-of-time compiled players marshal these static methods as
        /// callbacks. Each wrapper works on count entities with the given offsets and strides.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            var serializer = new PridaLor_ShipThrustStateGhostComponentSerializer();
            // The helper goes through the entities' snapshots and baselines and calls back into
            // this serializer's Serialize-family methods for each one.
            ComponentSerializationHelper<ShipThrustState, Snapshot, PridaLor_ShipThrustStateGhostComponentSerializer>.PostSerializeComponents(serializer, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            var serializer = new PridaLor_ShipThrustStateGhostComponentSerializer();
            // Receives the raw component data and the State pointer as well, so the helper can
            // build snapshots and serialize them in one pass.
            ComponentSerializationHelper<ShipThrustState, Snapshot, PridaLor_ShipThrustStateGhostComponentSerializer>.SerializeComponents(serializer, stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Copies count components, each componentStride bytes apart, into snapshots that are
            // snapshotStride bytes apart, starting at snapshotOffset.
            ComponentSerializationHelper<ShipThrustState, Snapshot, PridaLor_ShipThrustStateGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_ShipThrustStateGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Same layout as the copy to snapshots, but decoding in the other direction through
            // CopyFromSnapshot.
            ComponentSerializationHelper<ShipThrustState, Snapshot, PridaLor_ShipThrustStateGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_ShipThrustStateGhostComponentSerializer());
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            var serializer = new PridaLor_ShipThrustStateGhostComponentSerializer();
            // Handles one component and its backup per call. There is no count or stride here.
            serializer.RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            var serializer = new PridaLor_ShipThrustStateGhostComponentSerializer();
            // Predicts in place at snapshotData, so the caller's buffer holds the predicted
            // baseline afterwards.
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            var serializer = new PridaLor_ShipThrustStateGhostComponentSerializer();
            // The argument order differs from the delegate: snapshot and baseline move to the end
            // to fit Deserialize's signature.
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        /// <summary>
        /// The explicit interface members below only forward to the public methods, so both call
        /// paths run the same code.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }
        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Forwards the predicted-baseline path. baseline0 is left as it was because the method
        /// predicts on a local copy.
        /// </summary>
        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// The parameter named changeMask here is the pointer to the change-mask area, and not the
        /// two-bit value itself.
        /// </summary>
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}

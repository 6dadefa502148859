/*
 * Replicates a ShipMovementConfig ghost component over Netcode by storing its three float fields
 * in a private Snapshot struct as integers scaled by 100. On the sending side, CopyToSnapshot
 * fills a Snapshot from the component. CalculateChangeMask then marks which fields differ from a
 * baseline, and Serialize or SerializeCombined writes only those fields as packed deltas;
 * SerializeWithPredictedBaseline first extrapolates the baseline with the delta predictor. On the
 * receiving side, Deserialize rebuilds a Snapshot from the change mask, the stream and the
 * baseline, and CopyFromSnapshot turns it back into floats. GetState builds one static description
 * of the serializer and points it at the AOT_ entry points, which route to these methods. Every
 * method must keep the field order Acceleration, MaxSpeed, DirectionalSpeedProgress and the mask
 * bits 0, 1, 2, because the reader consumes exactly the bits the writer produced.
 */
using System;
using System.Runtime.CompilerServices;
using AOT;
using EVTATOR;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using static Unity.Entities.SystemAPI;

namespace PridaLor
{
    /// <summary>
    /// Has no instance fields, so every instance behaves the same; the AOT entry points rely on
    /// this by calling through default or newly constructed values.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_ShipMovementConfigGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Wire form of the component: each float is stored as an int holding the value times 100,
        /// so precision is 0.01 and delta packing works on whole numbers. Its size, reported by
        /// SizeInSnapshot and SnapshotSize, is that of three ints.
        /// </summary>
        internal struct Snapshot
        {
            public int Acceleration;
            public int MaxSpeed;
            public int DirectionalSpeedProgress;
        }

        /// <summary>
        /// One change-mask bit per Snapshot field: bit 0 is Acceleration, bit 1 is MaxSpeed and bit
        /// 2 is DirectionalSpeedProgress. Adding a field means raising this constant, the literal
        /// in ChangeMaskSizeInBits and the bit tests in every mask method together.
        /// </summary>
        private const int ChangeMaskBits = 3;
        public int ChangeMaskSizeInBits
        {
            get
            {
                // Returns the literal 3 rather than ChangeMaskBits, so the two values must be kept
                // equal by hand.
                return 3;
            }
        }
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
        public bool HasGhostFields => true;

        /// <summary>
        /// Static, so this cache is shared by every world in the process. It becomes true only
        /// after the function pointers were set up; until then each GetState call rebuilds the
        /// state.
        /// </summary>
        private static bool s_StateInitialized;
        private static GhostComponentSerializer.State s_State;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref ShipMovementConfig component)
        {
            // Quantizes to hundredths by rounding to the nearest integer: an Acceleration of
            // 12.3456 becomes 1234.56 and then 1235, which reads back as 12.35. Scaled values
            // outside the int range, magnitudes above roughly 21 million, cannot be represented,
            // and the result of the cast is then unspecified.
            snapshot.Acceleration = (int)math.round(component.Acceleration * (float)100);
            snapshot.MaxSpeed = (int)math.round(component.MaxSpeed * (float)100);
            snapshot.DirectionalSpeedProgress = (int)math.round(component.DirectionalSpeedProgress * (float)100);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr component)
        {
            // Reinterprets the raw pointers in place, so snapshot must point at writable Snapshot
            // memory and component at a ShipMovementConfig.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<ShipMovementConfig>(component));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref ShipMovementConfig component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Dequantizes by multiplying by 0.01, the inverse of the scaling in
            // CopyToSnapshotGenerated. Only snapshotBefore is read; the interpolation factors and
            // snapshotAfter do not affect the result, so the component takes the earlier
            // snapshot's values without blending.
            component.Acceleration = snapshotBefore.Acceleration * 0.01f;
            component.MaxSpeed = snapshotBefore.MaxSpeed * 0.01f;
            component.DirectionalSpeedProgress = snapshotBefore.DirectionalSpeedProgress * 0.01f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly] IntPtr snapshotBefore, [NoAlias][ReadOnly] IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<ShipMovementConfig>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref ShipMovementConfig component, ref ShipMovementConfig backup)
        {
            // Copies the floats directly from the backup with no quantization, so a restored
            // component matches the saved one exactly, not just to the nearest 0.01.
            component.Acceleration = backup.Acceleration;
            component.MaxSpeed = backup.MaxSpeed;
            component.DirectionalSpeedProgress = backup.DirectionalSpeedProgress;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias][ReadOnly] IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<ShipMovementConfig>(component), ref GhostComponentSerializer.TypeCast<ShipMovementConfig>(backup));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, [ReadOnly][NoAlias] ref Snapshot baseline1, [ReadOnly][NoAlias] ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // Overwrites each field with the predictor's result for its current value and the
            // matching fields of the two older baselines.
            snapshot.Acceleration = predictor.PredictInt(snapshot.Acceleration, baseline1.Acceleration, baseline2.Acceleration);
            snapshot.MaxSpeed = predictor.PredictInt(snapshot.MaxSpeed, baseline1.MaxSpeed, baseline2.MaxSpeed);
            snapshot.DirectionalSpeedProgress = predictor.PredictInt(snapshot.DirectionalSpeedProgress, baseline1.DirectionalSpeedProgress, baseline2.DirectionalSpeedProgress);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Refs into caller memory: PredictDeltaGenerated overwrites the snapshot fields in
            // place and only reads the two baselines.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Each field sets its own bit when it differs from the baseline. If only MaxSpeed
            // changed, the mask is 2; if Acceleration and DirectionalSpeedProgress changed, it is
            // 1 | 4 = 5. An unchanged component yields 0.
            uint changeMask = (uint)(snapshot.Acceleration == baseline.Acceleration ? 0 : 1);
            changeMask |= (uint)(snapshot.MaxSpeed == baseline.MaxSpeed ? 0 : 2);
            changeMask |= (uint)(snapshot.DirectionalSpeedProgress == baseline.DirectionalSpeedProgress ? 0 : 4);
            // Stores the three bits at startOffset in the shared change-mask buffer, where
            // Serialize later reads them back.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, [ReadOnly][NoAlias] ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Relies on CalculateChangeMask having already stored this component's bits at the
            // same startOffset. Nothing is written for a field whose bit is clear.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.Acceleration, baseline.Acceleration, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.MaxSpeed, baseline.MaxSpeed, compressionModel);
            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedIntDelta(snapshot.DirectionalSpeedProgress, baseline.DirectionalSpeedProgress, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline, [NoAlias][ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline),
                              changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, [ReadOnly][NoAlias] ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Builds the mask and writes fields in one pass instead of calling CalculateChangeMask
            // first. Each bit is tested right after it is set, and later tests look only at their
            // own bit, so earlier bits do not interfere.
            uint changeMask = (uint)(snapshot.Acceleration == baseline.Acceleration ? 0 : 1);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.Acceleration, baseline.Acceleration, compressionModel);
            changeMask |= (uint)(snapshot.MaxSpeed == baseline.MaxSpeed ? 0 : 2);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.MaxSpeed, baseline.MaxSpeed, compressionModel);
            changeMask |= (uint)(snapshot.DirectionalSpeedProgress == baseline.DirectionalSpeedProgress ? 0 : 4);
            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedIntDelta(snapshot.DirectionalSpeedProgress, baseline.DirectionalSpeedProgress, compressionModel);
            // The mask is stored after all writes, so the buffer ends up with the same bits
            // CalculateChangeMaskGenerated would produce, which the receiver's Deserialize
            // follows.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline, [NoAlias][ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline0, [ReadOnly][NoAlias] IntPtr baseline1, [ReadOnly][NoAlias] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias][ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Assigning the cast to a plain var copies the baseline0 Snapshot, so the prediction
            // below changes only this local copy and leaves the caller's baseline untouched.
            var baseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // Deltas are taken against this predicted baseline, so the receiver must predict the
            // same value from the same baselines to decode the fields.
            PredictDeltaGenerated(ref baseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Must use the writer's bit layout and field order, because ReadPackedIntDelta
            // consumes stream bits only for fields whose bit is set.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Acceleration = reader.ReadPackedIntDelta(baseline.Acceleration, compressionModel);
            else
                snapshot.Acceleration = baseline.Acceleration;
            if ((changeMask & (1 << 1)) != 0)
                snapshot.MaxSpeed = reader.ReadPackedIntDelta(baseline.MaxSpeed, compressionModel);
            else
                snapshot.MaxSpeed = baseline.MaxSpeed;
            if ((changeMask & (1 << 2)) != 0)
                snapshot.DirectionalSpeedProgress = reader.ReadPackedIntDelta(baseline.DirectionalSpeedProgress, compressionModel);
            else
                snapshot.DirectionalSpeedProgress = baseline.DirectionalSpeedProgress;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline)
        {
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // Lazy setup of the shared state: the initializer below runs again on every call until
            // the function-pointer setup succeeds.
            if (s_StateInitialized == false)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 13006450604394502481,
                    ComponentType = ComponentType.ReadWrite<ShipMovementConfig>(),
                    ComponentSize = UnsafeUtility.SizeOf<ShipMovementConfig>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.SendToOwner,
                    VariantHash = 4614968699808755556,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0
                };
                // Zero-sized component types report size 0 instead of the struct's SizeOf result.
                if (s_State.ComponentType.IsZeroSized) s_State.ComponentSize = 0;
                // The |= keeps the flag true once it is set. While it stays false, the state
                // returned carries no function pointers.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Declines setup unless the world has at least one of the GameServer, GameClient or
            // GameThinClient flags. Returning false leaves s_StateInitialized unset in GetState.
            if (((systemState.WorldUnmanaged.Flags & (WorldFlags.GameServer)) != WorldFlags.GameServer) && ((systemState.WorldUnmanaged.Flags & (WorldFlags.GameClient)) != WorldFlags.GameClient) && ((systemState.WorldUnmanaged.Flags & (WorldFlags.GameThinClient)) != WorldFlags.GameThinClient))
                return false;
            // Each pointer wraps one of the static entry points below, whose parameter list must
            // match the delegate type named here.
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
        /// DisableDirectCall leaves these methods reachable only through their function pointers,
        /// and MonoPInvokeCallback lets AOT platforms call them from native code.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Handles count entities whose snapshots lie snapshotStride apart, passing a default
            // instance because the serializer has no per-instance data.
            ComponentSerializationHelper<ShipMovementConfig, Snapshot, PridaLor_ShipMovementConfigGhostComponentSerializer>.PostSerializeComponents(default(PridaLor_ShipMovementConfigGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            ComponentSerializationHelper<ShipMovementConfig, Snapshot, PridaLor_ShipMovementConfigGhostComponentSerializer>.SerializeComponents(default(PridaLor_ShipMovementConfigGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Batch copy of count components into snapshots, with separate strides for component
            // and snapshot memory, handed to ComponentSerializationHelper.
            ComponentSerializationHelper<ShipMovementConfig, Snapshot, PridaLor_ShipMovementConfigGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_ShipMovementConfigGhostComponentSerializer));
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<ShipMovementConfig, Snapshot, PridaLor_ShipMovementConfigGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_ShipMovementConfigGhostComponentSerializer));
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            // A new instance is equivalent to default because the struct has no instance fields.
            var serializer = new PridaLor_ShipMovementConfigGhostComponentSerializer();
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            var serializer = new PridaLor_ShipMovementConfigGhostComponentSerializer();
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            var serializer = new PridaLor_ShipMovementConfigGhostComponentSerializer();
            serializer.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
    }
}

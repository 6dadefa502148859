using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;

#if !UNITY_DOTSRUNTIME_IL2CPP_OPTIMIZED_GHOST_SERIALIZER // build time optimization that removes unused serializer code
namespace PridaLor
{
    [BurstCompile]
    public struct
        PridaLor_LastDamageHitPositionGhostComponentSerializer : Unity.NetCode.IGhostSerializer
    {
        internal struct Snapshot
        {
            public float Value_x;
            public float Value_y;
            public float Value_z;
            public int ShotNetworkId;
            public int ShotMountIndex;
            public uint ShotSequence;
        }

        private const int ChangeMaskBits = 4;
        private static bool s_StateInitialized = false;

        private static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;




        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;

        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();



        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CopyToSnapshotGenerated(in Unity.NetCode.GhostSerializerState serializerState,
            ref Snapshot snapshot, ref EVTATOR.LastDamageHitPosition component)
        {
            snapshot.Value_x = component.Value.x;
            snapshot.Value_y = component.Value.y;
            snapshot.Value_z = component.Value.z;
            snapshot.ShotNetworkId = component.ShotNetworkId;
            snapshot.ShotMountIndex = component.ShotMountIndex;
            snapshot.ShotSequence = component.ShotSequence;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CopyFromSnapshotGenerated(in Unity.NetCode.GhostDeserializerState deserializerState,
            ref EVTATOR.LastDamageHitPosition component, float snapshotInterpolationFactor,
            float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {

            component.Value = new Unity.Mathematics.float3(snapshotBefore.Value_x, snapshotBefore.Value_y,
                snapshotBefore.Value_z);
            component.ShotNetworkId = snapshotBefore.ShotNetworkId;
            component.ShotMountIndex = snapshotBefore.ShotMountIndex;
            component.ShotSequence = snapshotBefore.ShotSequence;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void RestoreFromBackupGenerated(ref EVTATOR.LastDamageHitPosition component, ref EVTATOR.LastDamageHitPosition backup)
        {
            component.Value.x = backup.Value.x;
            component.Value.y = backup.Value.y;
            component.Value.z = backup.Value.z;
            component.ShotNetworkId = backup.ShotNetworkId;
            component.ShotMountIndex = backup.ShotMountIndex;
            component.ShotSequence = backup.ShotSequence;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2,
            ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            snapshot.ShotNetworkId = predictor.PredictInt(snapshot.ShotNetworkId, baseline1.ShotNetworkId, baseline2.ShotNetworkId);
            snapshot.ShotMountIndex = predictor.PredictInt(snapshot.ShotMountIndex, baseline1.ShotMountIndex, baseline2.ShotMountIndex);
            snapshot.ShotSequence = (uint) predictor.PredictInt((int) snapshot.ShotSequence, (int) baseline1.ShotSequence, (int) baseline2.ShotSequence);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = (snapshot.Value_x != baseline.Value_x) ? 1u : 0;
            changeMask |= (snapshot.Value_y != baseline.Value_y) ? 1u : 0;
            changeMask |= (snapshot.Value_z != baseline.Value_z) ? 1u : 0;
            changeMask |= (snapshot.ShotNetworkId != baseline.ShotNetworkId) ? (1u<<1) : 0;
            changeMask |= (snapshot.ShotMountIndex != baseline.ShotMountIndex) ? (1u<<2) : 0;
            changeMask |= (snapshot.ShotSequence != baseline.ShotSequence) ? (1u<<3) : 0;
            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void SerializeGenerated(
            ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]
            IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            var changeMask =
                Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);


            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_z, baseline.Value_z, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.ShotNetworkId, baseline.ShotNetworkId, compressionModel);
            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedIntDelta(snapshot.ShotMountIndex, baseline.ShotMountIndex, compressionModel);
            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedUIntDelta(snapshot.ShotSequence, baseline.ShotSequence, compressionModel);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void SerializeCombinedGenerated(
            ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]
            IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            uint changeMask = (snapshot.Value_x != baseline.Value_x) ? 1u : 0;
            changeMask |= (snapshot.Value_y != baseline.Value_y) ? 1u : 0;
            changeMask |= (snapshot.Value_z != baseline.Value_z) ? 1u : 0;

            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_z, baseline.Value_z, compressionModel);

            changeMask |= (snapshot.ShotNetworkId != baseline.ShotNetworkId) ? (1u<<1) : 0;

            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.ShotNetworkId, baseline.ShotNetworkId, compressionModel);

            changeMask |= (snapshot.ShotMountIndex != baseline.ShotMountIndex) ? (1u<<2) : 0;

            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedIntDelta(snapshot.ShotMountIndex, baseline.ShotMountIndex, compressionModel);

            changeMask |= (snapshot.ShotSequence != baseline.ShotSequence) ? (1u<<3) : 0;

            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedUIntDelta(snapshot.ShotSequence, baseline.ShotSequence, compressionModel);

            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void DeserializeGenerated(
            ref DataStreamReader reader,
            in StreamCompressionModel compressionModel,
            IntPtr changeMaskData,
            int startOffset,
            ref Snapshot snapshot,
            ref Snapshot baseline)
        {
            var changeMask =
                Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Value_x = reader.ReadPackedFloatDelta(baseline.Value_x, compressionModel);
            else
                snapshot.Value_x = baseline.Value_x;
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Value_y = reader.ReadPackedFloatDelta(baseline.Value_y, compressionModel);
            else
                snapshot.Value_y = baseline.Value_y;
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Value_z = reader.ReadPackedFloatDelta(baseline.Value_z, compressionModel);
            else
                snapshot.Value_z = baseline.Value_z;
            if ((changeMask & (1 << 1)) != 0)
                snapshot.ShotNetworkId = reader.ReadPackedIntDelta(baseline.ShotNetworkId, compressionModel);
            else
                snapshot.ShotNetworkId = baseline.ShotNetworkId;
            if ((changeMask & (1 << 2)) != 0)
                snapshot.ShotMountIndex = reader.ReadPackedIntDelta(baseline.ShotMountIndex, compressionModel);
            else
                snapshot.ShotMountIndex = baseline.ShotMountIndex;
            if ((changeMask & (1 << 3)) != 0)
                snapshot.ShotSequence = reader.ReadPackedUIntDelta(baseline.ShotSequence, compressionModel);
            else
                snapshot.ShotSequence = baseline.ShotSequence;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in Unity.NetCode.GhostSerializerState serializerState, [NoAlias] IntPtr snapshot,
            [NoAlias] [ReadOnly] IntPtr component)
        {
            CopyToSnapshotGenerated(in serializerState, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.LastDamageHitPosition>(component));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in Unity.NetCode.GhostDeserializerState serializerState,
            [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw,
            [NoAlias] [ReadOnly] IntPtr snapshotBefore, [NoAlias] [ReadOnly] IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.LastDamageHitPosition>(component),
                snapshotInterpolationFactor, snapshotInterpolationFactorRaw,
                ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore),
                ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias] [ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref
                Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data,
            ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            ref Snapshot snapshot = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref Snapshot baseline1 = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref Snapshot baseline2 = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly] [NoAlias] IntPtr snapshot,
            [ReadOnly] [NoAlias] IntPtr baseline0,
            [ReadOnly] [NoAlias] IntPtr baseline1,
            [ReadOnly] [NoAlias] IntPtr baseline2,
            ref Unity.NetCode.GhostDeltaPredictor predictor,
            [ReadOnly] [NoAlias] IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            Snapshot baseline0Predicted = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            ref Snapshot baseline1Predicted = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1);
            ref Snapshot baseline2Predicted = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2);
            PredictDeltaGenerated(ref baseline0Predicted, ref baseline1Predicted, ref baseline2Predicted, ref predictor);
            SerializeCombinedGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baseline0Predicted,
                changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined(
            [ReadOnly] [NoAlias] IntPtr snapshot,
            [ReadOnly] [NoAlias] IntPtr baseline,
            [ReadOnly] [NoAlias] IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            {
                SerializeCombinedGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline),
                    changeMaskData, startOffset, ref writer, compressionModel);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize(
            [ReadOnly] [NoAlias] IntPtr snapshot,
            [ReadOnly] [NoAlias] IntPtr baseline,
            [ReadOnly] [NoAlias] IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            {
                SerializeGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline),
                    changeMaskData, startOffset, ref writer, compressionModel);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(
            ref DataStreamReader reader,
            in StreamCompressionModel compressionModel,
            IntPtr changeMask,
            int startOffset,
            [NoAlias] IntPtr snapshot,
            [NoAlias] [ReadOnly] IntPtr baseline)
        {
            {
                DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                    ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias] [ReadOnly] IntPtr backup)
        {
            RestoreFromBackupGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.LastDamageHitPosition>(component), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.LastDamageHitPosition>(backup));
        }

        internal static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                s_State = new Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State()
                {
                    GhostFieldsHash = 4692498350088945472,
                    ComponentType = ComponentType.ReadWrite<EVTATOR.LastDamageHitPosition>(),
                    ComponentSize = UnsafeUtility.SizeOf<EVTATOR.LastDamageHitPosition>(), // overridden if ZeroSized is true
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = Unity.NetCode.GhostPrefabType.All,
                    SendMask = Unity.NetCode.GhostSendType.AllClients,
                    SendToOwner = Unity.NetCode.SendToOwnerType.All,
                    VariantHash = 5668812076337716996,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };

                if (s_State.ComponentType.IsZeroSized)
                {
                    s_State.ComponentSize = 0;
                }

                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }

            return s_State;
        }

        static bool SetupFunctionPointers(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state,
            ref SystemState systemState)
        {
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
            {
                return false;
            }





            {
                state.PostSerialize =
                    new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
                state.Serialize =
                    new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);

                state.CopyFromSnapshot =
                    new
                        Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
                state.CopyToSnapshot =
                    new
                        Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
                state.RestoreFromBackup = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
                state.PredictDelta =
                    new
                        Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);

                state.Deserialize =
                    new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            }

            return true;
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(
            IntPtr snapshotData,
            int snapshotOffset,
            int snapshotStride,
            int maskOffsetInBits,
            int count,
            IntPtr baselines,
            ref DataStreamWriter writer,
            ref StreamCompressionModel compressionModel,
            IntPtr entityStartBit)
        {
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.LastDamageHitPosition, Snapshot,
                PridaLor_LastDamageHitPositionGhostComponentSerializer>.PostSerializeComponents(new PridaLor_LastDamageHitPositionGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize(
            [NoAlias] IntPtr stateData,
            IntPtr snapshotData,
            int snapshotOffset,
            int snapshotStride,
            int maskOffsetInBits,
            IntPtr componentData,
            int count,
            IntPtr baselines,
            ref DataStreamWriter writer,
            ref StreamCompressionModel compressionModel,
            IntPtr entityStartBit)
        {
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.LastDamageHitPosition, Snapshot,
                    PridaLor_LastDamageHitPositionGhostComponentSerializer>.SerializeComponents(new PridaLor_LastDamageHitPositionGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(
            typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(
            IntPtr stateData,
            IntPtr snapshotData,
            int snapshotOffset,
            int snapshotStride,
            IntPtr componentData,
            int componentStride,
            int count)
        {
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.LastDamageHitPosition, Snapshot,
                    PridaLor_LastDamageHitPositionGhostComponentSerializer>.CopyComponentsToSnapshot(
                stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_LastDamageHitPositionGhostComponentSerializer());
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(
            typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(
            IntPtr stateData,
            IntPtr snapshotData,
            int snapshotOffset,
            int snapshotStride,
            IntPtr componentData,
            int componentStride,
            int count)
        {
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.LastDamageHitPosition, Snapshot,
                    PridaLor_LastDamageHitPositionGhostComponentSerializer>.CopyComponentsFromSnapshot(
                stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_LastDamageHitPositionGhostComponentSerializer());
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(
            typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(
            IntPtr componentData,
            IntPtr backupData)
        {
            new PridaLor_LastDamageHitPositionGhostComponentSerializer().RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data,
            ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            new PridaLor_LastDamageHitPositionGhostComponentSerializer().PredictDelta(snapshotData, baseline1Data, baseline2Data,
                ref predictor);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(
            [NoAlias] IntPtr snapshotData,
            [NoAlias] [ReadOnly] IntPtr baselineData,
            ref DataStreamReader reader,
            ref StreamCompressionModel compressionModel,
            IntPtr changeMaskData,
            int startOffset)
        {
            new PridaLor_LastDamageHitPositionGhostComponentSerializer().Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData,
                baselineData);
        }


        void Unity.NetCode.IGhostSerializer.CopyToSnapshot(in Unity.NetCode.GhostSerializerState serializerState,
            IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }

        void Unity.NetCode.IGhostSerializer.CopyFromSnapshot(in Unity.NetCode.GhostDeserializerState serializerState,
            IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw,
            IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw,
                snapshotBefore, snapshotAfter);
        }


        void Unity.NetCode.IGhostSerializer.SerializeCombined(
            IntPtr snapshot,
            IntPtr baseline,
            IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(
            IntPtr snapshot,
            IntPtr baseline0,
            IntPtr baseline1,
            IntPtr baseline2,
            ref Unity.NetCode.GhostDeltaPredictor predictor,
            IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void Unity.NetCode.IGhostSerializer.Serialize(
            IntPtr snapshot,
            IntPtr baseline,
            IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void Unity.NetCode.IGhostSerializer.Deserialize(
            ref DataStreamReader reader,
            in StreamCompressionModel compressionModel,
            IntPtr changeMask,
            int startOffset,
            IntPtr snapshot,
            IntPtr baseline)
        {
            Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}
#endif

/*
 * Mirrors the EVTATOR.PlayerUpgradeRank component (an Id string and an integer Rank) into a
 * compact Snapshot, and writes it to or reads it from the network stream as deltas against a
 * baseline snapshot. A two-bit change mask, with bit 0 for Id and bit 1 for Rank, decides which
 * fields go on the wire, so writer and reader must visit the fields in the same order and test the
 * same bits. The public instance methods cast raw pointers to Snapshot or component references and
 * forward to private static workers. GetState builds one static State record, and
 * SetupFunctionPointers attaches Burst-compiled static entry points that wrap the same workers, so
 * the netcode runtime can call them through function pointers.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Networking.Transport;
using Unity.Entities.Serialization;
using Unity.Entities;
using Unity.Transforms;
using Unity.Physics;
using UnityEngine;
using AOT;
using Newtonsoft.Json;


namespace PridaLor
{
    [BurstCompile]
    public struct PridaLor_PlayerUpgradeRankGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Two replicated fields, one bit each. This count also sizes the mask slice copied in and
        /// out of changeMaskData, so a new replicated field needs this raised and the next free bit
        /// assigned to it.
        /// </summary>
        private const int ChangeMaskBits = 2;
        /// <summary>
        /// Holds the replicated fields only. Its size from UnsafeUtility.SizeOf becomes
        /// SnapshotSize, so CopyToSnapshot, Serialize and Deserialize must all agree on this
        /// layout.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// FixedString64Bytes is a 64-byte value type holding up to 61 UTF-8 bytes, so the
            /// snapshot holds no heap reference and can be copied as raw memory.
            /// </summary>
            public FixedString64Bytes Id;
            public int Rank;
        }
        /// <summary>
        /// Reported to the runtime so it reserves this many bits per entity in the shared
        /// change-mask area.
        /// </summary>
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// Bytes the runtime reserves per entity in each snapshot buffer; it must match the
        /// Snapshot struct exactly.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
        /// <summary>
        /// Copies both fields unchanged from the live component into the snapshot; serializerState
        /// is not used.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.PlayerUpgradeRank component)
        {
            snapshot.Id = component.Id;
            snapshot.Rank = component.Rank;
        }
        /// <summary>
        /// Takes both fields from snapshotBefore only. snapshotAfter and the two interpolation
        /// factors are not read, so Id and Rank switch to the next snapshot's values in one step
        /// instead of blending.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref EVTATOR.PlayerUpgradeRank component,
            float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw,
            ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            component.Id = snapshotBefore.Id;
            component.Rank = snapshotBefore.Rank;
        }
        /// <summary>
        /// Used on prediction rollback: both fields are copied back from the saved copy of the
        /// component.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref EVTATOR.PlayerUpgradeRank component, ref EVTATOR.PlayerUpgradeRank backup)
        {
            component.Id = backup.Id;
            component.Rank = backup.Rank;
        }
        /// <summary>
        /// Only Rank gets a prediction. PredictInt derives it from the two older baselines and
        /// overwrites snapshot.Rank, while Id keeps whatever value the snapshot already had.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            snapshot.Rank = predictor.PredictInt(snapshot.Rank, baseline1.Rank, baseline2.Rank);
        }
        /// <summary>
        /// Sets bit 0 when Id differs from the baseline and bit 1 when Rank differs, then stores
        /// the two bits at startOffset. Example: Id unchanged and Rank 3 against a baseline Rank of
        /// 2 gives mask 0b10 = 2, so only Rank is written later.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Equals compares string contents, so equal Ids held in different snapshots count as
            // unchanged.
            uint changeMask = (uint)(!snapshot.Id.Equals(baseline.Id) ? (1 << 0) : 0);
            changeMask |= (uint)(snapshot.Rank != baseline.Rank ? (1 << 1) : 0);
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
#pragma warning disable 219
        /// <summary>
        /// Reads back the mask that CalculateChangeMask stored for the same snapshot and baseline,
        /// and writes only the flagged fields, each as a compressed delta against the baseline.
        /// Fields whose bit is clear add nothing to the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(in Snapshot snapshot, in Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);

            // Id is written before Rank because DeserializeGenerated reads in that order. Swapping
            // the order here alone would make the reader decode Rank bits as Id.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFixedString64Delta(snapshot.Id, baseline.Id, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.Rank, baseline.Rank, compressionModel);
        }
#pragma warning restore 219
        /// <summary>
        /// Single-pass variant: it computes each field's bit, writes the field if the bit is set,
        /// and stores the finished mask afterwards. It yields the same bits and stream as
        /// CalculateChangeMask followed by Serialize.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(in Snapshot snapshot, in Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = (uint)(!snapshot.Id.Equals(baseline.Id) ? (1 << 0) : 0);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFixedString64Delta(snapshot.Id, baseline.Id, compressionModel);
            changeMask |= (uint)(snapshot.Rank != baseline.Rank ? (1 << 1) : 0);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.Rank, baseline.Rank, compressionModel);

            // The mask is stored after both fields are written. The reading side needs these bits
            // to know which fields follow in the stream.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
#pragma warning disable 219
        /// <summary>
        /// Rebuilds a complete snapshot. Flagged fields are read as deltas applied to the baseline,
        /// and unflagged fields are copied from the baseline, so every snapshot field is set
        /// whatever the mask holds. Example: mask 0b01 reads a new Id and copies Rank from the
        /// baseline.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset,
            ref Snapshot snapshot, ref Snapshot baseline)
        {
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Id = reader.ReadPackedFixedString64Delta(baseline.Id, compressionModel);
            else
                snapshot.Id = baseline.Id;
            // Bit 1 is tested only after the Id data has been consumed, matching the order in
            // which the writer emitted the fields.
            if ((changeMask & (1 << 1)) != 0)
                snapshot.Rank = reader.ReadPackedIntDelta(baseline.Rank, compressionModel);
            else
                snapshot.Rank = baseline.Rank;
        }
#pragma warning restore 219

        /// <summary>
        /// The public methods from here on only reinterpret pointers through TypeCast. Nothing
        /// checks the type, so callers must pass memory laid out as Snapshot or as
        /// EVTATOR.PlayerUpgradeRank.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr component)
        {
            // The component pointer is marked ReadOnly and CopyToSnapshotGenerated only reads from
            // it, even though it is passed by ref.
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<EVTATOR.PlayerUpgradeRank>(component));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw,
            [NoAlias, ReadOnly] IntPtr snapshotBefore, [NoAlias, ReadOnly] IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<EVTATOR.PlayerUpgradeRank>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw,
                                      ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }
        /// <summary>
        /// Writes the predicted Rank straight into the memory behind snapshotData, because the
        /// casts return references into the caller's buffers.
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
        /// The three baselines are copied into locals (TypeCast assigned to var, not ref var), so
        /// the prediction changes only baseline0Snapshot and leaves the caller's buffers as they
        /// were. The predicted copy then serves as the delta reference, so decoding these bytes
        /// needs the same predicted baseline passed to Deserialize.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline0, [ReadOnly, NoAlias] IntPtr baseline1, [ReadOnly, NoAlias] IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly, NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            var baseline0Snapshot = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            var baseline01Snapshot = GhostComponentSerializer.TypeCast<Snapshot>(baseline1);
            var baseline012Snapshot = GhostComponentSerializer.TypeCast<Snapshot>(baseline2);
            // Only Rank changes in baseline0Snapshot here. Its Id stays as read from baseline0, so
            // the Id delta is still taken against the real baseline value.
            PredictDeltaGenerated(ref baseline0Snapshot, ref baseline01Snapshot, ref baseline012Snapshot, ref predictor);
            SerializeCombinedGenerated(GhostComponentSerializer.TypeCast<Snapshot>(snapshot), baseline0Snapshot, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Forwards to the single-pass path, which both writes the fields and stores the change
        /// mask.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(GhostComponentSerializer.TypeCast<Snapshot>(snapshot), GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Expects CalculateChangeMask to have run already for this snapshot and baseline, because
        /// the mask bits are read rather than computed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(GhostComponentSerializer.TypeCast<Snapshot>(snapshot), GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias, ReadOnly] IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<EVTATOR.PlayerUpgradeRank>(component), ref GhostComponentSerializer.TypeCast<EVTATOR.PlayerUpgradeRank>(backup));
        }
        /// <summary>
        /// Cache for GetState. The flag becomes true only once function pointers have been
        /// attached.
        /// </summary>
        private static bool s_StateInitialized;
        private static GhostComponentSerializer.State s_State;
        /// <summary>
        /// Builds the State on the first call and returns the cached value afterwards. If
        /// SetupFunctionPointers returns false, the flag stays false and the next call rebuilds the
        /// State from scratch.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // ComponentSize and SnapshotSize come from the same SizeOf calls used elsewhere,
                // so a change in either struct's layout is picked up here without edits.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash =                       5312830306315619940,
                    ComponentType =                         ComponentType.ReadWrite<EVTATOR.PlayerUpgradeRank>(),
                    ComponentSize =                         UnsafeUtility.SizeOf<EVTATOR.PlayerUpgradeRank>(),
                    SnapshotSize =                          UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits =                        ChangeMaskBits,
                    PrefabType =                            GhostPrefabType.Client|GhostPrefabType.Server|GhostPrefabType.InterpolatedClient,
                    SendMask =                              GhostSendType.OnlyInterpolatedClients | GhostSendType.AllClients,
                    SendToOwner =                           SendToOwnerType.SendToOwner,
                    VariantHash =                           8093350019500735956,
                    SerializationStrategyIndex =            -1,
                    SerializesEnabledBit = 0,
                };
                //initialize the serializer state with sizeof for zero sized types
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The |= leaves the flag false when no pointers were attached. A world of another
                // kind therefore never caches a State that lacks them.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// Attaches the seven static entry points only when the world is a client, server or
        /// thin-client world, and reports whether it did. Any other world gets no function pointers
        /// and false.
        /// </summary>
        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each test masks the world flags and requires every bit of that WorldFlags value to
            // be set, not merely one of them.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) == WorldFlags.GameClient ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) == WorldFlags.GameServer ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) == WorldFlags.GameThinClient)
            {
                // Each PortableFunctionPointer wraps one of the AOT_ methods below, so the
                // delegate type named here must match that method's parameter list.
                state.PostSerializeBuffer = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeBufferDelegate>(AOT_PostSerializeBuffer);
                state.SerializeBuffer = new PortableFunctionPointer<GhostComponentSerializer.SerializeBufferDelegate>(AOT_SerializeBuffer);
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
        /// DisableDirectCall means these methods are reached only through the function pointers set
        /// up above. MonoPInvokeCallback lets them be called back from native code on AOT
        /// platforms. Each method creates a default serializer instance, which is enough because
        /// the struct holds no instance fields.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerializeBuffer(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit, IntPtr snapshotDynamicDataPtr, IntPtr dynamicSizePerEntity, int dynamicSnapshotMaxOffset)
        {
            // Hands the whole batch of count entities to BufferSerializationHelper, passing a new
            // serializer instance so the helper can reach this type's per-entity methods.
            BufferSerializationHelper<EVTATOR.PlayerUpgradeRank, Snapshot, PridaLor_PlayerUpgradeRankGhostComponentSerializer>.PostSerializeBuffers(snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, changeMaskBits, count, baselines, ref writer, compressionModel, entityStartBit, snapshotDynamicDataPtr, dynamicSizePerEntity, dynamicSnapshotMaxOffset, new PridaLor_PlayerUpgradeRankGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_SerializeBuffer(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits, IntPtr componentData, IntPtr componentDataLen, int count, [NoAlias] IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit, IntPtr snapshotDynamicDataPtr, ref int dynamicSnapshotDataOffset, IntPtr dynamicSizePerEntity, int dynamicSnapshotMaxOffset)
        {
            // Same handoff for the main serialize pass. dynamicSnapshotDataOffset is passed by ref
            // so the helper can advance it as it writes.
            BufferSerializationHelper<EVTATOR.PlayerUpgradeRank, Snapshot, PridaLor_PlayerUpgradeRankGhostComponentSerializer>.SerializeBuffers(stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, changeMaskBits, componentData, componentDataLen, count, baselines, ref writer, compressionModel, entityStartBit, snapshotDynamicDataPtr, ref dynamicSnapshotDataOffset, dynamicSizePerEntity, dynamicSnapshotMaxOffset, new PridaLor_PlayerUpgradeRankGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Batched copy from components into snapshots. The strides let the helper step through
            // packed arrays of count entries on both sides.
            BufferSerializationHelper<EVTATOR.PlayerUpgradeRank, Snapshot, PridaLor_PlayerUpgradeRankGhostComponentSerializer>.CopyBuffersToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_PlayerUpgradeRankGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Batched copy in the other direction, from snapshots back into components.
            BufferSerializationHelper<EVTATOR.PlayerUpgradeRank, Snapshot, PridaLor_PlayerUpgradeRankGhostComponentSerializer>.CopyBuffersFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_PlayerUpgradeRankGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            // Restores one entity's component from its backup; no batching is involved.
            new PridaLor_PlayerUpgradeRankGhostComponentSerializer().RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Predicts Rank for one snapshot in place, using the two baselines.
            new PridaLor_PlayerUpgradeRankGhostComponentSerializer().PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            // Reorders the arguments to match the instance Deserialize signature, which takes the
            // reader first and the snapshot and baseline last.
            new PridaLor_PlayerUpgradeRankGhostComponentSerializer().Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        /// <summary>
        /// The explicit IGhostSerializer members forward to the public methods of the same name, so
        /// calls through the interface and direct calls run the same code.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(serializerState, snapshot, component);
        }
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }
        void IGhostSerializer.SerializeCombined([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Interface path to prediction-based serialization. The baselines are still copied before
        /// prediction, so the caller's data stays unchanged.
        /// </summary>
        void IGhostSerializer.SerializeWithPredictedBaseline([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline0, [ReadOnly, NoAlias] IntPtr baseline1, [ReadOnly, NoAlias] IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly, NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void IGhostSerializer.Serialize([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Interface path to Deserialize; changeMask must point at the mask bits written alongside
        /// this entity's data.
        /// </summary>
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}

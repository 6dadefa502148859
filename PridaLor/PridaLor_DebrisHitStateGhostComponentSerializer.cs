/*
 * Converts the networked EVTATOR.DebrisHitState component to and from a flat Snapshot struct, and
 * writes and reads that snapshot as per-field deltas against a baseline snapshot. On the sending
 * side, CopyToSnapshot fills a Snapshot from the component. Then either CalculateChangeMask
 * followed by Serialize, or SerializeCombined alone, records a 7-bit change mask and writes only
 * the changed fields. On the receiving side, Deserialize rebuilds the Snapshot from the same mask
 * and the baseline, and CopyFromSnapshot writes it back into the component. GetState packages the
 * size, hash and mask metadata with Burst function pointers into a cached static State that the
 * netcode runtime calls per entity batch.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
using Unity.Mathematics;
using AOT;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.NetCode.LowLevel.Unsafe;

namespace PridaLor
{
    /// <summary>
    /// Serializer for EVTATOR.DebrisHitState: it copies the component into a Snapshot and back, and
    /// delta-encodes the Snapshot against a baseline using a 7-bit change mask.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_DebrisHitStateGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Must equal the number of distinct mask bits used below (values 1 through 64). It must
        /// also match ChangeMaskSizeInBits and the value stored in GetState, because
        /// CopyToChangeMask and CopyFromChangeMask pack exactly this many bits per entity at
        /// startOffset.
        /// </summary>
        const int ChangeMaskBits = 7;

        /// <summary>
        /// Wire-side layout of the component. Its size, from UnsafeUtility.SizeOf, is what
        /// SizeInSnapshot and GetState report, so adding or reordering fields changes the
        /// per-entity snapshot stride.
        /// </summary>
        internal struct Snapshot
        {
            public uint Sequence;
            /// <summary>
            /// The float3 Position is split into three scalar floats so each axis can be compared
            /// and delta-written on its own, while all three still share one change-mask bit.
            /// </summary>
            public float Position_x;
            public float Position_y;
            public float Position_z;
            public Unity.Collections.FixedString64Bytes WeaponDefinitionId;
            /// <summary>
            /// Held as uint in the snapshot, so it can be delta-packed and predicted with the
            /// integer helpers. CopyFromSnapshotGenerated narrows it back to byte.
            /// </summary>
            public uint TeamId;
            public int ShotNetworkId;
            public int ShotMountIndex;
            public uint ShotSequence;
        }
        /// <summary>
        /// Reports true because the snapshot carries fields to send.
        /// </summary>
        public bool HasGhostFields => true;
        /// <summary>
        /// Equals SnapshotSize in GetState, so both always agree on the per-entity byte count.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.DebrisHitState component)
        {
            // Straight field copy with no quantization; the floats go into the snapshot at full
            // precision.
            snapshot.Sequence = component.Sequence;
            snapshot.Position_x = component.Position.x;
            snapshot.Position_y = component.Position.y;
            snapshot.Position_z = component.Position.z;
            snapshot.WeaponDefinitionId = component.WeaponDefinitionId;
            snapshot.TeamId = component.TeamId;
            snapshot.ShotNetworkId = component.ShotNetworkId;
            snapshot.ShotMountIndex = component.ShotMountIndex;
            snapshot.ShotSequence = component.ShotSequence;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref EVTATOR.DebrisHitState component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Every field comes from snapshotBefore only, so the component takes the latest
            // received values as they are rather than blending between the two snapshots.
            component.Sequence = snapshotBefore.Sequence;
            component.Position = new float3(snapshotBefore.Position_x, snapshotBefore.Position_y, snapshotBefore.Position_z);
            component.WeaponDefinitionId = snapshotBefore.WeaponDefinitionId;
            // The cast to byte keeps only the low 8 bits of the uint. For example, 300 in the
            // snapshot would arrive as 44 in the component.
            component.TeamId = (byte)snapshotBefore.TeamId;
            component.ShotNetworkId = snapshotBefore.ShotNetworkId;
            component.ShotMountIndex = snapshotBefore.ShotMountIndex;
            component.ShotSequence = snapshotBefore.ShotSequence;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref EVTATOR.DebrisHitState component, ref EVTATOR.DebrisHitState backup)
        {
            // Restores every field one by one from the backup copy, including each Position axis.
            // After this call the component equals the backup value.
            component.Sequence = backup.Sequence;
            component.Position.x = backup.Position.x;
            component.Position.y = backup.Position.y;
            component.Position.z = backup.Position.z;
            component.WeaponDefinitionId = backup.WeaponDefinitionId;
            component.TeamId = backup.TeamId;
            component.ShotNetworkId = backup.ShotNetworkId;
            component.ShotMountIndex = backup.ShotMountIndex;
            component.ShotSequence = backup.ShotSequence;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // Only the integer fields are predicted. Position and WeaponDefinitionId stay as they
            // are in the snapshot. The uint fields go through int casts and back, which
            // reinterprets the same 32 bits, so large values wrap and return unchanged.
            snapshot.Sequence = (uint)predictor.PredictInt((int)snapshot.Sequence, (int)baseline1.Sequence, (int)baseline2.Sequence);
            snapshot.TeamId = (uint)predictor.PredictInt((int)snapshot.TeamId, (int)baseline1.TeamId, (int)baseline2.TeamId);
            snapshot.ShotNetworkId = predictor.PredictInt(snapshot.ShotNetworkId, baseline1.ShotNetworkId, baseline2.ShotNetworkId);
            snapshot.ShotMountIndex = predictor.PredictInt(snapshot.ShotMountIndex, baseline1.ShotMountIndex, baseline2.ShotMountIndex);
            snapshot.ShotSequence = (uint)predictor.PredictInt((int)snapshot.ShotSequence, (int)baseline1.ShotSequence, (int)baseline2.ShotSequence);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] nint changeMaskData, int startOffset)
        {
            // Bit layout: 1 = Sequence, 2 = any Position axis, 4 = WeaponDefinitionId, 8 = TeamId,
            // 16 = ShotNetworkId, 32 = ShotMountIndex, 64 = ShotSequence. For example, a change in
            // ShotSequence alone gives mask 64.
            uint changeMask = snapshot.Sequence != baseline.Sequence ? 1u : 0u;
            // All three axes OR the same bit, so a change in only Position_y still sets 2.
            // Serialize then writes all three axes. A NaN axis compares unequal to itself and
            // would set the bit on every tick.
            changeMask |= snapshot.Position_x != baseline.Position_x ? 2u : 0u;
            changeMask |= snapshot.Position_y != baseline.Position_y ? 2u : 0u;
            changeMask |= snapshot.Position_z != baseline.Position_z ? 2u : 0u;
            // Equals on the fixed string gives 0 when the contents match, so the bit is set only
            // when the text differs.
            changeMask |= snapshot.WeaponDefinitionId.Equals(baseline.WeaponDefinitionId) ? 0u : 4u;
            changeMask |= snapshot.TeamId != baseline.TeamId ? 8u : 0u;
            changeMask |= snapshot.ShotNetworkId != baseline.ShotNetworkId ? 16u : 0u;
            changeMask |= snapshot.ShotMountIndex != baseline.ShotMountIndex ? 32u : 0u;
            changeMask |= snapshot.ShotSequence != baseline.ShotSequence ? 64u : 0u;
            // Stores the 7 bits at startOffset inside the shared mask buffer. Serialize later
            // reads them back from the same place, so both calls must use the same offset.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Reads the mask that CalculateChangeMask stored, so this method writes nothing that
            // the mask has not already flagged. Write order here must match the read order in
            // DeserializeGenerated, since the stream carries no per-field tags.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & 1u) != 0)
                writer.WritePackedUIntDelta(snapshot.Sequence, baseline.Sequence, compressionModel);
            // One bit covers all three axes, so each axis is written as a delta, even an unchanged
            // one, which then encodes as a zero delta.
            if ((changeMask & 2u) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Position_x, baseline.Position_x, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Position_y, baseline.Position_y, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Position_z, baseline.Position_z, compressionModel);
            }
            if ((changeMask & 4u) != 0)
                writer.WritePackedFixedString64Delta(snapshot.WeaponDefinitionId, baseline.WeaponDefinitionId, compressionModel);
            if ((changeMask & 8u) != 0)
                writer.WritePackedUIntDelta(snapshot.TeamId, baseline.TeamId, compressionModel);
            if ((changeMask & 16u) != 0)
                writer.WritePackedIntDelta(snapshot.ShotNetworkId, baseline.ShotNetworkId, compressionModel);
            if ((changeMask & 32u) != 0)
                writer.WritePackedIntDelta(snapshot.ShotMountIndex, baseline.ShotMountIndex, compressionModel);
            if ((changeMask & 64u) != 0)
                writer.WritePackedUIntDelta(snapshot.ShotSequence, baseline.ShotSequence, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Does the same work as CalculateChangeMaskGenerated followed by SerializeGenerated,
            // but in one pass. Each bit is tested right after it is computed, and the field is
            // written at once. Bits already set cannot reappear in later tests, because each test
            // checks only its own bit.
            uint changeMask = snapshot.Sequence != baseline.Sequence ? 1u : 0u;
            if ((changeMask & 1u) != 0)
                writer.WritePackedUIntDelta(snapshot.Sequence, baseline.Sequence, compressionModel);
            changeMask |= snapshot.Position_x != baseline.Position_x ? 2u : 0u;
            changeMask |= snapshot.Position_y != baseline.Position_y ? 2u : 0u;
            changeMask |= snapshot.Position_z != baseline.Position_z ? 2u : 0u;
            if ((changeMask & 2u) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Position_x, baseline.Position_x, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Position_y, baseline.Position_y, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Position_z, baseline.Position_z, compressionModel);
            }
            changeMask |= snapshot.WeaponDefinitionId.Equals(baseline.WeaponDefinitionId) ? 0u : 4u;
            if ((changeMask & 4u) != 0)
                writer.WritePackedFixedString64Delta(snapshot.WeaponDefinitionId, baseline.WeaponDefinitionId, compressionModel);
            changeMask |= snapshot.TeamId != baseline.TeamId ? 8u : 0u;
            if ((changeMask & 8u) != 0)
                writer.WritePackedUIntDelta(snapshot.TeamId, baseline.TeamId, compressionModel);
            changeMask |= snapshot.ShotNetworkId != baseline.ShotNetworkId ? 16u : 0u;
            if ((changeMask & 16u) != 0)
                writer.WritePackedIntDelta(snapshot.ShotNetworkId, baseline.ShotNetworkId, compressionModel);
            changeMask |= snapshot.ShotMountIndex != baseline.ShotMountIndex ? 32u : 0u;
            if ((changeMask & 32u) != 0)
                writer.WritePackedIntDelta(snapshot.ShotMountIndex, baseline.ShotMountIndex, compressionModel);
            changeMask |= snapshot.ShotSequence != baseline.ShotSequence ? 64u : 0u;
            if ((changeMask & 64u) != 0)
                writer.WritePackedUIntDelta(snapshot.ShotSequence, baseline.ShotSequence, compressionModel);
            // The mask is stored after writing, so the bits at startOffset end up as they would
            // after CalculateChangeMask, and the receiver can decode with DeserializeGenerated.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The mask arrives separately from the field data, so the reader learns which fields
            // follow before reading any of them.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // A clear bit means the field is absent from the stream and takes the baseline value.
            // A set bit reads a packed delta applied to the baseline value.
            snapshot.Sequence = (changeMask & 1u) != 0
                ? reader.ReadPackedUIntDelta(baseline.Sequence, compressionModel)
                : baseline.Sequence;
            // Mirrors the grouped write: either all three axes are in the stream or none are.
            if ((changeMask & 2u) != 0)
            {
                snapshot.Position_x = reader.ReadPackedFloatDelta(baseline.Position_x, compressionModel);
                snapshot.Position_y = reader.ReadPackedFloatDelta(baseline.Position_y, compressionModel);
                snapshot.Position_z = reader.ReadPackedFloatDelta(baseline.Position_z, compressionModel);
            }
            else
            {
                snapshot.Position_x = baseline.Position_x;
                snapshot.Position_y = baseline.Position_y;
                snapshot.Position_z = baseline.Position_z;
            }
            snapshot.WeaponDefinitionId = (changeMask & 4u) != 0
                ? reader.ReadPackedFixedString64Delta(baseline.WeaponDefinitionId, compressionModel)
                : baseline.WeaponDefinitionId;
            snapshot.TeamId = (changeMask & 8u) != 0
                ? reader.ReadPackedUIntDelta(baseline.TeamId, compressionModel)
                : baseline.TeamId;
            snapshot.ShotNetworkId = (changeMask & 16u) != 0
                ? reader.ReadPackedIntDelta(baseline.ShotNetworkId, compressionModel)
                : baseline.ShotNetworkId;
            snapshot.ShotMountIndex = (changeMask & 32u) != 0
                ? reader.ReadPackedIntDelta(baseline.ShotMountIndex, compressionModel)
                : baseline.ShotMountIndex;
            snapshot.ShotSequence = (changeMask & 64u) != 0
                ? reader.ReadPackedUIntDelta(baseline.ShotSequence, compressionModel)
                : baseline.ShotSequence;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, nint snapshot, nint component)
        {
            // Each explicit interface member forwards to the public method of the same name, which
            // casts the raw pointers to typed refs.
            CopyToSnapshot(in serializerState, snapshot, component);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, nint snapshotBefore, nint snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.SerializeCombined(nint snapshot, nint baseline, nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.SerializeWithPredictedBaseline(nint snapshot, nint baseline0, nint baseline1, nint baseline2, ref GhostDeltaPredictor predictor, nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.Serialize(nint snapshot, nint baseline, nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMask, int startOffset, nint snapshot, nint baseline)
        {
            Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] nint snapshot, [NoAlias][ReadOnly] nint component)
        {
            // TypeCast reinterprets each raw address as a ref to the struct, so the caller must
            // pass memory laid out as Snapshot and as DebrisHitState respectively.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<EVTATOR.DebrisHitState>(component));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly] nint snapshotBefore, [NoAlias][ReadOnly] nint snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<EVTATOR.DebrisHitState>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly] nint snapshot, [NoAlias][ReadOnly] nint baseline, [NoAlias] nint changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] nint snapshotData, [NoAlias] nint baseline1Data, [NoAlias] nint baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Prediction overwrites the snapshot at snapshotData in place with the value
            // PredictInt returns for each integer field.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias] nint snapshot, [ReadOnly][NoAlias] nint baseline0, [ReadOnly][NoAlias] nint baseline1, [ReadOnly][NoAlias] nint baseline2, ref GhostDeltaPredictor predictor, [ReadOnly][NoAlias] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Assigning a ref return to var makes a copy, so the prediction changes only this
            // local value and leaves the stored baseline0 as it is.
            var baseline0Local = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // Baselines 1 and 2 feed the predictor, and the predicted result becomes the baseline
            // that the snapshot is compared with.
            PredictDeltaGenerated(ref baseline0Local, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Delta writing and mask calculation happen together against the predicted baseline.
            // The receiver must build the same predicted baseline before decoding.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baseline0Local, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias] nint snapshot, [ReadOnly][NoAlias] nint baseline, [NoAlias][ReadOnly] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias] nint snapshot, [ReadOnly][NoAlias] nint baseline, [NoAlias][ReadOnly] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMask, int startOffset,
            [NoAlias] nint snapshot, [NoAlias][ReadOnly] nint baseline)
        {
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] nint component, [NoAlias][ReadOnly] nint backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<EVTATOR.DebrisHitState>(component), ref GhostComponentSerializer.TypeCast<EVTATOR.DebrisHitState>(backup));
        }

        public int ChangeMaskSizeInBits
        {
            // Literal 7, kept equal to ChangeMaskBits.
            get { return 7; }
        }
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // The state is built once and then reused. The flag turns true only when
            // SetupFunctionPointers succeeds. In a world that is neither server, client nor thin
            // client, the struct is rebuilt on each call and returned without function pointers.
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 8001441465643505210,
                    ComponentType = ComponentType.ReadWrite<EVTATOR.DebrisHitState>(),
                    ComponentSize = UnsafeUtility.SizeOf<EVTATOR.DebrisHitState>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = Unity.NetCode.GhostPrefabType.All,
                    SendMask = Unity.NetCode.GhostSendType.AllClients,
                    SendToOwner = Unity.NetCode.SendToOwnerType.All,
                    VariantHash = 9798878913940256348,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A tag-like component with no data reports size 0 here, even though
                // UnsafeUtility.SizeOf gives a nonzero size for an empty struct.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The OR keeps the flag true once it has been set, so a later call from a world of
                // another kind cannot clear it.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }
        /// <summary>
        /// Static fields are shared by every world in the process, so the first world with a
        /// netcode flag decides when the state is set up.
        /// </summary>
        static bool s_StateInitialized;
        static GhostComponentSerializer.State s_State;
        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // The world must carry at least one of GameServer, GameClient or GameThinClient.
            // Otherwise no pointers are assigned and false is returned.
            var flags = systemState.WorldUnmanaged.Flags;
            if ((flags & WorldFlags.GameServer) != WorldFlags.GameServer &&
                (flags & WorldFlags.GameClient) != WorldFlags.GameClient &&
                (flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
                return false;
            // Each pointer wraps a Burst-compiled static below that is marked as a P/Invoke
            // callback, so netcode can call it through the delegate type given here.
            state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit)
        {
            // The serializer struct holds no fields, so default(...) is enough. The helper walks
            // count entities using snapshotOffset and snapshotStride and writes their deltas
            // against the baselines.
            ComponentSerializationHelper<EVTATOR.DebrisHitState, Snapshot, PridaLor_DebrisHitStateGhostComponentSerializer>.PostSerializeComponents(default(PridaLor_DebrisHitStateGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, nint componentData, int count, nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit)
        {
            // Same batching as PostSerialize, but it also takes component data, so the helper
            // covers the whole serialize step for the batch.
            ComponentSerializationHelper<EVTATOR.DebrisHitState, Snapshot, PridaLor_DebrisHitStateGhostComponentSerializer>.SerializeComponents(default(PridaLor_DebrisHitStateGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            // The helper moves count components into snapshot slots, stepping componentStride in
            // one buffer and snapshotStride in the other, and calls CopyToSnapshot for each.
            ComponentSerializationHelper<EVTATOR.DebrisHitState, Snapshot, PridaLor_DebrisHitStateGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_DebrisHitStateGhostComponentSerializer));
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            // The reverse of AOT_CopyToSnapshot, applying each snapshot slot to its component
            // through CopyFromSnapshot.
            ComponentSerializationHelper<EVTATOR.DebrisHitState, Snapshot, PridaLor_DebrisHitStateGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_DebrisHitStateGhostComponentSerializer));
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(nint componentData, nint backupData)
        {
            // A default instance is enough because the serializer has no state. The call copies
            // the backup over the component for a single entity.
            PridaLor_DebrisHitStateGhostComponentSerializer serializer = default;
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        static void AOT_PredictDelta(nint snapshotData, nint baseline1Data, nint baseline2Data,
            ref GhostDeltaPredictor predictor)
        {
            // Predicts one entity's integer fields in the snapshot at snapshotData from the two
            // earlier baselines.
            PridaLor_DebrisHitStateGhostComponentSerializer serializer = default;
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(nint snapshotData, nint baselineData, ref Unity.Collections.DataStreamReader reader,
            ref Unity.Collections.StreamCompressionModel compressionModel, nint changeMaskData, int startOffset)
        {
            // The delegate passes snapshot and baseline first, while Deserialize takes the reader
            // first. The arguments are reordered here, and the mask, offset and stream position
            // must match those used when writing.
            PridaLor_DebrisHitStateGhostComponentSerializer serializer = default;
            serializer.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
    }
}

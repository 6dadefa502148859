/*
 * Converts an EVTATOR.ManualProjectileState component to and from a fixed-size Snapshot record,
 * then writes or reads that record as a bit-packed delta against a baseline for Unity NetCode
 * ghost replication. On the sending side the component is copied into a Snapshot and a per-field
 * change mask is computed against the baseline. Only fields whose bit is set are written to the
 * stream. The receiving side reads the same mask, rebuilds the Snapshot from the stream or from
 * the baseline, and later copies it back into the component. GetState builds a static descriptor
 * whose Burst-compiled function pointers NetCode calls in place of the instance methods. Writer
 * and reader must visit fields in the same order with the same bit assignments.
 */
namespace PridaLor
{
    /// <summary>
    /// The serializer has no instance fields, only constants and statics, so it holds no state.
    /// That is why every AOT entry point below can create a fresh default instance and call through
    /// it. It implements IGhostSerializer, which lets ComponentSerializationHelper drive it
    /// generically over raw pointers.
    /// </summary>
    [global::Unity.Burst.BurstCompile]
    public struct
        PridaLor_ManualProjectileStateGhostComponentSerializer : global::Unity.NetCode
        .IGhostSerializer
    {
        /// <summary>
        /// Wire-level copy of the component. Every field is 4 bytes wide, so the 11 fields give a
        /// SizeInSnapshot of 44 bytes. Flags are held as uint, the position vector is split into
        /// three floats, and ticks are kept as their SerializedData uint. The HitTarget entity is
        /// replaced by the ghost id and spawn tick that identify it outside the local world.
        /// </summary>
        internal struct Snapshot
        {
            public uint Enabled;
            public uint Finished;
            /// <summary>
            /// HitTarget and HitTargetSpawnTick form one logical value. Ghost id 0 means no target.
            /// Both are compared, written and read together under change-mask bit 2.
            /// </summary>
            public int HitTarget;
            public uint HitTargetSpawnTick;
            public float HitPosition_x;
            public float HitPosition_y;
            public float HitPosition_z;
            public int NetworkId;
            public int MountIndex;
            public uint Sequence;
            public uint ShotTick;
        };

    /// <summary>
    /// One mask bit per logical field: bit 0 is Enabled, 1 Finished, 2 HitTarget with its spawn
    /// tick, 3 all three HitPosition axes, 4 NetworkId, 5 MountIndex, 6 Sequence and 7 ShotTick. A
    /// new field needs a bit here and matching handling in the mask, serialize, combined and
    /// deserialize methods.
    /// </summary>
    private const int ChangeMaskBits = 8;
    public int ChangeMaskSizeInBits => ChangeMaskBits;
    public bool HasGhostFields => true;
    /// <summary>
    /// Uses the same SizeOf expression as SnapshotSize in GetState, so both values follow any
    /// change to the Snapshot layout.
    /// </summary>
    public int SizeInSnapshot => global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>();


        //--| CopyToSnapshotGenerated |--\\

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void CopyToSnapshotGenerated(in global::Unity.NetCode.GhostSerializerState serializerState, ref Snapshot snapshot, ref global::EVTATOR.ManualProjectileState component)
        {
            // Enabled and Finished are widened into uint here. CopyFromSnapshotGenerated narrows
            // them back with a byte cast, so only their low 8 bits survive the round trip.
            snapshot.Enabled = component.Enabled;
            snapshot.Finished = component.Finished;
            {
                // Defaults are written first, so a target without a GhostInstance is sent as ghost
                // id 0 with an invalid spawn tick. Otherwise the snapshot would keep whatever
                // values its memory already held.
                snapshot.HitTarget = default;
                snapshot.HitTargetSpawnTick = global::Unity.NetCode.NetworkTick.Invalid.SerializedData;
                // An Entity value only has meaning inside its own world. The target is therefore
                // looked up in GhostFromEntity and sent as its ghost id plus spawn tick, which the
                // receiver resolves through its GhostMap.
                if (serializerState.GhostFromEntity.TryGetComponent(component.HitTarget, out global::Unity.NetCode.GhostInstance HitTarget_GhostInstance))
                {
                    snapshot.HitTarget = HitTarget_GhostInstance.ghostId;
                    snapshot.HitTargetSpawnTick = HitTarget_GhostInstance.spawnTick.SerializedData;
                }
            }
            snapshot.HitPosition_x = component.HitPosition.x;
            snapshot.HitPosition_y = component.HitPosition.y;
            snapshot.HitPosition_z = component.HitPosition.z;
            snapshot.NetworkId = component.NetworkId;
            snapshot.MountIndex = component.MountIndex;
            snapshot.Sequence = component.Sequence;
            // The tick goes out as its raw serialized uint and is rebuilt with the same
            // SerializedData on the receiving side.
            snapshot.ShotTick = component.ShotTick.SerializedData;
        }

        //--| CopyFromSnapshotGenerated |--\\

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void CopyFromSnapshotGenerated(in global::Unity.NetCode.GhostDeserializerState deserializerState, ref global::EVTATOR.ManualProjectileState component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Every field is taken from snapshotBefore unchanged, so values step from one snapshot
            // to the next rather than blending toward snapshotAfter.
            component.Enabled = (byte)snapshotBefore.Enabled;
            component.Finished = (byte)snapshotBefore.Finished;
            {
                // The component is reset to the default entity first. Ghost id 0 short-circuits
                // the lookup, and a nonzero id only resolves when GhostMap holds a ghost with both
                // that id and that spawn tick. If a different ghost now uses the same id with
                // another spawn tick, the lookup fails, and the target stays the default entity.
                component.HitTarget = default;
                if (snapshotBefore.HitTarget != 0 && deserializerState.GhostMap.TryGetValue(new global::Unity.NetCode.SpawnedGhost{ghostId = snapshotBefore.HitTarget, spawnTick = new global::Unity.NetCode.NetworkTick{SerializedData = snapshotBefore.HitTargetSpawnTick}}, out var HitTarget_GhostEntity))
                {
                    component.HitTarget = HitTarget_GhostEntity;
                }
            }
            // Reassembles the vector that CopyToSnapshotGenerated split into three floats.
            component.HitPosition = new global::Unity.Mathematics.float3(snapshotBefore.HitPosition_x, snapshotBefore.HitPosition_y, snapshotBefore.HitPosition_z);
            component.NetworkId = snapshotBefore.NetworkId;
            component.MountIndex = snapshotBefore.MountIndex;
            component.Sequence = snapshotBefore.Sequence;
            component.ShotTick = new global::Unity.NetCode.NetworkTick {SerializedData = snapshotBefore.ShotTick};
        }
        //--| RestoreFromBackupGenerated |--\\

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void RestoreFromBackupGenerated(ref global::EVTATOR.ManualProjectileState component, ref global::EVTATOR.ManualProjectileState backup)
        {
            // Copies every replicated field from the backup copy back into the live component. The
            // per-axis HitPosition assignments have the same effect as assigning the whole vector.
            component.Enabled = backup.Enabled;
            component.Finished = backup.Finished;
            component.HitTarget = backup.HitTarget;
            component.HitPosition.x = backup.HitPosition.x;
            component.HitPosition.y = backup.HitPosition.y;
            component.HitPosition.z = backup.HitPosition.z;
            component.NetworkId = backup.NetworkId;
            component.MountIndex = backup.MountIndex;
            component.Sequence = backup.Sequence;
            component.ShotTick = backup.ShotTick;
        }
        //--| PredictDeltaGenerated |--\\

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Each integer field is run through the predictor together with two older baselines.
            // Unsigned fields are cast to int for PredictInt and back to uint. C#'s default
            // unchecked conversion keeps the bit pattern, so 4294967295 goes in as -1, and a
            // result of -1 comes back as 4294967295.
            snapshot.Enabled = (uint) predictor.PredictInt((int)snapshot.Enabled, (int)baseline1.Enabled, (int)baseline2.Enabled);
            snapshot.Finished = (uint) predictor.PredictInt((int)snapshot.Finished, (int)baseline1.Finished, (int)baseline2.Finished);
            snapshot.HitTarget = (int) predictor.PredictInt((int)snapshot.HitTarget, (int)baseline1.HitTarget, (int)baseline2.HitTarget);
            snapshot.HitTargetSpawnTick = (uint) predictor.PredictInt((int)snapshot.HitTargetSpawnTick, (int)baseline1.HitTargetSpawnTick, (int)baseline2.HitTargetSpawnTick);
            // The three HitPosition floats are skipped, so they keep whatever values snapshot
            // already held. In SerializeWithPredictedBaseline those are the floats copied from
            // baseline0.
            snapshot.NetworkId = (int) predictor.PredictInt((int)snapshot.NetworkId, (int)baseline1.NetworkId, (int)baseline2.NetworkId);
            snapshot.MountIndex = (int) predictor.PredictInt((int)snapshot.MountIndex, (int)baseline1.MountIndex, (int)baseline2.MountIndex);
            snapshot.Sequence = (uint) predictor.PredictInt((int)snapshot.Sequence, (int)baseline1.Sequence, (int)baseline2.Sequence);
            snapshot.ShotTick = (uint) predictor.PredictInt((int)snapshot.ShotTick, (int)baseline1.ShotTick, (int)baseline2.ShotTick);
        }

        //--| CalculateChangeMaskGenerated |--\\

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static unsafe void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset)
        {
            // Each comparison sets its bit when the field differs from the baseline. For example,
            // if only Sequence and ShotTick changed, the mask is 64 | 128 = 192.
            uint changeMask = (uint)(!(snapshot.Enabled == baseline.Enabled) ? 1 : 0);
            changeMask |= (snapshot.Finished != baseline.Finished) ? (1u<<1) : 0;
            changeMask |= (snapshot.HitTarget != baseline.HitTarget || snapshot.HitTargetSpawnTick != baseline.HitTargetSpawnTick) ? (1u<<2) : 0;
            // All three axis comparisons OR into bit 3. A change in any one axis therefore causes
            // all three floats to be written, including axes equal to their baseline.
            changeMask |= (snapshot.HitPosition_x != baseline.HitPosition_x) ? (1u<<3) : 0;
            changeMask |= (snapshot.HitPosition_y != baseline.HitPosition_y) ? (1u<<3) : 0;
            changeMask |= (snapshot.HitPosition_z != baseline.HitPosition_z) ? (1u<<3) : 0;
            changeMask |= (snapshot.NetworkId != baseline.NetworkId) ? (1u<<4) : 0;
            changeMask |= (snapshot.MountIndex != baseline.MountIndex) ? (1u<<5) : 0;
            changeMask |= (snapshot.Sequence != baseline.Sequence) ? (1u<<6) : 0;
            changeMask |= (snapshot.ShotTick != baseline.ShotTick) ? (1u<<7) : 0;
            // Stores the 8 bits at startOffset in the shared mask buffer. SerializeGenerated later
            // reads them from the same offset with the same bit count, so this must run on the
            // same snapshot and baseline pair before Serialize.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        //--| SerializeGenerated |--\\
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static unsafe void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Fields are not compared again here; the stored mask alone decides what is written.
            // The mask must therefore have been computed from this same snapshot and baseline
            // pair.
            uint changeMask = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1u << 0)) != 0)
            {
                // Each value is written as a delta from the baseline using the compression model.
                // DeserializeGenerated reverses this, so it needs the same baseline values to
                // rebuild the number.
                writer.WritePackedUIntDelta(snapshot.Enabled, baseline.Enabled, compressionModel);
            }
            if ((changeMask & (1u << 1)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.Finished, baseline.Finished, compressionModel);
            }
            if ((changeMask & (1u << 2)) != 0)
            {
                // The signed ghost id comes first and the unsigned spawn tick second.
                // DeserializeGenerated reads them in exactly this order under the same bit.
                writer.WritePackedIntDelta(snapshot.HitTarget, baseline.HitTarget, compressionModel);
                writer.WritePackedUIntDelta(snapshot.HitTargetSpawnTick, baseline.HitTargetSpawnTick, compressionModel);
            }
            // The three position checks all test bit 3, so the axes are written either all
            // together or not at all.
            if ((changeMask & (1u << 3)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.HitPosition_x, baseline.HitPosition_x, compressionModel);
            }
            if ((changeMask & (1u << 3)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.HitPosition_y, baseline.HitPosition_y, compressionModel);
            }
            if ((changeMask & (1u << 3)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.HitPosition_z, baseline.HitPosition_z, compressionModel);
            }
            // NetworkId and MountIndex are signed, so they use the int delta writer. Sequence and
            // ShotTick below use the uint writer, matching their reads in DeserializeGenerated.
            if ((changeMask & (1u << 4)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.NetworkId, baseline.NetworkId, compressionModel);
            }
            if ((changeMask & (1u << 5)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.MountIndex, baseline.MountIndex, compressionModel);
            }
            if ((changeMask & (1u << 6)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.Sequence, baseline.Sequence, compressionModel);
            }
            if ((changeMask & (1u << 7)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.ShotTick, baseline.ShotTick, compressionModel);
            }
        }

        //--| SerializeCombinedGenerated |--\\
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static unsafe void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Builds the mask and writes the data in a single pass. Each bit is computed just
            // before its field is written. The fields and bits follow the same order as
            // SerializeGenerated, so the stream layout is identical, and DeserializeGenerated
            // reads output from either method.
            uint changeMask = (uint)(!(snapshot.Enabled == baseline.Enabled) ? 1 : 0);
            if ((changeMask & (1u << 0)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.Enabled, baseline.Enabled, compressionModel);
            }
            // changeMask only accumulates bits. Each check below tests only its own bit, so bits
            // set earlier do not affect later fields.
            changeMask |= (snapshot.Finished != baseline.Finished) ? (1u<<1) : 0;
            if ((changeMask & (1u << 1)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.Finished, baseline.Finished, compressionModel);
            }
            changeMask |= (snapshot.HitTarget != baseline.HitTarget || snapshot.HitTargetSpawnTick != baseline.HitTargetSpawnTick) ? (1u<<2) : 0;
            if ((changeMask & (1u << 2)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.HitTarget, baseline.HitTarget, compressionModel);
                writer.WritePackedUIntDelta(snapshot.HitTargetSpawnTick, baseline.HitTargetSpawnTick, compressionModel);
            }
            // All three axes are compared before any is written, because bit 3 must be final
            // before the first position float goes out.
            changeMask |= (snapshot.HitPosition_x != baseline.HitPosition_x) ? (1u<<3) : 0;
            changeMask |= (snapshot.HitPosition_y != baseline.HitPosition_y) ? (1u<<3) : 0;
            changeMask |= (snapshot.HitPosition_z != baseline.HitPosition_z) ? (1u<<3) : 0;
            if ((changeMask & (1u << 3)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.HitPosition_x, baseline.HitPosition_x, compressionModel);
            }
            if ((changeMask & (1u << 3)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.HitPosition_y, baseline.HitPosition_y, compressionModel);
            }
            if ((changeMask & (1u << 3)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.HitPosition_z, baseline.HitPosition_z, compressionModel);
            }
            // The remaining fields follow the same compare-then-write pattern in the fixed order
            // NetworkId, MountIndex, Sequence, ShotTick.
            changeMask |= (snapshot.NetworkId != baseline.NetworkId) ? (1u<<4) : 0;
            if ((changeMask & (1u << 4)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.NetworkId, baseline.NetworkId, compressionModel);
            }
            changeMask |= (snapshot.MountIndex != baseline.MountIndex) ? (1u<<5) : 0;
            if ((changeMask & (1u << 5)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.MountIndex, baseline.MountIndex, compressionModel);
            }
            changeMask |= (snapshot.Sequence != baseline.Sequence) ? (1u<<6) : 0;
            if ((changeMask & (1u << 6)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.Sequence, baseline.Sequence, compressionModel);
            }
            changeMask |= (snapshot.ShotTick != baseline.ShotTick) ? (1u<<7) : 0;
            if ((changeMask & (1u << 7)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.ShotTick, baseline.ShotTick, compressionModel);
            }
            // The mask is only complete after the ShotTick comparison, so it is stored last. It
            // goes at startOffset with ChangeMaskBits bits, the same placement
            // CalculateChangeMaskGenerated uses.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        //--| DeserializeGenerated |--\\
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static unsafe void DeserializeGenerated(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Reads the mask bits at startOffset. For a set bit, the field is read as a delta from
            // the baseline. For a clear bit, the baseline value is copied, so every Snapshot field
            // ends up defined. Reading any field out of order would misalign every field read
            // after it.
            uint changeMask = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1u << 0)) != 0)
            {
                snapshot.Enabled = reader.ReadPackedUIntDelta(baseline.Enabled, compressionModel);
            }
            else
            {
                snapshot.Enabled = baseline.Enabled;
            }
            if ((changeMask & (1u << 1)) != 0)
            {
                snapshot.Finished = reader.ReadPackedUIntDelta(baseline.Finished, compressionModel);
            }
            else
            {
                snapshot.Finished = baseline.Finished;
            }
            if ((changeMask & (1u << 2)) != 0)
            {
                // Read order matches the writer: ghost id, then spawn tick.
                snapshot.HitTarget = reader.ReadPackedIntDelta(baseline.HitTarget, compressionModel);
                snapshot.HitTargetSpawnTick = reader.ReadPackedUIntDelta(baseline.HitTargetSpawnTick, compressionModel);
            }
            else
            {
                snapshot.HitTarget = baseline.HitTarget;
                snapshot.HitTargetSpawnTick = baseline.HitTargetSpawnTick;
            }
            // Bit 3 is checked three times, so either all three axes are read from the stream or
            // all three are copied from the baseline.
            if ((changeMask & (1u << 3)) != 0)
            {
                snapshot.HitPosition_x = reader.ReadPackedFloatDelta(baseline.HitPosition_x, compressionModel);
            }
            else
            {
                snapshot.HitPosition_x = baseline.HitPosition_x;
            }
            if ((changeMask & (1u << 3)) != 0)
            {
                snapshot.HitPosition_y = reader.ReadPackedFloatDelta(baseline.HitPosition_y, compressionModel);
            }
            else
            {
                snapshot.HitPosition_y = baseline.HitPosition_y;
            }
            if ((changeMask & (1u << 3)) != 0)
            {
                snapshot.HitPosition_z = reader.ReadPackedFloatDelta(baseline.HitPosition_z, compressionModel);
            }
            else
            {
                snapshot.HitPosition_z = baseline.HitPosition_z;
            }
            if ((changeMask & (1u << 4)) != 0)
            {
                snapshot.NetworkId = reader.ReadPackedIntDelta(baseline.NetworkId, compressionModel);
            }
            else
            {
                snapshot.NetworkId = baseline.NetworkId;
            }
            if ((changeMask & (1u << 5)) != 0)
            {
                snapshot.MountIndex = reader.ReadPackedIntDelta(baseline.MountIndex, compressionModel);
            }
            else
            {
                snapshot.MountIndex = baseline.MountIndex;
            }
            if ((changeMask & (1u << 6)) != 0)
            {
                snapshot.Sequence = reader.ReadPackedUIntDelta(baseline.Sequence, compressionModel);
            }
            else
            {
                snapshot.Sequence = baseline.Sequence;
            }
            // ShotTick is the last field. Any field appended to the Snapshot must be read after
            // it, in the same position the writers use.
            if ((changeMask & (1u << 7)) != 0)
            {
                snapshot.ShotTick = reader.ReadPackedUIntDelta(baseline.ShotTick, compressionModel);
            }
            else
            {
                snapshot.ShotTick = baseline.ShotTick;
            }
        }

        //--| Interface methods |--\\

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public unsafe void CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState, [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr component)
        {
            // TypeCast reinterprets the raw pointers as typed references, so the pointers must
            // point at memory laid out as a Snapshot or a ManualProjectileState respectively.
            CopyToSnapshotGenerated(in serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.ManualProjectileState>(component));
        }
        /// <summary>
        /// Forwards both snapshots and both interpolation factors unchanged. The copy itself reads
        /// only snapshotBefore.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState, [global::Unity.Burst.NoAlias] global::System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotBefore, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.ManualProjectileState>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        /// <summary>
        /// Computes and stores the mask on its own, without writing anything to the stream.
        /// Serialize relies on this having run first.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        /// <summary>
        /// Writes the predicted values into snapshotData in place. Both baselines are passed by
        /// reference and only read by PredictDeltaGenerated.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([global::Unity.Burst.NoAlias] global::System.IntPtr snapshotData, [global::Unity.Burst.NoAlias] global::System.IntPtr baseline1Data, [global::Unity.Burst.NoAlias] global::System.IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// baseline0 is copied to a local, so prediction can overwrite the copy without touching
        /// the caller's read-only baseline memory. PredictDeltaGenerated turns the copy into a
        /// predicted baseline from baseline1 and baseline2. The snapshot is then delta-encoded
        /// against that prediction, and the change mask is computed against the predicted values.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public unsafe void SerializeWithPredictedBaseline([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline0, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline1, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            Snapshot baseline0Snapshot = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            PredictDeltaGenerated(ref baseline0Snapshot, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baseline0Snapshot, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Computes the mask while writing, so no separate CalculateChangeMask call is needed
        /// beforehand.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Writes using a mask that must already be stored in changeMaskData at startOffset.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Here changeMask is the pointer to the mask buffer, not the mask value.
        /// DeserializeGenerated extracts the bits from it at startOffset.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMask, int startOffset, [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr baseline)
        {
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        /// <summary>
        /// Overwrites the live component at component with every replicated field from backup.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([global::Unity.Burst.NoAlias] global::System.IntPtr component, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr backup)
        {
            RestoreFromBackupGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.ManualProjectileState>(component), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.ManualProjectileState>(backup));
        }

        /// <summary>
        /// Both statics persist across calls. The flag becomes true only once SetupFunctionPointers
        /// succeeds; until then, each call to GetState rebuilds s_State.
        /// </summary>
        static bool s_StateInitialized = false;
        private static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;

        /// <summary>
        /// Builds the descriptor lazily. If the world has none of the server, client or thin-client
        /// flags, setup returns false, and the flag stays false. The next call then builds the
        /// state again and retries, possibly from a qualifying world.
        /// </summary>
        internal static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref global::Unity.Entities.SystemState state)
        {
            if (!s_StateInitialized)
            {
                s_State = new global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State
                {
                    // ComponentSize and SnapshotSize come from the two struct layouts, and
                    // ChangeMaskBits reuses the constant shared by every mask method. SendMask
                    // combines both send types, so this component is not limited to predicted
                    // clients.
                    GhostFieldsHash = 0xc303161c038ac8f8,
                    ComponentType = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.ManualProjectileState>(),
                    ComponentSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<global::EVTATOR.ManualProjectileState>(),
                    SnapshotSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendMask = global::Unity.NetCode.GhostSendType.OnlyPredictedClients | global::Unity.NetCode.GhostSendType.AllClients,
                    SendToOwner = global::Unity.NetCode.SendToOwnerType.All,
                    VariantHash = 0x42c5da48e93d4812,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0
                };
                // Resets the size to 0 for a zero-sized component type. ManualProjectileState has
                // fields, so this branch is not taken for it.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The OR assignment means a true result, once reached, is never reset by a later
                // call.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        private static bool SetupFunctionPointers(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref global::Unity.Entities.SystemState systemState)
        {

            // The world must carry all bits of at least one of GameServer, GameClient or
            // GameThinClient. For example, a world with none of these flags returns false, and no
            // function pointers are set.
            if ((systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameServer) != global::Unity.Entities.WorldFlags.GameServer
                && (systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameClient) != global::Unity.Entities.WorldFlags.GameClient
                && (systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameThinClient) != global::Unity.Entities.WorldFlags.GameThinClient)
                return false;
            // Each function pointer wraps one AOT_ static below, so NetCode can call the
            // serializer through the State without knowing this type.
            state.PostSerialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }

        /// <summary>
        /// Burst-compiled with DisableDirectCall, so this is reached only through its function
        /// pointer. The MonoPInvokeCallback attribute marks it as callable back from native code in
        /// ahead-of-time builds.
        /// </summary>
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, global::System.IntPtr baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr entityStartBit)
        {
            // Hands every argument to ComponentSerializationHelper along with a fresh serializer
            // instance, which carries no state.
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.ManualProjectileState, Snapshot, PridaLor_ManualProjectileStateGhostComponentSerializer>.PostSerializeComponents(new PridaLor_ManualProjectileStateGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([global::Unity.Burst.NoAlias] global::System.IntPtr stateData, global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, global::System.IntPtr componentData, int count, global::System.IntPtr baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr entityStartBit)
        {
            // Same pattern for the main serialize path. stateData carries the descriptor, and the
            // helper calls back into this type through the instance passed first.
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.ManualProjectileState, Snapshot, PridaLor_ManualProjectileStateGhostComponentSerializer>.SerializeComponents(new PridaLor_ManualProjectileStateGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(global::System.IntPtr stateData, global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, global::System.IntPtr componentData, int componentStride, int count)
        {
            // Here the serializer instance is the last argument, after the component count, unlike
            // the serialize helpers.
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.ManualProjectileState, Snapshot, PridaLor_ManualProjectileStateGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_ManualProjectileStateGhostComponentSerializer());
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(global::System.IntPtr stateData, global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, global::System.IntPtr componentData, int componentStride, int count)
        {
            // Mirrors AOT_CopyToSnapshot in the opposite direction, from snapshot data into
            // component data.
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.ManualProjectileState, Snapshot, PridaLor_ManualProjectileStateGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count,new PridaLor_ManualProjectileStateGhostComponentSerializer());
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static unsafe void AOT_RestoreFromBackup(global::System.IntPtr componentData, global::System.IntPtr backupData)
        {
            // Wraps the instance RestoreFromBackup, so the backup copy reaches the live component
            // through TypeCast.
            new PridaLor_ManualProjectileStateGhostComponentSerializer().RestoreFromBackup(componentData, backupData);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static unsafe void AOT_PredictDelta(global::System.IntPtr snapshotData, global::System.IntPtr baseline1Data, global::System.IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Predicts in place into snapshotData, using the two baselines the caller provides.
            new PridaLor_ManualProjectileStateGhostComponentSerializer().PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(global::System.IntPtr snapshotData, global::System.IntPtr baselineData, ref global::Unity.Collections.DataStreamReader reader, ref global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMaskData, int startOffset)
        {
            // The delegate passes snapshot and baseline first. Deserialize takes them last, so
            // they are moved to the end here, and the reader and compression model are passed
            // first.
            new PridaLor_ManualProjectileStateGhostComponentSerializer().Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
    }
}

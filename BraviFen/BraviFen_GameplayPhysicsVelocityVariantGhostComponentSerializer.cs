/*
 * Converts the physics velocity component of networked entities to and from a compact fixed-point
 * snapshot, and delta-encodes that snapshot against baselines for the network stream. On send,
 * component floats are scaled and rounded into Snapshot ints. A two-bit change mask then records
 * whether the linear group and the angular group differ from a baseline, and only the flagged
 * groups are written as packed deltas. On receive, Deserialize rebuilds the snapshot from the
 * mask, the stream and the baseline, and CopyFromSnapshot blends two snapshots back into floats.
 * GetState fills a static descriptor with Burst-compiled static entry points, each of which
 * creates a fresh instance and forwards to the public methods.
 */
#pragma warning disable 219
#pragma warning disable 612,618

using Unity.Mathematics;

namespace BraviFen
{
    /// <summary>
    /// The struct declares no instance fields, only constants and statics, so any default instance
    /// behaves like any other. The static AOT entry points below depend on this by creating a new
    /// instance for each call instead of keeping one.
    /// </summary>
    [global::Unity.Burst.BurstCompile]
    
    public unsafe struct BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer : global::Unity.NetCode.IGhostSerializer
    {
        
        /// <summary>
        /// Two mask bits per entity: bit 0 (value 1) covers all three Linear fields and bit 1
        /// (value 2) covers all three Angular fields. The literal 2 passed to CopyToChangeMask and
        /// CopyFromChangeMask must stay equal to this count.
        /// </summary>
        private const int ChangeMaskBits = 2;
        /// <summary>
        /// Set only after SetupFunctionPointers returns true. Until then, every GetState call
        /// rebuilds s_State from scratch.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// Descriptor cached across calls by GetState. Once s_StateInitialized is latched it is
        /// never rebuilt, so changes to the initializer only take effect on a fresh domain.
        /// </summary>
        private static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;
        
        /// <summary>
        /// Fixed-point form of the velocity: each float axis is stored as a scaled, rounded int, so
        /// delta encoding and prediction work on integers. Six 4-byte ints make 24 bytes, the size
        /// reported by SizeInSnapshot and SnapshotSize.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Linear axes hold the value times 100, keeping two decimal places. For example, 1.234
            /// is stored as 123 and decodes to 1.23.
            /// </summary>
            public int Linear_x;
            public int Linear_y;
            public int Linear_z;
            /// <summary>
            /// Angular axes hold the value times 1000, keeping three decimal places. For example,
            /// 0.12345 is stored as 123 and decodes to 0.123.
            /// </summary>
            public int Angular_x;
            public int Angular_y;
            public int Angular_z;
        }
        
        /// <summary>Returns the amount bits that represent the "change mask" of the ghost type.</summary>
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        
        /// <summary>Returns true if the type has any ghost field.</summary>
        public bool HasGhostFields => true;
        /// <summary>
        /// Bytes reserved per entity for this component in a snapshot buffer. Because it follows
        /// the Snapshot layout, adding or removing a field changes it automatically.
        /// </summary>
        public int SizeInSnapshot => global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>();
        /// <summary>
        /// Quantizes the live component into the snapshot. Linear uses a step of 0.01 and angular a
        /// step of 0.001, and this precision loss is what every other method sees on the wire.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in global::Unity.NetCode.GhostSerializerState serializerState, ref Snapshot snapshot, ref global::Unity.Physics.PhysicsVelocity component)
        {
            // math.round before the cast gives nearest rounding instead of truncation toward zero,
            // so -0.456 becomes -45.6 and then -46 rather than -45. The scaled value has to fit in
            // an int, which keeps each linear axis within about ±21.4 million.
            snapshot.Linear_x = (int) math.round(component.Linear.x * 100f);
            snapshot.Linear_y = (int) math.round(component.Linear.y * 100f);
            snapshot.Linear_z = (int) math.round(component.Linear.z * 100f);
            // The finer scale of 1000 narrows the representable angular range to about ±2.1
            // million per axis.
            snapshot.Angular_x = (int) math.round(component.Angular.x * 1000f);
            snapshot.Angular_y = (int) math.round(component.Angular.y * 1000f);
            snapshot.Angular_z = (int) math.round(component.Angular.z * 1000f);
        }
        /// <summary>
        /// Rebuilds floats from two quantized snapshots and blends them per axis with math.lerp.
        /// With equal before and after snapshots, the result is simply the decoded value whatever
        /// the factor.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in global::Unity.NetCode.GhostDeserializerState deserializerState, ref global::Unity.Physics.PhysicsVelocity component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // The incoming snapshotInterpolationFactor is overwritten with the raw factor clamped
            // only from below. Negative factors therefore pin the result to snapshotBefore, while
            // factors above 1 extrapolate past snapshotAfter. For example, with before 1.00, after
            // 2.00 and raw factor 1.5, the result is 2.50.
            snapshotInterpolationFactor = math.max(snapshotInterpolationFactorRaw, 0);
            // Each int is multiplied by 0.01 before blending, so interpolation runs in float
            // space. For example, before Linear_x 100 and after 200 at factor 0.25 give 1.25.
            component.Linear = math.lerp(new float3(snapshotBefore.Linear_x*0.01f, snapshotBefore.Linear_y*0.01f, snapshotBefore.Linear_z*0.01f), new float3(snapshotAfter.Linear_x*0.01f, snapshotAfter.Linear_y*0.01f, snapshotAfter.Linear_z*0.01f), snapshotInterpolationFactor);
            // Recomputes the same clamped factor for the angular group, so both groups blend with
            // an identical weight.
            snapshotInterpolationFactor = math.max(snapshotInterpolationFactorRaw, 0);
            // Angular ints are scaled back by 0.001 before blending. For example, before Angular_z
            // 500 and after 700 at factor 0.5 give 0.6.
            component.Angular = math.lerp(new float3(snapshotBefore.Angular_x*0.001f, snapshotBefore.Angular_y*0.001f, snapshotBefore.Angular_z*0.001f), new float3(snapshotAfter.Angular_x*0.001f, snapshotAfter.Angular_y*0.001f, snapshotAfter.Angular_z*0.001f), snapshotInterpolationFactor);
        }
        /// <summary>
        /// Restores the live component from a stored full copy of the component, not from a
        /// snapshot.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref global::Unity.Physics.PhysicsVelocity component, ref global::Unity.Physics.PhysicsVelocity backup)
        {
            // Copies full-precision floats straight across with no quantization, so the restored
            // component matches the backup exactly rather than its rounded snapshot value.
            component.Linear.x = backup.Linear.x;
            component.Linear.y = backup.Linear.y;
            component.Linear.z = backup.Linear.z;
            component.Angular.x = backup.Angular.x;
            component.Angular.y = backup.Angular.y;
            component.Angular.z = backup.Angular.z;
        }
        /// <summary>
        /// Applies delta prediction to every one of the six integer fields independently.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Each field is replaced by the predictor's output, computed from the field's current
            // value and the same field in the two older baselines. Only snapshot is written; both
            // baselines are read.
            snapshot.Linear_x = predictor.PredictInt(snapshot.Linear_x, baseline1.Linear_x, baseline2.Linear_x);
            snapshot.Linear_y = predictor.PredictInt(snapshot.Linear_y, baseline1.Linear_y, baseline2.Linear_y);
            snapshot.Linear_z = predictor.PredictInt(snapshot.Linear_z, baseline1.Linear_z, baseline2.Linear_z);
            snapshot.Angular_x = predictor.PredictInt(snapshot.Angular_x, baseline1.Angular_x, baseline2.Angular_x);
            snapshot.Angular_y = predictor.PredictInt(snapshot.Angular_y, baseline1.Angular_y, baseline2.Angular_y);
            snapshot.Angular_z = predictor.PredictInt(snapshot.Angular_z, baseline1.Angular_z, baseline2.Angular_z);
        }
        /// <summary>
        /// Builds the two-bit mask by comparing the quantized ints, so changes smaller than one
        /// quantization step never set a bit.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = 0;
            // The first comparison assigns rather than ORs, so the initial zero is replaced. After
            // all six comparisons, any differing linear axis leaves bit 0 set and any differing
            // angular axis leaves bit 1 set. For example, if only Angular_y differs, the mask is
            // 2.
            changeMask = (uint) ((snapshot.Linear_x == baseline.Linear_x) ?  0 : 1);
            changeMask |= (uint)((snapshot.Linear_y != baseline.Linear_y) ? 1 : 0);
            changeMask |= (uint)((snapshot.Linear_z != baseline.Linear_z) ? 1 : 0);
            changeMask |= (uint) ((snapshot.Angular_x != baseline.Angular_x) ? 2 : 0);
            changeMask |= (uint)((snapshot.Angular_y != baseline.Angular_y) ? 2 : 0);
            changeMask |= (uint)((snapshot.Angular_z != baseline.Angular_z) ? 2 : 0);
            // Stores the two low bits at startOffset in the shared mask buffer. Serialize later
            // reads them from the same offset instead of comparing the snapshots again.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 2);
        }
        /// <summary>
        /// Writes the flagged groups as packed deltas using a mask that was computed earlier.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // The mask is read, not recomputed, so CalculateChangeMask must already have run for
            // this snapshot and baseline at this startOffset. A mask from other data would write
            // groups that did not change or omit groups that did.
            uint changeMask = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 2);
            // When bit 0 is set, all three linear axes are written, including any equal to the
            // baseline, which encode a zero delta. A mask of 1 therefore emits three packed values
            // and a mask of 3 emits six.
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Linear_x, baseline.Linear_x, compressionModel);
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Linear_y, baseline.Linear_y, compressionModel);
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Linear_z, baseline.Linear_z, compressionModel);
            }
            // Angular values always follow all linear values. Deserialize reads in this same
            // positional order, so the two methods must be reordered together.
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Angular_x, baseline.Angular_x, compressionModel);
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Angular_y, baseline.Angular_y, compressionModel);
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Angular_z, baseline.Angular_z, compressionModel);
            }        
        }
        /// <summary>
        /// Compares and writes in one pass and then stores the resulting mask. No earlier
        /// CalculateChangeMask call is needed.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // The mask is built group by group next to the writes it controls. The stream order is
            // the same as in Serialize: the linear group first, then the angular group.
            uint changeMask = 0;
            // Any of the three linear axes differing sets bit 0, which decides the next three
            // writes together.
            changeMask = (uint) ((snapshot.Linear_x == baseline.Linear_x) ?  0 : 1);
            changeMask = changeMask | (uint) ((snapshot.Linear_y == baseline.Linear_y) ? 0 : 1);
            changeMask = changeMask | (uint) ((snapshot.Linear_z == baseline.Linear_z) ? 0 : 1);
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Linear_x, baseline.Linear_x, compressionModel);
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Linear_y, baseline.Linear_y, compressionModel);
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Linear_z, baseline.Linear_z, compressionModel);
            }            
            // ORing in value 2 leaves bit 0 untouched, so the final mask carries both groups. For
            // example, a changed linear group with an unchanged angular group gives 1, and both
            // changed gives 3.
            changeMask = changeMask | (uint) ((snapshot.Angular_x != baseline.Angular_x) ? 2 : 0);
            changeMask = changeMask | (uint) ((snapshot.Angular_y != baseline.Angular_y) ? 2 : 0);
            changeMask = changeMask | (uint) ((snapshot.Angular_z != baseline.Angular_z) ? 2 : 0);
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Angular_x, baseline.Angular_x, compressionModel);
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Angular_y, baseline.Angular_y, compressionModel);
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Angular_z, baseline.Angular_z, compressionModel);
            }            
            // The mask is stored after the writes, at the offset Deserialize reads from, so the
            // reader learns which groups follow in the stream.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 2);
        }
        /// <summary>
        /// Reconstructs the snapshot from the stream, using the mask to decide which fields to read
        /// and which to copy from the baseline.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // For each field whose group bit is set, a packed delta is read against the baseline;
            // every other field is copied from the baseline. The snapshot therefore always ends
            // with all six fields filled.
            uint changeMask = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 2);
            if ((changeMask & (1 << 0)) != 0)
            {
                snapshot.Linear_x = reader.ReadPackedIntDelta(baseline.Linear_x, compressionModel);
            }
            else
            {
                // An unflagged group consumes nothing from the reader, which matches Serialize
                // writing nothing for it.
                snapshot.Linear_x = baseline.Linear_x;
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                snapshot.Linear_y = reader.ReadPackedIntDelta(baseline.Linear_y, compressionModel);
            }
            else
            {
                snapshot.Linear_y = baseline.Linear_y;
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                snapshot.Linear_z = reader.ReadPackedIntDelta(baseline.Linear_z, compressionModel);
            }
            else
            {
                snapshot.Linear_z = baseline.Linear_z;
            }
            // Angular reads follow all three linear reads to mirror the write order. Swapping
            // either side would shift every later value read from the stream.
            if ((changeMask & (1 << 1)) != 0)
            {
                snapshot.Angular_x = reader.ReadPackedIntDelta(baseline.Angular_x, compressionModel);
            }
            else
            {
                snapshot.Angular_x = baseline.Angular_x;
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                snapshot.Angular_y = reader.ReadPackedIntDelta(baseline.Angular_y, compressionModel);
            }
            else
            {
                snapshot.Angular_y = baseline.Angular_y;
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                snapshot.Angular_z = reader.ReadPackedIntDelta(baseline.Angular_z, compressionModel);
            }
            else
            {
                snapshot.Angular_z = baseline.Angular_z;
            }        
        }
        
        /// <summary>Copies the data from the given component to the provided snapshot.</summary>
        /// <param name="serializerState">The state wrapping the component data.</param>
        /// <param name="snapshot">Where the state will be copied to.</param>
        /// <param name="component">Where the state will be copied from.</param>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState, [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr component)
        {
            // TypeCast reinterprets each raw pointer at offset 0 as a ref. snapshot must therefore
            // cover at least SizeInSnapshot bytes, and component must point at a PhysicsVelocity.
            CopyToSnapshotGenerated(serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::Unity.Physics.PhysicsVelocity>(component, 0));
        }
        
        /// <summary>Copies the data from the given snapshot to the passed in component.</summary>
        /// <param name="serializerState">The state will be copied to.</param>
        /// <param name="snapshot">The state will be copied from.</param>
        /// <param name="component">The state wrapping the component data.</param>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState, [global::Unity.Burst.NoAlias] global::System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotBefore, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotAfter)
        {
            // Both factors are forwarded, but only the raw one affects the result, because
            // CopyFromSnapshotGenerated overwrites the other before use.
            CopyFromSnapshotGenerated(serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::Unity.Physics.PhysicsVelocity>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0));
        }
        
        /// <summary>Determine which of the fields that has changed.</summary>
        /// <param name="snapshot">The snapshot the client got send from the server.</param>
        /// <param name="baseline">The snapshot the client as acked as a baseline for delta compression.</param>
        /// <param name="changeMaskData">Where the result is stored.</param>
        /// <param name="startOffset">Where in the data the result should be stored.</param>

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset)
        {
            // The result lands in changeMaskData at startOffset, which is where Serialize and
            // Deserialize look for it.
            CalculateChangeMaskGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
        }
        
        /// <summary>Predict a snapshot based on two previous baselines.</summary>
        /// <param name="snapshot">The result will be stored in this.</param>
        /// <param name="baseline1">The oldest snapshot the client as acked.</param>
        /// <param name="baseline2">The second oldest snapshot the client as acked.</param>
        /// <param name="predictor">The predictor that contains the current predicted target tick and # of ticks since last full update.</param>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([global::Unity.Burst.NoAlias] global::System.IntPtr snapshotData, [global::Unity.Burst.NoAlias] global::System.IntPtr baseline1Data, [global::Unity.Burst.NoAlias] global::System.IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // The prediction writes through this ref, so the buffer at snapshotData is overwritten
            // in place with predicted values.
            ref var snapshot = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref var baseline1 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
            
        }
        
        /// <summary>Serialize and predict a baseline if the data is "missing".</summary>
        /// <param name="snapshot">The result will be stored in this.</param>
        /// <param name="baseline">The snapshot the client as acked as a baseline for delta compression.</param>
        /// <param name="baseline1">The oldest snapshot the client as acked.</param>
        /// <param name="baseline2">The second oldest snapshot the client as acked.</param>
        /// <param name="predictor">The predictor that contains the current predicted target tick and # of ticks since last full update.</param>
        /// <param name="writer">The <see cref="DataStreamWriter"/> containing the "stream" we should serialize to.</param>
        /// <param name="changeMaskData">The mask with the result from <see cref="CalculateChangeMask"/>.</param>
        /// <param name="startOffset">The offset in the mask everything except Entity and Tick is stored in.</param>

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline0, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline1, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Assigning the ref returned by TypeCast to a plain var copies the struct. Prediction
            // therefore changes only this local copy, and the memory behind baseline0 stays as
            // received.
            var predictedBaseline = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            // The local copy is predicted from baseline1 and baseline2, so the deltas written next
            // are relative to predicted values rather than to baseline0 itself. For example, if
            // Linear_x is predicted as 150 and the snapshot holds 152, the packed delta is 2.
            PredictDeltaGenerated(ref predictedBaseline, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
            // The change mask is computed and stored against the predicted baseline. Decoding
            // therefore has to compare against a baseline predicted the same way, which
            // PredictDelta produces in place.
            SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref predictedBaseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        
        /// <summary>
        /// Determine which of the fields that has changed and serialize the data if required. 
        /// This might be faster on small data sets which could have their cacheline in L1 cache for the later serialize operation
        /// </summary>
        /// <param name="snapshot">The snapshot the client got send from the server.</param>
        /// <param name="baseline">The snapshot the client as acked as a baseline for delta compression.</param>
        /// <param name="writer">The <see cref="DataStreamWriter"/> containing the "stream" we should serialize to.</param>
        /// <param name="changeMaskData">Where the result is stored.</param>
        /// <param name="startOffset">Where in the data the result should be stored.</param>
        
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // A single pass both writes the stream and stores the mask, unlike the pair of
            // CalculateChangeMask followed by Serialize.
            SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        
        /// <summary>Serialize data to a network stream based on the difference from a snapshot baseline.</summary>
        /// <param name="snapshot">The snapshot the client got send from the server.</param>
        /// <param name="baseline">The snapshot the client as acked as a baseline for delta compression.</param>
        /// <param name="writer">The <see cref="DataStreamWriter"/> containing the "stream" we should serialize to.</param>
        /// <param name="changeMaskData">The mask with the result from <see cref="CalculateChangeMask"/>.</param>
        /// <param name="startOffset">The offset in the mask everything except Entity and Tick is stored in.</param>

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Requires a mask already present in changeMaskData at startOffset; see
            // SerializeGenerated for what happens if it does not match the data.
            SerializeGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        
        /// <summary>Deserialize data from a network stream and store it into a snapshot. Based on the difference from a snapshot baseline.</summary>
        /// <param name="reader">The <see cref="DataStreamReader"/> containing the "stream" we should deserialize from.</param>
        /// <param name="changeMask">The mask with the result from <see cref="CalculateChangeMask"/>.</param>
        /// <param name="startOffset">The offset in the mask everything except Entity and Tick is stored in.</param>
        /// <param name="baseline">The snapshot the client as acked as a baseline for delta compression.</param>
        /// <param name="snapshot">The snapshot the client got send from the server.</param>

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMask, int startOffset, [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr baseline)
        {
            // snapshot is written in full while baseline is only read. The NoAlias marking tells
            // Burst the two buffers do not overlap.
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
        }
        
        /// <summary>Restore the component state with the simplified data used to copy it onto the rollback state copy.</summary>
        /// <param name="component">The state wrapping the component data restored.</param>
        /// <param name="backup">The state wrapping the component data used for the restore.</param>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([global::Unity.Burst.NoAlias] global::System.IntPtr component, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] global::System.IntPtr backup)
        {
            // Both pointers are cast to the full PhysicsVelocity rather than to Snapshot, so the
            // backup buffer must hold raw component data in component layout.
            ref var icomponent = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::Unity.Physics.PhysicsVelocity>(component, 0);
            ref var ibackup = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::Unity.Physics.PhysicsVelocity>(backup, 0);
            RestoreFromBackupGenerated(ref icomponent, ref ibackup);
        }

        /// <summary>
        /// Builds the descriptor lazily. Until SetupFunctionPointers succeeds, the fields are
        /// rebuilt on every call; after that, the cached copy is returned unchanged. The
        /// SystemState argument is used only for the world-flag check.
        /// </summary>
        internal static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref global::Unity.Entities.SystemState state)
        {
            if (!s_StateInitialized)
            {
                s_State = new global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State
                {
                    GhostFieldsHash = 2441783009622537526,
                    ComponentType = global::Unity.Entities.ComponentType.ReadWrite<global::Unity.Physics.PhysicsVelocity>(),
                    ComponentSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<global::Unity.Physics.PhysicsVelocity>(),
                    SnapshotSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendMask = global::Unity.NetCode.GhostSendType.AllClients,
                    SendToOwner = global::Unity.NetCode.SendToOwnerType.All,
                    VariantHash = 16584109578450879870,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A zero-sized component type has its size forced to 0 instead of the SizeOf
                // result, which is at least one byte even for an empty struct.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The |= keeps the flag true once it is set. A false result, from a world that is
                // neither server, client nor thin client, leaves it false so that a later call
                // from such a world can finish setup.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            // If setup failed, the returned descriptor has its sizes and type filled but none of
            // its function pointers assigned.
            return s_State;
        }

        static bool SetupFunctionPointers(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref global::Unity.Entities.SystemState systemState)
        {
            // Each flag is masked and compared with its whole value, so a world qualifies only if
            // all bits of GameServer, GameClient or GameThinClient are present. A world with none
            // of them returns false before any pointer is assigned.
            if (((int)systemState.WorldUnmanaged.Flags & (int)global::Unity.Entities.WorldFlags.GameServer)!=
                (int)global::Unity.Entities.WorldFlags.GameServer && ((int)systemState.WorldUnmanaged.Flags & (int)global::Unity.Entities.WorldFlags.GameClient)!=
                (int)global::Unity.Entities.WorldFlags.GameClient && ((int)systemState.WorldUnmanaged.Flags & (int)global::Unity.Entities.WorldFlags.GameThinClient)!=
                (int)global::Unity.Entities.WorldFlags.GameThinClient)
                return false;

            // Each pointer wraps one of the static Burst-compiled methods below, so serialization
            // code can reach this type through the descriptor without knowing it.
            // CalculateChangeMask, SerializeCombined and SerializeWithPredictedBaseline are not
            // among the assigned pointers; they are reached only through the instance methods.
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
        /// DisableDirectCall keeps these entry points callable only through their function
        /// pointers. MonoPInvokeCallback declares the matching delegate type so the method can
        /// serve as a native callback under ahead-of-time compilation.
        /// </summary>
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, global::System.IntPtr baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr entityStartBit)
        {
            // Forwards a batch of count entities, with snapshots spaced snapshotStride apart. A
            // fresh serializer instance is passed so the generic helper can call this type's
            // methods.
            global::Unity.NetCode.ComponentSerializationHelper<global::Unity.Physics.PhysicsVelocity, Snapshot, BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer>.PostSerializeComponents(new BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer(),snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([global::Unity.Burst.NoAlias] global::System.IntPtr stateData, global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, global::System.IntPtr componentData, int count, global::System.IntPtr baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr entityStartBit)
        {
            // Forwards every batch argument unchanged to the helper's component serializer. The
            // new instance supplies the per-type snapshot, mask and write methods.
            global::Unity.NetCode.ComponentSerializationHelper<global::Unity.Physics.PhysicsVelocity, Snapshot, BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer>.SerializeComponents(new BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(global::System.IntPtr stateData, global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, global::System.IntPtr componentData, int componentStride, int count)
        {
            // The stride arguments let the helper step through count components and count
            // snapshots in their packed buffers. Note that the instance is passed last here,
            // unlike in the two serialize helpers.
            global::Unity.NetCode.ComponentSerializationHelper<global::Unity.Physics.PhysicsVelocity, Snapshot, BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer());
        }
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(global::System.IntPtr stateData, global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, global::System.IntPtr componentData, int componentStride, int count)
        {
            // Same batch shape as CopyComponentsToSnapshot with the direction reversed: snapshots
            // are read and components are written.
            global::Unity.NetCode.ComponentSerializationHelper<global::Unity.Physics.PhysicsVelocity, Snapshot, BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer());
        }
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(global::System.IntPtr componentData, global::System.IntPtr backupData)
        {
            // A new default instance is enough because the struct carries no per-instance data.
            var serializer = new BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer();
            serializer.RestoreFromBackup(componentData, backupData);
        }
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(global::System.IntPtr snapshotData, global::System.IntPtr baseline1Data, global::System.IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Forwards to PredictDelta, which overwrites the buffer at snapshotData with predicted
            // values.
            var serializer = new BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer();
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(global::System.IntPtr snapshotData, global::System.IntPtr baselineData, ref global::Unity.Collections.DataStreamReader reader, ref global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMaskData, int startOffset)
        {
            // The argument order differs from the delegate: the reader and mask come first and the
            // snapshot and baseline last, matching Deserialize's parameter list.
            var serializer = new BraviFen_GameplayPhysicsVelocityVariantGhostComponentSerializer();
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        // Implementation that forward to the generated methods using the native types
        void global::Unity.NetCode.IGhostSerializer.CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState, global::System.IntPtr snapshot, global::System.IntPtr component)
        {
            // Each explicit IGhostSerializer method forwards to the public method of the same
            // name, so interface calls and direct calls run identical code.
            CopyToSnapshot(serializerState, snapshot, component);
        }
        void global::Unity.NetCode.IGhostSerializer.CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState, global::System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, global::System.IntPtr snapshotBefore, global::System.IntPtr snapshotAfter)
        {
            CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }
        void global::Unity.NetCode.IGhostSerializer.SerializeCombined(global::System.IntPtr snapshot, global::System.IntPtr baseline, global::System.IntPtr  changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void global::Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(global::System.IntPtr snapshot, global::System.IntPtr baseline0, global::System.IntPtr baseline1, global::System.IntPtr baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // The forwarded baseline0 is copied inside SerializeWithPredictedBaseline, so calls
            // through the interface also leave the caller's baseline untouched.
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void global::Unity.NetCode.IGhostSerializer.Serialize(global::System.IntPtr snapshot, global::System.IntPtr baseline, global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void global::Unity.NetCode.IGhostSerializer.Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMask, int startOffset, global::System.IntPtr snapshot, global::System.IntPtr baseline)
        {
            // The changeMask pointer here is the same mask buffer the writer filled, read at the
            // same startOffset.
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}

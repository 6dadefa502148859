/*
 * Replicates a component whose single field is an entity reference, using Unity NetCode ghost
 * snapshots. Entity handles are not shared between worlds, so the reference travels as a ghost id
 * plus spawn tick. On the sending side, CopyToSnapshot turns the entity into that pair.
 * CalculateChangeMask with Serialize, or SerializeCombined alone, then writes the pair as a delta
 * against a baseline into a DataStreamWriter. On the receiving side, Deserialize rebuilds the pair
 * from the baseline and the stream, and CopyFromSnapshot maps it back to a local entity through
 * the ghost map. GetState caches a static descriptor whose function pointers route to the AOT_
 * wrappers, and each wrapper forwards to a default instance of this stateless struct.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;


namespace PridaLor
{
    /// <summary>
    /// The struct has no instance fields, so any default instance behaves the same as any other.
    /// The AOT_ wrappers rely on this when they build one per call.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_WeaponOwnerGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Per-entity snapshot layout. The two fields together form the SpawnedGhost key that the
        /// receiving side looks up in GhostMap, so they are always compared, written and read as a
        /// pair.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Ghost id of the referenced entity, or 0 when that entity had no GhostInstance at
            /// copy time. CopyFromSnapshotGenerated treats 0 as no reference.
            /// </summary>
            public int Value;
            /// <summary>
            /// Serialized NetworkTick of the referenced ghost's spawn, or
            /// NetworkTick.Invalid.SerializedData when Value is 0.
            /// </summary>
            public uint ValueSpawnTick;
        }

        /// <summary>
        /// Builds the descriptor on first use and returns a copy of the cached value afterwards.
        /// The initialized flag only turns true when SetupFunctionPointers succeeds. In a world
        /// without server, client or thin-client flags, the descriptor is therefore rebuilt on
        /// every call and is returned without function pointers.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State();
                s_State.GhostFieldsHash = 5992420251705220942;
                s_State.ComponentType = ComponentType.ReadWrite<global::EVTATOR.WeaponOwner>();
                s_State.ComponentSize = UnsafeUtility.SizeOf<global::EVTATOR.WeaponOwner>();
                // The snapshot size is the size of Snapshot: one int and one uint, which is 8
                // bytes per entity.
                s_State.SnapshotSize = UnsafeUtility.SizeOf<Snapshot>();
                // One change-mask bit covers both snapshot fields, so a change to either one sends
                // both.
                s_State.ChangeMaskBits = ChangeMaskBits;
                s_State.PrefabType = Unity.NetCode.GhostPrefabType.All;
                // Predicted and interpolated clients both receive this component.
                s_State.SendMask = GhostSendType.OnlyPredictedClients | GhostSendType.OnlyInterpolatedClients;
                s_State.SendToOwner = Unity.NetCode.SendToOwnerType.All;
                s_State.VariantHash = 4447793189484100356;
                s_State.SerializationStrategyIndex = -1;
                s_State.SerializesEnabledBit = 0;

                // UnsafeUtility.SizeOf reports 1 for an empty struct, so a fieldless component
                // type would otherwise claim one byte of component data. This branch reports 0 for
                // it instead.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;

                // The |= means that once setup has succeeded, later calls keep the cached state
                // and skip this block.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// Fills the descriptor's function pointers and returns true only for server, client or
        /// thin-client worlds. For any other world it returns false and leaves the state untouched.
        /// </summary>
        static bool SetupFunctionPointers(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each test masks the world flags with a WorldFlags value and compares the result to
            // that value. A multi-bit flag therefore matches only when all of its bits are set.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) == WorldFlags.GameServer ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) == WorldFlags.GameClient ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) == WorldFlags.GameThinClient)
            {
                // Every pointer targets one of the static AOT_ wrappers below. Each wrapper keeps
                // the delegate signature that the descriptor expects.
                state.PostSerialize    = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
                state.Serialize        = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
                state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
                state.CopyToSnapshot   = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
                state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
                state.PredictDelta     = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
                state.Deserialize      = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The width of this serializer's slice of the change mask. Serialize, CalculateChangeMask
        /// and SerializeCombined all read or write exactly this many bits at startOffset.
        /// </summary>
        const int ChangeMaskBits = 1;
        private static bool s_StateInitialized;
        private static GhostComponentSerializer.State s_State;

        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// Matches the SnapshotSize that GetState stores in the descriptor.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        /// <summary>
        /// Each AOT_ wrapper is a Burst-compiled callback entry point. It creates a default
        /// instance and forwards its raw pointers either to ComponentSerializationHelper or to the
        /// matching instance method.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            var componentSerializer = default(PridaLor_WeaponOwnerGhostComponentSerializer);
            // Handles a batch of count entities. The helper walks the snapshot buffer by
            // snapshotStride and calls back into this struct's per-entity methods.
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.WeaponOwner, Snapshot, PridaLor_WeaponOwnerGhostComponentSerializer>.PostSerializeComponents(componentSerializer, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            var componentSerializer = default(PridaLor_WeaponOwnerGhostComponentSerializer);
            // Batch serialization of count entities. componentData and snapshotData are walked by
            // their strides inside the helper.
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.WeaponOwner, Snapshot, PridaLor_WeaponOwnerGhostComponentSerializer>.SerializeComponents(componentSerializer, stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            var componentSerializer = default(PridaLor_WeaponOwnerGhostComponentSerializer);
            // Fills count snapshots from count components by calling CopyToSnapshot for each one.
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.WeaponOwner, Snapshot, PridaLor_WeaponOwnerGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, componentSerializer);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            var componentSerializer = default(PridaLor_WeaponOwnerGhostComponentSerializer);
            // Writes count components from their snapshots by calling CopyFromSnapshot for each
            // one.
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.WeaponOwner, Snapshot, PridaLor_WeaponOwnerGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, componentSerializer);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
            var componentSerializer = default(PridaLor_WeaponOwnerGhostComponentSerializer);
            // Restores a single component from its backup copy.
            componentSerializer.RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            var componentSerializer = default(PridaLor_WeaponOwnerGhostComponentSerializer);
            // Predicts the snapshot in place from two older baselines.
            componentSerializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, System.IntPtr baselineData, ref global::Unity.Collections.DataStreamReader reader, ref global::Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
        {
            var componentSerializer = default(PridaLor_WeaponOwnerGhostComponentSerializer);
            // Argument order differs between the delegate and the instance method. The delegate
            // passes snapshot and baseline first, while Deserialize takes the reader first and
            // them last.
            componentSerializer.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref global::EVTATOR.WeaponOwner component)
        {
            // Defaults are written first, so an entity with no GhostInstance (including a null
            // entity) leaves id 0 and an invalid tick rather than stale data from the buffer.
            snapshot.Value = 0;
            snapshot.ValueSpawnTick = NetworkTick.Invalid.SerializedData;
            // Looks up the referenced entity's GhostInstance. Only entities that are themselves
            // ghosts get a nonzero id.
            if (serializerState.GhostFromEntity.TryGetComponent(component.Value, out var ghost_valueGhostInstance))
            {
                snapshot.Value = ghost_valueGhostInstance.ghostId;
                snapshot.ValueSpawnTick = ghost_valueGhostInstance.spawnTick.SerializedData;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] System.IntPtr snapshot, [NoAlias, ReadOnly] System.IntPtr component)
        {
            // TypeCast reinterprets the raw pointers as refs, so the generated helper writes
            // directly into the snapshot buffer.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponOwner>(component));
        }
        /// <summary>
        /// The explicit interface member forwards to the public overload so that both call paths
        /// share one implementation.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, System.IntPtr snapshot, System.IntPtr component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref global::EVTATOR.WeaponOwner component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Clearing the field first means a missing or not-yet-spawned ghost yields the default
            // entity instead of keeping the previous reference.
            component.Value = default;
            // Only snapshotBefore is read. The interpolation factors and snapshotAfter are
            // ignored, so the reference switches at snapshot boundaries rather than blending.
            // Value 0 short-circuits before the map lookup.
            if (snapshotBefore.Value != 0 && deserializerState.GhostMap.TryGetValue(new SpawnedGhost{ghostId = snapshotBefore.Value, spawnTick = new NetworkTick{ SerializedData = snapshotBefore.ValueSpawnTick }}, out var ghostEntity_Value))
            {
                // The entity comes from the receiving world's GhostMap, so it is a valid handle in
                // that world even though the sender's handle is not.
                component.Value = ghostEntity_Value;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] System.IntPtr snapshotBefore, [NoAlias, ReadOnly] System.IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponOwner>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, System.IntPtr snapshotBefore, System.IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref global::EVTATOR.WeaponOwner component, ref global::EVTATOR.WeaponOwner backup)
        {
            // A straight field copy from the backup. The backup holds the component's own type,
            // not a Snapshot, so no ghost lookup is needed.
            component.Value = backup.Value;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] System.IntPtr component, [NoAlias, ReadOnly] System.IntPtr backup)
        {
            // Both pointers are cast to the component type. The caller must pass component-sized
            // buffers here, not snapshots.
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponOwner>(component), ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponOwner>(backup));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // Each field is replaced by the predictor's guess from the two baselines, written over
            // the snapshot in place.
            snapshot.Value = (int) predictor.PredictInt(snapshot.Value, baseline1.Value, baseline2.Value);
            // The spawn tick goes through the int predictor via unchecked casts, which only
            // reinterpret bits. For example, 0xFFFFFFFF travels as -1 and comes back as
            // 0xFFFFFFFF.
            snapshot.ValueSpawnTick = (uint) predictor.PredictInt((int)snapshot.ValueSpawnTick, (int)baseline1.ValueSpawnTick, (int)baseline2.ValueSpawnTick);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] System.IntPtr snapshotData, [NoAlias] System.IntPtr baseline1Data, [NoAlias] System.IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // The three refs alias the caller's buffers, so the prediction overwrites the data
            // behind snapshotData.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // The bit is set when either field differs from the baseline. For example, baseline
            // {5, 100} against snapshot {5, 101} gives 1, and identical pairs give 0.
            uint changeMask = (snapshot.Value != baseline.Value || snapshot.ValueSpawnTick != baseline.ValueSpawnTick) ? 1u : 0;
            // Stores that single bit at startOffset in the shared change-mask buffer.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 1);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            ref var snapshotRef = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var baselineRef = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            // The baseline is only compared, never modified.
            CalculateChangeMaskGenerated(ref snapshotRef, ref baselineRef, changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Reads the bit that CalculateChangeMask stored, so CalculateChangeMask must run first
            // with the same startOffset. When the bit is clear, nothing is written.
            if (((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 1) & (1u<<0)) != 0))
            {
                // Writes Value first and the spawn tick second. DeserializeGenerated must read
                // them in that same order, or the stream desynchronizes for every following field.
                writer.WritePackedIntDelta(snapshot.Value, baseline.Value, compressionModel);
                writer.WritePackedUIntDelta(snapshot.ValueSpawnTick, baseline.ValueSpawnTick, compressionModel);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Both refs are read-only here, and the writer is the only output.
            ref var snapshotRef = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var baselineRef = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            SerializeGenerated(ref snapshotRef, ref baselineRef, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Computes the mask and writes the data in one pass, using the same test as
            // CalculateChangeMaskGenerated. This makes it a substitute for calling
            // CalculateChangeMask and then Serialize.
            uint changeMask = (snapshot.Value != baseline.Value || snapshot.ValueSpawnTick != baseline.ValueSpawnTick) ? 1u : 0;
            if (((changeMask & (1u<<0)) != 0))
            {
                writer.WritePackedIntDelta(snapshot.Value, baseline.Value, compressionModel);
                writer.WritePackedUIntDelta(snapshot.ValueSpawnTick, baseline.ValueSpawnTick, compressionModel);
            }
            // The mask is stored after the payload has been written. The receiver still reads it
            // back at startOffset before the payload to decide whether to read.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref var snapshotRef = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var baselineRef = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            SerializeCombinedGenerated(ref snapshotRef, ref baselineRef, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeWithPredictedBaselineGenerated(ref Snapshot snapshot, ref Snapshot baseline0, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Overwrites baseline0 with the prediction made from baseline1 and baseline2. The
            // delta is then taken against that predicted baseline, and the receiver must make the
            // same prediction to decode it.
            PredictDeltaGenerated(ref baseline0, ref baseline1, ref baseline2,
                ref predictor);
            // A good prediction makes the snapshot equal the predicted baseline, so the mask bit
            // is 0 and no payload bits are written.
            SerializeCombinedGenerated(ref snapshot, ref baseline0, changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline0, [NoAlias, ReadOnly] IntPtr baseline1, [NoAlias, ReadOnly] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref var snapshotRef = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            // baseline0 is copied by value rather than taken by ref. The in-place prediction on
            // the next calls therefore changes only this local and leaves the caller's read-only
            // baseline buffer intact.
            var baseline0Copy = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            ref var baseline1Ref = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1);
            ref var baseline2Ref = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2);
            SerializeWithPredictedBaselineGenerated(ref snapshotRef, ref baseline0Copy, ref baseline1Ref, ref baseline2Ref, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Forwards to the public overload, which makes the protective baseline0 copy.
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // When the bit is clear, the snapshot is rebuilt from the baseline alone, so an
            // unchanged reference costs no stream bits.
            if (((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits) & (1u<<0)) != 0))
            {
                // Reads Value and then the spawn tick, mirroring the write order in
                // SerializeGenerated and SerializeCombinedGenerated.
                snapshot.Value = reader.ReadPackedIntDelta(baseline.Value, compressionModel);
                snapshot.ValueSpawnTick = reader.ReadPackedUIntDelta(baseline.ValueSpawnTick, compressionModel);
            }
            else
            {
                // Copies both fields from the baseline so that the snapshot buffer holds a
                // complete pair either way.
                snapshot.Value = baseline.Value;
                snapshot.ValueSpawnTick = baseline.ValueSpawnTick;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] System.IntPtr snapshot, [NoAlias, ReadOnly] System.IntPtr baseline)
        {
            // Only the snapshot buffer is written. The baseline is read-only input for the delta.
            ref var snapshotRef = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var baselineRef = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref snapshotRef, ref baselineRef);
        }
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, System.IntPtr snapshot, System.IntPtr baseline)
        {
            // Forwards through the public overload so the interface and direct callers share one
            // path.
            Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
        }

    }
}

/*
 * Replicates the EVTATOR.PlayerLevelState component through Unity NetCode ghosts, moving its three
 * integer fields (Level, UnspentPoints, ResetVersion) between the live component, a fixed-size
 * Snapshot struct and a compressed bit stream. The sender copies the component into a Snapshot and
 * compares it with a baseline to build a three-bit change mask. It then writes only the changed
 * fields as packed deltas, and the receiver reverses this against the same baseline. GetState
 * builds one process-wide descriptor whose function pointers route NetCode's batched calls into
 * Burst-compiled static entry points, which forward to the typed workers.
 */
namespace PridaLor
{
    /// <summary>
    /// Burst only compiles the static methods tagged with BurstCompile further down when their
    /// containing type also carries this attribute.
    /// </summary>
    [Unity.Burst.BurstCompile]
    public struct PridaLor_PlayerLevelStateGhostComponentSerializer : Unity.NetCode.IGhostSerializer
    {
        /// <summary>
        /// Wire-side mirror of the component: one field per replicated value, with no quantization,
        /// so each value is carried exactly as an int or uint.
        /// </summary>
        internal struct Snapshot
        {
            public int Level;
            public int UnspentPoints;
            public uint ResetVersion;
        }
        /// <summary>
        /// One bit per Snapshot field: bit 0 Level, bit 1 UnspentPoints, bit 2 ResetVersion. Adding
        /// a field means raising this count and handling the new bit in every mask, serialize and
        /// deserialize method.
        /// </summary>
        private const int ChangeMaskBits = 3;
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        /// <summary>
        /// Three four-byte fields, so this is normally 12 bytes; NetCode uses it to stride through
        /// snapshot buffers.
        /// </summary>
        public int SizeInSnapshot => Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>();
        public bool HasGhostFields => true;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void CopyToSnapshotGenerated(in Unity.NetCode.GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.PlayerLevelState component)
        {
            // Plain field-for-field copy; no per-tick state from serializerState is needed for
            // these integers.
            snapshot.Level = component.Level;
            snapshot.UnspentPoints = component.UnspentPoints;
            snapshot.ResetVersion = component.ResetVersion;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void CopyFromSnapshotGenerated(in Unity.NetCode.GhostDeserializerState deserializerState, ref EVTATOR.PlayerLevelState component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Every field takes its value from snapshotBefore, so the component jumps straight to
            // that snapshot's integers instead of blending between snapshotBefore and
            // snapshotAfter.
            component.Level = snapshotBefore.Level;
            component.UnspentPoints = snapshotBefore.UnspentPoints;
            component.ResetVersion = snapshotBefore.ResetVersion;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void RestoreFromBackupGenerated(ref EVTATOR.PlayerLevelState component, ref EVTATOR.PlayerLevelState backup)
        {
            // All three fields are overwritten from the backup, so nothing from the current
            // component values survives the restore.
            component.Level = backup.Level;
            component.UnspentPoints = backup.UnspentPoints;
            component.ResetVersion = backup.ResetVersion;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Each field is replaced by the predictor's result from the two older baselines,
            // giving a predicted baseline that the encoder can delta against.
            snapshot.Level = predictor.PredictInt(snapshot.Level, baseline1.Level, baseline2.Level);
            snapshot.UnspentPoints = predictor.PredictInt(snapshot.UnspentPoints, baseline1.UnspentPoints, baseline2.UnspentPoints);
            // ResetVersion goes through int and back because only an int predictor is used; in
            // C#'s default unchecked context the casts keep the bit pattern, e.g. 3000000000u
            // becomes -1294967296 and back again.
            snapshot.ResetVersion = (uint)predictor.PredictInt((int)snapshot.ResetVersion, (int)baseline1.ResetVersion, (int)baseline2.ResetVersion);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [Unity.Burst.NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = (uint) 0;
            // Plain assignment rather than |= because this is the first bit; the two lines below
            // OR in bits 1 and 2.
            changeMask = (uint) (snapshot.Level != baseline.Level ? 1 : 0);
            changeMask |= (uint) (snapshot.UnspentPoints != baseline.UnspentPoints ? 2 : 0);
            // Example: if Level and ResetVersion differ from the baseline but UnspentPoints does
            // not, the mask is 1 | 4 = 5 (binary 101).
            changeMask |= (uint) (snapshot.ResetVersion != baseline.ResetVersion ? 4 : 0);
            // Stores the three mask bits at startOffset in the shared change-mask buffer, where
            // Serialize and the receiver's Deserialize later read them.
            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [Unity.Burst.NoAlias] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Reads back the mask that CalculateChangeMask stored, so that method must run on the
            // same snapshot and baseline before this one or the wrong fields get written.
            uint changeMask = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
            {
                // Writes only the compressed difference from the baseline (e.g. Level 7 against
                // baseline 6 encodes a delta of 1). Fields must be written in the same order
                // Deserialize reads them.
                writer.WritePackedIntDelta(snapshot.Level, baseline.Level, compressionModel);
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.UnspentPoints, baseline.UnspentPoints, compressionModel);
            }
            if ((changeMask & (1 << 2)) != 0)
            {
                // ResetVersion uses the unsigned packing call, matching ReadPackedUIntDelta on the
                // receive side.
                writer.WritePackedUIntDelta(snapshot.ResetVersion, baseline.ResetVersion, compressionModel);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [Unity.Burst.NoAlias] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Unlike SerializeGenerated, this computes the mask while writing and stores it only
            // afterwards, so the caller does not need to run CalculateChangeMask first.
            uint changeMask = (uint) 0;

            // Same bit layout and write order as CalculateChangeMaskGenerated and
            // SerializeGenerated, so the receiver cannot tell which path produced the stream.
            changeMask = (uint) (snapshot.Level != baseline.Level ? 1 : 0);
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Level, baseline.Level, compressionModel);
            }
            changeMask |= (uint) (snapshot.UnspentPoints != baseline.UnspentPoints ? 2 : 0);
            if ((changeMask & (1 << 1)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.UnspentPoints, baseline.UnspentPoints, compressionModel);
            }
            changeMask |= (uint) (snapshot.ResetVersion != baseline.ResetVersion ? 4 : 0);
            if ((changeMask & (1 << 2)) != 0)
            {
                writer.WritePackedUIntDelta(snapshot.ResetVersion, baseline.ResetVersion, compressionModel);
            }
            // The mask is stored last, after all changed fields have been written to the stream.
            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void DeserializeGenerated(ref Unity.Collections.DataStreamReader reader, in Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The mask must already hold the bits decoded for this entity. Reading with the wrong
            // mask would consume the wrong number of packed values and misalign every field after
            // it.
            uint changeMask = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
            {
                // Decodes a delta and adds it to the baseline value, reversing
                // WritePackedIntDelta.
                snapshot.Level = reader.ReadPackedIntDelta(baseline.Level, compressionModel);
            }
            else
            {
                // A cleared bit means nothing was written for this field, so it inherits the
                // baseline value. Without this branch the snapshot would keep stale memory.
                snapshot.Level = baseline.Level;
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                snapshot.UnspentPoints = reader.ReadPackedIntDelta(baseline.UnspentPoints, compressionModel);
            }
            else
            {
                snapshot.UnspentPoints = baseline.UnspentPoints;
            }
            if ((changeMask & (1 << 2)) != 0)
            {
                snapshot.ResetVersion = reader.ReadPackedUIntDelta(baseline.ResetVersion, compressionModel);
            }
            else
            {
                snapshot.ResetVersion = baseline.ResetVersion;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in Unity.NetCode.GhostSerializerState serializerState, [Unity.Burst.NoAlias] System.IntPtr snapshot, [Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr component)
        {
            // TypeCast reinterprets each raw pointer as a typed reference, so the caller must pass
            // buffers at least SizeInSnapshot and component-size bytes long.
            CopyToSnapshotGenerated(in serializerState, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.PlayerLevelState>(component));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in Unity.NetCode.GhostDeserializerState serializerState, [Unity.Burst.NoAlias] System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr snapshotBefore, [Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr snapshotAfter)
        {
            // The pointer arguments become typed references for the worker, which reads
            // snapshotBefore alone.
            CopyFromSnapshotGenerated(in serializerState, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.PlayerLevelState>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr snapshot, [Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr baseline, [Unity.Burst.NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            // The snapshot and baseline buffers are only read; the result goes into changeMaskData
            // at startOffset.
            CalculateChangeMaskGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([Unity.Burst.NoAlias] System.IntPtr snapshotData, [Unity.Burst.NoAlias] System.IntPtr baseline1Data, [Unity.Burst.NoAlias] System.IntPtr baseline2Data, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Ref locals make the predictor write straight into the snapshotData buffer rather
            // than into a copy.
            ref Snapshot snapshot = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref Snapshot baseline1 = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref Snapshot baseline2 = ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([Unity.Collections.ReadOnly, Unity.Burst.NoAlias] System.IntPtr snapshot, [Unity.Collections.ReadOnly, Unity.Burst.NoAlias] System.IntPtr baseline0, [Unity.Collections.ReadOnly, Unity.Burst.NoAlias] System.IntPtr baseline1, [Unity.Collections.ReadOnly, Unity.Burst.NoAlias] System.IntPtr baseline2, ref Unity.NetCode.GhostDeltaPredictor predictor, [Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Assigning to a non-ref local copies baseline0, so the prediction below never
            // modifies the caller's stored baseline.
            Snapshot predictedBaseline = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // Overwrites the copied fields with values predicted from baseline1 and baseline2,
            // giving the baseline the snapshot is encoded against.
            PredictDeltaGenerated(ref predictedBaseline, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Encodes the snapshot against the predicted values. A good prediction leaves the mask
            // empty or the deltas small.
            SerializeCombinedGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref predictedBaseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([Unity.Collections.ReadOnly, Unity.Burst.NoAlias] System.IntPtr snapshot, [Unity.Collections.ReadOnly, Unity.Burst.NoAlias] System.IntPtr baseline, [Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Single pass: builds the change mask and writes the changed fields together.
            SerializeCombinedGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize([Unity.Collections.ReadOnly, Unity.Burst.NoAlias] System.IntPtr snapshot, [Unity.Collections.ReadOnly, Unity.Burst.NoAlias] System.IntPtr baseline, [Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Two-pass path: expects CalculateChangeMask to have filled changeMaskData for this
            // snapshot and baseline already.
            SerializeGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, [Unity.Burst.NoAlias] System.IntPtr snapshot, [Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr baseline)
        {
            // The snapshot buffer receives the decoded values; the baseline buffer is only read.
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([Unity.Burst.NoAlias] System.IntPtr component, [Unity.Burst.NoAlias, Unity.Collections.ReadOnly] System.IntPtr backup)
        {
            // Both pointers refer to component-sized memory, not Snapshot buffers.
            RestoreFromBackupGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.PlayerLevelState>(component), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<EVTATOR.PlayerLevelState>(backup));
        }

        /// <summary>
        /// Static, so one descriptor is shared by every world in the process once it has been
        /// built.
        /// </summary>
        private static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;
        private static bool s_StateInitialized;
        internal static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref Unity.Entities.SystemState state)
        {
            // Rebuilt on each call until SetupFunctionPointers succeeds, because the flag below
            // only turns true on success.
            if (!s_StateInitialized)
            {
                s_State = new Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State
                {
                    GhostFieldsHash = 9396094574255369186,
                    ComponentType = Unity.Entities.ComponentType.ReadWrite<EVTATOR.PlayerLevelState>(),
                    ComponentSize = Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<EVTATOR.PlayerLevelState>(),
                    SnapshotSize = Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = Unity.NetCode.GhostPrefabType.All,
                    SendMask = Unity.NetCode.GhostSendType.AllClients,
                    SendToOwner = Unity.NetCode.SendToOwnerType.SendToOwner,
                    VariantHash = 16994930490684339630,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // Zero-sized component types report a size of 0 so that no component bytes are
                // copied for them.
                if (s_State.ComponentType.IsZeroSized) s_State.ComponentSize = 0;
                // OR-assign so that once the flag is true it stays true. A world that is neither
                // server nor client gets a descriptor without function pointers and leaves the
                // flag false.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        static bool SetupFunctionPointers(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref Unity.Entities.SystemState systemState)
        {
            // Returns false only when the world has none of the GameServer, GameClient or
            // GameThinClient flags; any one of them is enough to continue.
            if ((systemState.WorldUnmanaged.Flags & Unity.Entities.WorldFlags.GameServer) != Unity.Entities.WorldFlags.GameServer &&
                (systemState.WorldUnmanaged.Flags & Unity.Entities.WorldFlags.GameClient) != Unity.Entities.WorldFlags.GameClient &&
                (systemState.WorldUnmanaged.Flags & Unity.Entities.WorldFlags.GameThinClient) != Unity.Entities.WorldFlags.GameThinClient) return false;

            // Every pointer targets a static Burst-compiled AOT_ method below, so NetCode can call
            // this serializer through the descriptor alone.
            state.PostSerialize = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            // Success is what lets GetState stop rebuilding the descriptor.
            return true;
        }
        /// <summary>
        /// DisableDirectCall keeps this method reachable only as a Burst function pointer, and
        /// MonoPInvokeCallback lets AOT runtimes expose it as a native callback.
        /// </summary>
        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // The helper loops over count entities at snapshotStride. A default instance is enough
            // because this struct has no instance fields.
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.PlayerLevelState, Snapshot, PridaLor_PlayerLevelStateGhostComponentSerializer>
                .PostSerializeComponents(default(PridaLor_PlayerLevelStateGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([Unity.Burst.NoAlias] System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // Batched entry: the helper walks count components and snapshots and calls this
            // struct's serialize methods for each.
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.PlayerLevelState, Snapshot, PridaLor_PlayerLevelStateGhostComponentSerializer>
                .SerializeComponents(default(PridaLor_PlayerLevelStateGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            // Copies count components, stepping componentStride through componentData and
            // snapshotStride through snapshotData.
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.PlayerLevelState, Snapshot, PridaLor_PlayerLevelStateGhostComponentSerializer>
                .CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_PlayerLevelStateGhostComponentSerializer));
        }

        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            // Reverse of AOT_CopyToSnapshot, writing snapshot values into count components.
            Unity.NetCode.ComponentSerializationHelper<EVTATOR.PlayerLevelState, Snapshot, PridaLor_PlayerLevelStateGhostComponentSerializer>
                .CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_PlayerLevelStateGhostComponentSerializer));
        }

        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
            // The default instance behaves like any other because the struct has no instance
            // fields.
            var serializer = default(PridaLor_PlayerLevelStateGhostComponentSerializer);
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Forwards raw pointers to PredictDelta, which writes the prediction into snapshotData
            // in place.
            var serializer = default(PridaLor_PlayerLevelStateGhostComponentSerializer);
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref Unity.Collections.DataStreamReader reader, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
        {
            var serializer = default(PridaLor_PlayerLevelStateGhostComponentSerializer);
            // The delegate's argument order differs from Deserialize's, so the snapshot and
            // baseline pointers are moved to the end here.
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// Explicit interface implementations forward to the public methods with the same
        /// arguments; they add no behavior of their own.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.CopyToSnapshot(in Unity.NetCode.GhostSerializerState serializerState, System.IntPtr snapshot, System.IntPtr component) => CopyToSnapshot(in serializerState, snapshot, component);
        void Unity.NetCode.IGhostSerializer.CopyFromSnapshot(in Unity.NetCode.GhostDeserializerState serializerState, System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, System.IntPtr snapshotBefore, System.IntPtr snapshotAfter) => CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        void Unity.NetCode.IGhostSerializer.SerializeCombined(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel) => SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        void Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(System.IntPtr snapshot, System.IntPtr baseline0, System.IntPtr baseline1, System.IntPtr baseline2, ref Unity.NetCode.GhostDeltaPredictor predictor, System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel) => SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        void Unity.NetCode.IGhostSerializer.Serialize(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel) => Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        void Unity.NetCode.IGhostSerializer.Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, System.IntPtr snapshot, System.IntPtr baseline) => Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
    }
}

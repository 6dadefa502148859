/*
 * Replicates the EVTATOR.PlayerName component over Unity Netcode, with its single
 * FixedString64Bytes field mirrored in a one-field Snapshot. The sending side copies the component
 * into a Snapshot and sets one change-mask bit when the name differs from a baseline. It then
 * writes the string as a packed delta against that baseline only when the bit is set. The
 * receiving side reads the same bit and either decodes the delta or copies the baseline. Private
 * static helpers hold the per-field logic, public IntPtr methods cast raw buffers and forward to
 * them, and static AOT_ entry points are registered as function pointers in a
 * GhostComponentSerializer.State that GetState builds once and caches.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;

namespace PridaLor
{
    /// <summary>
    /// Instances carry no data, only constants and static fields, so every static entry point below
    /// works on default(PridaLor_PlayerNameGhostComponentSerializer) and loses nothing by doing so.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_PlayerNameGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Network-side image of the component, holding just the name. SizeInSnapshot and the
        /// SnapshotSize recorded in GetState both come from this struct's size, so the two stay
        /// equal.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// CopyToSnapshot fills this from component.Value; DeserializeGenerated rebuilds it
            /// either from the stream or from the baseline.
            /// </summary>
            public FixedString64Bytes Value;
        }

        /// <summary>
        /// One bit because Snapshot has one field. The same constant sizes every CopyToChangeMask
        /// and CopyFromChangeMask call and the registered State, so a second replicated field would
        /// need it raised everywhere at once.
        /// </summary>
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// Masks tested in SetupFunctionPointers: a world qualifies when every bit of at least one
        /// of these three values is set in its flags.
        /// </summary>
        private const int GameServerWorldFlags = 257;
        private const int GameClientWorldFlags = 513;
        private const int GameThinClientWorldFlags = 1025;
        /// <summary>
        /// Becomes true only after SetupFunctionPointers succeeds, so GetState rebuilds s_State on
        /// each call until a qualifying world asks for it.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// Cached result of GetState, shared by all worlds in the process once s_StateInitialized
        /// is true.
        /// </summary>
        private static GhostComponentSerializer.State s_State;
        public int ChangeMaskSizeInBits
        {
            get { return ChangeMaskBits; }
        }
        public bool HasGhostFields { get { return true; } }
        public int SizeInSnapshot
        {
            // Fixed-size string, so every Snapshot has the same size whatever the name's length.
            get { return UnsafeUtility.SizeOf<Snapshot>(); }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.PlayerName component)
        {
            // Straight copy of the fixed-size string, with no trimming or conversion.
            snapshot.Value = component.Value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref EVTATOR.PlayerName component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // The component takes the whole string from snapshotBefore; snapshotAfter and both
            // interpolation factors do not affect the result.
            component.Value = snapshotBefore.Value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref EVTATOR.PlayerName component, ref EVTATOR.PlayerName backup)
        {
            // Overwrites the live name with the saved one.
            component.Value = backup.Value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Example: snapshot "Bob" against baseline "Bob" gives 0, so nothing is written for
            // this field; snapshot "Ann" against baseline "Bob" gives 1.
            uint changeMask = (uint)(!snapshot.Value.Equals(baseline.Value) ? 1 : 0);
            // Stores the bit at startOffset in the shared mask buffer. SerializeGenerated later
            // reads it back from that same offset, so this must run before it.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Uses the bit CalculateChangeMask stored. With 0, no bytes are written for this
            // field, and the reader must see the same 0 so it also reads none and the stream stays
            // aligned.
            if ((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits) & 1u) != 0)
                writer.WritePackedFixedString64Delta(snapshot.Value, baseline.Value, compressionModel);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Computes the bit here instead of reading it, so this path needs no earlier
            // CalculateChangeMask call.
            uint changeMask = (uint)(!snapshot.Value.Equals(baseline.Value) ? 1 : 0);
            if ((changeMask & 1u) != 0)
                writer.WritePackedFixedString64Delta(snapshot.Value, baseline.Value, compressionModel);
            // Recorded after the string is written, leaving the mask buffer as CalculateChangeMask
            // would have left it for the same inputs.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Bit set: decode the string as a delta against the baseline, which must be the same
            // one the writer used or the decoded name is wrong. Bit clear: the name did not
            // change, so the baseline is copied and nothing is read.
            if ((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits) & 1u) != 0)
                snapshot.Value = reader.ReadPackedFixedString64Delta(baseline.Value, compressionModel);
            else
                snapshot.Value = baseline.Value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr component)
        {
            // Views each raw pointer as the typed struct at offset 0; callers must pass buffers
            // laid out as Snapshot and PlayerName respectively.
            ref Snapshot snapshot_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0);
            ref EVTATOR.PlayerName component_gen = ref GhostComponentSerializer.TypeCast<EVTATOR.PlayerName>(component, 0);

            CopyToSnapshotGenerated(in serializerState, ref snapshot_gen, ref component_gen);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly]IntPtr snapshotBefore, [NoAlias][ReadOnly]IntPtr snapshotAfter)
        {
            ref Snapshot snapshotBefore_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0);
            ref Snapshot snapshotAfter_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0);
            ref EVTATOR.PlayerName component_gen = ref GhostComponentSerializer.TypeCast<EVTATOR.PlayerName>(component, 0);

            // The after snapshot and the factors are passed through, but CopyFromSnapshotGenerated
            // sets the name from the before snapshot alone.
            CopyFromSnapshotGenerated(in serializerState, ref component_gen, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref snapshotBefore_gen, ref snapshotAfter_gen);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            ref Snapshot snapshot_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0);
            ref Snapshot baseline_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0);

            // Only computes and stores the bit; nothing is written to a stream here.
            CalculateChangeMaskGenerated(ref snapshot_gen, ref baseline_gen, changeMaskData, startOffset);
        }

        /// <summary>
        /// Static entry points with delegate-matching signatures, which SetupFunctionPointers wraps
        /// as PortableFunctionPointer values. Each one uses a default instance, which is complete
        /// because the struct holds no instance fields.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // The shared helper walks count entities using the given offsets and strides, calling
            // back into this struct's methods for each one.
            ComponentSerializationHelper<EVTATOR.PlayerName, Snapshot, PridaLor_PlayerNameGhostComponentSerializer>.PostSerializeComponents(default(PridaLor_PlayerNameGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias]IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Batch form of Serialize over count entities, with component data alongside the
            // snapshot buffers.
            ComponentSerializationHelper<EVTATOR.PlayerName, Snapshot, PridaLor_PlayerNameGhostComponentSerializer>.SerializeComponents(default(PridaLor_PlayerNameGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Copies count components into snapshot slots, stepping by componentStride and
            // snapshotStride.
            ComponentSerializationHelper<EVTATOR.PlayerName, Snapshot, PridaLor_PlayerNameGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_PlayerNameGhostComponentSerializer));
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Reverse of AOT_CopyToSnapshot: fills count components from their snapshot slots.
            ComponentSerializationHelper<EVTATOR.PlayerName, Snapshot, PridaLor_PlayerNameGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_PlayerNameGhostComponentSerializer));
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            var serializer = default(PridaLor_PlayerNameGhostComponentSerializer);
            // Forwards to the public IntPtr overload, which casts both buffers to PlayerName.
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            var serializer = default(PridaLor_PlayerNameGhostComponentSerializer);
            // Forwards to PredictDelta, which casts all three buffers to Snapshot.
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            var serializer = default(PridaLor_PlayerNameGhostComponentSerializer);
            // The delegate passes snapshot and baseline first, but Deserialize takes the reader
            // first, so the arguments are reordered here.
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]IntPtr snapshotData, [NoAlias]IntPtr baseline1Data, [NoAlias]IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref Snapshot snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref Snapshot baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref Snapshot baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);

            // Delegates to PredictDeltaGenerated, which has no statements for this component.
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline0, [ReadOnly][NoAlias]IntPtr baseline1, [ReadOnly][NoAlias]IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly][NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref Snapshot snapshot_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0);
            // Taken by value, not by ref, so the call below works on a local copy and the caller's
            // baseline0 buffer is not written through here.
            Snapshot baseline0_gen = GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            ref Snapshot baseline1_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0);
            ref Snapshot baseline2_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0);
            PredictDeltaGenerated(ref baseline0_gen, ref baseline1_gen, ref baseline2_gen, ref predictor);

            // The name is delta-coded against baseline0 only; baseline1, baseline2 and predictor
            // go no further than PredictDeltaGenerated. The change bit is also computed and stored
            // on this path.
            SerializeCombinedGenerated(ref snapshot_gen, ref baseline0_gen, changeMaskData, startOffset, ref writer, compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly]IntPtr snapshot, [ReadOnly]IntPtr baseline, [ReadOnly][NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref Snapshot snapshot_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0);
            ref Snapshot baseline_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0);
            // Computes, writes and stores the change bit in one pass, so no CalculateChangeMask
            // call is needed first.
            SerializeCombinedGenerated(ref snapshot_gen, ref baseline_gen, changeMaskData, startOffset, ref writer, compressionModel);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline, [ReadOnly][NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref Snapshot snapshot_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0);
            ref Snapshot baseline_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0);
            // Expects the bit at startOffset to have been set already by CalculateChangeMask for
            // these same snapshot and baseline buffers.
            SerializeGenerated(ref snapshot_gen, ref baseline_gen, changeMaskData, startOffset, ref writer, compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline)
        {
            ref Snapshot snapshot_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0);
            ref Snapshot baseline_gen = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0);
            // changeMask must hold the same bit the writer used, at the same startOffset, or the
            // reader consumes the wrong bytes.
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref snapshot_gen, ref baseline_gen);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias]IntPtr component, [NoAlias][ReadOnly]IntPtr backup)
        {
            // Both pointers must address memory laid out as PlayerName. The backup is only read,
            // and the live component is overwritten.
            ref var backupComp = ref GhostComponentSerializer.TypeCast<EVTATOR.PlayerName>(backup, 0);
            ref var comp = ref GhostComponentSerializer.TypeCast<EVTATOR.PlayerName>(component, 0);
            RestoreFromBackupGenerated(ref comp, ref backupComp);
        }

        /// <summary>
        /// The explicit interface members forward unchanged to the public overloads, which carry
        /// the NoAlias and ReadOnly hints.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }

        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline,
            IntPtr changeMaskData,
            int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot,
            IntPtr baseline0, IntPtr baseline1, IntPtr baseline2,
            ref GhostDeltaPredictor predictor,
            IntPtr changeMaskData,
            int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline,
            IntPtr changeMaskData,
            int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot,
            IntPtr baseline)
        {
            Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
        }

        /// <summary>
        /// Builds the State describing this serializer on first successful use, then returns the
        /// cached s_State on every later call.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // Registers PlayerName as read-write and replicated on all prefab types, sent to
                // all clients including the owner. A SerializationStrategyIndex of -1 and a
                // SerializesEnabledBit of 0 are stored as given.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 943712226771004484,
                    ComponentType = ComponentType.ReadWrite<EVTATOR.PlayerName>(),
                    ComponentSize = UnsafeUtility.SizeOf<EVTATOR.PlayerName>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 13724466934039618074,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };

                // If the type is zero-sized, ensure its size is 0.
                if (s_State.ComponentType.IsZeroSized)
                {
                    s_State.ComponentSize = 0;
                }

                // Using |= means a failed setup leaves the flag false, so the next call rebuilds
                // the State and retries; once setup succeeds, later calls skip this block
                // entirely.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }

            // Before any successful setup, the returned State has no function pointers set.
            return s_State;
        }

        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // World flags are read as an int so they can be masked against the three constants.
            int worldFlags = (int)systemState.WorldUnmanaged.Flags;
            // Example: flags of 257 pass the first test, since 257 & 257 == 257. Flags of 1 fail
            // all three, since 1 & 257, 1 & 513 and 1 & 1025 each give 1.
            if ((worldFlags & GameServerWorldFlags) != GameServerWorldFlags &&
                (worldFlags & GameClientWorldFlags) != GameClientWorldFlags &&
                (worldFlags & GameThinClientWorldFlags) != GameThinClientWorldFlags)
            {
                // Leaves the pointers unset and reports failure, so GetState keeps
                // s_StateInitialized false.
                return false;
            }

            // Each pointer wraps a static AOT_ method whose signature matches the named delegate;
            // these pointers are how the registered State reaches this struct's code.
            state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            // True tells GetState to stop rebuilding and reuse s_State from now on.
            return true;
        }
    }
}

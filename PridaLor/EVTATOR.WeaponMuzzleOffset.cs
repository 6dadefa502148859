/*
 * Replicates the two-float muzzle offset of EVTATOR.WeaponMuzzleOffset over Unity NetCode, copying
 * component values into a compact Snapshot, comparing them with a baseline snapshot to build a
 * one-bit change mask, and writing or reading packed float deltas. The public IGhostSerializer
 * methods only reinterpret raw pointers as Snapshot or component references and forward to the
 * private *Generated helpers, which do the real work. GetState builds a static
 * GhostComponentSerializer.State once and registers the Burst-compiled AOT_* entry points as
 * function pointers. Those entry points hand a fresh instance to ComponentSerializationHelper,
 * which drives per-entity copying and serialization.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Transforms;
using Unity.Mathematics;


namespace PridaLor
{
    /// <summary>
    /// Serializer for EVTATOR.WeaponMuzzleOffset. Both float components travel under one shared
    /// change bit, so the snapshot layout, change mask width and wire order below must stay in step
    /// with each other on every peer.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_WeaponMuzzleOffsetGhostComponentSerializer : Unity.NetCode.IGhostSerializer
    {
        /// <summary>
        /// Must match the bit count passed to CopyToChangeMask and CopyFromChangeMask below and the
        /// ChangeMaskBits reported in GetState, or masks of neighbouring components would overlap.
        /// </summary>
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// Flat per-entity snapshot layout; with two floats SizeInSnapshot comes to 8 bytes, and
        /// field order is the order values travel on the wire.
        /// </summary>
        internal struct Snapshot
        {
            public float Value_x;
            public float Value_y;
        }
        /// <summary>
        /// Splits the component's float2 into the two snapshot floats, one to one, with no
        /// quantization, so received values are bit-exact copies.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in Unity.NetCode.GhostSerializerState serializerState, ref Snapshot snapshot, ref global::EVTATOR.WeaponMuzzleOffset component)
        {
            snapshot.Value_x = component.Value.x;
            snapshot.Value_y = component.Value.y;
        }

        /// <summary>
        /// The component takes snapshotBefore's values directly; snapshotAfter and both
        /// interpolation factors are not read, so interpolated clients see the offset step from one
        /// snapshot to the next instead of blending.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in Unity.NetCode.GhostDeserializerState deserializerState, ref global::EVTATOR.WeaponMuzzleOffset component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            component.Value = new float2(snapshotBefore.Value_x, snapshotBefore.Value_y);
        }

        /// <summary>
        /// Copies the two components of the backup back into the live component, restoring the
        /// saved offset before re-simulation.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref global::EVTATOR.WeaponMuzzleOffset component, ref global::EVTATOR.WeaponMuzzleOffset backup)
        {
            component.Value.x = backup.Value.x;
            component.Value.y = backup.Value.y;
        }

        /// <summary>
        /// Leaves the snapshot untouched, so any caller using this as a predicted baseline gets
        /// baseline1/baseline2 ignored and diffs against the snapshot as given.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
        }

        /// <summary>
        /// Compares snapshot and baseline with float !=, so NaN always counts as changed while +0
        /// and -0 count as equal and a sign flip of zero is not sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            uint changeMask0 = 0;
            // Both comparisons OR into bit 0, so the bit is set if either axis differs: baseline
            // (1.0, 2.0) against snapshot (1.0, 2.5) sets bit 0 and both axes get sent.
            changeMask0 |= snapshot.Value_x != baseline.Value_x ? (1u<<0) : 0;
            changeMask0 |= snapshot.Value_y != baseline.Value_y ? (1u<<0) : 0;
            // Stores the single bit at startOffset in the shared mask buffer, where
            // SerializeGenerated and DeserializeGenerated later read it back.
            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask0, startOffset+0, 1);
        }

        /// <summary>
        /// Relies on CalculateChangeMask having already filled changeMaskData for this same
        /// snapshot and baseline; it only reads the bit and writes values.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            uint changeMask0 = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset+0, 1);
            // Because x and y share bit 0, a change on one axis also writes the other; in the 2.0
            // to 2.5 example x goes out as a zero delta against 1.0.
            if ((changeMask0 & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            }
            if ((changeMask0 & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
            }
        }

        /// <summary>
        /// Merges CalculateChangeMask and Serialize in one pass: the mask is computed locally, the
        /// values are written, and the bit is stored last for the caller's bookkeeping.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Same comparison as CalculateChangeMaskGenerated; keep the two in step or Combined
            // and two-step serialization would produce different streams.
            uint changeMask0 = 0;
            changeMask0 |= snapshot.Value_x != baseline.Value_x ? (1u<<0) : 0;
            changeMask0 |= snapshot.Value_y != baseline.Value_y ? (1u<<0) : 0;
            if ((changeMask0 & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            }
            if ((changeMask0 & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
            }
            // The mask lives in its own buffer, not in the writer's stream, so storing it after
            // the values does not change the wire order.
            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask0, startOffset+0, 1);
        }

        /// <summary>
        /// Must read in the same x-then-y order and against the same baseline the writer used, or
        /// the packed deltas decode into wrong values.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref Unity.Collections.DataStreamReader reader, in Unity.Collections.StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {

            // The caller has to have filled changeMaskData with the received mask bits before this
            // runs.
            uint changeMask0 = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset+0, 1);
            if ((changeMask0 & (1 << 0)) != 0)
            {
                snapshot.Value_x = reader.ReadPackedFloatDelta(baseline.Value_x, compressionModel);
            }
            else
            {
                // With the bit clear nothing was sent for this component, so both axes are copied
                // from the baseline and the stream position stays put.
                snapshot.Value_x = baseline.Value_x;
            }
            if ((changeMask0 & (1 << 0)) != 0)
            {
                snapshot.Value_y = reader.ReadPackedFloatDelta(baseline.Value_y, compressionModel);
            }
            else
            {
                snapshot.Value_y = baseline.Value_y;
            }
        }
        /// <summary>
        /// Each public method below reinterprets its IntPtr at offset 0 as Snapshot or component;
        /// the pointers must address memory of those exact layouts.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in Unity.NetCode.GhostSerializerState serializerState, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr component)
        {
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponMuzzleOffset>(component, 0));
        }
        /// <summary>
        /// Forwards both snapshot pointers, though only snapshotBefore ends up read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in Unity.NetCode.GhostDeserializerState serializerState, [NoAlias]IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly]IntPtr snapshotBefore, [NoAlias][ReadOnly]IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponMuzzleOffset>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0));
        }
        /// <summary>
        /// First step of two-step serialization; pair it with Serialize on the same baseline and
        /// mask offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
        }
        /// <summary>
        /// Resolves the three snapshot pointers and runs the prediction step in place on
        /// snapshotData.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]IntPtr snapshotData, [NoAlias]IntPtr baseline1Data, [NoAlias]IntPtr baseline2Data, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }
        /// <summary>
        /// Serializes against a baseline predicted from three earlier snapshots instead of against
        /// baseline0 alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline0, [ReadOnly][NoAlias] IntPtr baseline1, [ReadOnly][NoAlias] IntPtr baseline2, ref Unity.NetCode.GhostDeltaPredictor predictor, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Copies baseline0 into a local so the prediction step cannot alter the stored
            // baseline that later deserialization must see.
            var predictedBaseline_ = GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            PredictDeltaGenerated(ref predictedBaseline_, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
            // Mask and deltas are computed against the local predicted baseline, so the receiver
            // must rebuild the same prediction before calling Deserialize.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref predictedBaseline_, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Single-call variant that computes the mask itself; no prior CalculateChangeMask is
        /// needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Two-step variant; the mask must already be in changeMaskData at startOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Note the argument order: the helper takes snapshot and baseline after the mask
        /// arguments, unlike the AOT delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.Collections.StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
        }
        /// <summary>
        /// Both pointers must address complete WeaponMuzzleOffset instances.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias]IntPtr component, [NoAlias][ReadOnly]IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponMuzzleOffset>(component, 0), ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponMuzzleOffset>(backup, 0));
        }

        /// <summary>
        /// Reported to the framework so it reserves exactly one mask bit per entity for this
        /// component.
        /// </summary>
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        /// <summary>
        /// Process-wide cache shared by every world; s_State is only trusted once
        /// s_StateInitialized is set.
        /// </summary>
        static bool s_StateInitialized;
        static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;


        /// <summary>
        /// Builds the descriptor the framework uses to size buffers and pick send targets; the
        /// numeric hashes identify the field layout and variant and are kept as given.
        /// </summary>
        internal static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref Unity.Entities.SystemState state)
        {
            // Until initialization succeeds the descriptor is rebuilt on every call, so a call
            // from a world that is neither server nor client leaves nothing cached.
            if (!s_StateInitialized)
            {
                    s_State = new Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State
                    {
                        GhostFieldsHash = 12191065282861156174,
                        ComponentType = ComponentType.ReadWrite<global::EVTATOR.WeaponMuzzleOffset>(),
                        ComponentSize = UnsafeUtility.SizeOf<global::EVTATOR.WeaponMuzzleOffset>(),
                        SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                        ChangeMaskBits = ChangeMaskBits,
                        SendMask = Unity.NetCode.GhostSendType.AllClients | Unity.NetCode.GhostSendType.AllPredictedClients| Unity.NetCode.GhostSendType.AllInterpolatedClients,
                        PrefabType = Unity.NetCode.GhostPrefabType.All|Unity.NetCode.GhostPrefabType.InterpolatedClient|Unity.NetCode.GhostPrefabType.PredictedClient,
                        SendToOwner = Unity.NetCode.SendToOwnerType.All,
                        VariantHash = 14816276076332966126,
                        SerializationStrategyIndex = -1,
                        SerializesEnabledBit = 0,
                    };
                    // A zero-sized component type reports ComponentSize 0 instead of the SizeOf
                    // result.
                    if (s_State.ComponentType.IsZeroSized) s_State.ComponentSize = 0;

                // The |= only sets the flag when SetupFunctionPointers succeeds; a later call from
                // a server or client world then finishes the setup.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }

            // Callers before successful setup still receive a descriptor, but without function
            // pointers assigned.
            return s_State;
        }

        /// <summary>
        /// Returns false and assigns nothing unless the world carries all bits of GameServer,
        /// GameClient or GameThinClient.
        /// </summary>
        private static bool SetupFunctionPointers(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref Unity.Entities.SystemState systemState)
        {
            if ((systemState.WorldUnmanaged.Flags & Unity.Entities.WorldFlags.GameServer) != Unity.Entities.WorldFlags.GameServer &&
                (systemState.WorldUnmanaged.Flags & Unity.Entities.WorldFlags.GameClient) != Unity.Entities.WorldFlags.GameClient &&
                (systemState.WorldUnmanaged.Flags & Unity.Entities.WorldFlags.GameThinClient) != Unity.Entities.WorldFlags.GameThinClient)
                return false;
            // Each delegate is wrapped in PortableFunctionPointer so the framework can call the
            // Burst-compiled static entry points below through the state.
            state.PostSerialize = new PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            // Success marks the cache in GetState as complete.
            return true;
        }
        /// <summary>
        /// Entry points use DisableDirectCall so Burst compiles them for function-pointer calls,
        /// and MonoPInvokeCallback lets ahead-of-time platforms call them from native code.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // The struct has no instance fields, so a fresh default instance behaves the same as
            // any other; each entry point builds one this way.
            var impl = new PridaLor_WeaponMuzzleOffsetGhostComponentSerializer();
            // The helper walks count entities using snapshotStride and the mask bit offset,
            // calling back into this serializer per entity.
            Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.WeaponMuzzleOffset, Snapshot, PridaLor_WeaponMuzzleOffsetGhostComponentSerializer>.PostSerializeComponents(impl, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias]IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            var impl = new PridaLor_WeaponMuzzleOffsetGhostComponentSerializer();
            // Per-entity loop that calls CalculateChangeMask and Serialize or their combined forms
            // against the supplied baselines.
            Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.WeaponMuzzleOffset, Snapshot, PridaLor_WeaponMuzzleOffsetGhostComponentSerializer>.SerializeComponents(impl, stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            var impl = new PridaLor_WeaponMuzzleOffsetGhostComponentSerializer();
            // Copies count components, stepping by componentStride, into snapshots spaced
            // snapshotStride apart via CopyToSnapshot.
            Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.WeaponMuzzleOffset, Snapshot, PridaLor_WeaponMuzzleOffsetGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, impl);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            var impl = new PridaLor_WeaponMuzzleOffsetGhostComponentSerializer();
            // Reverse of CopyToSnapshot: fills count components from snapshot data through
            // CopyFromSnapshot.
            Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.WeaponMuzzleOffset, Snapshot, PridaLor_WeaponMuzzleOffsetGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, impl);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            var impl = new PridaLor_WeaponMuzzleOffsetGhostComponentSerializer();
            // Single-entity restore; no per-batch helper is involved.
            impl.RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            var impl = new PridaLor_WeaponMuzzleOffsetGhostComponentSerializer();
            // Runs the in-place prediction step on snapshotData using the two older baselines.
            impl.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref Unity.Collections.DataStreamReader reader, ref Unity.Collections.StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            var impl = new PridaLor_WeaponMuzzleOffsetGhostComponentSerializer();
            // Reorders the delegate's arguments into the Deserialize signature, where snapshot and
            // baseline come last.
            impl.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
    }
}

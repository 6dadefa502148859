/*
 * Replicates the two-float Value of the ReplicatedWeaponDirection component between Netcode for
 * Entities worlds. CopyToSnapshot flattens x and y into an eight-byte Snapshot. The serialize
 * methods write those floats as packed deltas against a baseline snapshot, guarded by a single
 * change bit, and Deserialize rebuilds a snapshot from the stream plus that baseline.
 * CopyFromSnapshot then blends two snapshots back into the component. GetState builds a cached
 * State record with sizes, send rules and function pointers to the static AOT_ entry points, each
 * of which forwards to the instance methods through a default-constructed serializer. The mask
 * stored by CalculateChangeMask or SerializeCombined is the one Serialize and Deserialize read at
 * the same offset, so both sides must use matching offsets.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Networking.Transport;
using UnityEngine.Scripting;
using EVTATOR;

namespace PridaLor
{
    /// <summary>
    /// The struct has no instance fields, so its default value is a complete serializer. Every
    /// entry point below creates one that way, and all per-type data lives in the static State.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer : IGhostSerializer 
    {
        /// <summary>
        /// Layout of the component inside the snapshot buffer. x and y are separate floats so that
        /// each can be compared with, and delta-encoded against, the matching baseline field.
        /// </summary>
        internal struct Snapshot
        {
            public float Value_x;

            public float Value_y;
        }

        /// <summary>
        /// One bit covers both fields. A change in either x or y sets bit 0, and then both floats
        /// are sent.
        /// </summary>
        private const int ChangeMaskBits = 1;

        /// <summary>
        /// Set only once SetupFunctionPointers reports success. Until then, GetState rebuilds
        /// s_State on every call.
        /// </summary>
        private static bool s_StateInitialized;

        /// <summary>
        /// Cached result of GetState, shared process-wide by every caller once initialized.
        /// </summary>
        private static GhostComponentSerializer.State s_State;

        public int ChangeMaskSizeInBits
        {
            get
            {
                return ChangeMaskBits;
            }
        }

        public bool HasGhostFields
        {
            get
            {
                return true;
            }
        }

        public int SizeInSnapshot
        {
            get
            {
                // Two floats, so eight bytes per entity in the snapshot buffer. This must agree
                // with SnapshotSize in GetState.
                return UnsafeUtility.SizeOf<Snapshot>();
            }
        }

        /// <summary>
        /// Copies Value.x and Value.y into the snapshot as plain floats, with no quantization, so
        /// the snapshot holds the exact component values.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.ReplicatedWeaponDirection component)
        {
            snapshot.Value_x = (float)component.Value.x;
            snapshot.Value_y = (float)component.Value.y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref EVTATOR.ReplicatedWeaponDirection component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // The passed snapshotInterpolationFactor is replaced by the raw factor floored at
            // zero. A factor above 1 therefore survives, and lerp extrapolates past snapshotAfter.
            // Example with before (0,1) and after (1,0): raw 0.25 gives (0.25, 0.75), raw 1.5
            // gives (1.5, -0.5), and raw -0.5 is raised to 0 and gives (0, 1).
            snapshotInterpolationFactor = math.max(snapshotInterpolationFactorRaw, 0f);
            float2 _tmp_Value_0 = new float2(snapshotBefore.Value_x, snapshotBefore.Value_y);
            float2 _tmp_Value_1 = new float2(snapshotAfter.Value_x, snapshotAfter.Value_y);
            component.Value = math.lerp(_tmp_Value_0, _tmp_Value_1, (float)snapshotInterpolationFactor);
        }

        /// <summary>
        /// Only Value.x and Value.y are copied back from the backup. Nothing else in the component
        /// is written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref EVTATOR.ReplicatedWeaponDirection component, ref EVTATOR.ReplicatedWeaponDirection backup)
        {
            component.Value.x = backup.Value.x;
            component.Value.y = backup.Value.y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // The mask comes from exact float inequality. If x is equal and y changed, the result
            // is 0 | 1 = 1 and bit 0 is set; if both are equal, the mask is 0. NaN compares
            // unequal to itself, so a NaN in either field always sets the bit.
            uint changeMask = 0;
            changeMask = (uint)(snapshot.Value_x != baseline.Value_x ? 1 : 0);
            changeMask |= (uint)(snapshot.Value_y != baseline.Value_y ? 1 : 0);
            // Stores the single bit at startOffset in the mask buffer, where Serialize later reads
            // it back instead of comparing the snapshots again.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Depends on CalculateChangeMask having already run for the same snapshot, baseline
            // and startOffset. When the bit is clear, nothing at all is written for this
            // component.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
            {
                // Writes only the difference from baseline.Value_x under the compression model.
                // The reader needs the same baseline and model to recover the value.
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            }
            // Tests the same bit 0 as the x field, because the single change bit covers both
            // floats.
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Same comparison as CalculateChangeMask, but computed inline. This lets callers that
            // have no precomputed mask still produce the stream and the mask in one pass.
            uint changeMask = 0;
            changeMask = (uint)(snapshot.Value_x != baseline.Value_x ? 1 : 0);
            changeMask |= (uint)(snapshot.Value_y != baseline.Value_y ? 1 : 0);
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
            }
            // The mask is stored only after the fields are written. It records whether this
            // component contributed any floats, which is what the matching Deserialize relies on
            // to decide whether to read.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Mirrors the serialize methods. With bit 0 clear, both fields are taken straight from
            // the baseline and nothing is consumed from the reader; with it set, exactly two
            // packed deltas are read.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
            {
                // Reads x before y, matching the write order, because the stream is read
                // sequentially and the values carry no field markers.
                snapshot.Value_x = reader.ReadPackedFloatDelta(baseline.Value_x, compressionModel);
            }
            else
            {
                snapshot.Value_x = baseline.Value_x;
            }
            if ((changeMask & (1 << 0)) != 0)
            {
                snapshot.Value_y = reader.ReadPackedFloatDelta(baseline.Value_y, compressionModel);
            }
            else
            {
                snapshot.Value_y = baseline.Value_y;
            }
        }

        /// <summary>
        /// The public IntPtr methods reinterpret raw buffers as Snapshot or component references
        /// via TypeCast and forward to the typed private methods. Callers must pass buffers of the
        /// right type and size, since nothing here checks them.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr component)
        {
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<EVTATOR.ReplicatedWeaponDirection>(component));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] IntPtr snapshotBefore, [NoAlias, ReadOnly] IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<EVTATOR.ReplicatedWeaponDirection>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly]IntPtr snapshot, [NoAlias, ReadOnly]IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // All three pointers are viewed in place. Any change PredictDeltaGenerated made would
            // land directly in the caller's snapshot buffer.
            ref Snapshot snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref Snapshot baseline = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref Snapshot baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline0, [NoAlias, ReadOnly] IntPtr baseline1, [NoAlias, ReadOnly] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias, ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // baseline0 is copied into a local, so prediction works on the copy and the caller's
            // baseline buffer stays as it was. PredictDeltaGenerated has no statements, so the
            // encoding ends up against the unchanged baseline0 values.
            Snapshot baseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            PredictDeltaGenerated(ref baseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Computes the mask itself. By contrast, Serialize below requires a prior
        /// CalculateChangeMask at the same startOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly]IntPtr baseline, [NoAlias, ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly]IntPtr baseline, [NoAlias, ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly]IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias, ReadOnly]IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<EVTATOR.ReplicatedWeaponDirection>(component), ref GhostComponentSerializer.TypeCast<EVTATOR.ReplicatedWeaponDirection>(backup));
        }
        /// <summary>
        /// Builds the State on the first call and returns the cached s_State afterwards. The cache
        /// only counts as built once SetupFunctionPointers succeeds, so a call from a world without
        /// the pointers does not lock in an incomplete State.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 4032087515094857656ul,
                    ComponentType = ComponentType.ReadWrite<EVTATOR.ReplicatedWeaponDirection>(),
                    ComponentSize = UnsafeUtility.SizeOf<EVTATOR.ReplicatedWeaponDirection>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 9722892512221502702ul,
                    SerializationStrategyIndex = (int)-1,
                    SerializesEnabledBit = (int)0,
                };
                // A zero-sized component type carries no data, so its size is forced to 0 whatever
                // SizeOf reported.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // For a world that is none of server, client or thin client, this returns false
                // and the flag stays clear. The next call then rebuilds s_State, and a later call
                // from a qualifying world fills in the pointers.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each test requires every bit of that WorldFlags value to be present, not merely some
            // of them.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) == WorldFlags.GameServer ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) == WorldFlags.GameClient ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) == WorldFlags.GameThinClient)
            {
                // Each pointer wraps a static AOT_ method, so code holding only the State can
                // reach this serializer without knowing its concrete type.
                state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
                state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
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
        /// The AOT_ methods are the targets of the function pointers set in SetupFunctionPointers.
        /// MonoPInvokeCallback names the delegate type each one matches, so it can be invoked
        /// through a native function pointer in ahead-of-time builds.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer serializer = default;
            // Hands the batch of count entities to ComponentSerializationHelper with this
            // serializer as both type argument and instance. The offsets and strides locate each
            // entity's data inside the shared buffers.
            ComponentSerializationHelper<EVTATOR.ReplicatedWeaponDirection, Snapshot, PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer>.PostSerializeComponents(serializer, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer serializer = default;
            // Same batching pattern as AOT_PostSerialize. It additionally takes stateData and
            // componentData, and passes compressionModel by value where the delegate received it
            // by ref.
            ComponentSerializationHelper<EVTATOR.ReplicatedWeaponDirection, Snapshot, PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer>.SerializeComponents(serializer, stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer serializer = default;
            // Batch copy from count components spaced componentStride apart into snapshots spaced
            // snapshotStride apart, starting at snapshotOffset.
            ComponentSerializationHelper<EVTATOR.ReplicatedWeaponDirection, Snapshot, PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, [NoAlias]IntPtr snapshotData, int snapshotOffset, int snapshotStride, [NoAlias]IntPtr componentData, int componentStride, int count)
        {
            PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer serializer = default;
            // Reverse direction of AOT_CopyToSnapshot, using the same offset and stride arguments.
            // Both pointers share the CopyToFromSnapshotDelegate signature.
            ComponentSerializationHelper<EVTATOR.ReplicatedWeaponDirection, Snapshot, PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer serializer = default;
            // Single-call forwarder with no batching. It maps directly onto RestoreFromBackup for
            // one component.
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer serializer = default;
            // Forwards unchanged to PredictDelta, which views all three buffers in place.
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            PridaLor_ReplicatedWeaponDirectionGhostComponentSerializer serializer = default;
            // The argument order is rearranged when forwarding. The delegate supplies snapshot and
            // baseline pointers first, while Deserialize takes them last.
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// The explicit IGhostSerializer members forward to the public methods of the same name.
        /// Calls through the interface and through the concrete struct therefore run the same code.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(serializerState, snapshot, component);
        }

        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline)
        {
            // Uses the same mask semantics as the public Deserialize. The mask at startOffset must
            // be the one produced when this component's data was written.
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}

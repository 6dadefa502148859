/*
 * Replicates the WeaponRelativeRotation quaternion over Unity NetCode by copying it into a
 * four-float Snapshot, delta-compressing that snapshot against a baseline, and rebuilding the
 * component on the receiving side. Sending runs CopyToSnapshot, then either CalculateChangeMask
 * followed by Serialize, or the one-pass SerializeCombined. Receiving runs Deserialize and then
 * CopyFromSnapshot, and both sides must handle the four floats in the same x, y, z, w order. One
 * change-mask bit covers the whole rotation, so either all four deltas are sent or none are.
 * GetState builds a descriptor, caches it in static fields, and through SetupFunctionPointers
 * exposes the Burst-compiled static AOT_ entry points to NetCode.
 */
using EVTATOR;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Entities.Serialization;
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using AOT;

namespace PridaLor
{
    /// <summary>
    /// Burst compiles the static AOT_ methods below. The struct has no instance fields, so a
    /// default instance is enough wherever an instance is needed.
    /// </summary>
    [BurstCompile]
    public unsafe struct PridaLor_WeaponRelativeRotationGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Wire-side mirror of the component: the four raw quaternion components, with no
        /// quantization, so values arrive as exact floats.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Field order matters only within this struct: every copy, compare, write and read
            /// below visits x, y, z, w in turn.
            /// </summary>
            public float Value_x;
            public float Value_y;
            public float Value_z;
            public float Value_w;
        }

        /// <summary>
        /// A single bit serves all four floats, so changing one component resends all four.
        /// </summary>
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// Becomes true only after SetupFunctionPointers succeeds, so GetState keeps rebuilding
        /// s_State until it is first called from a server, client or thin-client world.
        /// </summary>
        private static bool s_StateInitialized = false;
        private static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;

        public int ChangeMaskSizeInBits { get { return ChangeMaskBits;} }

        public bool HasGhostFields {get { return true; } }

        /// <summary>
        /// Must match the Snapshot layout that NetCode reserves per entity. Adding a field here
        /// changes the stride of every snapshot buffer.
        /// </summary>
        public int SizeInSnapshot { get { return UnsafeUtility.SizeOf<Snapshot>(); } }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref WeaponRelativeRotation component)
        {
            // Copies the quaternion's underlying float4 one lane at a time into the snapshot.
            snapshot.Value_x = component.Value.value.x;
            snapshot.Value_y = component.Value.value.y;
            snapshot.Value_z = component.Value.value.z;
            snapshot.Value_w = component.Value.value.w;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref WeaponRelativeRotation component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Only snapshotBefore is read. The interpolation factors and snapshotAfter are not
            // used, so the component takes the earlier snapshot's rotation without blending.
            component.Value = new quaternion(snapshotBefore.Value_x, snapshotBefore.Value_y, snapshotBefore.Value_z, snapshotBefore.Value_w);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref WeaponRelativeRotation component, ref WeaponRelativeRotation backup)
        {
            // Used to roll the component back to a saved copy; the whole quaternion is replaced.
            component.Value = backup.Value;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = (uint) 0;
            // Exact float equality: for example, baseline (0,0,0,1) and snapshot (0,0,0,1) give 0,
            // while a change in w alone gives 1. +0 and -0 compare equal, and a NaN in either side
            // always gives 1.
            changeMask = (uint) ((snapshot.Value_x == baseline.Value_x && snapshot.Value_y == baseline.Value_y && snapshot.Value_z == baseline.Value_z && snapshot.Value_w == baseline.Value_w) ? 0 : 1);
            // Stores the one bit at startOffset, where Serialize later reads it back, so this must
            // run before Serialize for the same snapshot and baseline.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, (int)startOffset, 1);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias]in StreamCompressionModel compressionModel)
        {
            // Reads back the bit that CalculateChangeMask wrote. When it is clear, nothing is
            // written and the receiver falls back to the baseline.
            if ((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, (int)startOffset, 1) & 0x00000001) != 0)
            {
                // Each value is packed as a delta from the baseline float, so small rotation
                // changes cost fewer bits. The write order must match the read order in
                // DeserializeGenerated.
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Value_z, baseline.Value_z, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Value_w, baseline.Value_w, compressionModel);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias]in StreamCompressionModel compressionModel)
        {
            uint changeMask = (uint) 0;
            // Uses the same comparison as CalculateChangeMaskGenerated, so both sending paths make
            // the same send-or-skip decision.
            changeMask = (uint) ((snapshot.Value_x == baseline.Value_x && snapshot.Value_y == baseline.Value_y && snapshot.Value_z == baseline.Value_z && snapshot.Value_w == baseline.Value_w) ? 0 : 1);
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Value_z, baseline.Value_z, compressionModel);
                writer.WritePackedFloatDelta(snapshot.Value_w, baseline.Value_w, compressionModel);
            }
            // The mask bit is recorded after the payload. It must still be stored, because the
            // receiver's Deserialize uses it to decide whether any payload follows.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, (int)startOffset, 1);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated([NoAlias]ref DataStreamReader reader, [NoAlias]in StreamCompressionModel compressionModel, [NoAlias]IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The caller must have filled the change-mask bit from the stream before this runs. A
            // wrong bit would desynchronize every read after this component.
            if ((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, (int)startOffset, 1) & 0x00000001) != 0)
            {
                // Decodes each delta against the same baseline the sender used. If the baselines
                // differ, the decoded rotation is off by that difference.
                snapshot.Value_x = reader.ReadPackedFloatDelta(baseline.Value_x, compressionModel);
                snapshot.Value_y = reader.ReadPackedFloatDelta(baseline.Value_y, compressionModel);
                snapshot.Value_z = reader.ReadPackedFloatDelta(baseline.Value_z, compressionModel);
                snapshot.Value_w = reader.ReadPackedFloatDelta(baseline.Value_w, compressionModel);
            }
            else
            {
                // An unchanged rotation is rebuilt from the baseline, so the snapshot is always
                // fully written on both branches.
                snapshot.Value_x = baseline.Value_x;
                snapshot.Value_y = baseline.Value_y;
                snapshot.Value_z = baseline.Value_z;
                snapshot.Value_w = baseline.Value_w;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr component)
        {
            // TypeCast reinterprets the raw pointers as the snapshot and component structs. The
            // caller must pass buffers with at least SizeInSnapshot and the component's size.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<WeaponRelativeRotation>(component));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly]IntPtr snapshotBefore, [NoAlias][ReadOnly]IntPtr snapshotAfter)
        {
            // Both snapshot pointers are passed on, even though only the earlier one affects the
            // result.
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<WeaponRelativeRotation>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]IntPtr snapshotData, [NoAlias]IntPtr baseline1Data, [NoAlias]IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // These are references into the caller's buffers, so any prediction would write
            // straight into snapshotData.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline0, [ReadOnly][NoAlias]IntPtr baseline1, [ReadOnly][NoAlias]IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias]in StreamCompressionModel compressionModel)
        {
            // Assigning to var copies the struct, so the prediction step changes only this local
            // copy, and the caller's baseline0 buffer stays untouched.
            var baseline0Snapshot = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // The possibly-predicted local baseline, not the raw baseline0, is what the following
            // delta encoding is measured against.
            PredictDeltaGenerated(ref baseline0Snapshot, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Encodes in one pass, and the mask bit it writes reflects the comparison against that
            // same local baseline.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baseline0Snapshot, changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias]in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias]in StreamCompressionModel compressionModel)
        {
            // Requires CalculateChangeMask to have run first with the same snapshot and baseline,
            // or the stored bit is stale.
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize([NoAlias]ref DataStreamReader reader, [NoAlias]in StreamCompressionModel compressionModel, [NoAlias]IntPtr changeMask, int startOffset, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias]IntPtr component, [NoAlias][ReadOnly]IntPtr backup)
        {
            // The component and backup pointers are both reinterpreted as WeaponRelativeRotation,
            // so the backup buffer must hold that exact layout.
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<WeaponRelativeRotation>(component), ref GhostComponentSerializer.TypeCast<WeaponRelativeRotation>(backup));
        }

        internal static unsafe Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // The check-then-set on static fields has no locking, so concurrent first calls may
            // each build the state. Each build produces the same values.
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
	                GhostFieldsHash = 13244143782651436731,
                    ComponentType = ComponentType.ReadWrite<WeaponRelativeRotation>(),
                    ComponentSize = UnsafeUtility.SizeOf<WeaponRelativeRotation>(),
            
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.AllPredicted,
                    SendMask = GhostSendType.OnlyPredictedClients,
                    SendToOwner = SendToOwnerType.SendToOwner,
                    VariantHash = 6921846579935538542,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0
                };
                // A tag component with no fields occupies no space in a chunk, so its recorded
                // size is forced to zero even though SizeOf reports a nonzero size for an empty
                // struct.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // On failure, the partly filled s_State is still returned, but the flag stays
                // false so the next call rebuilds it.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }

            return s_State;
        }
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Outside server, client and thin-client worlds, the function pointers are left unset
            // and false is returned.
            if (((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer) && 
                ((systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient) && 
                ((systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient))
                return false;

            // Each entry wraps a static AOT_ method, so NetCode can invoke it through a pointer
            // from Burst jobs.
            state.PostSerialize = new(AOT_PostSerialize);
            state.Serialize = new(AOT_Serialize);
            state.CopyFromSnapshot = new(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new(AOT_RestoreFromBackup);
            state.PredictDelta = new(AOT_PredictDelta);
            state.Deserialize = new(AOT_Deserialize);

            
            // Reaching this point is the only way GetState marks the cached state as initialized.
            return true;
        }
        /// <summary>
        /// DisableDirectCall keeps this method reachable only through the compiled function
        /// pointer. MonoPInvokeCallback lets ahead-of-time platforms call it from native code.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Forwards to the shared helper, typed on this component, snapshot and serializer. The
            // helper drives the per-entity calls on the default instance.
            ComponentSerializationHelper<WeaponRelativeRotation, Snapshot, PridaLor_WeaponRelativeRotationGhostComponentSerializer>.PostSerializeComponents(default(PridaLor_WeaponRelativeRotationGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias]IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit) 
        {
            // Handles count entities laid out snapshotStride bytes apart, starting snapshotOffset
            // bytes into snapshotData.
            ComponentSerializationHelper<WeaponRelativeRotation, Snapshot, PridaLor_WeaponRelativeRotationGhostComponentSerializer>.SerializeComponents(default(PridaLor_WeaponRelativeRotationGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count) 
        {
             // Walks count components and snapshots using their separate strides, invoking
             // CopyToSnapshot on the default instance.
             ComponentSerializationHelper<WeaponRelativeRotation, Snapshot, PridaLor_WeaponRelativeRotationGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_WeaponRelativeRotationGhostComponentSerializer)); 
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count) 
        {
             // The same strides are used in the opposite direction, ending in CopyFromSnapshot for
             // each entity.
             ComponentSerializationHelper<WeaponRelativeRotation, Snapshot, PridaLor_WeaponRelativeRotationGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_WeaponRelativeRotationGhostComponentSerializer)); 
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData) 
        {
            // A fresh default instance suffices, because RestoreFromBackup uses no instance state.
            new PridaLor_WeaponRelativeRotationGhostComponentSerializer().RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor) 
        {
            // Goes through PredictDelta, whose body has no effect on the snapshot or predictor.
            new PridaLor_WeaponRelativeRotationGhostComponentSerializer().PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, [NoAlias] ref DataStreamReader reader, [NoAlias] ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            // The delegate receives snapshot and baseline first, but Deserialize takes them last,
            // so the arguments are reordered here.
            new PridaLor_WeaponRelativeRotationGhostComponentSerializer().Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
    }
}

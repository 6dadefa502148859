/*
 * Replicates a ContinuousLaserState component over NetCode as a ghost component: a firing flag, a
 * contact flag and a two-dimensional end position. GetState builds a static descriptor with sizes,
 * hashes and send rules, and points the runtime at Burst-compiled static entry points. Each entry
 * point creates a fresh instance of the struct and forwards to its instance methods or to
 * ComponentSerializationHelper. Data flows from the component to a Snapshot (CopyToSnapshot), then
 * to a change mask plus packed deltas against a baseline (Serialize, SerializeCombined), then back
 * to a Snapshot on the receiver (Deserialize), and finally to the component (CopyFromSnapshot).
 * The x and y coordinates share one change-mask bit, so three bits cover four snapshot fields.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;

namespace PridaLor{
/// <summary>
/// The struct has no instance fields, so every entry point can build it with new and call its
/// methods. The only shared data is the pair of statics that cache the descriptor.
/// </summary>
[BurstCompile]
public struct PridaLor_ContinuousLaserStateGhostComponentSerializer : IGhostSerializer
{
    /// <summary>
    /// Flat per-tick copy of the component held in snapshot buffers. The float2 is split into two
    /// floats so each one can be compared and delta-encoded on its own. Its size feeds both
    /// SnapshotSize and SizeInSnapshot.
    /// </summary>
    internal struct Snapshot
    {
        /// <summary>
        /// Stored as uint here and narrowed back with a byte cast in CopyFromSnapshotGenerated.
        /// </summary>
        public uint IsFiring;
        public uint HasContact;
        public float EndPosition_x;
        public float EndPosition_y;
    }
    /// <summary>
    /// Bit 0 is IsFiring, bit 1 is HasContact, and bit 2 covers both EndPosition coordinates. Every
    /// mask read and write below passes this count, so adding a bit means updating all of them
    /// together.
    /// </summary>
    private const int ChangeMaskBits = 3;
    public int ChangeMaskSizeInBits => ChangeMaskBits;
    public bool HasGhostFields => true;
    /// <summary>
    /// Becomes true only after SetupFunctionPointers succeeds. A call from a world that is not a
    /// server, client or thin client therefore leaves it false, and the descriptor is rebuilt on
    /// the next call.
    /// </summary>
    private static bool s_StateInitialized;
    private static GhostComponentSerializer.State s_State;
    /// <summary>
    /// Returns a copy of the cached descriptor. Until function pointers are installed it rebuilds
    /// the descriptor on each call; after that, every world in the process gets the same cached
    /// values.
    /// </summary>
    internal static GhostComponentSerializer.State GetState(ref SystemState state)
    {
        if (!s_StateInitialized)
        {
            s_State = new GhostComponentSerializer.State
            {
                GhostFieldsHash = 925264032844771123uL,
                ComponentType = ComponentType.ReadWrite<global::EVTATOR.ContinuousLaserState>(),
                ComponentSize = UnsafeUtility.SizeOf<global::EVTATOR.ContinuousLaserState>(),
                SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                ChangeMaskBits = ChangeMaskBits,
                PrefabType = GhostPrefabType.Client|GhostPrefabType.Server,
                SendMask = GhostSendType.AllClients,
                SendToOwner = SendToOwnerType.All,
                VariantHash = 11510084415632458692uL,
                SerializationStrategyIndex = -1,
                SerializesEnabledBit = 0,
            };
            // For a zero-sized component type, a size of 0 is recorded instead of the SizeOf
            // result.
            if(s_State.ComponentType.IsZeroSized)
                s_State.ComponentSize = 0;
            // The |= means a true result is never cleared later. A false return leaves the flag
            // unset so the next call retries.
            s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
        }
        return s_State;
    }
    private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
    {
        // Worlds flagged as game server, game client or thin client all pass this check. Any other
        // world gets false back, and the state keeps no function pointers.
        if (((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer) && ((systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient) && ((systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient))
            return false;
        // Each pointer wraps one of the static AOT_ methods below. These are the methods the
        // runtime invokes through the descriptor.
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
    private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
    {
        // Forwards the whole batch (count entities, snapshotStride apart) to the shared helper,
        // with a new instance of this struct as the type-specific serializer.
        ComponentSerializationHelper<global::EVTATOR.ContinuousLaserState, Snapshot, PridaLor_ContinuousLaserStateGhostComponentSerializer>.PostSerializeComponents(new PridaLor_ContinuousLaserStateGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
    }
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
    private static void AOT_Serialize([NoAlias] System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
    {
        // compressionModel arrives by reference but is handed to the helper by value.
        ComponentSerializationHelper<global::EVTATOR.ContinuousLaserState, Snapshot, PridaLor_ContinuousLaserStateGhostComponentSerializer>.SerializeComponents(new PridaLor_ContinuousLaserStateGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
    }
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
    private static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
    {
        ComponentSerializationHelper<global::EVTATOR.ContinuousLaserState, Snapshot, PridaLor_ContinuousLaserStateGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_ContinuousLaserStateGhostComponentSerializer());
    }
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
    private static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
    {
        ComponentSerializationHelper<global::EVTATOR.ContinuousLaserState, Snapshot, PridaLor_ContinuousLaserStateGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_ContinuousLaserStateGhostComponentSerializer());
    }
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
    private static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
    {
        // A default instance is enough because the struct carries no state between calls.
        var serializer = new PridaLor_ContinuousLaserStateGhostComponentSerializer();
        serializer.RestoreFromBackup(componentData, backupData);
    }
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
    private static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
    {
        var serializer = new PridaLor_ContinuousLaserStateGhostComponentSerializer();
        serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
    }
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
    private static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
    {
        var serializer = new PridaLor_ContinuousLaserStateGhostComponentSerializer();
        serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
    }
    /// <summary>
    /// These explicit interface members forward to the public methods of the same name, so calls
    /// through IGhostSerializer and direct calls reach one implementation.
    /// </summary>
    void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, System.IntPtr snapshot, System.IntPtr component)
    {
        CopyToSnapshot(in serializerState, snapshot, component);
    }
    void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, System.IntPtr snapshotBefore, System.IntPtr snapshotAfter)
    {
        CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
    }
    void IGhostSerializer.SerializeCombined(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
    }
    void IGhostSerializer.SerializeWithPredictedBaseline(System.IntPtr snapshot, System.IntPtr baseline0, System.IntPtr baseline1, System.IntPtr baseline2, ref GhostDeltaPredictor predictor, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
    }
    void IGhostSerializer.Serialize(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
    }
    void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, System.IntPtr snapshot, System.IntPtr baseline)
    {
        Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
    }
    /// <summary>
    /// Must match the SnapshotSize recorded in GetState, since both come from
    /// SizeOf&lt;Snapshot&gt;.
    /// </summary>
    public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref global::EVTATOR.ContinuousLaserState component)
    {
        // A straight field copy; serializerState is not read.
        snapshot.IsFiring = component.IsFiring;
        snapshot.HasContact = component.HasContact;
        snapshot.EndPosition_x = component.EndPosition.x;
        snapshot.EndPosition_y = component.EndPosition.y;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] System.IntPtr snapshot, [NoAlias, ReadOnly] System.IntPtr component)
    {
        CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<global::EVTATOR.ContinuousLaserState>(component));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref global::EVTATOR.ContinuousLaserState component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
    {
        // The flags are never interpolated: they always come from snapshotBefore, whatever the
        // factor.
        component.IsFiring = (byte)snapshotBefore.IsFiring;
        component.HasContact = (byte)snapshotBefore.HasContact;
        // The factor actually used is the raw factor clamped only from below at 0; the smoothed
        // factor passed in is discarded. With v0 = (0,0) and v1 = (4,8): raw -0.2 gives (0,0), raw
        // 0.25 gives (1,2), and raw 1.5 gives (6,12), because there is no upper clamp and lerp
        // extrapolates.
        snapshotInterpolationFactor = math.max(snapshotInterpolationFactorRaw, 0);
        float2 v0 = new float2(snapshotBefore.EndPosition_x, snapshotBefore.EndPosition_y);
        float2 v1 = new float2(snapshotAfter.EndPosition_x, snapshotAfter.EndPosition_y);
        component.EndPosition = math.lerp(v0, v1, snapshotInterpolationFactor);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] System.IntPtr snapshotBefore, [NoAlias, ReadOnly] System.IntPtr snapshotAfter)
    {
        CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<global::EVTATOR.ContinuousLaserState>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void CalculateChangeMask([NoAlias, ReadOnly] System.IntPtr snapshot, [NoAlias, ReadOnly] System.IntPtr baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
    {
        CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
    {
        // Each differing field sets its bit, and a change in either coordinate sets bit 2.
        // Example: IsFiring differs and only EndPosition_y differs, giving 1 | 4 = 5. Float != is
        // exact, so 0 and -0 count as equal while NaN against NaN counts as changed.
        uint changeMask = (snapshot.IsFiring != baseline.IsFiring ? 1u : 0) | (snapshot.HasContact != baseline.HasContact ? (1u << 1) : 0) | (snapshot.EndPosition_x != baseline.EndPosition_x ? (1u << 2) : 0) | (snapshot.EndPosition_y != baseline.EndPosition_y ? (1u << 2) : 0);
        // Stores the low three bits of changeMask at bit position startOffset in the shared mask
        // buffer.
        GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void PredictDelta([NoAlias] System.IntPtr snapshotData, [NoAlias] System.IntPtr baseline1Data, [NoAlias] System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
    {
        // PredictDelta overwrites the flags of snapshotData in place; the two baselines are only
        // read.
        ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
        ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
        ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
        PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
    {
        // PredictInt takes the current value and two older baselines. The int casts route the uint
        // flags through the integer predictor, and the result is cast back. The EndPosition floats
        // are not passed through the predictor and keep the values already in snapshot.
        snapshot.IsFiring = (uint)predictor.PredictInt((int)snapshot.IsFiring, (int)baseline1.IsFiring, (int)baseline2.IsFiring);
        snapshot.HasContact = (uint)predictor.PredictInt((int)snapshot.HasContact, (int)baseline1.HasContact, (int)baseline2.HasContact);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SerializeWithPredictedBaseline([ReadOnly, NoAlias] System.IntPtr snapshot, [ReadOnly, NoAlias] System.IntPtr baseline0, [ReadOnly, NoAlias] System.IntPtr baseline1, [ReadOnly, NoAlias] System.IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly, NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        // Copied into a local so prediction changes the copy and never baseline0 itself. Because
        // only the flags are predicted, the coordinates are delta-encoded against baseline0's
        // values unchanged.
        Snapshot predictedBaseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
        PredictDeltaGenerated(ref predictedBaseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
        // The predicted baseline only replaces the comparison target; the mask and stream layout
        // are the same as in SerializeCombined.
        SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref predictedBaseline, changeMaskData, startOffset, ref writer, compressionModel);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SerializeCombined([ReadOnly, NoAlias] System.IntPtr snapshot, [ReadOnly, NoAlias] System.IntPtr baseline, [ReadOnly, NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        // Builds the mask and writes deltas in one pass, in the fixed order IsFiring, HasContact,
        // x, y. DeserializeGenerated reads in that same order, so reordering one side without the
        // other breaks decoding.
        uint changeMask = (snapshot.IsFiring != baseline.IsFiring ? 1u : 0u);
        if ((changeMask&(1u)) != 0)
            writer.WritePackedUIntDelta(snapshot.IsFiring, baseline.IsFiring, compressionModel);
        changeMask |= (snapshot.HasContact != baseline.HasContact ? (1u << 1) : 0);
        if ((changeMask&(1u << 1)) != 0)
            writer.WritePackedUIntDelta(snapshot.HasContact, baseline.HasContact, compressionModel);
        // Whenever either coordinate differs, both are written, including the one that stayed the
        // same.
        changeMask |= (snapshot.EndPosition_x != baseline.EndPosition_x ? (1u << 2) : 0) | (snapshot.EndPosition_y != baseline.EndPosition_y ? (1u << 2) : 0);
        if ((changeMask&(1u << 2)) != 0)
            writer.WritePackedFloatDelta(snapshot.EndPosition_x, baseline.EndPosition_x, compressionModel);
        if ((changeMask&(1u << 2)) != 0)
            writer.WritePackedFloatDelta(snapshot.EndPosition_y, baseline.EndPosition_y, compressionModel);
        // The mask is stored only after all fields are written; with mask 5 the stream holds
        // IsFiring, x and y, in that order.
        GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Serialize([ReadOnly, NoAlias] System.IntPtr snapshot, [ReadOnly, NoAlias] System.IntPtr baseline, [ReadOnly, NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        // Unlike SerializeCombined, this method does no comparing: it trusts a mask already in the
        // buffer, for example one from CalculateChangeMask. Any set bit causes that field's delta
        // to be written.
        uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
        if ((changeMask&(1u)) != 0)
            writer.WritePackedUIntDelta(snapshot.IsFiring, baseline.IsFiring, compressionModel);
        if ((changeMask&(1u << 1)) != 0)
            writer.WritePackedUIntDelta(snapshot.HasContact, baseline.HasContact, compressionModel);
        if ((changeMask&(1u << 2)) != 0)
            writer.WritePackedFloatDelta(snapshot.EndPosition_x, baseline.EndPosition_x, compressionModel);
        if ((changeMask&(1u << 2)) != 0)
            writer.WritePackedFloatDelta(snapshot.EndPosition_y, baseline.EndPosition_y, compressionModel);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, [NoAlias] System.IntPtr snapshot, [NoAlias, ReadOnly] System.IntPtr baseline)
    {
        DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
    {
        // A cleared bit copies the field from the baseline, so the result is always a complete
        // snapshot. With mask 5, IsFiring and both coordinates are read from the stream while
        // HasContact comes from the baseline.
        uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
        if ((changeMask&(1u)) != 0)
            snapshot.IsFiring = reader.ReadPackedUIntDelta(baseline.IsFiring, compressionModel);
        else
            snapshot.IsFiring = baseline.IsFiring;
        if ((changeMask&(1u << 1)) != 0)
            snapshot.HasContact = reader.ReadPackedUIntDelta(baseline.HasContact, compressionModel);
        else
            snapshot.HasContact = baseline.HasContact;
        // Bit 2 gates both coordinate reads, matching the writer, which always emits x and y
        // together.
        if ((changeMask&(1u << 2)) != 0)
            snapshot.EndPosition_x = reader.ReadPackedFloatDelta(baseline.EndPosition_x, compressionModel);
        else
            snapshot.EndPosition_x = baseline.EndPosition_x;
        if ((changeMask&(1u << 2)) != 0)
            snapshot.EndPosition_y = reader.ReadPackedFloatDelta(baseline.EndPosition_y, compressionModel);
        else
            snapshot.EndPosition_y = baseline.EndPosition_y;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void RestoreFromBackup([NoAlias] System.IntPtr component, [NoAlias, ReadOnly] System.IntPtr backup)
    {
        // Both pointers are treated as the component type, so backup must hold a full
        // ContinuousLaserState, not a Snapshot.
        RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<global::EVTATOR.ContinuousLaserState>(component), ref GhostComponentSerializer.TypeCast<global::EVTATOR.ContinuousLaserState>(backup));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void RestoreFromBackupGenerated(ref global::EVTATOR.ContinuousLaserState component, ref global::EVTATOR.ContinuousLaserState backup)
    {
        // Only IsFiring, HasContact and the two EndPosition coordinates are copied back, each
        // directly from backup with no conversion.
        component.IsFiring = backup.IsFiring;
        component.HasContact = backup.HasContact;
        component.EndPosition.x = backup.EndPosition.x;
        component.EndPosition.y = backup.EndPosition.y;
    }
}
}

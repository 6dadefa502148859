/*
 * Serializes the RotationSpeed component of networked ghost entities for Unity NetCode, holding
 * its single float RadiansPerSecond in a one-field Snapshot. GetState builds one static
 * GhostComponentSerializer.State per process, with sizes, send rules and function pointers to the
 * Burst-compiled AOT_ wrappers. Those wrappers create a fresh instance of this field-less struct
 * and pass it to ComponentSerializationHelper or to the interface methods below. When sending, the
 * component is copied into a snapshot, a one-bit change mask is computed against a baseline, and
 * the value is written as a packed float delta only when that bit is set. When receiving, the same
 * bit decides whether the value is read from the stream or copied from the baseline, and the
 * snapshot is then copied back into the component.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.NetCode;
using Unity.Entities;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.NetCode.LowLevel.Unsafe;
using AOT;
using EVTATOR;
namespace PridaLor
{
/// <summary>
/// The struct has no instance fields, so every new instance is interchangeable, and the static
/// wrappers can construct one per call instead of sharing an object.
/// </summary>
[BurstCompile]
public struct
PridaLor_RotationSpeedGhostComponentSerializer : IGhostSerializer
{
    /// <summary>
    /// Wire-side copy of the component. Its size is reported both as SnapshotSize in the state and
    /// by SizeInSnapshot, so adding a field changes the snapshot layout and the bit count used by
    /// the change-mask code.
    /// </summary>
    internal struct
    Snapshot
    {
        /// <summary>
        /// Compared with the baseline using float inequality, so a NaN always counts as changed,
        /// while 0 and -0 compare equal and a sign flip of zero is not sent.
        /// </summary>
        public float RadiansPerSecond;
    }
    /// <summary>
    /// One bit per serialized field. Bit 0 is the only bit that the change-mask, serialize and
    /// deserialize methods read or write.
    /// </summary>
    private const int ChangeMaskBits = 1;

    #region don't look
    /// <summary>
    /// Set only when SetupFunctionPointers succeeds. Until then, every GetState call rebuilds
    /// s_State from scratch.
    /// </summary>
    private static bool s_StateInitialized;
    private static GhostComponentSerializer.State s_State;
    /// <summary>
    /// Lazily fills the cached state and returns a copy of it. If the world is not a server, client
    /// or thin client, the returned state lacks function pointers, and the next call tries again.
    /// </summary>
    internal static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref SystemState state)
    {
        if (!s_StateInitialized)
        {
            s_State = new GhostComponentSerializer.State
            {
                GhostFieldsHash = 5085200867793390620,
                ComponentType = ComponentType.ReadWrite<EVTATOR.RotationSpeed>(),
                ComponentSize = UnsafeUtility.SizeOf<EVTATOR.RotationSpeed>(),
                SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                ChangeMaskBits = ChangeMaskBits,
                PrefabType = GhostPrefabType.All,
                SendMask = GhostSendType.OnlyPredictedClients | GhostSendType.OnlyInterpolatedClients,
                SendToOwner = SendToOwnerType.All,
                VariantHash = 1804423931413509780,
                SerializationStrategyIndex = -1,
                SerializesEnabledBit = 0,
            };
            // An empty struct still reports a size of at least one byte, so a tag-like component
            // is forced to 0 here so that no component bytes are copied. RotationSpeed has a
            // field, so this branch keeps the rule general rather than firing here.
            if(s_State.ComponentType.IsZeroSized)
                s_State.ComponentSize = 0;
            // The |= means a failed setup leaves the flag false, while a success can never be
            // undone by a later call.
            s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
        }
        return s_State;
    }
    /// <summary>
    /// Stores a function pointer for each of the seven delegate slots and returns true, or returns
    /// false and leaves them untouched when the world has none of the three game roles.
    /// </summary>
    private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
    {
      // Each test masks the world flags with one role and checks that every bit of that role is
      // present. Setup proceeds if any single role matches fully.
      if (((int) systemState.WorldUnmanaged.Flags & (int) WorldFlags.GameServer) != (int) WorldFlags.GameServer
       && ((int) systemState.WorldUnmanaged.Flags & (int) WorldFlags.GameClient) != (int) WorldFlags.GameClient
       && ((int) systemState.WorldUnmanaged.Flags & (int) WorldFlags.GameThinClient) != (int) WorldFlags.GameThinClient)
        return false;
      // PortableFunctionPointer wraps the static methods marked with MonoPInvokeCallback below, so
      // they can be invoked through native function pointers from Burst code.
      state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
      state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
      state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
      state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
      state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
      state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
      state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
      return true;
    }
    /// <summary>
    /// Each wrapper has DisableDirectCall, so it is reached only through the function pointer
    /// stored in the state, not by a managed call.
    /// </summary>
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
    private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
    {
        // Passes the whole batch of count entities, laid out at snapshotStride from
        // snapshotOffset, to the shared helper, with a fresh instance of this struct as the
        // IGhostSerializer implementation.
        ComponentSerializationHelper<EVTATOR.RotationSpeed, Snapshot, PridaLor_RotationSpeedGhostComponentSerializer>.PostSerializeComponents(new PridaLor_RotationSpeedGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
    }
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
    private static void AOT_Serialize([NoAlias]IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
    {
        // Same batch hand-off as PostSerialize, but also supplies the component data and
        // serializer state that the helper needs for serialization.
        ComponentSerializationHelper<EVTATOR.RotationSpeed, Snapshot, PridaLor_RotationSpeedGhostComponentSerializer>.SerializeComponents(new PridaLor_RotationSpeedGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
    }
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
    private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
    {
        // The serializer instance is passed last here, unlike in the serialize wrappers, to match
        // this helper's parameter order.
        ComponentSerializationHelper<EVTATOR.RotationSpeed, Snapshot, PridaLor_RotationSpeedGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_RotationSpeedGhostComponentSerializer());
    }
    [BurstCompile(DisableDirectCall = true)]
    [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
    private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
    {
        ComponentSerializationHelper<EVTATOR.RotationSpeed, Snapshot, PridaLor_RotationSpeedGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_RotationSpeedGhostComponentSerializer());
    }
    /// <summary>
    /// Per-entity wrappers like this one forward raw pointers to the matching public method. The
    /// pointers must address memory laid out as RotationSpeed or Snapshot.
    /// </summary>
    [BurstCompile(DisableDirectCall = true), AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
    private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
    {
        var serializer = new PridaLor_RotationSpeedGhostComponentSerializer();
        serializer.RestoreFromBackup(componentData, backupData);
    }
    [BurstCompile(DisableDirectCall = true), AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
    private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
    {
        var serializer = new PridaLor_RotationSpeedGhostComponentSerializer();
        serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
    }
    [BurstCompile(DisableDirectCall = true), AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
    private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref Unity.Collections.DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
    {
        var serializer = new PridaLor_RotationSpeedGhostComponentSerializer();
        serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
    }
    #endregion

    /// <summary>
    /// Must equal the number of bits written by CalculateChangeMaskGenerated (one). Otherwise,
    /// masks of neighbouring components would overlap or leave gaps.
    /// </summary>
    public int ChangeMaskSizeInBits
    {
        get {return ChangeMaskBits;}
    }
    /// <summary>
    /// Kept in step with SnapshotSize in GetState, since both measure the same Snapshot struct.
    /// </summary>
    public int SizeInSnapshot
    {
        get {return UnsafeUtility.SizeOf<Snapshot>();}
    }
    /// <summary>
    /// Returns true because Snapshot carries a field to send.
    /// </summary>
    public bool HasGhostFields
    {
        get {return true;}
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref EVTATOR.RotationSpeed component)
    {
        // A straight copy with no quantization, so the full float reaches the snapshot.
        snapshot.RadiansPerSecond = component.RadiansPerSecond;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref EVTATOR.RotationSpeed component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
    {
        // Takes snapshotBefore as it is and ignores snapshotAfter and both interpolation factors.
        // The component therefore steps between received values instead of blending them.
        component.RadiansPerSecond = snapshotBefore.RadiansPerSecond;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void RestoreFromBackupGenerated(ref EVTATOR.RotationSpeed component, ref EVTATOR.RotationSpeed backup)
    {
        // Overwrites the live component with its saved copy, so the value goes back to what it was
        // when the backup was taken.
        component.RadiansPerSecond = backup.RadiansPerSecond;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
    {
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CalculateChangeMaskGenerated([NoAlias]ref Snapshot snapshot, [NoAlias]ref Snapshot baseline, IntPtr changeMaskData, int startOffset)
    {
        // Example: snapshot 2.5 and baseline 2.5 give mask 0, and nothing is sent for this
        // component. Snapshot 3.0 and baseline 2.5 give mask 1.
        uint changeMask = (uint)(snapshot.RadiansPerSecond != baseline.RadiansPerSecond ? 1 : 0);
        GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 1);
    }
    /// <summary>
    /// Relies on a mask already stored at startOffset by CalculateChangeMask, so that method must
    /// run first for the same snapshot and baseline.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SerializeGenerated(ref Snapshot snapshot, [NoAlias]ref Snapshot baseline, IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        // Reads a single bit starting at startOffset. Bit 0 of the result is RadiansPerSecond.
        var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 1);
        if ((changeMask & (1 << 0)) != 0)
        {
            writer.WritePackedFloatDelta(snapshot.RadiansPerSecond, baseline.RadiansPerSecond, compressionModel);
        }
    }
    /// <summary>
    /// Computes the mask and writes the value in one pass, then stores the mask, so it needs no
    /// earlier CalculateChangeMask call.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SerializeCombinedGenerated(ref Snapshot snapshot, [NoAlias]ref Snapshot baseline, IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        uint changeMask = (uint)(snapshot.RadiansPerSecond != baseline.RadiansPerSecond ? 1 : 0);
        if ((changeMask & (1 << 0)) != 0)
        {
            writer.WritePackedFloatDelta(snapshot.RadiansPerSecond, baseline.RadiansPerSecond, compressionModel);
        }
        // The stored mask must match what was written, because the receiver reads it to decide
        // whether a packed delta follows in the stream.
        GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 1);
    }

    /// <summary>
    /// Consumes stream bits only when mask bit 0 is set. If the mask and the sender's writes
    /// disagree, every later read from this reader is misaligned.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void DeserializeGenerated(ref Unity.Collections.DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
    {
        var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 1);
        if ((changeMask & (1 << 0)) != 0)
        {
            // The delta is decoded against the same baseline value the sender used. If it is
            // decoded against a different baseline, the result is off by that difference.
            snapshot.RadiansPerSecond = (float)reader.ReadPackedFloatDelta(baseline.RadiansPerSecond, compressionModel);
        }
        else
        {
            // An unchanged value is copied from the baseline, so the snapshot is complete even
            // though nothing was read.
            snapshot.RadiansPerSecond = baseline.RadiansPerSecond;
        }
    }
    /// <summary>
    /// TypeCast reinterprets each raw pointer as a ref to the given struct, so the caller must pass
    /// memory laid out as Snapshot and RotationSpeed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr component)
    {
        CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<EVTATOR.RotationSpeed>(component));
    }
    /// <summary>
    /// Ignores snapshotAfter and both interpolation factors in effect, because the field copy below
    /// reads only snapshotBefore.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] IntPtr snapshotBefore, [NoAlias, ReadOnly] IntPtr snapshotAfter)
    {
        CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<EVTATOR.RotationSpeed>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
    }
    /// <summary>
    /// Writes one bit into changeMaskData at startOffset for the snapshot/baseline pair given.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
    {
        CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
    }
    /// <summary>
    /// Reinterprets the three snapshot pointers and hands them to the per-field predictor step.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void PredictDelta([NoAlias]IntPtr snapshotData, [NoAlias]IntPtr baseline1Data, [NoAlias]IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
    {
        ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
        ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
        ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
        PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
    }
    /// <summary>
    /// Builds a predicted baseline from baseline0, baseline1 and baseline2, then serializes the
    /// snapshot against that prediction and stores the resulting mask.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SerializeWithPredictedBaseline(IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline0, [ReadOnly][NoAlias]IntPtr baseline1, [ReadOnly][NoAlias]IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly][NoAlias]IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        // Copied into a local, so any adjustment made by the predictor step never writes into the
        // memory behind baseline0.
        var baseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
        PredictDeltaGenerated(ref baseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
        // Uses the combined path, so the mask is computed from the predicted baseline rather than
        // read from changeMaskData.
        SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baseline, changeMaskData, startOffset, ref writer, compressionModel);
    }
    /// <summary>
    /// Use this entry point when no mask has been computed yet. Use Serialize when
    /// CalculateChangeMask has already filled changeMaskData.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SerializeCombined([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline, [ReadOnly][NoAlias]IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
    }
    /// <summary>
    /// Writes only what the precomputed mask marks as changed. It does not recompute or store any
    /// mask bits.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Serialize([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline, [ReadOnly][NoAlias]IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in StreamCompressionModel compressionModel)
    {
        SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
    }
    /// <summary>
    /// Fills the snapshot that snapshot points to, using the stream for changed fields and the
    /// baseline for unchanged ones.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Deserialize(ref Unity.Collections.DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline)
    {
        DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
    }
    /// <summary>
    /// Copies the backup's RadiansPerSecond over the live component's value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void RestoreFromBackup([NoAlias]IntPtr component, [NoAlias, ReadOnly]IntPtr backup)
    {
        RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<EVTATOR.RotationSpeed>(component), ref GhostComponentSerializer.TypeCast<EVTATOR.RotationSpeed>(backup));
    }
}
}

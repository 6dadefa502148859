/*
 * Converts an EVTATOR.ProjectileVelocity component to and from a compact two-float snapshot, and
 * delta-encodes that snapshot against a baseline for Netcode for Entities ghost replication.
 * GetState builds one shared State description and keeps it once setup succeeds.
 * SetupFunctionPointers fills that State with the Burst-compiled AOT_ entry points, which forward
 * either to ComponentSerializationHelper or to this struct's instance methods through a default
 * instance. When sending, CopyToSnapshot fills the snapshot, then change-mask calculation and
 * Serialize or SerializeCombined write packed float deltas; when receiving, Deserialize rebuilds
 * the snapshot from the same baseline and CopyFromSnapshot writes it back to the component. The
 * struct has no instance fields, so all shared state lives in the static s_State and
 * s_StateInitialized pair.
 */
using EVTATOR;
using System;
using System.Runtime.CompilerServices;
using AOT;
using Unity.Burst.Intrinsics;
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Entities;
using Unity.Entities.Serialization;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Collections.LowLevel.Unsafe;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Physics;
using Unity.Physics.Aspects;
using Unity.Scenes;
namespace PridaLor
{
    /// <summary>
    /// Stateless IGhostSerializer whose entry points all take raw pointers and reinterpret them at
    /// offset zero, so callers must pass memory laid out as Snapshot or ProjectileVelocity.
    /// </summary>
    [BurstCompile]
    public struct PridaLor_ProjectileVelocityGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Wire-side copy of the component: the float2 Value is split into two plain floats, 8
        /// bytes in total, which is what SizeInSnapshot and SnapshotSize report.
        /// </summary>
        internal struct Snapshot
        {
            public float Value_x;
            public float Value_y;
        }
        /// <summary>
        /// One change bit covers both fields: if either x or y differs from the baseline, both
        /// deltas are written and both are read, so sender and receiver must agree on this count
        /// for later bit offsets to line up.
        /// </summary>
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// Stays false until SetupFunctionPointers succeeds, so GetState rebuilds s_State on every
        /// call made from a world that is neither server, client nor thin client.
        /// </summary>
        private static bool s_StateInitialized = false;
        /// <summary>
        /// Cached description returned by GetState; being static, it is shared by every world in
        /// the process once set.
        /// </summary>
        private static GhostComponentSerializer.State s_State;
        /// <summary>
        /// Burst-compiled static entry point stored as PostSerialize; MonoPInvokeCallback marks it
        /// as callable from native code in ahead-of-time builds.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        
        private static void AOT_PostSerialize(nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit)
        {
            // The shared helper walks count snapshots spaced snapshotStride bytes apart; a default
            // instance is passed because the struct carries no data.
            ComponentSerializationHelper<EVTATOR.ProjectileVelocity, PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot, PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer>.PostSerializeComponents(default(PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        /// <summary>
        /// Stored as Serialize; unlike PostSerialize it also receives stateData and componentData,
        /// and it hands compressionModel to the helper by value rather than by ref.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]

        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, nint componentData, int count, nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit)
        {
            ComponentSerializationHelper<EVTATOR.ProjectileVelocity, PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot, PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer>.SerializeComponents(default(PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        /// <summary>
        /// Copies count components, componentStride bytes apart, into snapshots snapshotStride
        /// bytes apart, with this struct supplied as the per-entity converter.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]

        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<EVTATOR.ProjectileVelocity, PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot, PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer));
        }
        /// <summary>
        /// Reverse of AOT_CopyToSnapshot: snapshot values are written back into component memory
        /// with the same strides and count.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]

        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<EVTATOR.ProjectileVelocity, PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot, PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer));
        }
        /// <summary>
        /// The single-entity entry points from here on call the instance method directly on a
        /// default value, with no helper loop around them.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]

        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(nint componentData, nint backupData)
        {
            default(PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer).RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]

        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(nint snapshotData, nint baseline1Data, nint baseline2Data, ref GhostDeltaPredictor predictor)
        {
            default(PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer).PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]

        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(nint snapshotData, nint baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, nint changeMaskData, int startOffset)
        {
            // Argument order differs from the delegate: reader and compression model come first
            // and snapshot and baseline last, matching Deserialize.
            default(PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer).Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        /// <summary>
        /// The explicit interface members forward to the public methods of the same name, so
        /// callers that hold the struct directly and callers that go through IGhostSerializer reach
        /// the same code.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, nint snapshot, nint component)
        {
            CopyToSnapshot(serializerState, snapshot, component);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot snapshot, ref EVTATOR.ProjectileVelocity component)
        {
            // Copied field by field from the float2, so the snapshot stays two plain floats
            // whatever else the component holds.
            snapshot.Value_x = component.Value.x;
            snapshot.Value_y = component.Value.y;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] nint snapshot, [NoAlias, ReadOnly] nint component)
        {
            // Both pointers are reinterpreted at byte offset zero, so the caller must already have
            // advanced them to this component's slot.
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<EVTATOR.ProjectileVelocity>(component, 0));
        }
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, nint snapshotBefore, nint snapshotAfter)
        {
            CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref EVTATOR.ProjectileVelocity component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot snapshotBefore, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot snapshotAfter)
        {
            // Only snapshotBefore is read; the interpolation factors and snapshotAfter are
            // ignored, so the velocity steps from one received value to the next. With before (2,
            // 0), after (4, 0) and factor 0.5, the result is (2, 0), not (3, 0).
            component.Value = new float2(snapshotBefore.Value_x, snapshotBefore.Value_y);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] nint snapshotBefore, [NoAlias, ReadOnly] nint snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<EVTATOR.ProjectileVelocity>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(snapshotBefore, 0), ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(snapshotAfter, 0));
        }
        void IGhostSerializer.SerializeCombined(nint snapshot, nint baseline, nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void IGhostSerializer.SerializeWithPredictedBaseline(nint snapshot, nint baseline0, nint baseline1, nint baseline2, ref GhostDeltaPredictor predictor, nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void IGhostSerializer.Serialize(nint snapshot, nint baseline, nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMask, int startOffset, nint snapshot, nint baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref EVTATOR.ProjectileVelocity component, ref EVTATOR.ProjectileVelocity backup)
        {
            // Copies only Value.x and Value.y from the backup into the live component.
            component.Value.x = backup.Value.x;
            component.Value.y = backup.Value.y;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] nint component, [NoAlias, ReadOnly] nint backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<EVTATOR.ProjectileVelocity>(component, 0), ref GhostComponentSerializer.TypeCast<EVTATOR.ProjectileVelocity>(backup, 0));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot snapshot, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot baseline1, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] nint snapshotData, [NoAlias] nint baseline1Data, [NoAlias] nint baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Three views over caller memory with the Snapshot layout; nothing is copied, so any
            // write made through PredictDeltaGenerated would land in the caller's buffers.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(snapshotData, 0);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot snapshot, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot baseline, [NoAlias] nint changeMaskData, int startOffset)
        {
            // Both tests feed bit 0. For snapshot (1.5, 2.0) against baseline (1.5, 3.0), x gives
            // 0 and y ORs in 1, so the mask is 1 and both fields are sent. Under float comparison
            // a NaN always counts as changed, while -0 and +0 compare equal and do not.
            uint changeMask = 0;
            changeMask = ((snapshot.Value_x != baseline.Value_x)) ? 1u : 0;
            changeMask |= ((snapshot.Value_y != baseline.Value_y)) ? 1u : 0;
            // Stores the single bit at startOffset in the shared mask buffer; Serialize later
            // reads it back from the same offset.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] nint snapshot, [NoAlias, ReadOnly] nint baseline, [NoAlias] nint changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(baseline, 0), changeMaskData, startOffset);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot snapshot, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot baseline, [NoAlias] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Relies on CalculateChangeMask having run for this same snapshot and baseline; a
            // stale bit would either skip both fields or resend unchanged ones.
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // Both fields test the same bit, so they are written as a pair or not at all. Each
            // write is a delta against the baseline value, packed with compressionModel, with x
            // written before y.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias, ReadOnly] nint snapshot, [NoAlias, ReadOnly] nint baseline, [NoAlias, ReadOnly] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot snapshot, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot baseline, [NoAlias] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Same mask rule as CalculateChangeMaskGenerated, but done in one pass so the mask and
            // the stream come out of a single call.
            uint changeMask = 0;
            changeMask = ((snapshot.Value_x != baseline.Value_x)) ? 1u : 0;
            changeMask |= ((snapshot.Value_y != baseline.Value_y)) ? 1u : 0;
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_x, baseline.Value_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.Value_y, baseline.Value_y, compressionModel);
            // Stored after the writes; the receiver needs this bit to know whether two deltas
            // follow for this component.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias, ReadOnly] nint snapshot, [NoAlias, ReadOnly] nint baseline, [NoAlias, ReadOnly] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias, ReadOnly] nint snapshot, [NoAlias, ReadOnly] nint baseline0, [NoAlias, ReadOnly] nint baseline1, [NoAlias, ReadOnly] nint baseline2, ref GhostDeltaPredictor predictor, [NoAlias, ReadOnly] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Taken by value, unlike the other two baselines, so the prediction step works on a
            // local copy and leaves the caller's baseline0 buffer unchanged. That copy then serves
            // as the baseline for SerializeCombinedGenerated.
            var serializedBaseline0 = GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(baseline0, (0));
            ref var serializedBaseline1 = ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(baseline1, (0));
            ref var serializedBaseline2 = ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(baseline2, (0));
            // PredictDeltaGenerated has an empty body, so the local baseline stays as received and
            // the output equals SerializeCombined against baseline0.
            PredictDeltaGenerated(ref serializedBaseline0, ref serializedBaseline1, ref serializedBaseline2, ref predictor);
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(snapshot, 0), ref serializedBaseline0, changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMaskData, int startOffset, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot snapshot, ref PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot baseline)
        {
            // Must read the same bit the sender stored at the same startOffset; otherwise the
            // reader falls out of step with the stream.
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // With the bit set, both values are read as deltas against the baseline, x then y,
            // mirroring the writer. Otherwise both are copied from the baseline, so an unchanged
            // snapshot equals its baseline exactly.
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Value_x = reader.ReadPackedFloatDelta(baseline.Value_x, compressionModel);

            else
                snapshot.Value_x = baseline.Value_x;
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Value_y = reader.ReadPackedFloatDelta(baseline.Value_y, compressionModel);

            else
                snapshot.Value_y = baseline.Value_y;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMask, int startOffset, [NoAlias] nint snapshot, [NoAlias, ReadOnly] nint baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(baseline, 0));
        }
        /// <summary>
        /// Two floats, so 8 bytes per entity in the snapshot buffer.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>();
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// Called with the state of the requesting system. The first successful call fills s_State,
        /// and later calls skip the setup and return the cached value.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // Fixes the hashes, size data and routing: the component is kept on every prefab
                // type and sent to both interpolated and predicted clients, owner included.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 12191065282861156174,
                    ComponentType = ComponentType.ReadWrite<EVTATOR.ProjectileVelocity>(),
                    ComponentSize = UnsafeUtility.SizeOf<EVTATOR.ProjectileVelocity>(),
                    SnapshotSize = UnsafeUtility.SizeOf<PridaLor.PridaLor_ProjectileVelocityGhostComponentSerializer.Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.OnlyInterpolatedClients | GhostSendType.OnlyPredictedClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 225457925742665470UL,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // For a tag component with no data, UnsafeUtility.SizeOf still reports one byte,
                // so the size is forced to zero here.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // If the world is neither server, client nor thin client, setup returns false and
                // the flag stays false. The State returned then holds no function pointers, and
                // setup is retried on the next call.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }

            // Returned by value, so callers get a copy and changes they make never reach s_State.
            return s_State;
        }
        
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Any one of the three flags is enough; each test requires all bits of that flag to be
            // set in the world's flags.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) == WorldFlags.GameServer ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) == WorldFlags.GameClient ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) == WorldFlags.GameThinClient)
            {
                // Post serialize
                state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
                // Serialize
                state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
                // CopyFromSnapshot
                state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
                // CopyToSnapshot
                state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
                // RestoreFromBackup
                state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
                // PredictDelta
                state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
                // Deserialize
                state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            }
            else
            {
                // Leaves the function pointers unset and reports failure to GetState.
                return false;
            }
            return true;
        }
    }
}

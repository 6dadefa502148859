/*
 * Converts the networked CarrierFleetState component to and from a flat Snapshot struct and writes
 * and reads that snapshot as bit-packed deltas against a baseline. GetState builds one cached
 * GhostComponentSerializer.State that describes sizes, send rules and change-mask width, and holds
 * function pointers to the AOT_ entry points. The Netcode runtime calls those pointers. Each entry
 * point makes a default serializer and forwards to the public instance methods, which cast raw
 * pointers to Snapshot or the component and call the private *Generated helpers. Field order and
 * change-mask bit numbers must stay the same across every write and read path, or encoder and
 * decoder lose step.
 */
#pragma warning disable 219
using System;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Collections;
using Unity.Burst;
using System.Runtime.CompilerServices;
using Unity.Assertions;
using Unity.Entities;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Transforms;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using AOT;
using Unity.Networking.Transport;

using EVTATOR;

namespace PridaLor
{
    /// <summary>
    /// Stateless serializer: it has no instance fields, so a default instance made inside every
    /// callback behaves the same as any other, and all shared data lives in the static s_State
    /// cache.
    /// </summary>
    [global::Unity.Burst.BurstCompileAttribute]
    public unsafe struct PridaLor_CarrierFleetStateGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Entry point stored in state.PostSerialize. MonoPInvokeCallback lets it be called through
        /// a native function pointer on ahead-of-time platforms, and DisableDirectCall keeps it
        /// reachable only through that pointer.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // The struct carries no state, so a fresh default value is all the helper needs to
            // reach this type's Snapshot layout and methods.
            var serializer = default(PridaLor_CarrierFleetStateGhostComponentSerializer);
            ComponentSerializationHelper<EVTATOR.CarrierFleetState, Snapshot, PridaLor_CarrierFleetStateGhostComponentSerializer>.PostSerializeComponents(serializer, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        /// <summary>
        /// Entry point for batch serialization of count entities. The Netcode helper walks the
        /// snapshot and baselines, and calls back into this struct's Serialize or SerializeCombined
        /// for each entity.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            var serializer = default(PridaLor_CarrierFleetStateGhostComponentSerializer);
            // compressionModel is passed by value here, while the PostSerialize path passes it by
            // ref; the helper's signature decides which.
            ComponentSerializationHelper<EVTATOR.CarrierFleetState, Snapshot, PridaLor_CarrierFleetStateGhostComponentSerializer>.SerializeComponents(serializer, stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        /// <summary>
        /// Copies count live components into their snapshot slots, stepping componentStride and
        /// snapshotStride bytes per entity; each copy ends in CopyToSnapshotGenerated.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            var serializer = default(PridaLor_CarrierFleetStateGhostComponentSerializer);
            ComponentSerializationHelper<EVTATOR.CarrierFleetState, Snapshot, PridaLor_CarrierFleetStateGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
        }
        /// <summary>
        /// Reverse of AOT_CopyToSnapshot: fills count components from snapshot data, ending in
        /// CopyFromSnapshotGenerated for each.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            var serializer = default(PridaLor_CarrierFleetStateGhostComponentSerializer);
            ComponentSerializationHelper<EVTATOR.CarrierFleetState, Snapshot, PridaLor_CarrierFleetStateGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
        }
        /// <summary>
        /// Restores one component from a backup copy of the same component type; both pointers must
        /// point to CarrierFleetState values.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            var serializer = default(PridaLor_CarrierFleetStateGhostComponentSerializer);
            serializer.RestoreFromBackup(componentData, backupData);
        }
        /// <summary>
        /// Overwrites the snapshot at snapshotData in place with values predicted from two older
        /// baselines.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            var serializer = default(PridaLor_CarrierFleetStateGhostComponentSerializer);
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        /// <summary>
        /// Decodes one entity's changed fields. The change mask at changeMaskData must already hold
        /// the bits the sender wrote, starting at startOffset.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            var serializer = default(PridaLor_CarrierFleetStateGhostComponentSerializer);
            // The argument order differs from the delegate: reader and model come first, and
            // snapshot and baseline come last, matching the instance Deserialize.
            serializer.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        /// <summary>
        /// Returns the cached State. The first successful call fills it and wires the function
        /// pointers, and later calls return the same value. The two hashes are fixed values checked
        /// elsewhere and must not be edited by hand.
        /// </summary>
        internal static unsafe GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // s_StateInitialized only turns true once SetupFunctionPointers succeeds, so a call
            // from a world whose flags don't match rebuilds the descriptor on the next call.
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 2747802013352252602,
                    ComponentType = ComponentType.ReadWrite<EVTATOR.CarrierFleetState>(),
                    ComponentSize = UnsafeUtility.SizeOf<EVTATOR.CarrierFleetState>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.Server | GhostPrefabType.Client | GhostPrefabType.InterpolatedClient,
                    SendMask = GhostSendType.AllClients | GhostSendType.OnlyPredictedClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 1754949090271014932,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A component with no data reports size 0, so no bytes are reserved or copied for
                // it.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The |= keeps the flag true once set. A false result leaves the returned State
                // without function pointers.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }
        /// <summary>
        /// Fills a snapshot from the live component. Vectors are split into _x and _y floats, the
        /// bool becomes 0 or 1, and the Entity reference becomes a ghost id plus spawn tick,
        /// because raw Entity values are only meaningful inside one world.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated([NoAlias] in GhostSerializerState serializerState, [NoAlias] ref Snapshot snapshot,[NoAlias][ReadOnly] ref EVTATOR.CarrierFleetState component)
        {
            snapshot.ActiveDroneCount = component.ActiveDroneCount;
            snapshot.Center_x = component.Center.x;
            snapshot.Center_y = component.Center.y;
            // Stored as 1u or 0 so it can later go out as a single raw bit.
            snapshot.HasPriorityTarget = component.HasPriorityTarget ? 1u : 0;
            {
                // Defaults mean "no ghost": id 0 with an invalid tick. These are kept when the
                // referenced entity has no ghost data, for example Entity.Null.
                snapshot.PriorityTarget = 0;
                snapshot.PriorityTargetSpawnTick = NetworkTick.Invalid.SerializedData;
                // On success the pair (ghostId, spawnTick) identifies the target ghost across
                // server and clients; the spawn tick separates a reused ghost id from the earlier
                // ghost that held it.
                if (serializerState.GhostFromEntity.TryGetComponent(component.PriorityTarget, out var pG0))
                {
                    snapshot.PriorityTarget = pG0.ghostId;
                    snapshot.PriorityTargetSpawnTick = pG0.spawnTick.SerializedData;
                }
            }
            snapshot.PriorityTargetPosition_x = component.PriorityTargetPosition.x;
            snapshot.PriorityTargetPosition_y = component.PriorityTargetPosition.y;
            snapshot.PriorityTargetRadius = component.PriorityTargetRadius;
        }
        /// <summary>
        /// Returns false and leaves state untouched unless the world flags contain all the bits of
        /// at least one of the three masks. When it succeeds, every delegate slot in state gets an
        /// AOT_ entry point.
        /// </summary>
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each test needs every bit of its mask set. For example, flags equal to 257 pass the
            // first test, while flags holding only part of a mask pass none.
            if (((int)systemState.WorldUnmanaged.Flags & 257) != 257
                && ((int)systemState.WorldUnmanaged.Flags & 513) != 513
                && ((int)systemState.WorldUnmanaged.Flags & 1025) != 1025)
            {
                return false;
            }
            // Each slot receives a PortableFunctionPointer to one of the AOT_ methods above; the
            // delegate type must match the method signature exactly.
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
        /// Rebuilds the component from a received snapshot. Every field comes from snapshotBefore,
        /// and the ghost reference is turned back into a local Entity through the ghost map.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated([NoAlias] in GhostDeserializerState deserializerState, [NoAlias] ref EVTATOR.CarrierFleetState component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly] ref Snapshot snapshotBefore, [NoAlias][ReadOnly] ref Snapshot snapshotAfter)
        {
            // Values go back in the same units and order CopyToSnapshotGenerated used, so a round
            // trip keeps each field.
            component.ActiveDroneCount = snapshotBefore.ActiveDroneCount;
            component.Center = new Unity.Mathematics.float2(snapshotBefore.Center_x, snapshotBefore.Center_y);
            component.HasPriorityTarget = snapshotBefore.HasPriorityTarget != 0;
            // Cleared first, so the reference ends up as default both when the id is 0 and when
            // the ghost isn't in this client's map yet.
            component.PriorityTarget = default;
            // Id 0 is the "no target" value written by CopyToSnapshotGenerated, so no lookup is
            // needed for it.
            if (snapshotBefore.PriorityTarget != 0)
            {
                // The lookup key needs both id and spawn tick. A match with the same id but a
                // different tick is a different ghost and is not found.
                if (deserializerState.GhostMap.TryGetValue(new SpawnedGhost{ ghostId = snapshotBefore.PriorityTarget, spawnTick = new NetworkTick { SerializedData = snapshotBefore.PriorityTargetSpawnTick }}, out var pgPriorityTargetState))
                {
                    component.PriorityTarget = pgPriorityTargetState;
                }
            }
            component.PriorityTargetPosition = new Unity.Mathematics.float2(snapshotBefore.PriorityTargetPosition_x, snapshotBefore.PriorityTargetPosition_y);
            component.PriorityTargetRadius = snapshotBefore.PriorityTargetRadius;
        }
        /// <summary>
        /// Copies every field from backup into component, one field at a time. PriorityTarget is
        /// copied as a raw Entity, with no ghost-id conversion, because both values are local
        /// components.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated([NoAlias] ref EVTATOR.CarrierFleetState component, [NoAlias][ReadOnly] ref EVTATOR.CarrierFleetState backup)
        {
            component.ActiveDroneCount = backup.ActiveDroneCount;
            component.Center.x = backup.Center.x;
            component.Center.y = backup.Center.y;
            component.HasPriorityTarget = backup.HasPriorityTarget;
            component.PriorityTarget = backup.PriorityTarget;
            component.PriorityTargetPosition.x = backup.PriorityTargetPosition.x;
            component.PriorityTargetPosition.y = backup.PriorityTargetPosition.y;
            component.PriorityTargetRadius = backup.PriorityTargetRadius;
        }
        /// <summary>
        /// Rewrites the snapshot in place from baseline1 and baseline2 using the predictor. Only
        /// ActiveDroneCount, PriorityTarget and PriorityTargetSpawnTick change; the float fields
        /// and HasPriorityTarget keep the values already in snapshot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated([NoAlias] ref Snapshot snapshot,[NoAlias] ref Snapshot baseline1,[NoAlias] ref Snapshot baseline2, [NoAlias] ref GhostDeltaPredictor predictor)
        {
            // PredictInt takes the current value and the two older baselines and returns the value
            // the predictor expects, which becomes the new baseline value for that field.
            snapshot.ActiveDroneCount = predictor.PredictInt(snapshot.ActiveDroneCount, baseline1.ActiveDroneCount, baseline2.ActiveDroneCount);
            snapshot.PriorityTarget = predictor.PredictInt(snapshot.PriorityTarget, baseline1.PriorityTarget, baseline2.PriorityTarget);
            snapshot.PriorityTargetSpawnTick = (uint)predictor.PredictInt((int)snapshot.PriorityTargetSpawnTick, (int)baseline1.PriorityTargetSpawnTick, (int)baseline2.PriorityTarget);
        }
        /// <summary>
        /// Builds a 6-bit mask: one bit per component field, not per snapshot slot. The halves of
        /// each float2 share one bit, and the ghost id and spawn tick share one. Example: if only
        /// Center_y and PriorityTargetRadius differ from baseline, mask = (1&lt;&lt;1)|(1&lt;&lt;5)
        /// = 34.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated([NoAlias] ref Snapshot snapshot,[NoAlias] ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Bit 0: ActiveDroneCount. Starting from this value, not from 0 with |=, sets every
            // bit afresh for each entity.
            uint changeMask = (snapshot.ActiveDroneCount != baseline.ActiveDroneCount) ? 1u : 0;
            // Bit 1 is set by either Center coordinate, so a change in one sends both.
            changeMask |= (snapshot.Center_x != baseline.Center_x) ? (1u<<1) : 0;
            changeMask |= (snapshot.Center_y != baseline.Center_y) ? (1u<<1) : 0;
            changeMask |= (snapshot.HasPriorityTarget != baseline.HasPriorityTarget) ? (1u<<2) : 0;
            // Bit 3 covers the whole ghost reference. A new spawn tick with the same id still
            // counts as a change.
            changeMask |= (snapshot.PriorityTarget != baseline.PriorityTarget || snapshot.PriorityTargetSpawnTick != baseline.PriorityTargetSpawnTick) ? (1u<<3) : 0;
            changeMask |= (snapshot.PriorityTargetPosition_x != baseline.PriorityTargetPosition_x) ? (1u<<4) : 0;
            changeMask |= (snapshot.PriorityTargetPosition_y != baseline.PriorityTargetPosition_y) ? (1u<<4) : 0;
            changeMask |= (snapshot.PriorityTargetRadius != baseline.PriorityTargetRadius) ? (1u<<5) : 0;
            // Writes the 6 low bits of changeMask into the shared mask buffer at startOffset. The
            // width must equal ChangeMaskBits, or the next component's bits would overlap.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 6);
        }
        /// <summary>
        /// Writes the fields whose bits are set in a mask that CalculateChangeMask stored earlier,
        /// each as a packed delta against baseline. Write order must match DeserializeGenerated's
        /// read order exactly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated([NoAlias] ref Snapshot snapshot,[NoAlias] ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias] in StreamCompressionModel compressionModel)
        {
            // Reads back the same 6 bits at the same offset that CalculateChangeMaskGenerated
            // stored.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 6);
            if ((changeMask & (1u)) != 0)
                writer.WritePackedIntDelta(snapshot.ActiveDroneCount, baseline.ActiveDroneCount, compressionModel);
            if ((changeMask & (1u<<1)) != 0)
                writer.WritePackedFloatDelta(snapshot.Center_x, baseline.Center_x, compressionModel);
            if ((changeMask & (1u<<1)) != 0)
                writer.WritePackedFloatDelta(snapshot.Center_y, baseline.Center_y, compressionModel);
            // Exactly one raw bit, since HasPriorityTarget only ever holds 0 or 1 in the snapshot.
            if ((changeMask & (1u<<2)) != 0)
                writer.WriteRawBits(snapshot.HasPriorityTarget, 1);
            // Id and tick are written together under one bit, so the reader always gets both or
            // neither.
            if ((changeMask & (1u<<3)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.PriorityTarget, baseline.PriorityTarget, compressionModel);
                writer.WritePackedUIntDelta(snapshot.PriorityTargetSpawnTick, baseline.PriorityTargetSpawnTick, compressionModel);
            }
            if ((changeMask & (1u<<4)) != 0)
                writer.WritePackedFloatDelta(snapshot.PriorityTargetPosition_x, baseline.PriorityTargetPosition_x, compressionModel);
            if ((changeMask & (1u<<4)) != 0)
                writer.WritePackedFloatDelta(snapshot.PriorityTargetPosition_y, baseline.PriorityTargetPosition_y, compressionModel);
            if ((changeMask & (1u<<5)) != 0)
                writer.WritePackedFloatDelta(snapshot.PriorityTargetRadius, baseline.PriorityTargetRadius, compressionModel);
        }
        /// <summary>
        /// Single-pass form of CalculateChangeMask plus Serialize: each field's bit is computed and
        /// that field written straight away, and the full mask is stored only at the end. The
        /// written stream is the same as the two-step path for the same inputs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated([NoAlias] ref Snapshot snapshot,[NoAlias] ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias] in StreamCompressionModel compressionModel)
        {
            // Bit 0 is computed and written before any later bit exists, so the order of fields on
            // the wire matches DeserializeGenerated.
            var changeMask = (snapshot.ActiveDroneCount != baseline.ActiveDroneCount) ? 1u : 0;
            if ((changeMask & (1u<<0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.ActiveDroneCount, baseline.ActiveDroneCount, compressionModel);
            }
                // Both Center bits must be ORed in before either coordinate is written; otherwise
                // a change only in Center_y would skip Center_x and the reader would fall one
                // float behind.
                changeMask |= (snapshot.Center_x != baseline.Center_x) ? (1u<<1) : 0;
                changeMask |= (snapshot.Center_y != baseline.Center_y) ? (1u<<1) : 0;
            if ((changeMask & (1u<<1)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Center_x, baseline.Center_x, compressionModel);
            }
            if ((changeMask & (1u<<1)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.Center_y, baseline.Center_y, compressionModel);
            }
                changeMask |= (snapshot.HasPriorityTarget != baseline.HasPriorityTarget) ? (1u<<2) : 0;
            if ((changeMask & (1u<<2)) != 0)
            {
                writer.WriteRawBits(snapshot.HasPriorityTarget, 1);
            }
                // Same combined test as CalculateChangeMaskGenerated, so both paths set bit 3 in
                // the same cases.
                changeMask |= (snapshot.PriorityTarget != baseline.PriorityTarget || snapshot.PriorityTargetSpawnTick != baseline.PriorityTargetSpawnTick) ? (1u<<3) : 0;
            if ((changeMask & (1u<<3)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.PriorityTarget, baseline.PriorityTarget, compressionModel);
                writer.WritePackedUIntDelta(snapshot.PriorityTargetSpawnTick, baseline.PriorityTargetSpawnTick, compressionModel);
            }
                changeMask |= (snapshot.PriorityTargetPosition_x != baseline.PriorityTargetPosition_x) ? (1u<<4) : 0;
                changeMask |= (snapshot.PriorityTargetPosition_y != baseline.PriorityTargetPosition_y) ? (1u<<4) : 0;
            if ((changeMask & (1u<<4)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.PriorityTargetPosition_x, baseline.PriorityTargetPosition_x, compressionModel);
            }
            if ((changeMask & (1u<<4)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.PriorityTargetPosition_y, baseline.PriorityTargetPosition_y, compressionModel);
            }
                changeMask |= (snapshot.PriorityTargetRadius != baseline.PriorityTargetRadius) ? (1u<<5) : 0;
            if ((changeMask & (1u<<5)) != 0)
            {
                writer.WritePackedFloatDelta(snapshot.PriorityTargetRadius, baseline.PriorityTargetRadius, compressionModel);
            }
            // The mask is stored after writing, so callers that read the mask buffer see the bits
            // this pass used.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 6);
        }
        /// <summary>
        /// Decodes one snapshot. A field with its mask bit set is read as a delta against baseline,
        /// and a field with a clear bit is copied from baseline, so every field of snapshot is
        /// filled. baseline must be the same one the sender used, or decoded values drift.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated([NoAlias] ref DataStreamReader reader, [NoAlias] in StreamCompressionModel compressionModel, [NoAlias] IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, [NoAlias][ReadOnly] ref Snapshot baseline)
        {
            // The mask bits must be in changeMaskData before this runs; this method only reads
            // them.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 6);
            if ((changeMask & (1u<<0)) != 0)
                snapshot.ActiveDroneCount = reader.ReadPackedIntDelta(baseline.ActiveDroneCount, compressionModel);
            else
                snapshot.ActiveDroneCount = baseline.ActiveDroneCount;
            if ((changeMask & (1u<<1)) != 0)
                snapshot.Center_x = reader.ReadPackedFloatDelta(baseline.Center_x, compressionModel);
            else
                snapshot.Center_x = baseline.Center_x;
            if ((changeMask & (1u<<1)) != 0)
                snapshot.Center_y = reader.ReadPackedFloatDelta(baseline.Center_y, compressionModel);
            else
                snapshot.Center_y = baseline.Center_y;
            // ReadRawBits(1) yields 0 or 1, which CopyFromSnapshotGenerated then turns back into a
            // bool.
            if ((changeMask & (1u<<2)) != 0)
                snapshot.HasPriorityTarget = reader.ReadRawBits(1);
            else
                snapshot.HasPriorityTarget = baseline.HasPriorityTarget;
            // Id and tick are read together, in the order SerializeGenerated wrote them.
            if ((changeMask & (1u<<3)) != 0)
            {
                snapshot.PriorityTarget = reader.ReadPackedIntDelta(baseline.PriorityTarget, compressionModel);
                snapshot.PriorityTargetSpawnTick = reader.ReadPackedUIntDelta(baseline.PriorityTargetSpawnTick, compressionModel);
            }
            else
            {
                snapshot.PriorityTarget = baseline.PriorityTarget;
                snapshot.PriorityTargetSpawnTick = baseline.PriorityTargetSpawnTick;
            }
            if ((changeMask & (1u<<4)) != 0)
                snapshot.PriorityTargetPosition_x = reader.ReadPackedFloatDelta(baseline.PriorityTargetPosition_x, compressionModel);
            else
                snapshot.PriorityTargetPosition_x = baseline.PriorityTargetPosition_x;
            if ((changeMask & (1u<<4)) != 0)
                snapshot.PriorityTargetPosition_y = reader.ReadPackedFloatDelta(baseline.PriorityTargetPosition_y, compressionModel);
            else
                snapshot.PriorityTargetPosition_y = baseline.PriorityTargetPosition_y;
            if ((changeMask & (1u<<5)) != 0)
                snapshot.PriorityTargetRadius = reader.ReadPackedFloatDelta(baseline.PriorityTargetRadius, compressionModel);
            else
                snapshot.PriorityTargetRadius = baseline.PriorityTargetRadius;
        }

        /// <summary>
        /// Number of change-mask bits this component takes in the shared mask buffer, used to place
        /// the next component's startOffset.
        /// </summary>
        public int ChangeMaskSizeInBits
        {
            get
            {
                return ChangeMaskBits;
            }
        }
        /// <summary>
        /// The pointers are cast in place with TypeCast, so snapshot must point to a Snapshot and
        /// component to a CarrierFleetState.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot([NoAlias]in GhostSerializerState serializerState, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr component)
        {
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<EVTATOR.CarrierFleetState>(component));
        }

        /// <summary>
        /// snapshotAfter and both interpolation factors are passed through, and the values are set
        /// by CopyFromSnapshotGenerated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot([NoAlias]in GhostDeserializerState serializerState, [NoAlias]IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly]IntPtr snapshotBefore, [NoAlias][ReadOnly]IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<EVTATOR.CarrierFleetState>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore),ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        /// <summary>
        /// Always true: the snapshot has fields to send, so the runtime can't treat this component
        /// as data-free.
        /// </summary>
        public bool HasGhostFields
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Bytes reserved for each entity's copy of this component in a snapshot buffer; it matches
        /// the SnapshotSize stored in State.
        /// </summary>
        public int SizeInSnapshot
        {
            get
            {
                return UnsafeUtility.SizeOf<Snapshot>();
            }
        }

        /// <summary>
        /// Computes and stores the mask only. No bits are written to the stream, so Serialize must
        /// follow with the same changeMaskData and startOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly]IntPtr snapshot,[NoAlias][ReadOnly]IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        /// <summary>
        /// Casts all three pointers to Snapshot and predicts in place into snapshotData.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]IntPtr snapshotData,[NoAlias]IntPtr baseline1Data,[NoAlias]IntPtr baseline2Data, [NoAlias] ref GhostDeltaPredictor predictor)
        {
            PredictDeltaGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData),ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data),ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data), ref predictor);
        }

        /// <summary>
        /// Serializes against a predicted baseline instead of baseline0. Decoding gives the right
        /// values only against that same predicted baseline, built from the same baseline0,
        /// baseline1 and baseline2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline0, [NoAlias][ReadOnly]IntPtr baseline1, [NoAlias][ReadOnly]IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias] in StreamCompressionModel compressionModel)
        {
            // The assignment copies the struct into a local, so the prediction below changes this
            // copy and baseline0's memory is left as it was.
            var deltaPredictedBaseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            PredictDeltaGenerated(ref deltaPredictedBaseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // The combined path computes the change mask against the predicted values, so a field
            // that moved exactly as predicted costs only its clear mask bit.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref deltaPredictedBaseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Forwards to the single-pass serializer. changeMaskData receives the mask even though the
        /// parameter is marked read-only.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias] in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Two-step write path: CalculateChangeMask must already have run for this snapshot and
        /// baseline at this startOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias][ReadOnly]IntPtr snapshot,[NoAlias][ReadOnly]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, [NoAlias] in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// The snapshot pointer receives the decoded values; baseline is only read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize([NoAlias] ref DataStreamReader reader, [NoAlias] in StreamCompressionModel compressionModel, [NoAlias]IntPtr changeMask, int startOffset, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        /// <summary>
        /// Both pointers are cast to the component type, so backup must hold a full
        /// CarrierFleetState.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias]IntPtr component, [NoAlias][ReadOnly]IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<EVTATOR.CarrierFleetState>(component), ref GhostComponentSerializer.TypeCast<EVTATOR.CarrierFleetState>(backup));
        }

        /// <summary>
        /// The interface members below each forward to the matching public method with the same
        /// arguments.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }

        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline)
        {
            Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
        }
        /// <summary>
        /// Wire-side layout of CarrierFleetState: vectors split into _x and _y floats, the bool
        /// widened to a uint, and the Entity replaced by a ghost id plus spawn tick. Its size sets
        /// SnapshotSize and SizeInSnapshot.
        /// </summary>
        internal struct Snapshot
        {
            public int ActiveDroneCount;
            public float Center_x;
            public float Center_y;
            /// <summary>
            /// Holds 0 or 1 only, as CopyToSnapshotGenerated and the 1-bit reader produce.
            /// </summary>
            public uint HasPriorityTarget;
            /// <summary>
            /// Ghost id of the referenced entity; 0 means none.
            /// </summary>
            public int PriorityTarget;
            /// <summary>
            /// Serialized NetworkTick of that ghost's spawn, or NetworkTick.Invalid's serialized
            /// data when there is no target.
            /// </summary>
            public uint PriorityTargetSpawnTick;
            public float PriorityTargetPosition_x;
            public float PriorityTargetPosition_y;
            public float PriorityTargetRadius;
        }
        /// <summary>
        /// Must equal the number of distinct bit positions used (0 to 5) and the width passed to
        /// CopyToChangeMask and CopyFromChangeMask.
        /// </summary>
        private const int ChangeMaskBits = 6;
        /// <summary>
        /// Static and shared by all instances; set once the function pointers are wired.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// The cached descriptor that GetState returns; it is rebuilt until s_StateInitialized
        /// becomes true.
        /// </summary>
        private static GhostComponentSerializer.State s_State;
    }
}

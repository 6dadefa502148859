/*
 * Converts a networked ghost component, whose four fields are copied into a four-float snapshot
 * record, to and from a bit stream, and back into the component on the receiving side. Sending
 * works in two steps: a change mask holds one bit per field that differs from a baseline snapshot,
 * and then only the flagged fields are written as packed deltas against that baseline. Receiving
 * reads the same mask bits and rebuilds every field, either from the stream or from the baseline.
 * GetState builds one static registration record the first time a server, client or thin-client
 * world asks for it. It fills that record with function pointers to Burst-compiled static entry
 * points, and each of those calls the per-entity instance methods through the shared helper.
 */
namespace PridaLor {
    /// <summary>
    /// Burst compiles the static entry points marked with BurstCompile below; the struct has no
    /// instance fields, so any default instance behaves the same as any other.
    /// </summary>
    [global::Unity.Burst.BurstCompile]
    public struct
        PridaLor_CarrierConfigGhostComponentSerializer : global::Unity.NetCode.IGhostSerializer {
        /// <summary>
        /// One bit per field: bit 0 is CommandRadius, bit 1 SensorRadius, bit 2 FormationSpacing
        /// and bit 3 AvoidanceRadius. If a field is added, this count, ChangeMaskSizeInBits and
        /// every mask routine must all grow together.
        /// </summary>
        private const int ChangeMaskBits = 4;
        /// <summary>
        /// Becomes true only after SetupFunctionPointers succeeds. Because it is static, one
        /// registration is shared by every world in the process.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// Registration record cached by GetState and returned by value on each call.
        /// </summary>
        private static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;
        /// <summary>
        /// Per-entity wire record. The order of its fields fixes the bit indices and the order of
        /// writes and reads in the stream.
        /// </summary>
        internal struct Snapshot
        {
            public float CommandRadius;
            public float SensorRadius;
            public float FormationSpacing;
            public float AvoidanceRadius;
        }

        /// <summary>
        /// Returns the literal 4, which must match the ChangeMaskBits constant.
        /// </summary>
        public int ChangeMaskSizeInBits
        {
            get => 4;
        }
        public bool HasGhostFields {get{return true;}}

        /// <summary>
        /// Four floats with no padding, so this is 16 bytes per entity in the snapshot buffer.
        /// </summary>
        public int SizeInSnapshot
        {
            get => global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>();
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in global::Unity.NetCode.GhostSerializerState serializerState, ref Snapshot snapshot, ref global::EVTATOR.CarrierConfig component)
        {
            snapshot.CommandRadius = (float)(component.CommandRadius);
            snapshot.SensorRadius = (float)(component.SensorRadius);
            snapshot.FormationSpacing = (float)(component.FormationSpacing);
            snapshot.AvoidanceRadius = (float)(component.AvoidanceRadius);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in global::Unity.NetCode.GhostDeserializerState deserializerState, ref global::EVTATOR.CarrierConfig component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            component.CommandRadius = (float)(snapshotBefore.CommandRadius);
            component.SensorRadius = (float)(snapshotBefore.SensorRadius);
            component.FormationSpacing = (float)(snapshotBefore.FormationSpacing);
            component.AvoidanceRadius = (float)(snapshotBefore.AvoidanceRadius);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref global::EVTATOR.CarrierConfig component, ref global::EVTATOR.CarrierConfig backup)
        {
            component.CommandRadius = backup.CommandRadius;
            component.SensorRadius = backup.SensorRadius;
            component.FormationSpacing = backup.FormationSpacing;
            component.AvoidanceRadius = backup.AvoidanceRadius;
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, [global::Unity.Burst.NoAlias] ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset)
        {
            uint changeMask = (0
                    | (snapshot.CommandRadius != baseline.CommandRadius ? (1u << 0) : 0)
                    | (snapshot.SensorRadius != baseline.SensorRadius ? (1u << 1) : 0)
                    | (snapshot.FormationSpacing != baseline.FormationSpacing ? (1u << 2) : 0)
                    | (snapshot.AvoidanceRadius != baseline.AvoidanceRadius ? (1u << 3) : 0)
            );
            // Stores the four bits at bit offset startOffset in a buffer shared with other
            // components' bits, so the offset must point to this component's slot.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(
                changeMaskData,
                changeMask,
                startOffset,
                ChangeMaskBits);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, [global::Unity.Collections.ReadOnly] in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Reads back the bits that CalculateChangeMask stored for this same snapshot and
            // baseline; that call must come first, or the flags will not match the data being
            // written.
            uint changeMask = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // A clear bit writes nothing. The reader then copies the baseline value, so both sides
            // must use the same baseline snapshot.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.CommandRadius, baseline.CommandRadius, compressionModel);

            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFloatDelta(snapshot.SensorRadius, baseline.SensorRadius, compressionModel);

            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedFloatDelta(snapshot.FormationSpacing, baseline.FormationSpacing, compressionModel);

            // The fields are written in the order of bits 0 to 3, and DeserializeGenerated reads
            // them in the same order. Changing one order without the other desynchronizes every
            // following value in the stream.
            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedFloatDelta(snapshot.AvoidanceRadius, baseline.AvoidanceRadius, compressionModel);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, [global::Unity.Collections.ReadOnly] in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            uint changeMask = (0
                    | (snapshot.CommandRadius != baseline.CommandRadius ? (1u << 0) : 0));
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.CommandRadius, baseline.CommandRadius, compressionModel);
            changeMask |= (snapshot.SensorRadius != baseline.SensorRadius ? (1u << 1) : 0);
            if ((changeMask & (1 << 1)) != 0)
                writer.WritePackedFloatDelta(snapshot.SensorRadius, baseline.SensorRadius, compressionModel);
            changeMask |= (snapshot.FormationSpacing != baseline.FormationSpacing ? (1u << 2) : 0);
            if ((changeMask & (1 << 2)) != 0)
                writer.WritePackedFloatDelta(snapshot.FormationSpacing, baseline.FormationSpacing, compressionModel);
            changeMask |= (snapshot.AvoidanceRadius != baseline.AvoidanceRadius ? (1u << 3) : 0);
            if ((changeMask & (1 << 3)) != 0)
                writer.WritePackedFloatDelta(snapshot.AvoidanceRadius, baseline.AvoidanceRadius, compressionModel);
            // The finished mask is stored only after all payload writes, so the bit buffer ends
            // with exactly the bits whose fields went into the stream.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(
                changeMaskData,
                changeMask,
                startOffset,
                ChangeMaskBits);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref global::Unity.Collections.DataStreamReader reader, [global::Unity.Collections.ReadOnly] in global::Unity.Collections.StreamCompressionModel compressionModel, nint changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            uint changeMask = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
            {
                // The delta is decoded against the same baseline value the writer used, so a wrong
                // baseline gives a wrong value without any error.
                snapshot.CommandRadius = (float)reader.ReadPackedFloatDelta(baseline.CommandRadius, compressionModel);
            }
            else
            {
                // An unchanged field is copied from the baseline, so all four snapshot fields are
                // set whatever the mask holds, including a mask of 0.
                snapshot.CommandRadius = baseline.CommandRadius;
            }
            if ((changeMask & (1 << 1)) != 0)
            {
                snapshot.SensorRadius = (float)reader.ReadPackedFloatDelta(baseline.SensorRadius, compressionModel);
            }
            else
            {
                snapshot.SensorRadius = baseline.SensorRadius;
            }
            if ((changeMask & (1 << 2)) != 0)
            {
                snapshot.FormationSpacing = (float)reader.ReadPackedFloatDelta(baseline.FormationSpacing, compressionModel);
            }
            else
            {
                snapshot.FormationSpacing = baseline.FormationSpacing;
            }
            if ((changeMask & (1 << 3)) != 0)
            {
                snapshot.AvoidanceRadius = (float)reader.ReadPackedFloatDelta(baseline.AvoidanceRadius, compressionModel);
            }
            else
            {
                snapshot.AvoidanceRadius = baseline.AvoidanceRadius;
            }
        }


        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState, [global::Unity.Burst.NoAlias] nint snapshot, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] nint component)
        {
            CopyToSnapshotGenerated(in serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.CarrierConfig>(component, 0));
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState, [global::Unity.Burst.NoAlias] nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] nint snapshotBefore, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] nint snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.CarrierConfig>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0));
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] nint snapshot, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] nint baseline, [global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([global::Unity.Burst.NoAlias] nint snapshotData, [global::Unity.Burst.NoAlias] nint baseline1Data, [global::Unity.Burst.NoAlias] nint baseline2Data, [global::Unity.Burst.NoAlias] ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref var baseline1 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint snapshot, [global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint baseline0, [global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint baseline1, [global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint baseline2, [global::Unity.Burst.NoAlias] ref global::Unity.NetCode.GhostDeltaPredictor predictor, [global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, [global::Unity.Collections.ReadOnly] in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // The var assignment copies the Snapshot out of the referenced memory, so prediction
            // works on a local copy and leaves baseline0 as it was.
            var baseline = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            PredictDeltaGenerated(ref baseline, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
            // Encodes against the local copy, which, with the empty prediction step, holds exactly
            // the values at baseline0.
            SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint snapshot, [global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint baseline, [global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, [global::Unity.Collections.ReadOnly] in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize([global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint snapshot, [global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint baseline, [global::Unity.Burst.NoAlias] [global::Unity.Collections.ReadOnly] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, [global::Unity.Collections.ReadOnly] in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, [global::Unity.Collections.ReadOnly] in global::Unity.Collections.StreamCompressionModel compressionModel, nint changeMask, int startOffset, [global::Unity.Burst.NoAlias]nint snapshot, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] nint baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
        }

        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([global::Unity.Burst.NoAlias] nint component, [global::Unity.Burst.NoAlias][global::Unity.Collections.ReadOnly] nint backup)
        {
            RestoreFromBackupGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.CarrierConfig>(component, 0), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.CarrierConfig>(backup, 0));
        }

        internal static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref global::Unity.Entities.SystemState state)
        {
            if (!s_StateInitialized)
            {
                s_State = new global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State {
                     // The sizes come from SizeOf for the component and for Snapshot, and the mask
                     // width comes from the constant above. The component is registered for every
                     // prefab type, is sent to predicted and to interpolated clients, and also to
                     // its owner.
                     GhostFieldsHash = 8719635084513021407,
                     ComponentType = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.CarrierConfig>(),
                     ComponentSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<global::EVTATOR.CarrierConfig>(),
                     SnapshotSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>(),
                     ChangeMaskBits = ChangeMaskBits,
                     PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                     SendMask = global::Unity.NetCode.GhostSendType.OnlyPredictedClients|global::Unity.NetCode.GhostSendType.OnlyInterpolatedClients,
                     SendToOwner = global::Unity.NetCode.SendToOwnerType.All,
                     VariantHash = 12196410391311559710,
                     SerializationStrategyIndex = -1,
                     SerializesEnabledBit = 0,
                 };
                 // A component type with no data gets a size of 0, whatever SizeOf reported, so no
                 // bytes are copied for it.
                 if (s_State.ComponentType.IsZeroSized) s_State.ComponentSize = 0;

                // The flag can only go from false to true. If setup fails, for example in a world
                // with none of the network flags, the record is returned without function pointers
                // and is rebuilt on the next call.
                s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        private static bool SetupFunctionPointers(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref global::Unity.Entities.SystemState systemState)
        {
            // Each test compares the masked flags with the whole flag value, so a flag only counts
            // when all of its bits are set. The world needs to pass only one of the three tests.
            if ((systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameServer) != global::Unity.Entities.WorldFlags.GameServer
                && (systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameClient) != global::Unity.Entities.WorldFlags.GameClient
                && (systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameThinClient) != global::Unity.Entities.WorldFlags.GameThinClient)
                return false;

            // PortableFunctionPointer wraps the static methods below so they can be called through
            // pointers. Each slot must pair with the delegate type named in that method's
            // MonoPInvokeCallback attribute.
            state.PostSerialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);

            // Reaching this line means all seven pointers are set, which lets GetState mark the
            // state as initialized.
            return true;
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, nint baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, nint entityStartBit)
        {
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.CarrierConfig,
                Snapshot, PridaLor_CarrierConfigGhostComponentSerializer>.PostSerializeComponents(new PridaLor_CarrierConfigGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([global::Unity.Burst.NoAlias] nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, nint componentData, int count, nint baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, nint entityStartBit)
        {
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.CarrierConfig,
                Snapshot, PridaLor_CarrierConfigGhostComponentSerializer>.SerializeComponents(new PridaLor_CarrierConfigGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.CarrierConfig,
                Snapshot, PridaLor_CarrierConfigGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_CarrierConfigGhostComponentSerializer());
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.CarrierConfig,
                Snapshot, PridaLor_CarrierConfigGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new PridaLor_CarrierConfigGhostComponentSerializer());
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(nint componentData, nint backupData)
        {
            PridaLor_CarrierConfigGhostComponentSerializer serializer = default;
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(nint snapshotData, nint baseline1Data, nint baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            PridaLor_CarrierConfigGhostComponentSerializer serializer = default;
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(nint snapshotData, nint baselineData, ref global::Unity.Collections.DataStreamReader reader, ref global::Unity.Collections.StreamCompressionModel compressionModel, nint changeMaskData, int startOffset)
        {
            PridaLor_CarrierConfigGhostComponentSerializer serializer = default;
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        void global::Unity.NetCode.IGhostSerializer.CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState, nint snapshot, nint component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }

        void global::Unity.NetCode.IGhostSerializer.CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState, nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, nint snapshotBefore, nint snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        void global::Unity.NetCode.IGhostSerializer.SerializeCombined(nint snapshot, nint baseline, nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void global::Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(nint snapshot, nint baseline0, nint baseline1, nint baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void global::Unity.NetCode.IGhostSerializer.Serialize(nint snapshot, nint baseline, nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void global::Unity.NetCode.IGhostSerializer.Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, nint changeMask, int startOffset, nint snapshot, nint baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}

/*
 * Replicates the single Ready field of the WeaponLoadedProjectileState component through the
 * NetCode ghost snapshot pipeline. Ready is copied into a one-field Snapshot struct and compared
 * with a baseline to set one change-mask bit. It is written as a packed delta only when that bit
 * is set, and on receipt it is read back or falls back to the baseline before being copied into
 * the component. Public instance methods reinterpret raw pointers as typed refs and forward to
 * private static helpers. GetState builds a shared static State once and registers Burst-compiled
 * entry points that the runtime calls through function pointers; registration only happens in
 * server, client or thin-client worlds.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Entities.Serialization;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Networking.Transport;
using Unity.Transforms;
using UnityEngine.Scripting;

namespace PridaLor
{
	/// <summary>
	/// The struct has no instance fields, so every entry point below works on a default instance.
	/// All shared data lives in the two static fields.
	/// </summary>
	[BurstCompile]
	public struct PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer : IGhostSerializer
	{
		/// <summary>
		/// Wire-side copy of the component, holding Ready as a uint so the packed uint delta
		/// routines can write and read it. Its size is what SizeInSnapshot and the State's
		/// SnapshotSize report.
		/// </summary>
		internal struct Snapshot
		{
			public uint Ready;
		}
		/// <summary>
		/// One bit because there is one replicated field, and bit 0 belongs to Ready. This value is
		/// also stored in the State, so adding a field means changing both the mask logic and this
		/// count.
		/// </summary>
		private const int ChangeMaskBits = 1;
		/// <summary>
		/// Set only after SetupFunctionPointers succeeds, so calls made from a world without server
		/// or client flags rebuild s_State on every call.
		/// </summary>
		static bool s_StateInitialized = false;
		/// <summary>
		/// Cached State returned by value from GetState, so callers get a copy and cannot change
		/// the cached one.
		/// </summary>
		static GhostComponentSerializer.State s_State;

		public int ChangeMaskSizeInBits
		{
			get { return ChangeMaskBits;}
		}
		public int SizeInSnapshot
		{
			get { return UnsafeUtility.SizeOf<Snapshot>();}
		}
		public bool HasGhostFields => true;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref global::EVTATOR.WeaponLoadedProjectileState component)
		{
			// Ready is widened from the component's field into the snapshot's uint; no conversion
			// is lost in this direction.
			snapshot.Ready = component.Ready;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref global::EVTATOR.WeaponLoadedProjectileState component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
		{
			// Only snapshotBefore is read, and both interpolation factors and snapshotAfter are
			// ignored, so the value switches at snapshot boundaries instead of blending. The byte
			// cast keeps the low 8 bits, which hold the whole value when it came from
			// CopyToSnapshot.
			component.Ready = (byte)snapshotBefore.Ready;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void RestoreFromBackupGenerated(ref global::EVTATOR.WeaponLoadedProjectileState component, ref global::EVTATOR.WeaponLoadedProjectileState backup)
		{
			// Overwrites the live component with the saved copy field by field; with one field
			// this is a plain assignment.
			component.Ready = backup.Ready;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
		{
			// The uint to int to uint round trip keeps the bit pattern, so values above
			// int.MaxValue survive the predictor unchanged. The prediction replaces snapshot.Ready
			// in place.
			snapshot.Ready = (uint)predictor.PredictInt((int)snapshot.Ready, (int)baseline1.Ready, (int)baseline2.Ready);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
		{
			// Example: snapshot 1 against baseline 0 gives mask 1, while two equal values give 0
			// and nothing will be sent.
			uint changeMask = (snapshot.Ready != baseline.Ready)? 1u : 0;
			// Stores one bit at startOffset, which is where this component's bits begin inside the
			// entity's shared mask buffer.
			GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset + 0, 1);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// Reads back the bit that CalculateChangeMask stored, so that call must run first with
			// the same startOffset. When the bit is clear nothing is written, and the reader
			// substitutes the baseline.
			if ((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset + 0, 1) & 0x01) != 0)
			{
				// Encodes the difference from baseline.Ready with the compression model; the
				// reader must use the same baseline and model to decode it.
				writer.WritePackedUIntDelta(snapshot.Ready, baseline.Ready, compressionModel);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// Recomputes the mask here instead of reading it, so this path needs no earlier
			// CalculateChangeMask call.
			uint changeMask = (snapshot.Ready != baseline.Ready)? 1u : 0;
			if ((changeMask & (1 << 0)) != 0)
			{
				writer.WritePackedUIntDelta(snapshot.Ready, baseline.Ready, compressionModel);
			}

			// The bit is stored after the payload is written, so the mask buffer still ends up
			// describing what was sent for this component.
			GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset + 0, 1);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
		{
			// Must read the bit at the same offset the writer used. If the mask and the stream
			// disagree, every later field in the stream is read from the wrong position.
			if ((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset + 0, 1) & 0x01) != 0)
			{
				snapshot.Ready = reader.ReadPackedUIntDelta(baseline.Ready, compressionModel);
			}
			else
			{
				// An unchanged field still has to be filled, so the baseline value is copied in to
				// leave a complete snapshot.
				snapshot.Ready = baseline.Ready;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly]IntPtr component)
		{
			// TypeCast at offset 0 reinterprets the pointers, so the caller must pass memory that
			// really holds a Snapshot and a component of this type.
			CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponLoadedProjectileState>(component, 0));
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly]IntPtr snapshotBefore, [NoAlias, ReadOnly]IntPtr snapshotAfter)
		{
			CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponLoadedProjectileState>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
		{
			CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
		{
			// The snapshot ref aliases snapshotData, so the predicted value is written straight
			// into the caller's buffer.
			ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
			ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
			ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
			PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SerializeWithPredictedBaseline([NoAlias, ReadOnly]IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline0, [NoAlias, ReadOnly] IntPtr baseline1, [NoAlias, ReadOnly] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// The prediction runs on a local copy, which leaves the memory behind baseline0
			// unchanged.
			Snapshot predictedSnapshot = GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
			PredictDeltaGenerated(ref predictedSnapshot, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
			// The predicted snapshot serves as the delta baseline. A receiver must rebuild the
			// same prediction from its own baselines to decode the result.
			SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref predictedSnapshot, changeMaskData, startOffset, ref writer, compressionModel);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SerializeCombined([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Serialize([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline)
		{
			DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias, ReadOnly] IntPtr backup)
		{
			RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponLoadedProjectileState>(component, 0), ref GhostComponentSerializer.TypeCast<global::EVTATOR.WeaponLoadedProjectileState>(backup, 0));
		}
		/// <summary>
		/// Builds the State on the first call and returns the cached copy afterwards. SystemState
		/// supplies the world flags that decide whether function pointers can be registered.
		/// </summary>
		internal static GhostComponentSerializer.State GetState(ref SystemState state)
		{
			if (!s_StateInitialized)
			{
				s_State = new GhostComponentSerializer.State
				{
					GhostFieldsHash = 7789725109004530314,
					ComponentType = ComponentType.ReadWrite<global::EVTATOR.WeaponLoadedProjectileState>(),
					ComponentSize = UnsafeUtility.SizeOf<global::EVTATOR.WeaponLoadedProjectileState>(),
					SnapshotSize = UnsafeUtility.SizeOf<PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer.Snapshot>(),
					ChangeMaskBits = ChangeMaskBits,
					PrefabType = GhostPrefabType.All,
					SendMask = GhostSendType.AllClients,
					SendToOwner = SendToOwnerType.All,
					VariantHash = 6735379441969776412,
					SerializationStrategyIndex = -1,
					SerializesEnabledBit = 0,
				};
				// For a component type with no data, SizeOf still reports a nonzero size for an
				// empty C# struct, so the size is forced to 0 here.
				if (s_State.ComponentType.IsZeroSized)
					s_State.ComponentSize = 0;
				// The compound OR keeps the flag true once it has been set. When setup fails, the
				// returned State lacks function pointers, and the next call retries.
				s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
			}
			return s_State;
		}

		private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
		{
			var flags = systemState.WorldUnmanaged.Flags;
			// A world with none of the three flags returns false before any pointer is assigned,
			// and the State stays without them.
			if ((flags & WorldFlags.GameServer) != WorldFlags.GameServer &&
			    (flags & WorldFlags.GameClient) != WorldFlags.GameClient &&
			    (flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
			{
				return false;
			}
			// Wrapping the static AOT_ methods in PortableFunctionPointer lets Burst jobs call
			// them without managed delegates.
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
		/// DisableDirectCall means these methods are reached only through the function pointers
		/// registered above. The MonoPInvokeCallback attribute keeps them callable as native
		/// callbacks on ahead-of-time platforms.
		/// </summary>
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
		private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
		{
			var serializer = default(PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer);
			// The helper walks count entities, stepping snapshotStride bytes per snapshot from
			// snapshotOffset, and calls back into this serializer for each one.
			ComponentSerializationHelper<global::EVTATOR.WeaponLoadedProjectileState, Snapshot, PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer>.PostSerializeComponents(serializer, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
		private static void AOT_Serialize([NoAlias]IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
		{
			var serializer = default(PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer);
			// Serializes count entities' snapshots against the baselines array, using
			// maskOffsetInBits to place this component's bits in each entity's change mask.
			ComponentSerializationHelper<global::EVTATOR.WeaponLoadedProjectileState, Snapshot, PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer>.SerializeComponents(serializer, stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
		}

		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
		private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
		{
			var serializer = default(PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer);
			// Copies count components, stepping componentStride bytes per component, into
			// snapshots spaced snapshotStride apart. The default serializer instance needs no
			// setup because the struct has no fields.
			ComponentSerializationHelper<global::EVTATOR.WeaponLoadedProjectileState, Snapshot, PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
		private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
		{
			var serializer = default(PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer);
			// The reverse batch copy, which fills components from snapshot data through
			// CopyFromSnapshot.
			ComponentSerializationHelper<global::EVTATOR.WeaponLoadedProjectileState, Snapshot, PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
		private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
		{
			var serializer = default(PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer);
			// Handles one entity per call, unlike the batch helpers above.
			serializer.RestoreFromBackup(componentData, backupData);
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
		private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
		{
			var serializer = default(PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer);
			serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
		private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
		{
			var serializer = default(PridaLor_WeaponLoadedProjectileStateGhostComponentSerializer);
			// Argument order differs from the delegate: snapshotData and baselineData are passed
			// last to match Deserialize's signature.
			serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
		}
		/// <summary>
		/// The explicit interface members forward to the public methods, which carry the NoAlias
		/// and ReadOnly annotations and the inlining hint.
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
			Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
		}
	}
}

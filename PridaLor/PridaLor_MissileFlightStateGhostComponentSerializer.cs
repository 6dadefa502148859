/*
 * Replicates the three fields of a missile flight state component between networked worlds by
 * packing them into a 16-byte Snapshot and delta-encoding that snapshot against a baseline. On the
 * sending side, CopyToSnapshot turns the Target entity into a ghost id plus spawn tick.
 * CalculateChangeMask and Serialize, or SerializeCombined in one pass, then write only the fields
 * whose bits are set in a 3-bit change mask. On the receiving side, Deserialize rebuilds a
 * Snapshot from the stream, the mask and a baseline, and CopyFromSnapshot maps the ghost id back
 * to a local entity. GetState builds one static State holding sizes, mask width and function
 * pointers to the static AOT_ entry points. Field order and bit assignment must be identical in
 * every read and write path, because the reader relies on position alone.
 */
namespace PridaLor
{
[global::Unity.Burst.BurstCompile]
public struct PridaLor_MissileFlightStateGhostComponentSerializer : global::Unity.NetCode.IGhostSerializer
{
	private const int ChangeMaskBits = 3;
	/// <summary>
	/// Converts the live component into its Snapshot form. An entity cannot be sent as it is, so
	/// Target is replaced by the ghost id and spawn tick from the target's GhostInstance. Both are
	/// first reset to 0 and NetworkTick.Invalid, so a target with no GhostInstance is encoded as
	/// "no target". The two floats are copied unchanged.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static void CopyToSnapshotGenerated(in global::Unity.NetCode.GhostSerializerState serializerState, ref Snapshot snapshot, ref global::EVTATOR.MissileFlightState component)
	{
		snapshot.Target = 0;
		snapshot.TargetSpawnTick = global::Unity.NetCode.NetworkTick.Invalid.SerializedData;
		global::Unity.NetCode.GhostInstance componentData;
		{
			global::Unity.Entities.ComponentLookup<global::Unity.NetCode.GhostInstance> ghostFromEntity = serializerState.GhostFromEntity;
			// When the lookup finds no GhostInstance, the reset values above stay in place, and
			// the reader turns them into a default Entity.
			if (ghostFromEntity.TryGetComponent(component.Target, out componentData))
			{
				snapshot.Target = componentData.ghostId;
				snapshot.TargetSpawnTick = componentData.spawnTick.SerializedData;
			}
			snapshot.SpeedMultiplier = component.SpeedMultiplier;
			snapshot.AngularVelocityRadians = component.AngularVelocityRadians;
		}
	}

	/// <summary>
	/// Rebuilds the component on the receiving side. Every field is taken from snapshotBefore, and
	/// the stored ghost id is turned back into an entity that exists in this world.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static void CopyFromSnapshotGenerated(in global::Unity.NetCode.GhostDeserializerState deserializerState, ref global::EVTATOR.MissileFlightState component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
	{
		// Target is cleared first so that a zero ghost id, or a pair GhostMap does not contain,
		// leaves a default Entity rather than whatever the component held before.
		component.Target = default(global::Unity.Entities.Entity);
		if (snapshotBefore.Target != 0)
		{
			global::Unity.Entities.Entity value = default(global::Unity.Entities.Entity);
			// GhostMap is keyed on the ghost id together with its spawn tick. An id that matches
			// but carries a different spawn tick therefore finds no entry and does not resolve.
			if (deserializerState.GhostMap.TryGetValue(new global::Unity.NetCode.SpawnedGhost
			{
				ghostId = snapshotBefore.Target,
				spawnTick = 
					new global::Unity.NetCode.NetworkTick
					{
						SerializedData = snapshotBefore.TargetSpawnTick
					}
			}, out value))
			{
				component.Target = value;
			}
		}
		component.SpeedMultiplier = snapshotBefore.SpeedMultiplier;
		component.AngularVelocityRadians = snapshotBefore.AngularVelocityRadians;
	}

	/// <summary>
	/// Copies each of the three fields from backup into component, overwriting whatever the
	/// component currently holds.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static void RestoreFromBackupGenerated(ref global::EVTATOR.MissileFlightState component, ref global::EVTATOR.MissileFlightState backup)
	{
		component.Target = backup.Target;
		component.SpeedMultiplier = backup.SpeedMultiplier;
		component.AngularVelocityRadians = backup.AngularVelocityRadians;
	}

	/// <summary>
	/// Overwrites the Target id and spawn tick in snapshot with values the predictor derives from
	/// baseline1 and baseline2. SpeedMultiplier and AngularVelocityRadians are left exactly as they
	/// were.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
	{
		snapshot.Target = predictor.PredictInt(snapshot.Target, baseline1.Target, baseline2.Target);
		// The spawn tick is cast to int for PredictInt and back to uint. In the default unchecked
		// context both casts keep all 32 bits, so the conversion alone does not alter a tick above
		// int.MaxValue.
		snapshot.TargetSpawnTick = (uint)predictor.PredictInt((int)snapshot.TargetSpawnTick, (int)baseline1.TargetSpawnTick, (int)baseline2.TargetSpawnTick);
	}

	/// <summary>
	/// Compares snapshot with baseline field by field and stores a 3-bit mask at startOffset. Bit
	/// value 1 means Target or TargetSpawnTick differs, 2 means SpeedMultiplier differs, and 4
	/// means AngularVelocityRadians differs. For example, a new target with the same speed and a
	/// changed turn rate gives 1 | 4 = 5.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset)
	{
		uint num = 0u;
		// The two target fields share one bit because the reader needs both to key GhostMap.
		// Floats are compared exactly, so 0 and -0 count as equal, and a NaN always counts as
		// changed.
		num = (uint)(((snapshot.Target == baseline.Target && snapshot.TargetSpawnTick == baseline.TargetSpawnTick) ? 
			0 : 
			1) | ((snapshot.SpeedMultiplier != baseline.SpeedMultiplier) ? 2 : 0) | ((snapshot.AngularVelocityRadians != baseline.AngularVelocityRadians) ? 4 : 0));
		global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, num, startOffset, 3);
	}

	/// <summary>
	/// Writes the fields whose bits are set in a mask already stored at startOffset, each packed as
	/// a delta from baseline; a field with a clear bit writes nothing. This method reads the mask
	/// instead of comparing the snapshots, so CalculateChangeMask must have run first for the same
	/// snapshot and baseline.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
	{
		uint num = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 3);
		if ((num & 1) != 0)
		{
			// Target and TargetSpawnTick are written back to back under one bit, in the same order
			// DeserializeGenerated reads them.
			writer.WritePackedIntDelta(snapshot.Target, baseline.Target, compressionModel);
			writer.WritePackedUIntDelta(snapshot.TargetSpawnTick, baseline.TargetSpawnTick, compressionModel);
		}
		if ((num & 2) != 0)
		{
			writer.WritePackedFloatDelta(snapshot.SpeedMultiplier, baseline.SpeedMultiplier, compressionModel);
		}
		if ((num & 4) != 0)
		{
			writer.WritePackedFloatDelta(snapshot.AngularVelocityRadians, baseline.AngularVelocityRadians, compressionModel);
		}
	}

	/// <summary>
	/// Compares and writes in one pass. Each bit is decided and its field written before the next
	/// field is tested, using the same bits and write order as SerializeGenerated, so
	/// DeserializeGenerated reads either output identically.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
	{
		uint num = 0u;
		num = (uint)((snapshot.Target == baseline.Target && snapshot.TargetSpawnTick == baseline.TargetSpawnTick) ? 
			0 : 
			1);
		if ((num & 1) != 0)
		{
			writer.WritePackedIntDelta(snapshot.Target, baseline.Target, compressionModel);
			writer.WritePackedUIntDelta(snapshot.TargetSpawnTick, baseline.TargetSpawnTick, compressionModel);
		}
		num |= (uint)((snapshot.SpeedMultiplier != baseline.SpeedMultiplier) ? 2 : 0);
		if ((num & 2) != 0)
		{
			writer.WritePackedFloatDelta(snapshot.SpeedMultiplier, baseline.SpeedMultiplier, compressionModel);
		}
		num |= (uint)((snapshot.AngularVelocityRadians != baseline.AngularVelocityRadians) ? 4 : 0);
		if ((num & 4) != 0)
		{
			writer.WritePackedFloatDelta(snapshot.AngularVelocityRadians, baseline.AngularVelocityRadians, compressionModel);
		}
		// The mask is stored only after all writes, so changeMaskData at startOffset holds the
		// result only once this method returns.
		global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, num, startOffset, 3);
	}

	/// <summary>
	/// Reads this component's 3-bit mask at startOffset. For each set bit, the field is decoded as
	/// a delta against baseline; for each clear bit, the baseline value is copied, so every
	/// Snapshot field ends up filled. The stream carries no field tags, so the read order must
	/// match the write order of both serialize methods.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private static void DeserializeGenerated(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, nint changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
	{
		uint num = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 3);
		if ((num & 1) != 0)
		{
			snapshot.Target = reader.ReadPackedIntDelta(baseline.Target, compressionModel);
			snapshot.TargetSpawnTick = reader.ReadPackedUIntDelta(baseline.TargetSpawnTick, compressionModel);
		}
		else
		{
			snapshot.Target = baseline.Target;
			snapshot.TargetSpawnTick = baseline.TargetSpawnTick;
		}
		if ((num & 2) != 0)
		{
			snapshot.SpeedMultiplier = reader.ReadPackedFloatDelta(baseline.SpeedMultiplier, compressionModel);
		}
		else
		{
			snapshot.SpeedMultiplier = baseline.SpeedMultiplier;
		}
		if ((num & 4) != 0)
		{
			snapshot.AngularVelocityRadians = reader.ReadPackedFloatDelta(baseline.AngularVelocityRadians, compressionModel);
		}
		else
		{
			snapshot.AngularVelocityRadians = baseline.AngularVelocityRadians;
		}
	}

	/// <summary>
	/// Wire-side form of the component: four 4-byte fields, 16 bytes in all. Target holds a ghost
	/// id rather than an entity, and the reader treats 0 in it as no target.
	/// </summary>
	internal struct Snapshot
	{
		public int Target;

		public uint TargetSpawnTick;

		public float SpeedMultiplier;

		public float AngularVelocityRadians;
	}

	/// <summary>
	/// Set only once SetupFunctionPointers succeeds. Until then, GetState rebuilds s_State on every
	/// call.
	/// </summary>
	private static bool s_StateInitialized;

	/// <summary>
	/// Static, so a single State is shared by every system and world that calls GetState.
	/// </summary>
	private static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;

	/// <summary>
	/// Must equal the 3 passed to every CopyToChangeMask and CopyFromChangeMask call here and the
	/// ChangeMaskBits value in GetState. Adding a field bit means changing all of them together.
	/// </summary>
	public int ChangeMaskSizeInBits => 3;

	public bool HasGhostFields => true;

	/// <summary>
	/// Four 4-byte fields give 16 bytes per entity in the snapshot buffer.
	/// </summary>
	public int SizeInSnapshot => global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>();

	/// <summary>
	/// Each public method views the raw pointers it receives as Snapshot or component references
	/// through TypeCast, then hands them to the matching private method. Callers must pass memory
	/// laid out as that type.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState, [global::Unity.Burst.NoAlias] nint snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint component)
	{
		CopyToSnapshotGenerated(in serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.MissileFlightState>(component));
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState, [global::Unity.Burst.NoAlias] nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint snapshotBefore, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint snapshotAfter)
	{
		CopyFromSnapshotGenerated(in serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.MissileFlightState>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void CalculateChangeMask([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint baseline, [global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset)
	{
		CalculateChangeMaskGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
	}

	/// <summary>
	/// Predicts the Target fields in place, so the memory at snapshotData is changed.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void PredictDelta([global::Unity.Burst.NoAlias] nint snapshotData, [global::Unity.Burst.NoAlias] nint baseline1Data, [global::Unity.Burst.NoAlias] nint baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
	{
		ref Snapshot reference = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
		ref Snapshot reference2 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
		ref Snapshot reference3 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
		PredictDeltaGenerated(ref reference, ref reference2, ref reference3, ref predictor);
	}

	/// <summary>
	/// Delta-writes the snapshot against a predicted baseline instead of baseline0 itself. The
	/// Target fields of baseline0 are predicted from baseline1 and baseline2, and
	/// SerializeCombinedGenerated then compares the snapshot with that prediction.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void SerializeWithPredictedBaseline([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint baseline0, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint baseline1, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
	{
		// Declared without ref, so this is a value copy. PredictDeltaGenerated edits only the
		// local, and the memory at baseline0 stays unchanged.
		Snapshot reference = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
		ref Snapshot reference2 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1);
		ref Snapshot reference3 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2);
		PredictDeltaGenerated(ref reference, ref reference2, ref reference3, ref predictor);
		SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref reference, changeMaskData, startOffset, ref writer, in compressionModel);
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void SerializeCombined([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint baseline, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
	{
		SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void Serialize([global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint baseline, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
	{
		SerializeGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, nint changeMask, int startOffset, [global::Unity.Burst.NoAlias] nint snapshot, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint baseline)
	{
		DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline));
	}

	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public void RestoreFromBackup([global::Unity.Burst.NoAlias] nint component, [global::Unity.Collections.ReadOnly][global::Unity.Burst.NoAlias] nint backup)
	{
		RestoreFromBackupGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.MissileFlightState>(component), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<global::EVTATOR.MissileFlightState>(backup));
	}

	/// <summary>
	/// On first use, fills s_State with the component type, byte sizes, 3 mask bits and send
	/// settings (all prefab types, all clients, owner included), then tries to attach function
	/// pointers. If the world is neither server nor client, s_StateInitialized stays false and the
	/// State is returned without pointers; a later call from a qualifying world builds it again.
	/// </summary>
	internal static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref global::Unity.Entities.SystemState state)
	{
		if (!s_StateInitialized)
		{
			s_State = new global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State { GhostFieldsHash = 10119110275408621075uL, ComponentType = global::Unity.Entities.ComponentType.ReadWrite<global::EVTATOR.MissileFlightState>(), ComponentSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<global::EVTATOR.MissileFlightState>(), SnapshotSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>(), ChangeMaskBits = 3, PrefabType = global::Unity.NetCode.GhostPrefabType.All, SendMask = global::Unity.NetCode.GhostSendType.AllClients, SendToOwner = global::Unity.NetCode.SendToOwnerType.All, VariantHash = 5901451649419874004uL, SerializationStrategyIndex = -1, SerializesEnabledBit = 0 };
			// An empty struct still reports a size of 1 byte from SizeOf, so a zero-sized
			// component type has its size forced to 0 here.
			if (s_State.ComponentType.IsZeroSized)
			{
				s_State.ComponentSize = 0;
			}
			s_StateInitialized |= SetupFunctionPointers(ref s_State, ref state);
		}
		return s_State;
	}

	/// <summary>
	/// Returns false and leaves state without pointers unless the world carries the GameServer,
	/// GameClient or GameThinClient flag value. Each test compares the masked flags with the whole
	/// value, so if a flag spans several bits, all of them must be set. On success it stores seven
	/// portable function pointers, one for each AOT_ entry point.
	/// </summary>
	private static bool SetupFunctionPointers(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref global::Unity.Entities.SystemState systemState)
	{
		if ((systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameServer) != global::Unity.Entities.WorldFlags.GameServer && (systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameClient) != global::Unity.Entities.WorldFlags.GameClient && (systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameThinClient) != global::Unity.Entities.WorldFlags.GameThinClient)
		{
			return false;
		}
		state.PostSerialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
		state.Serialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
		state.CopyFromSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
		state.CopyToSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
		state.RestoreFromBackup = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
		state.PredictDelta = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
		state.Deserialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
		return true;
	}

	/// <summary>
	/// Static entry points behind the function pointers above; the MonoPInvokeCallback attribute
	/// lets AOT platforms take them as native callbacks. The struct has no instance fields, so the
	/// default instance each one builds behaves like any other instance.
	/// </summary>
	[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
	[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
	private static void AOT_PostSerialize(nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, nint baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, nint entityStartBit)
	{
		// Passes the whole batch of count entities, with its stride and mask offsets, to
		// ComponentSerializationHelper, together with a default instance of this struct.
		global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.MissileFlightState, Snapshot, PridaLor_MissileFlightStateGhostComponentSerializer>.PostSerializeComponents(default(PridaLor_MissileFlightStateGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
	}

	/// <summary>
	/// Batch serialization entry point. It forwards the state data, component data and baselines
	/// for count entities to the helper unchanged.
	/// </summary>
	[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
	[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
	private static void AOT_Serialize([global::Unity.Burst.NoAlias] nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, nint componentData, int count, nint baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, nint entityStartBit)
	{
		global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.MissileFlightState, Snapshot, PridaLor_MissileFlightStateGhostComponentSerializer>.SerializeComponents(default(PridaLor_MissileFlightStateGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
	}

	/// <summary>
	/// Batch copy from components into snapshots. componentStride and snapshotStride are passed
	/// separately because the component and Snapshot sizes differ.
	/// </summary>
	[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
	[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
	private static void AOT_CopyToSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
	{
		global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.MissileFlightState, Snapshot, PridaLor_MissileFlightStateGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_MissileFlightStateGhostComponentSerializer));
	}

	/// <summary>
	/// Batch copy from snapshots back into components, the reverse of AOT_CopyToSnapshot, with the
	/// same stride rules.
	/// </summary>
	[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
	[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
	private static void AOT_CopyFromSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
	{
		global::Unity.NetCode.ComponentSerializationHelper<global::EVTATOR.MissileFlightState, Snapshot, PridaLor_MissileFlightStateGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(PridaLor_MissileFlightStateGhostComponentSerializer));
	}

	/// <summary>
	/// Single-entity forwarder to RestoreFromBackup.
	/// </summary>
	[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
	[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
	private static void AOT_RestoreFromBackup(nint componentData, nint backupData)
	{
		default(PridaLor_MissileFlightStateGhostComponentSerializer).RestoreFromBackup(componentData, backupData);
	}

	/// <summary>
	/// Single-entity forwarder to PredictDelta, which writes its prediction into snapshotData.
	/// </summary>
	[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
	[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
	private static void AOT_PredictDelta(nint snapshotData, nint baseline1Data, nint baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
	{
		default(PridaLor_MissileFlightStateGhostComponentSerializer).PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
	}

	/// <summary>
	/// The delegate passes snapshot and baseline first, while Deserialize takes them last, so the
	/// call reorders the arguments. Swapping them would decode into the baseline instead of the
	/// snapshot.
	/// </summary>
	[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
	[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
	private static void AOT_Deserialize(nint snapshotData, nint baselineData, ref global::Unity.Collections.DataStreamReader reader, ref global::Unity.Collections.StreamCompressionModel compressionModel, nint changeMaskData, int startOffset)
	{
		default(PridaLor_MissileFlightStateGhostComponentSerializer).Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
	}

	/// <summary>
	/// The explicit interface members forward to the public methods of the same name, so calls
	/// through IGhostSerializer and direct calls run the same code.
	/// </summary>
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
		SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
	}

	void global::Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(nint snapshot, nint baseline0, nint baseline1, nint baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
	{
		SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
	}

	void global::Unity.NetCode.IGhostSerializer.Serialize(nint snapshot, nint baseline, nint changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
	{
		Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
	}

	void global::Unity.NetCode.IGhostSerializer.Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, nint changeMask, int startOffset, nint snapshot, nint baseline)
	{
		Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
	}
}
}

/*
 * Reads and writes the resource pickup notification for Unity NetCode's RPC system. NetCode calls
 * the explicit interface members, which forward to the public Serialize and Deserialize, so both
 * routes produce and read the same bytes. CompileExecute hands NetCode a cached Burst-compiled
 * pointer to InvokeExecute, which runs for each notification that arrives.
 */
namespace PridaLor
{
	/// <summary>
	/// Serializer for the pickup notification. Wire order is the position's x, y and z, then
	/// value, then emitter id, and Deserialize must match it.
	/// </summary>
	[global::Unity.Burst.BurstCompile]
	internal struct PridaLor_ResourcePickupCollectedRpcSerializer : global::Unity.Entities.IComponentData, global::Unity.Entities.IQueryTypeParameter, global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.ResourcePickupCollectedRpc>
	{
		/// <summary>
		/// Each field takes four bytes, so one notification carries 20 bytes of payload; adding a
		/// field means writing it here and reading it at the same point in Deserialize.
		/// </summary>
		public void Serialize(ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.NetCode.RpcSerializerState state, in global::EVTATOR.ResourcePickupCollectedRpc data)
		{
			// The position goes out as three full floats, so the effect plays where the pickup
			// was collected.
			writer.WriteFloat(data.Position.x);
			writer.WriteFloat(data.Position.y);
			writer.WriteFloat(data.Position.z);
			// Value and EmitterId go out as full 32-bit signed ints, so negative numbers and the
			// whole int range survive the round trip unchanged.
			writer.WriteInt(data.Value);
			writer.WriteInt(data.EmitterId);
		}

		public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.NetCode.RpcDeserializerState state, ref global::EVTATOR.ResourcePickupCollectedRpc data)
		{
			data.Position.x = reader.ReadFloat();
			data.Position.y = reader.ReadFloat();
			data.Position.z = reader.ReadFloat();
			data.Value = reader.ReadInt();
			data.EmitterId = reader.ReadInt();
		}

		[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
		[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.RpcExecutor.ExecuteDelegate))]
		private static void InvokeExecute(ref global::Unity.NetCode.RpcExecutor.Parameters parameters)
		{
			// Incoming notifications become request entities for client systems to handle.
			global::Unity.NetCode.RpcExecutor.ExecuteCreateRequestComponent<PridaLor_ResourcePickupCollectedRpcSerializer, global::EVTATOR.ResourcePickupCollectedRpc>(ref parameters);
		}

		/// <summary>
		/// The pointer is built once, when the type is first initialized, so every CompileExecute
		/// call returns that same pointer instead of wrapping InvokeExecute again.
		/// </summary>
		private static readonly global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer =
			new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate>(InvokeExecute);
		public global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> CompileExecute()
		{
			return InvokeExecuteFunctionPointer;
		}

		/// <summary>
		/// The interface members only forward to the public methods, so changing the wire format
		/// needs changes in Serialize and Deserialize alone.
		/// </summary>
		void global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.ResourcePickupCollectedRpc>.Serialize(ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.NetCode.RpcSerializerState state, in global::EVTATOR.ResourcePickupCollectedRpc data)
		{
			Serialize(ref writer, in state, in data);
		}

		void global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.ResourcePickupCollectedRpc>.Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.NetCode.RpcDeserializerState state, ref global::EVTATOR.ResourcePickupCollectedRpc data)
		{
			Deserialize(ref reader, in state, ref data);
		}
	}
}

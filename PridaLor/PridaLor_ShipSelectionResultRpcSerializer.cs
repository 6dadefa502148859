/*
 * Supplies the wire format and the sending system for EVTATOR.ShipSelectionResultRpc. That message
 * carries a result code and two definition ids. The serializer writes the code as one byte and
 * then both ids as FixedString64 values, and Deserialize reads them back in that order;
 * InvokeExecute lets RpcExecutor turn a received message into a component.
 * PridaLor_ShipSelectionResultRpcRpcCommandRequestSystem sets up its request in OnCreate, then
 * schedules a SendRpc chunk job over the request query on each update. Its update runs through a
 * Burst function pointer that UnsafeDynamicCompileAPI compiles once and caches.
 */
namespace PridaLor
{
	[global::Unity.Burst.BurstCompile]
	internal struct PridaLor_ShipSelectionResultRpcSerializer : global::Unity.Entities.IComponentData, global::Unity.Entities.IQueryTypeParameter, global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.ShipSelectionResultRpc>
	{
		public void Serialize(ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.NetCode.RpcSerializerState state, in global::EVTATOR.ShipSelectionResultRpc data)
		{
			// The code is narrowed to a single byte, so only values 0 to 255 round-trip;
			// Deserialize casts that byte back to ShipSelectionResultCode.
			writer.WriteByte((byte)data.Code);
			// The current id goes before the requested id, and Deserialize reads them in that same
			// order; swapping either side would put each id in the other's field.
			writer.WriteFixedString64(data.CurrentDefinitionId);
			writer.WriteFixedString64(data.RequestedDefinitionId);
		}

		public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.NetCode.RpcDeserializerState state, ref global::EVTATOR.ShipSelectionResultRpc data)
		{
			data.Code = (global::EVTATOR.ShipSelectionResultCode)reader.ReadByte();
			data.CurrentDefinitionId = reader.ReadFixedString64();
			data.RequestedDefinitionId = reader.ReadFixedString64();
		}

		[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
		[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.RpcExecutor.ExecuteDelegate))]
		private static void InvokeExecute(ref global::Unity.NetCode.RpcExecutor.Parameters parameters)
		{
			// The serializer and the message are separate types; RpcExecutor decodes with this
			// struct and stores a ShipSelectionResultRpc.
			global::Unity.NetCode.RpcExecutor.ExecuteCreateRequestComponent<PridaLor_ShipSelectionResultRpcSerializer, global::EVTATOR.ShipSelectionResultRpc>(ref parameters);
		}

		private static readonly global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer =
			new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate>(InvokeExecute);
		/// <summary>
		/// Returns the pointer built once in the static field above, so every call yields the same
		/// value.
		/// </summary>
		public global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> CompileExecute()
		{
			return InvokeExecuteFunctionPointer;
		}

		void global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.ShipSelectionResultRpc>.Serialize(ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.NetCode.RpcSerializerState state, in global::EVTATOR.ShipSelectionResultRpc data)
		{
			Serialize(ref writer, in state, in data);
		}

		void global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.ShipSelectionResultRpc>.Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.NetCode.RpcDeserializerState state, ref global::EVTATOR.ShipSelectionResultRpc data)
		{
			Deserialize(ref reader, in state, ref data);
		}
	}

    [global::Unity.Entities.UpdateInGroup(typeof(global::Unity.NetCode.RpcCommandRequestSystemGroup))]
    [global::Unity.Entities.CreateAfter(typeof(global::Unity.NetCode.RpcSystem))]
    [global::Unity.Burst.BurstCompile]
    internal partial struct PridaLor_ShipSelectionResultRpcRpcCommandRequestSystem : global::Unity.Entities.ISystem
    {
        public void OnCreate(ref global::Unity.Entities.SystemState state)
        {
            // Prepares the query and the send state that every later OnUpdate uses.
            m_Request.OnCreate(ref state);
        }

        [global::Unity.Burst.BurstCompile]
        public void OnUpdate(ref global::Unity.Entities.SystemState state)
        {
            SendRpc __job = new SendRpc{data = m_Request.InitJobData(ref state)
        };
            // Running after state.Dependency and storing the new handle orders this job after
            // earlier work and before later readers.
            state.Dependency = global::Unity.Entities.JobChunkExtensions.Schedule(__job, m_Request.Query, state.Dependency);
    }

        /// <summary>
        /// Set up in OnCreate; its Query chooses the entities to send, and InitJobData packages the
        /// state the job needs.
        /// </summary>
        global::Unity.NetCode.RpcCommandRequest<PridaLor_ShipSelectionResultRpcSerializer, global::EVTATOR.ShipSelectionResultRpc> m_Request;

        [global::Unity.Burst.BurstCompile]
        [global::Unity.Entities.MonoPInvokeCallback(typeof(global::Unity.Entities.SystemBaseDelegates.Function))]
        internal static void __codegen__OnUpdate(global::System.IntPtr self, global::System.IntPtr state)
        {
            // Called through a raw pointer; self and state address this system and the SystemState
            // it updates with.
            UnsafeDynamicCompileAPI.Invoke(self, state);
    }

        [global::Unity.Burst.BurstCompile]
        internal struct SendRpc : global::Unity.Entities.IJobChunk
        {
            public global::Unity.NetCode.RpcCommandRequest<PridaLor_ShipSelectionResultRpcSerializer, global::EVTATOR.ShipSelectionResultRpc>.SendRpcData data;
            public void Execute(in global::Unity.Entities.ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in global::Unity.Burst.Intrinsics.v128 chunkEnabledMask)
            {
                // The enabled mask is not used; every entity in the chunk at this index is passed
                // to the send data.
                data.Execute(chunk, unfilteredChunkIndex);
            }

            void global::Unity.Entities.IJobChunk.Execute(in global::Unity.Entities.ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in global::Unity.Burst.Intrinsics.v128 chunkEnabledMask)
            {
                Execute(in chunk, unfilteredChunkIndex, useEnabledMask, in chunkEnabledMask);
            }
        }

        internal static partial class UnsafeDynamicCompileAPI
        {
            /// <summary>
            /// Shared cache for the compiled update; zero until the first managed lookup stores a
            /// pointer.
            /// </summary>
            private static global::System.IntPtr Pointer = global::System.IntPtr.Zero;
            private static void ClearFunctionPointer()
            {
                // Setting zero forces a fresh compile on the next lookup.
                Pointer = global::System.IntPtr.Zero;
            }
            /// <summary>
            /// BurstDiscard drops this body under Burst, so ptr stays zero there; in managed code
            /// the first call compiles and later calls reuse the stored pointer.
            /// </summary>
            [global::Unity.Burst.BurstDiscard]
            private static void GetFunctionPointerDiscard(ref global::System.IntPtr ptr)
            {
                if (Pointer == (global::System.IntPtr)0)
                {
                    Pointer = global::Unity.Burst.BurstCompiler.CompileFunctionPointer<_PridaLor_ShipSelectionResultRpcRpcCommandRequestSystem_37797B48>(RunOnUpdate).Value;
                }
                ptr = Pointer;
            }
            private static global::System.IntPtr GetFunctionPointer()
            {
                global::System.IntPtr ptr = (global::System.IntPtr)0;
                GetFunctionPointerDiscard(ref ptr);
                return ptr;
            }

            /// <summary>
            /// Runs the system's update through the compiled pointer; self and state point at the
            /// system and the SystemState it updates with.
            /// </summary>
            internal static void Invoke(global::System.IntPtr self, global::System.IntPtr state)
            {
                // The pointer is fetched on each call, but it is compiled only the first time.
                global::System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<_PridaLor_ShipSelectionResultRpcRpcCommandRequestSystem_37797B48>(GetFunctionPointer())(self, state);
            }

            /// <summary>
            /// Treats the raw pointers as this system and its SystemState, and updates them in
            /// place rather than on copies.
            /// </summary>
            private static unsafe void RunOnUpdate(global::System.IntPtr self, global::System.IntPtr state)
            {
                global::System.Runtime.CompilerServices.Unsafe.AsRef<PridaLor_ShipSelectionResultRpcRpcCommandRequestSystem>((void*)self)
                    .OnUpdate(ref global::System.Runtime.CompilerServices.Unsafe.AsRef<global::Unity.Entities.SystemState>((void*)state));
            }
        }

        /// <summary>
        /// Cdecl signature shared by the compiled pointer and the delegate that Marshal creates
        /// from it.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void _PridaLor_ShipSelectionResultRpcRpcCommandRequestSystem_37797B48(global::System.IntPtr self, global::System.IntPtr state);
    }
}

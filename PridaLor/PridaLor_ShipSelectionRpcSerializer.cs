/*
 * Supplies the wire format and the sending system for EVTATOR.ShipSelectionRpc, which carries an
 * expected current definition id and a requested one. The serializer writes both ids as
 * FixedString64 values, expected first and requested second, and Deserialize reads them in that
 * same order; InvokeExecute lets RpcExecutor turn a received message into a component.
 * PridaLor_ShipSelectionRpcRpcCommandRequestSystem prepares its request in OnCreate, then
 * schedules a SendRpc chunk job over the request query on each update. That update goes through a
 * Burst function pointer that UnsafeDynamicCompileAPI compiles once and then keeps.
 */
namespace PridaLor
{
	[global::Unity.Burst.BurstCompile]
	internal struct PridaLor_ShipSelectionRpcSerializer : global::Unity.Entities.IComponentData, global::Unity.Entities.IQueryTypeParameter, global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.ShipSelectionRpc>
	{
		public void Serialize(ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.NetCode.RpcSerializerState state, in global::EVTATOR.ShipSelectionRpc data)
		{
			// The order is fixed: expected current id, then requested id; Deserialize depends on
			// it to put each string back into its own field.
			writer.WriteFixedString64(data.ExpectedCurrentDefinitionId);
			writer.WriteFixedString64(data.RequestedDefinitionId);
		}

		public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.NetCode.RpcDeserializerState state, ref global::EVTATOR.ShipSelectionRpc data)
		{
			data.ExpectedCurrentDefinitionId = reader.ReadFixedString64();
			data.RequestedDefinitionId = reader.ReadFixedString64();
		}

		[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
		[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.RpcExecutor.ExecuteDelegate))]
		private static void InvokeExecute(ref global::Unity.NetCode.RpcExecutor.Parameters parameters)
		{
			// Naming the serializer and the message separately lets RpcExecutor decode with this
			// struct and store a ShipSelectionRpc.
			global::Unity.NetCode.RpcExecutor.ExecuteCreateRequestComponent<PridaLor_ShipSelectionRpcSerializer, global::EVTATOR.ShipSelectionRpc>(ref parameters);
		}

		private static readonly global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer =
			new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate>(InvokeExecute);
		/// <summary>
		/// Returns the pointer stored once in the static field above; no new pointer is made per
		/// call.
		/// </summary>
		public global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> CompileExecute()
		{
			return InvokeExecuteFunctionPointer;
		}

		void global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.ShipSelectionRpc>.Serialize(ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.NetCode.RpcSerializerState state, in global::EVTATOR.ShipSelectionRpc data)
		{
			Serialize(ref writer, in state, in data);
		}

		void global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.ShipSelectionRpc>.Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.NetCode.RpcDeserializerState state, ref global::EVTATOR.ShipSelectionRpc data)
		{
			Deserialize(ref reader, in state, ref data);
		}
	}

    [global::Unity.Entities.UpdateInGroup(typeof(global::Unity.NetCode.RpcCommandRequestSystemGroup))]
    [global::Unity.Entities.CreateAfter(typeof(global::Unity.NetCode.RpcSystem))]
    [global::Unity.Burst.BurstCompile]
    internal partial struct PridaLor_ShipSelectionRpcRpcCommandRequestSystem : global::Unity.Entities.ISystem
    {
        public void OnCreate(ref global::Unity.Entities.SystemState state)
        {
            // Builds the query and send state that each later OnUpdate relies on.
            m_Request.OnCreate(ref state);
        }

        [global::Unity.Burst.BurstCompile]
        public void OnUpdate(ref global::Unity.Entities.SystemState state)
        {
            SendRpc __job = new SendRpc{data = m_Request.InitJobData(ref state)
        };
            // Scheduling after state.Dependency and saving the returned handle keeps this job
            // ordered with other jobs on the same components.
            state.Dependency = global::Unity.Entities.JobChunkExtensions.Schedule(__job, m_Request.Query, state.Dependency);
    }

        /// <summary>
        /// Prepared in OnCreate; OnUpdate reads its Query and its job data.
        /// </summary>
        global::Unity.NetCode.RpcCommandRequest<PridaLor_ShipSelectionRpcSerializer, global::EVTATOR.ShipSelectionRpc> m_Request;

        [global::Unity.Burst.BurstCompile]
        [global::Unity.Entities.MonoPInvokeCallback(typeof(global::Unity.Entities.SystemBaseDelegates.Function))]
        internal static void __codegen__OnUpdate(global::System.IntPtr self, global::System.IntPtr state)
        {
            // Invoked through a raw pointer; self and state address this system and its
            // SystemState.
            UnsafeDynamicCompileAPI.Invoke(self, state);
    }

        [global::Unity.Burst.BurstCompile]
        internal struct SendRpc : global::Unity.Entities.IJobChunk
        {
            public global::Unity.NetCode.RpcCommandRequest<PridaLor_ShipSelectionRpcSerializer, global::EVTATOR.ShipSelectionRpc>.SendRpcData data;
            public void Execute(in global::Unity.Entities.ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in global::Unity.Burst.Intrinsics.v128 chunkEnabledMask)
            {
                // Enabled bits are ignored, so the whole chunk at this index goes to the send
                // data.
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
            /// Static cache for the compiled update, zero until a managed lookup fills it.
            /// </summary>
            private static global::System.IntPtr Pointer = global::System.IntPtr.Zero;
            private static void ClearFunctionPointer()
            {
                // Resetting to zero causes the next lookup to compile again.
                Pointer = global::System.IntPtr.Zero;
            }
            /// <summary>
            /// BurstDiscard removes this body under Burst, leaving ptr at zero there; managed calls
            /// compile on first use and then reuse the cached pointer.
            /// </summary>
            [global::Unity.Burst.BurstDiscard]
            private static void GetFunctionPointerDiscard(ref global::System.IntPtr ptr)
            {
                if (Pointer == (global::System.IntPtr)0)
                {
                    Pointer = global::Unity.Burst.BurstCompiler.CompileFunctionPointer<_PridaLor_ShipSelectionRpcRpcCommandRequestSystem_2B937E0E>(RunOnUpdate).Value;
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
                // Looks up the pointer each time, but compiles only the first time.
                global::System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<_PridaLor_ShipSelectionRpcRpcCommandRequestSystem_2B937E0E>(GetFunctionPointer())(self, state);
            }

            /// <summary>
            /// Reinterprets the raw pointers as this system and its SystemState and runs OnUpdate
            /// on them directly, so state changes persist.
            /// </summary>
            private static unsafe void RunOnUpdate(global::System.IntPtr self, global::System.IntPtr state)
            {
                global::System.Runtime.CompilerServices.Unsafe.AsRef<PridaLor_ShipSelectionRpcRpcCommandRequestSystem>((void*)self)
                    .OnUpdate(ref global::System.Runtime.CompilerServices.Unsafe.AsRef<global::Unity.Entities.SystemState>((void*)state));
            }
        }

        /// <summary>
        /// Cdecl signature shared by the compiled pointer and the marshalled delegate.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void _PridaLor_ShipSelectionRpcRpcCommandRequestSystem_2B937E0E(global::System.IntPtr self, global::System.IntPtr state);
    }
}

/*
 * Supplies the wire format and the sending system for EVTATOR.PublicServerInviteRpc, writing and
 * reading only its Token as a FixedString128. The serializer's InvokeExecute lets RpcExecutor turn
 * a received message into a component. PridaLor_PublicServerInviteRpcRpcCommandRequestSystem
 * prepares its request in OnCreate, then schedules a SendRpc chunk job over the request query on
 * each update. That update is reached through a Burst function pointer, which
 * UnsafeDynamicCompileAPI compiles once and keeps in a static field.
 */
namespace PridaLor
{
	[global::Unity.Burst.BurstCompile]
	internal struct PridaLor_PublicServerInviteRpcSerializer : global::Unity.Entities.IComponentData, global::Unity.Entities.IQueryTypeParameter, global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.PublicServerInviteRpc>
	{
		public void Serialize(ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.NetCode.RpcSerializerState state, in global::EVTATOR.PublicServerInviteRpc data)
		{
			// Deserialize must read back exactly this one FixedString128; any mismatch would shift
			// every byte read after it.
			writer.WriteFixedString128(data.Token);
		}

		public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.NetCode.RpcDeserializerState state, ref global::EVTATOR.PublicServerInviteRpc data)
		{
			data.Token = reader.ReadFixedString128();
		}

		[global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
		[global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.RpcExecutor.ExecuteDelegate))]
		private static void InvokeExecute(ref global::Unity.NetCode.RpcExecutor.Parameters parameters)
		{
			// The serializer type and the message type are named separately, so RpcExecutor
			// decodes with this struct and stores a PublicServerInviteRpc.
			global::Unity.NetCode.RpcExecutor.ExecuteCreateRequestComponent<PridaLor_PublicServerInviteRpcSerializer, global::EVTATOR.PublicServerInviteRpc>(ref parameters);
		}

		private static readonly global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer =
			new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate>(InvokeExecute);
		/// <summary>
		/// Returns the pointer built once in the static field above, so repeated calls never build
		/// a new one.
		/// </summary>
		public global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> CompileExecute()
		{
			return InvokeExecuteFunctionPointer;
		}

		void global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.PublicServerInviteRpc>.Serialize(ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.NetCode.RpcSerializerState state, in global::EVTATOR.PublicServerInviteRpc data)
		{
			Serialize(ref writer, in state, in data);
		}

		void global::Unity.NetCode.IRpcCommandSerializer<global::EVTATOR.PublicServerInviteRpc>.Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.NetCode.RpcDeserializerState state, ref global::EVTATOR.PublicServerInviteRpc data)
		{
			Deserialize(ref reader, in state, ref data);
		}
	}

    [global::Unity.Entities.UpdateInGroup(typeof(global::Unity.NetCode.RpcCommandRequestSystemGroup))]
    [global::Unity.Entities.CreateAfter(typeof(global::Unity.NetCode.RpcSystem))]
    [global::Unity.Burst.BurstCompile]
    internal partial struct PridaLor_PublicServerInviteRpcRpcCommandRequestSystem : global::Unity.Entities.ISystem
    {
        public void OnCreate(ref global::Unity.Entities.SystemState state)
        {
            // Prepares the request query and the send state that every later OnUpdate reads.
            m_Request.OnCreate(ref state);
        }

        [global::Unity.Burst.BurstCompile]
        public void OnUpdate(ref global::Unity.Entities.SystemState state)
        {
            SendRpc __job = new SendRpc{data = m_Request.InitJobData(ref state)
        };
            // Chaining on state.Dependency and storing the returned handle keeps this job ordered
            // with other jobs on the same data.
            state.Dependency = global::Unity.Entities.JobChunkExtensions.Schedule(__job, m_Request.Query, state.Dependency);
    }

        /// <summary>
        /// Filled in by OnCreate; OnUpdate relies on its Query and its InitJobData.
        /// </summary>
        global::Unity.NetCode.RpcCommandRequest<PridaLor_PublicServerInviteRpcSerializer, global::EVTATOR.PublicServerInviteRpc> m_Request;

        [global::Unity.Burst.BurstCompile]
        [global::Unity.Entities.MonoPInvokeCallback(typeof(global::Unity.Entities.SystemBaseDelegates.Function))]
        internal static void __codegen__OnUpdate(global::System.IntPtr self, global::System.IntPtr state)
        {
            // Entry used when the update is called by pointer; self and state address this system
            // and its SystemState.
            UnsafeDynamicCompileAPI.Invoke(self, state);
    }

        [global::Unity.Burst.BurstCompile]
        internal struct SendRpc : global::Unity.Entities.IJobChunk
        {
            public global::Unity.NetCode.RpcCommandRequest<PridaLor_PublicServerInviteRpcSerializer, global::EVTATOR.PublicServerInviteRpc>.SendRpcData data;
            public void Execute(in global::Unity.Entities.ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in global::Unity.Burst.Intrinsics.v128 chunkEnabledMask)
            {
                // The enabled-mask arguments are ignored; the whole chunk at this index is handed
                // on.
                data.Execute(chunk, unfilteredChunkIndex);
            }

            /// <summary>
            /// The interface entry only forwards to the public Execute, so both paths behave the
            /// same.
            /// </summary>
            void global::Unity.Entities.IJobChunk.Execute(in global::Unity.Entities.ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in global::Unity.Burst.Intrinsics.v128 chunkEnabledMask)
            {
                Execute(in chunk, unfilteredChunkIndex, useEnabledMask, in chunkEnabledMask);
            }
        }

        internal static partial class UnsafeDynamicCompileAPI
        {
            /// <summary>
            /// Static cache for the compiled update; zero until the first managed lookup fills it.
            /// </summary>
            private static global::System.IntPtr Pointer = global::System.IntPtr.Zero;
            private static void ClearFunctionPointer()
            {
                // Clearing makes the next lookup compile and cache a fresh pointer.
                Pointer = global::System.IntPtr.Zero;
            }
            /// <summary>
            /// BurstDiscard removes this body under Burst, leaving ptr at zero there; in managed
            /// code it compiles on first use and then reuses the cached value.
            /// </summary>
            [global::Unity.Burst.BurstDiscard]
            private static void GetFunctionPointerDiscard(ref global::System.IntPtr ptr)
            {
                if (Pointer == (global::System.IntPtr)0)
                {
                    Pointer = global::Unity.Burst.BurstCompiler.CompileFunctionPointer<_PridaLor_PublicServerInviteRpcRpcCommandRequestSystem_00E23B5F>(RunOnUpdate).Value;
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
                // The pointer is looked up on each call, but compilation happens only once because
                // of the static cache.
                global::System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<_PridaLor_PublicServerInviteRpcRpcCommandRequestSystem_00E23B5F>(GetFunctionPointer())(self, state);
            }

            /// <summary>
            /// Reinterprets the raw pointers as this system and its SystemState, and runs OnUpdate
            /// on them in place, so changes to the state persist.
            /// </summary>
            private static unsafe void RunOnUpdate(global::System.IntPtr self, global::System.IntPtr state)
            {
                global::System.Runtime.CompilerServices.Unsafe.AsRef<PridaLor_PublicServerInviteRpcRpcCommandRequestSystem>((void*)self)
                    .OnUpdate(ref global::System.Runtime.CompilerServices.Unsafe.AsRef<global::Unity.Entities.SystemState>((void*)state));
            }
        }

        /// <summary>
        /// Cdecl signature used both to compile RunOnUpdate and to turn the pointer back into a
        /// delegate.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void _PridaLor_PublicServerInviteRpcRpcCommandRequestSystem_00E23B5F(global::System.IntPtr self, global::System.IntPtr state);
    }
}

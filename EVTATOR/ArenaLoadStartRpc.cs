/*
 * Defines the network message that carries the server start tick and the simulation tick rate,
 * plus the system that sends queued copies of it. Serialize writes the two fields in a fixed order
 * and Deserialize reads them back in that same order. On receipt, InvokeExecute hands the stream
 * to RpcExecutor to build the incoming component. On the sending side,
 * ArenaLoadStartRpcRequestSystem schedules a chunk job each update over the entities its request
 * query selects. Its update runs either through a cached Burst function pointer or directly in
 * managed code.
 */
using System;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Carries the server start tick and the simulation tick rate to clients
    /// when an arena load run starts.
    /// </summary>
    [BurstCompile]
    public struct ArenaLoadStartRpc : IComponentData, IQueryTypeParameter, IRpcCommandSerializer<ArenaLoadStartRpc>
    {
        /// <summary>
        /// Sent first, as one 4-byte unsigned value.
        /// </summary>
        public uint ServerStartTickSerialized;
        /// <summary>
        /// Sent second, as a 4-byte signed value; neither side checks its range.
        /// </summary>
        public int SimulationTickRate;

        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in ArenaLoadStartRpc data)
        {
            // This order must match Deserialize exactly, tick first and then rate; if one side
            // were swapped, the receiver would read the rate as the tick.
            writer.WriteUInt(data.ServerStartTickSerialized);
            writer.WriteInt(data.SimulationTickRate);
        }

        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref ArenaLoadStartRpc data)
        {
            data.ServerStartTickSerialized = reader.ReadUInt();
            data.SimulationTickRate = reader.ReadInt();
        }

        /// <summary>
        /// Returns the pointer stored once in the static field below, so every call yields the same
        /// pointer.
        /// </summary>
        public global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }

        [BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref global::Unity.NetCode.RpcExecutor.Parameters parameters)
        {
            // Both type arguments are this struct, because it is both the serializer and the
            // payload.
            RpcExecutor.ExecuteCreateRequestComponent<ArenaLoadStartRpc, ArenaLoadStartRpc>(ref parameters);
        }

        private static readonly global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer =
            new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.RpcExecutor.ExecuteDelegate>(InvokeExecute);

        void IRpcCommandSerializer<ArenaLoadStartRpc>.Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in ArenaLoadStartRpc data)
        {
            Serialize(ref writer, in state, in data);
        }

        void IRpcCommandSerializer<ArenaLoadStartRpc>.Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref ArenaLoadStartRpc data)
        {
            Deserialize(ref reader, in state, ref data);
        }
    }

    [BurstCompile]
    [CreateAfter(typeof(RpcSystem))]
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    public partial struct ArenaLoadStartRpcRequestSystem : ISystem
    {
        /// <summary>
        /// Set up in OnCreate; supplies the query of entities waiting to be sent and the state that
        /// the send job needs.
        /// </summary>
        private RpcCommandRequest<ArenaLoadStartRpc, ArenaLoadStartRpc> request;

        public void OnCreate(ref SystemState state)
        {
            // The CreateAfter attribute ensures RpcSystem already exists when this runs.
            request.OnCreate(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var job = new SendRpcJob
            {
                Data = request.InitJobData(ref state)
            };

            // Scheduling after state.Dependency makes the job wait for earlier jobs, and storing
            // the new handle lets later work wait on this one.
            state.Dependency = job.Schedule(request.Query, state.Dependency);
        }

        [BurstCompile]
        [global::Unity.Entities.MonoPInvokeCallback(typeof(SystemBaseDelegates.Function))]
        internal static void __codegen__OnUpdate(IntPtr self, IntPtr state)
        {
            // Reached through a raw function pointer; self and state address this system and the
            // SystemState it updates with.
            UnsafeDynamicCompileAPI.Invoke(self, state);
        }

        [BurstCompile]
        internal struct SendRpcJob : IJobChunk
        {
            public RpcCommandRequest<ArenaLoadStartRpc, ArenaLoadStartRpc>.SendRpcData Data;

            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                // The enabled mask is not consulted; the chunk and its index go straight to the
                // send data, which handles every entity in it.
                Data.Execute(chunk, unfilteredChunkIndex);
            }

            void IJobChunk.Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                Execute(in chunk, unfilteredChunkIndex, useEnabledMask, in chunkEnabledMask);
            }
        }

        internal static partial class UnsafeDynamicCompileAPI
        {
            /// <summary>
            /// Cached compiled pointer, shared by all calls; zero means nothing has been compiled
            /// and stored yet.
            /// </summary>
            private static IntPtr Pointer = IntPtr.Zero;

            private static void ClearFunctionPointer()
            {
                // Resetting to zero makes the next GetFunctionPointer call compile and cache
                // again.
                Pointer = IntPtr.Zero;
            }

            /// <summary>
            /// BurstDiscard strips this body when Burst compiles the caller, so there ptr stays
            /// zero; in managed code the pointer is compiled on the first call and reused
            /// afterwards.
            /// </summary>
            [global::Unity.Burst.BurstDiscard]
            private static void GetFunctionPointerDiscard(ref IntPtr ptr)
            {
                if (Pointer == IntPtr.Zero)
                {
                    Pointer = BurstCompiler.CompileFunctionPointer<FunctionPointer>(RunOnUpdate).Value;
                }
                ptr = Pointer;
            }

            private static IntPtr GetFunctionPointer()
            {
                global::System.IntPtr ptr = global::System.IntPtr.Zero;
                GetFunctionPointerDiscard(ref ptr);
                return ptr;
            }

            /// <summary>
            /// Calls the Burst-compiled update when there is one, else runs it in managed code.
            /// </summary>
            public static void Invoke(IntPtr self, IntPtr state)
            {
                // A zero result, as when the discarded lookup left ptr untouched, takes the
                // managed RunOnUpdate branch instead of the delegate.
                IntPtr pointer = GetFunctionPointer();
                if (pointer != IntPtr.Zero)
                    global::System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<FunctionPointer>(pointer)(self, state);
                else
                    RunOnUpdate(self, state);
            }

            [BurstCompile]
            [global::AOT.MonoPInvokeCallback(typeof(FunctionPointer))]
            private static unsafe void RunOnUpdate(IntPtr self, IntPtr state)
            {
                // self and state point at the system and the SystemState it updates with.
                global::System.Runtime.CompilerServices.Unsafe.AsRef<ArenaLoadStartRpcRequestSystem>((void*)self)
                    .OnUpdate(ref global::System.Runtime.CompilerServices.Unsafe.AsRef<SystemState>((void*)state));
            }
        }

        /// <summary>
        /// Cdecl signature shared by the compiled pointer and the delegate that Marshal builds from
        /// it.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void FunctionPointer(IntPtr self, IntPtr state);
        }
}

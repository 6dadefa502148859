/*
 * Defines how several network RPC payloads are written to and read from the wire, and defines
 * systems that send queued RPCs of each type. Each serializer writes its payload's fields in one
 * fixed order and reads them back in that same order. On receipt, InvokeExecute hands the stream
 * to RpcExecutor, which builds a request component from the deserialized data. Each command
 * request system sets up an RpcCommandRequest in OnCreate, then on every update schedules a chunk
 * job over that request's query and chains it into the system dependency. Updates can also enter
 * through __codegen__OnUpdate, which lazily Burst-compiles a function pointer to OnUpdate, caches
 * it in a static field and calls it with raw pointers to the system and its SystemState.
 */
using System.Runtime.InteropServices;
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Burst;
using Unity.Burst.Intrinsics;

namespace PridaLor
{
    [BurstCompile]
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    [CreateAfter(typeof(RpcSystem))]
    internal partial struct PridaLor_ResourcePickupCollectedRpcRpcCommandRequestSystem : ISystem
    {
        /// <summary>
        /// Owns the query and send state for this RPC type. OnCreate must fill it before OnUpdate
        /// reads Query or calls InitJobData.
        /// </summary>
        RpcCommandRequest<PridaLor_ResourcePickupCollectedRpcSerializer, EVTATOR.ResourcePickupCollectedRpc> m_Request;
        public void OnCreate(ref SystemState state)
        {
            m_Request.OnCreate(ref state);
        }
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Builds fresh send data from the current state on each update and schedules the job
            // over only the chunks that match the request query, after whatever work
            // state.Dependency already holds.
            var sendJob = new SendRpc
            {
                data = m_Request.InitJobData(ref state),
            }.Schedule(m_Request.Query, state.Dependency);
            // Storing the handle back makes later systems that touch the same components wait for
            // the send job; without it they could run alongside the job.
            state.Dependency = sendJob;
        }
        [BurstCompile]
        [MonoPInvokeCallback(typeof(SystemBaseDelegates.Function))]
        internal static void __codegen__OnUpdate(IntPtr self, IntPtr state)
        {
            // The raw pointers to the system and its SystemState pass straight through without
            // being read here.
            CompiledFunctionPointer.Invoke(self, state);
        }

        [BurstCompile]
        internal struct SendRpc : IJobChunk
        {
            /// <summary>
            /// Filled from InitJobData in OnUpdate; the job only hands chunks to this.
            /// </summary>
            public RpcCommandRequest<PridaLor_ResourcePickupCollectedRpcSerializer, EVTATOR.ResourcePickupCollectedRpc>.SendRpcData data;
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                // Forwards the chunk and its index; the enabled-mask arguments are not passed on.
                data.Execute(chunk, unfilteredChunkIndex);
            }
        }

        internal static class CompiledFunctionPointer
        {
            /// <summary>
            /// Process-wide cache of the compiled update pointer, where Zero means it has not been
            /// compiled yet.
            /// </summary>
            static IntPtr Pointer;
            static void ClearFunctionPointer()
            {
                // After this runs, the next GetFunctionPointer call compiles the pointer again.
                Pointer = System.IntPtr.Zero;
            }
            
            /// <summary>
            /// BurstDiscard removes this body when the caller is Burst-compiled, so the
            /// compile-and-cache step only happens from managed code.
            /// </summary>
            [BurstDiscard]
            static void GetFunctionPointerDiscard(ref IntPtr ptr)
            {
                // Compiles once, and later calls reuse the cached value while it stays non-zero.
                if (Pointer == IntPtr.Zero)
                {
                    Pointer = BurstCompiler.CompileFunctionPointer<OnUpdateDelegate>(InvokeOnUpdate).Value;
                }
                ptr = Pointer;
            }
        
            static IntPtr GetFunctionPointer()
            {
                // Starts from Zero, so the result stays Zero whenever the discarded body does not
                // run.
                IntPtr ptr = IntPtr.Zero;
                GetFunctionPointerDiscard(ref ptr);
                return ptr;
            }

            /// <summary>
            /// Runs the system's update through the compiled pointer; self and state point at the
            /// system and the SystemState it updates with.
            /// </summary>
            internal static void Invoke(IntPtr self, IntPtr state)
            {
                // Turns the cached pointer into a delegate on every call, then runs it with the
                // same two pointers.
                Marshal.GetDelegateForFunctionPointer<OnUpdateDelegate>(GetFunctionPointer())(self, state);
            }

            static unsafe void InvokeOnUpdate(IntPtr self, IntPtr state)
            {
                // AsRef yields a reference over the memory at self rather than a copy, so changes
                // OnUpdate makes to m_Request land in the caller's system instance; state is
                // reinterpreted the same way.
                System.Runtime.CompilerServices.Unsafe.AsRef<PridaLor_ResourcePickupCollectedRpcRpcCommandRequestSystem>((void*)self)
                    .OnUpdate(ref System.Runtime.CompilerServices.Unsafe.AsRef<SystemState>((void*)state));
            }
        }
        /// <summary>
        /// Cdecl fixes the calling convention used when Invoke calls through the marshaled
        /// delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void OnUpdateDelegate(IntPtr self, IntPtr state);
    }
}
namespace PridaLor
{
    /// <summary>
    /// Serializer for PlayerAdmissionResultRpc; it is also a component type, so request queries can
    /// name it.
    /// </summary>
    [BurstCompile]
    internal struct PridaLor_PlayerAdmissionResultRpcSerializer : IComponentData, IQueryTypeParameter, IRpcCommandSerializer<EVTATOR.PlayerAdmissionResultRpc>
    {
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in EVTATOR.PlayerAdmissionResultRpc data)
        {
            // The field order here is the wire format: Deserialize must read byte, string, byte,
            // ulong, ulong in this same sequence, or every later field comes from the wrong
            // offset. Code is narrowed to one byte, so only values 0 to 255 survive the round
            // trip.
            writer.WriteByte((byte) data.Code);
            writer.WriteFixedString64(data.ServerVersion);
            // Team.Value goes out as a single byte.
            writer.WriteByte(data.Team.Value);
            // Low half first, then high: two 8-byte values. The fixed-size part of the payload is
            // therefore 1 + 1 + 8 + 8 = 18 bytes, plus the encoded ServerVersion string.
            writer.WriteULong(data.OfferIdLow);
            writer.WriteULong(data.OfferIdHigh);
        }
        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref EVTATOR.PlayerAdmissionResultRpc data)
        {
            // Any byte casts back to the enum, including values with no named member.
            data.Code = (EVTATOR.PlayerAdmissionResultCode) reader.ReadByte();
            data.ServerVersion = reader.ReadFixedString64();
            data.Team.Value = reader.ReadByte();
            // Reads the low half before the high half, as Serialize wrote them; swapping the order
            // on one side would exchange the halves.
            data.OfferIdLow = reader.ReadULong();
            data.OfferIdHigh = reader.ReadULong();
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            // On receipt, RpcExecutor uses this serializer to read the payload and create a
            // request entity that carries the resulting RPC.
            RpcExecutor.ExecuteCreateRequestComponent<PridaLor_PlayerAdmissionResultRpcSerializer, EVTATOR.PlayerAdmissionResultRpc>(ref parameters);
        }
        /// <summary>
        /// Built once when the type initializes, so CompileExecute returns the same pointer every
        /// time.
        /// </summary>
        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer = new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);
        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }
    }
}
namespace PridaLor
{
    [BurstCompile]
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    [CreateAfter(typeof(RpcSystem))]
    internal partial struct PridaLor_PlayerAdmissionResultRpcRpcCommandRequestSystem : ISystem
    {
        /// <summary>
        /// Holds the query and send state for admission results; OnCreate sets it up before any
        /// update uses it.
        /// </summary>
        RpcCommandRequest<PridaLor_PlayerAdmissionResultRpcSerializer, EVTATOR.PlayerAdmissionResultRpc> m_Request;
        public void OnCreate(ref SystemState state)
        {
            m_Request.OnCreate(ref state);
        }
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Schedules the send over the matching chunks, chained after the existing dependency.
            var sendJob = new SendRpc
            {
                data = m_Request.InitJobData(ref state),
            }.Schedule(m_Request.Query, state.Dependency);
            // Publishes the job handle so dependent systems wait for the send to finish.
            state.Dependency = sendJob;
        }
        [BurstCompile]
        [MonoPInvokeCallback(typeof(SystemBaseDelegates.Function))]
        internal static void __codegen__OnUpdate(IntPtr self, IntPtr state)
        {
            // Routes the raw-pointer entry into the cached compiled update.
            CompiledFunctionPointer.Invoke(self, state);
        }

        [BurstCompile]
        internal struct SendRpc : IJobChunk
        {
            public RpcCommandRequest<PridaLor_PlayerAdmissionResultRpcSerializer, EVTATOR.PlayerAdmissionResultRpc>.SendRpcData data;
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                // Only the chunk and its unfiltered index are handed on to the send data.
                data.Execute(chunk, unfilteredChunkIndex);
            }
        }

        internal static class CompiledFunctionPointer
        {
            /// <summary>
            /// Static, so every instance of this system shares one compiled pointer.
            /// </summary>
            static IntPtr Pointer;
            static void ClearFunctionPointer()
            {
                Pointer = System.IntPtr.Zero;
            }
            
            [BurstDiscard]
            static void GetFunctionPointerDiscard(ref IntPtr ptr)
            {
                // Compiles the pointer only when the cache is still Zero.
                if (Pointer == IntPtr.Zero)
                {
                    Pointer = BurstCompiler.CompileFunctionPointer<OnUpdateDelegate>(InvokeOnUpdate).Value;
                }
                ptr = Pointer;
            }
        
            static IntPtr GetFunctionPointer()
            {
                IntPtr ptr = IntPtr.Zero;
                GetFunctionPointerDiscard(ref ptr);
                return ptr;
            }

            /// <summary>
            /// Runs the system's update through the compiled pointer; self and state point at the
            /// system and the SystemState it updates with.
            /// </summary>
            internal static void Invoke(IntPtr self, IntPtr state)
            {
                // Each call converts the pointer into a delegate again before invoking it.
                Marshal.GetDelegateForFunctionPointer<OnUpdateDelegate>(GetFunctionPointer())(self, state);
            }

            static unsafe void InvokeOnUpdate(IntPtr self, IntPtr state)
            {
                // Operates in place on the system at self, so OnUpdate's writes persist.
                System.Runtime.CompilerServices.Unsafe.AsRef<PridaLor_PlayerAdmissionResultRpcRpcCommandRequestSystem>((void*)self)
                    .OnUpdate(ref System.Runtime.CompilerServices.Unsafe.AsRef<SystemState>((void*)state));
            }
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void OnUpdateDelegate(IntPtr self, IntPtr state);
    }
}
namespace PridaLor
{
    [BurstCompile]
    internal struct PridaLor_PlayerNameRpcSerializer : IComponentData, IQueryTypeParameter, IRpcCommandSerializer<EVTATOR.PlayerNameRpc>
    {
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in EVTATOR.PlayerNameRpc data)
        {
            // Six fields in order: two 64-size strings, then a 128-size ArenaId, then two more
            // 64-size strings, then a byte. Deserialize mirrors this exactly, including ArenaId's
            // larger size; reading it at the smaller size would misalign every field after it.
            writer.WriteFixedString64(data.Name);
            writer.WriteFixedString64(data.ClientVersion);
            writer.WriteFixedString128(data.ArenaId);
            writer.WriteFixedString64(data.GroupKey);
            writer.WriteFixedString64(data.Credential);
            // One byte, so any value from 0 to 255 round-trips unchanged.
            writer.WriteByte(data.RequestTeamChange);
        }
        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref EVTATOR.PlayerNameRpc data)
        {
            // Reads fields in the exact order Serialize wrote them.
            data.Name = reader.ReadFixedString64();
            data.ClientVersion = reader.ReadFixedString64();
            // Must stay the 128-size read to match the write of ArenaId.
            data.ArenaId = reader.ReadFixedString128();
            data.GroupKey = reader.ReadFixedString64();
            data.Credential = reader.ReadFixedString64();
            // The last byte of the payload; it is read only after all five strings.
            data.RequestTeamChange = reader.ReadByte();
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            // Creates the received PlayerNameRpc as a request component through RpcExecutor.
            RpcExecutor.ExecuteCreateRequestComponent<PridaLor_PlayerNameRpcSerializer, EVTATOR.PlayerNameRpc>(ref parameters);
        }
        /// <summary>
        /// Shared by every CompileExecute call on this serializer.
        /// </summary>
        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer = new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);
        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }
    }
}
namespace PridaLor
{
    [BurstCompile]
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    [CreateAfter(typeof(RpcSystem))]
    internal partial struct PridaLor_PlayerNameRpcRpcCommandRequestSystem : ISystem
    {
        /// <summary>
        /// Send state for PlayerNameRpc; valid only after OnCreate.
        /// </summary>
        RpcCommandRequest<PridaLor_PlayerNameRpcSerializer, EVTATOR.PlayerNameRpc> m_Request;
        public void OnCreate(ref SystemState state)
        {
            m_Request.OnCreate(ref state);
        }
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Packs this frame's send data and queues the chunk job after prior work.
            var sendJob = new SendRpc
            {
                data = m_Request.InitJobData(ref state),
            }.Schedule(m_Request.Query, state.Dependency);
            // Later readers of these components now depend on this send job.
            state.Dependency = sendJob;
        }
        [BurstCompile]
        [MonoPInvokeCallback(typeof(SystemBaseDelegates.Function))]
        internal static void __codegen__OnUpdate(IntPtr self, IntPtr state)
        {
            CompiledFunctionPointer.Invoke(self, state);
        }

        [BurstCompile]
        internal struct SendRpc : IJobChunk
        {
            public RpcCommandRequest<PridaLor_PlayerNameRpcSerializer, EVTATOR.PlayerNameRpc>.SendRpcData data;
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                // Per-chunk forwarding only; no work is done here beyond the call.
                data.Execute(chunk, unfilteredChunkIndex);
            }
        }

        internal static class CompiledFunctionPointer
        {
            /// <summary>
            /// Cache for this system's compiled update; it is reset only through
            /// ClearFunctionPointer.
            /// </summary>
            static IntPtr Pointer;
            static void ClearFunctionPointer()
            {
                Pointer = System.IntPtr.Zero;
            }
            
            [BurstDiscard]
            static void GetFunctionPointerDiscard(ref IntPtr ptr)
            {
                // The first managed lookup compiles InvokeOnUpdate; later lookups reuse it.
                if (Pointer == IntPtr.Zero)
                {
                    Pointer = BurstCompiler.CompileFunctionPointer<OnUpdateDelegate>(InvokeOnUpdate).Value;
                }
                ptr = Pointer;
            }
        
            static IntPtr GetFunctionPointer()
            {
                // Returns Zero if the discarded lookup body did not run.
                IntPtr ptr = IntPtr.Zero;
                GetFunctionPointerDiscard(ref ptr);
                return ptr;
            }

            /// <summary>
            /// Runs the system's update through the compiled pointer; self and state point at the
            /// system and the SystemState it updates with.
            /// </summary>
            internal static void Invoke(IntPtr self, IntPtr state)
            {
                Marshal.GetDelegateForFunctionPointer<OnUpdateDelegate>(GetFunctionPointer())(self, state);
            }

            static unsafe void InvokeOnUpdate(IntPtr self, IntPtr state)
            {
                // Views self and state as references to the live system and SystemState, not
                // copies.
                System.Runtime.CompilerServices.Unsafe.AsRef<PridaLor_PlayerNameRpcRpcCommandRequestSystem>((void*)self)
                    .OnUpdate(ref System.Runtime.CompilerServices.Unsafe.AsRef<SystemState>((void*)state));
            }
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void OnUpdateDelegate(IntPtr self, IntPtr state);
    }
}
namespace PridaLor
{
    [BurstCompile]
    internal struct PridaLor_PlayerRespawnRpcSerializer : IComponentData, IQueryTypeParameter, IRpcCommandSerializer<EVTATOR.PlayerRespawnRpc>
    {
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in EVTATOR.PlayerRespawnRpc data)
        {
            // The whole payload is the 4-byte DeathSequence.
            writer.WriteUInt(data.DeathSequence);
        }
        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref EVTATOR.PlayerRespawnRpc data)
        {
            // Reads the same 4 bytes back as a uint.
            data.DeathSequence = reader.ReadUInt();
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            // Hands receipt to RpcExecutor, which builds a PlayerRespawnRpc request from the
            // payload.
            RpcExecutor.ExecuteCreateRequestComponent<PridaLor_PlayerRespawnRpcSerializer, EVTATOR.PlayerRespawnRpc>(ref parameters);
        }
        /// <summary>
        /// Created once and returned unchanged by CompileExecute.
        /// </summary>
        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer = new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);
        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }
    }
}
namespace PridaLor
{
    [BurstCompile]
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    [CreateAfter(typeof(RpcSystem))]
    internal partial struct PridaLor_PlayerRespawnRpcRpcCommandRequestSystem : ISystem
    {
        /// <summary>
        /// Send state for PlayerRespawnRpc, set up in OnCreate.
        /// </summary>
        RpcCommandRequest<PridaLor_PlayerRespawnRpcSerializer, EVTATOR.PlayerRespawnRpc> m_Request;
        public void OnCreate(ref SystemState state)
        {
            m_Request.OnCreate(ref state);
        }
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Queues one chunk job per update over the request query, after existing dependencies.
            var sendJob = new SendRpc
            {
                data = m_Request.InitJobData(ref state),
            }.Schedule(m_Request.Query, state.Dependency);
            // Keeps the frame's dependency chain including the send job.
            state.Dependency = sendJob;
        }
        [BurstCompile]
        [MonoPInvokeCallback(typeof(SystemBaseDelegates.Function))]
        internal static void __codegen__OnUpdate(IntPtr self, IntPtr state)
        {
            CompiledFunctionPointer.Invoke(self, state);
        }

        [BurstCompile]
        internal struct SendRpc : IJobChunk
        {
            public RpcCommandRequest<PridaLor_PlayerRespawnRpcSerializer, EVTATOR.PlayerRespawnRpc>.SendRpcData data;
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                data.Execute(chunk, unfilteredChunkIndex);
            }
        }

        internal static class CompiledFunctionPointer
        {
            /// <summary>
            /// One cached pointer for all instances of this system.
            /// </summary>
            static IntPtr Pointer;
            static void ClearFunctionPointer()
            {
                Pointer = System.IntPtr.Zero;
            }
            
            [BurstDiscard]
            static void GetFunctionPointerDiscard(ref IntPtr ptr)
            {
                if (Pointer == IntPtr.Zero)
                {
                    // Compiled lazily on the first managed lookup.
                    Pointer = BurstCompiler.CompileFunctionPointer<OnUpdateDelegate>(InvokeOnUpdate).Value;
                }
                ptr = Pointer;
            }
        
            static IntPtr GetFunctionPointer()
            {
                IntPtr ptr = IntPtr.Zero;
                GetFunctionPointerDiscard(ref ptr);
                return ptr;
            }

            /// <summary>
            /// Runs the system's update through the compiled pointer; self and state point at the
            /// system and the SystemState it updates with.
            /// </summary>
            internal static void Invoke(IntPtr self, IntPtr state)
            {
                // Converts the cached pointer to a delegate and calls it.
                Marshal.GetDelegateForFunctionPointer<OnUpdateDelegate>(GetFunctionPointer())(self, state);
            }

            static unsafe void InvokeOnUpdate(IntPtr self, IntPtr state)
            {
                // Calls OnUpdate on the system living at self, so state changes are kept.
                System.Runtime.CompilerServices.Unsafe.AsRef<PridaLor_PlayerRespawnRpcRpcCommandRequestSystem>((void*)self)
                    .OnUpdate(ref System.Runtime.CompilerServices.Unsafe.AsRef<SystemState>((void*)state));
            }
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void OnUpdateDelegate(IntPtr self, IntPtr state);
    }
}
namespace PridaLor
{
    [BurstCompile]
    internal struct PridaLor_PublicServerInviteResultRpcSerializer : IComponentData, IQueryTypeParameter, IRpcCommandSerializer<EVTATOR.PublicServerInviteResultRpc>
    {
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in EVTATOR.PublicServerInviteResultRpc data)
        {
            // The whole payload is one byte. Only Code values 0 to 255 survive the cast.
            writer.WriteByte((byte) data.Code);
        }
        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref EVTATOR.PublicServerInviteResultRpc data)
        {
            // Any byte value casts back, named member or not.
            data.Code = (EVTATOR.PublicServerInviteResultCode) reader.ReadByte();
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            // On receipt, builds a request component holding the decoded
            // PublicServerInviteResultRpc.
            RpcExecutor.ExecuteCreateRequestComponent<PridaLor_PublicServerInviteResultRpcSerializer, EVTATOR.PublicServerInviteResultRpc>(ref parameters);
        }
        /// <summary>
        /// Static, so every serializer value returns the same function pointer.
        /// </summary>
        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer = new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);
        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }
    }
}
namespace PridaLor
{
    [BurstCompile]
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup))]
    [CreateAfter(typeof(RpcSystem))]
    internal partial struct PridaLor_PublicServerInviteResultRpcRpcCommandRequestSystem : ISystem
    {
        /// <summary>
        /// Request state for invite results; OnCreate must run before OnUpdate.
        /// </summary>
        RpcCommandRequest<PridaLor_PublicServerInviteResultRpcSerializer, EVTATOR.PublicServerInviteResultRpc> m_Request;
        public void OnCreate(ref SystemState state)
        {
            m_Request.OnCreate(ref state);
        }
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Schedules sending over the matching chunks, following prior work.
            var sendJob = new SendRpc
            {
                data = m_Request.InitJobData(ref state),
            }.Schedule(m_Request.Query, state.Dependency);
            // Without this, systems after this one would not wait for the send job.
            state.Dependency = sendJob;
        }
        [BurstCompile]
        [MonoPInvokeCallback(typeof(SystemBaseDelegates.Function))]
        internal static void __codegen__OnUpdate(IntPtr self, IntPtr state)
        {
            CompiledFunctionPointer.Invoke(self, state);
        }

        [BurstCompile]
        internal struct SendRpc : IJobChunk
        {
            public RpcCommandRequest<PridaLor_PublicServerInviteResultRpcSerializer, EVTATOR.PublicServerInviteResultRpc>.SendRpcData data;
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                // Passes each chunk on; the enabled-mask arguments are ignored here.
                data.Execute(chunk, unfilteredChunkIndex);
            }
        }

        internal static class CompiledFunctionPointer
        {
            /// <summary>
            /// Zero until the first managed lookup compiles the update.
            /// </summary>
            static IntPtr Pointer;
            static void ClearFunctionPointer()
            {
                Pointer = System.IntPtr.Zero;
            }
            
            [BurstDiscard]
            static void GetFunctionPointerDiscard(ref IntPtr ptr)
            {
                if (Pointer == IntPtr.Zero)
                {
                    // Compiles and stores the pointer once per reset of the cache.
                    Pointer = BurstCompiler.CompileFunctionPointer<OnUpdateDelegate>(InvokeOnUpdate).Value;
                }
                ptr = Pointer;
            }
        
            static IntPtr GetFunctionPointer()
            {
                IntPtr ptr = IntPtr.Zero;
                GetFunctionPointerDiscard(ref ptr);
                return ptr;
            }

            /// <summary>
            /// Runs the system's update through the compiled pointer; self and state point at the
            /// system and the SystemState it updates with.
            /// </summary>
            internal static void Invoke(IntPtr self, IntPtr state)
            {
                // Resolves the delegate fresh on each call and runs it.
                Marshal.GetDelegateForFunctionPointer<OnUpdateDelegate>(GetFunctionPointer())(self, state);
            }

            static unsafe void InvokeOnUpdate(IntPtr self, IntPtr state)
            {
                // Reinterprets the raw pointers as references, so OnUpdate mutates the real system
                // and state.
                System.Runtime.CompilerServices.Unsafe.AsRef<PridaLor_PublicServerInviteResultRpcRpcCommandRequestSystem>((void*)self)
                    .OnUpdate(ref System.Runtime.CompilerServices.Unsafe.AsRef<SystemState>((void*)state));
            }
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void OnUpdateDelegate(IntPtr self, IntPtr state);
    }
}

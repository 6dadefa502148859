// Part of the Unity stand-in: Unity.Entities command-buffer systems and their singletons (see README, stubs/).
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>The singleton of a command-buffer system: hands out buffers that the system plays back.</summary>
    public interface IECBSingleton
    {
        void SetPendingBufferList(ref List<EntityCommandBuffer> buffers);
    }

    public static class ECBExtensionMethods
    {
        /// <summary>Puts a command-buffer system's singleton (sharing its pending list) on the system's entity.</summary>
        public static void RegisterSingleton<T>(this ComponentSystemBase system, ref List<EntityCommandBuffer> pendingBuffers, WorldUnmanaged world)
            where T : struct, IComponentData, IECBSingleton
        {
            var singleton = default(T);
            singleton.SetPendingBufferList(ref pendingBuffers);
            system.EntityManager.AddComponentData(system.m_State.m_SystemEntity, singleton);
            system.EntityManager.SetName(system.m_State.m_SystemEntity, typeof(T).FullName);
        }
    }

    /// <summary>Plays back, when it updates, every buffer created from it since its last update, in creation order.</summary>
    public abstract class EntityCommandBufferSystem : SystemBase
    {
        List<EntityCommandBuffer> m_PendingBuffers = new List<EntityCommandBuffer>();

        public ref List<EntityCommandBuffer> PendingBuffers => ref m_PendingBuffers;

        public EntityCommandBuffer CreateCommandBuffer() => CreateCommandBuffer(ref m_PendingBuffers, Allocator.Persistent, World.Unmanaged);

        /// <summary>
        /// The world argument is ignored in this stub, so a buffer keeps no record of the system
        /// that created it; Unity reads the world's executing system and stores it on the new
        /// buffer.
        /// </summary>
        public static EntityCommandBuffer CreateCommandBuffer(ref List<EntityCommandBuffer> pendingBuffers, Allocator allocator, WorldUnmanaged world)
        {
            var buffer = new EntityCommandBuffer(allocator);
            pendingBuffers.Add(buffer);
            return buffer;
        }

        protected override void OnUpdate()
        {
            while (m_PendingBuffers.Count > 0)
            {
                var buffers = m_PendingBuffers.ToArray();
                m_PendingBuffers.Clear();
                foreach (var buffer in buffers)
                {
                    try
                    {
                        if (buffer.IsCreated)
                            buffer.Playback(EntityManager);
                    }
                    catch (System.Exception e)
                    {
                        SystemState.Log(e);
                    }
                    finally
                    {
                        buffer.Dispose();
                    }
                }
            }
        }
    }

    /// <summary>The singleton shape every built-in command-buffer system uses.</summary>
    internal struct CommandBufferSingletonData
    {
        internal List<EntityCommandBuffer> m_Pending;

        public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) =>
            EntityCommandBufferSystem.CreateCommandBuffer(ref m_Pending, Allocator.Persistent, world);
    }

    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(UpdateWorldTimeSystem))]
    public partial class BeginInitializationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            CommandBufferSingletonData m_Data;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => m_Data.CreateCommandBuffer(world);
            public void SetPendingBufferList(ref List<EntityCommandBuffer> buffers) => m_Data.m_Pending = buffers;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            this.RegisterSingleton<Singleton>(ref PendingBuffers, World.Unmanaged);
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderLast = true)]
    public partial class EndInitializationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            CommandBufferSingletonData m_Data;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => m_Data.CreateCommandBuffer(world);
            public void SetPendingBufferList(ref List<EntityCommandBuffer> buffers) => m_Data.m_Pending = buffers;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            this.RegisterSingleton<Singleton>(ref PendingBuffers, World.Unmanaged);
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateBefore(typeof(FixedStepSimulationSystemGroup))]
    public partial class BeginSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            CommandBufferSingletonData m_Data;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => m_Data.CreateCommandBuffer(world);
            public void SetPendingBufferList(ref List<EntityCommandBuffer> buffers) => m_Data.m_Pending = buffers;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            this.RegisterSingleton<Singleton>(ref PendingBuffers, World.Unmanaged);
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public partial class EndSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            CommandBufferSingletonData m_Data;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => m_Data.CreateCommandBuffer(world);
            public void SetPendingBufferList(ref List<EntityCommandBuffer> buffers) => m_Data.m_Pending = buffers;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            this.RegisterSingleton<Singleton>(ref PendingBuffers, World.Unmanaged);
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderFirst = true)]
    public partial class BeginFixedStepSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            CommandBufferSingletonData m_Data;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => m_Data.CreateCommandBuffer(world);
            public void SetPendingBufferList(ref List<EntityCommandBuffer> buffers) => m_Data.m_Pending = buffers;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            this.RegisterSingleton<Singleton>(ref PendingBuffers, World.Unmanaged);
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderLast = true)]
    public partial class EndFixedStepSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            CommandBufferSingletonData m_Data;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => m_Data.CreateCommandBuffer(world);
            public void SetPendingBufferList(ref List<EntityCommandBuffer> buffers) => m_Data.m_Pending = buffers;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            this.RegisterSingleton<Singleton>(ref PendingBuffers, World.Unmanaged);
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.Presentation | WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.LocalSimulation)]
    [UpdateInGroup(typeof(PresentationSystemGroup), OrderFirst = true)]
    public partial class BeginPresentationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData, IECBSingleton
        {
            CommandBufferSingletonData m_Data;
            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world) => m_Data.CreateCommandBuffer(world);
            public void SetPendingBufferList(ref List<EntityCommandBuffer> buffers) => m_Data.m_Pending = buffers;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            this.RegisterSingleton<Singleton>(ref PendingBuffers, World.Unmanaged);
        }
    }
}

// Part of the Unity stand-in: Unity.Entities systems, their state and the attributes that place them (see README, stubs/).
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Core;
using Unity.Jobs;

namespace Unity.Entities
{
    /// <summary>An unmanaged system: a struct whose fields live as long as the system.</summary>
    public interface ISystem
    {
        void OnCreate(ref SystemState state) { }
        void OnUpdate(ref SystemState state) { }
        void OnDestroy(ref SystemState state) { }
    }

    public interface ISystemStartStop
    {
        void OnStartRunning(ref SystemState state);
        void OnStopRunning(ref SystemState state);
    }

    /// <summary>Names one system of one world.</summary>
    public readonly struct SystemHandle : IEquatable<SystemHandle>
    {
        internal readonly ComponentSystemBase m_System;

        internal SystemHandle(ComponentSystemBase system) { m_System = system; }

        public bool Equals(SystemHandle other) => m_System == other.m_System;
        public override bool Equals(object obj) => obj is SystemHandle h && Equals(h);
        public override int GetHashCode() => m_System?.GetHashCode() ?? 0;
        public static bool operator ==(SystemHandle a, SystemHandle b) => a.Equals(b);
        public static bool operator !=(SystemHandle a, SystemHandle b) => !a.Equals(b);

        /// <summary>The system's own entity (where system singletons live).</summary>
        internal Entity Entity => m_System?.m_State.m_SystemEntity ?? Entity.Null;
        internal ComponentSystemBase System => m_System;
    }

    /// <summary>
    /// The state a system works through: its world, its update requirements and its dependency.
    /// SystemAPI answers for the system whose state is current (the one creating or updating).
    /// </summary>
    public sealed class SystemState
    {
        [ThreadStatic] static SystemState s_Current;

        internal World m_World;
        internal ComponentSystemBase m_System;
        internal Type m_SystemType;
        internal Entity m_SystemEntity;
        internal readonly List<EntityQuery> m_RequiredQueries = new List<EntityQuery>();
        internal readonly List<EntityQuery[]> m_RequiredAny = new List<EntityQuery[]>();
        internal bool m_Running;

        internal static SystemState Current => s_Current
            ?? throw new InvalidOperationException("SystemAPI is used outside of a system's OnCreate/OnUpdate/OnDestroy.");

        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Here this is a plain stored handle that nothing combines with the jobs of other systems,
        /// unlike Unity, which works out each system's dependency from the component types it reads
        /// and writes.
        /// </summary>
        public JobHandle Dependency { get; set; }
        public World World => m_World;
        public WorldUnmanaged WorldUnmanaged => m_World.Unmanaged;
        public EntityManager EntityManager => m_World.EntityManager;
        public SystemHandle SystemHandle => new SystemHandle(m_System);
        public string DebugName => m_SystemType?.FullName;

        /// <summary>
        /// This has no effect here, since the stub's JobHandle.Complete is empty and jobs run as
        /// soon as they are scheduled; in Unity it blocks until the system's scheduled jobs finish.
        /// </summary>
        public void CompleteDependency() => Dependency.Complete();

        public void RequireForUpdate<T>()
        {
            var spec = new QuerySpec { Options = EntityQueryOptions.IncludeSystems };
            spec.AddAll(typeof(T));
            m_RequiredQueries.Add(new EntityQuery(m_World.m_Store, spec));
        }

        public void RequireForUpdate(EntityQuery query) => m_RequiredQueries.Add(query);

        public void RequireAnyForUpdate(params EntityQuery[] queries) => m_RequiredAny.Add(queries);

        /// <summary>True when every required query matches something (a system with none always runs).</summary>
        public bool ShouldRunSystem()
        {
            foreach (var q in m_RequiredQueries)
                if (q.IsEmpty)
                    return false;
            foreach (var set in m_RequiredAny)
            {
                bool any = false;
                foreach (var q in set)
                    if (!q.IsEmpty) { any = true; break; }
                if (!any)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each call creates a new query through the EntityManager, whereas Unity's system
        /// GetEntityQuery hands back the system's existing query when one with the same components
        /// was already made.
        /// </summary>
        public EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => EntityManager.CreateEntityQuery(componentTypes);
        public EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => EntityManager.CreateEntityQuery(queryDesc);
        public EntityQuery GetEntityQuery(in EntityQueryBuilder builder) => EntityManager.CreateEntityQuery(builder);

        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) => new ComponentLookup<T>(m_World.m_Store, isReadOnly);
        public BufferLookup<T> GetBufferLookup<T>(bool isReadOnly = false) where T : struct, IBufferElementData => new BufferLookup<T>(m_World.m_Store, isReadOnly);
        public BufferTypeHandle<T> GetBufferTypeHandle<T>(bool isReadOnly = false) where T : struct, IBufferElementData => new BufferTypeHandle<T>(m_World.m_Store, isReadOnly);

        /// <summary>Runs a system callback with this state current for SystemAPI.</summary>
        internal void Run(Action action)
        {
            var previous = s_Current;
            s_Current = this;
            try
            {
                action();
            }
            finally
            {
                s_Current = previous;
            }
        }

        internal static void Log(Exception e) => UnityEngine.Debug.LogException(e);
    }

    /// <summary>The common base of managed systems (and the holder of unmanaged ones).</summary>
    public abstract class ComponentSystemBase
    {
        internal SystemState m_State;

        internal void Initialize(World world, Type type)
        {
            m_State = new SystemState { m_World = world, m_System = this, m_SystemType = type };
            var entity = world.m_Store.Create();
            world.m_Store.IsSystem[entity.Index] = true;
            world.m_Store.Names[entity.Index] = type.Name;
            m_State.m_SystemEntity = entity;
        }

        public World World => m_State?.m_World;
        public EntityManager EntityManager => m_State.EntityManager;
        public SystemHandle SystemHandle => new SystemHandle(this);
        public ref SystemState CheckedStateRef => ref m_State;

        public bool Enabled
        {
            get => m_State.Enabled;
            set => m_State.Enabled = value;
        }

        protected virtual void OnCreate() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }

        internal virtual void CallOnCreate() => OnCreate();
        internal virtual void CallOnDestroy() => OnDestroy();
        internal virtual void CallOnStartRunning() => OnStartRunning();
        internal virtual void CallOnStopRunning() => OnStopRunning();
        internal abstract void CallOnUpdate();

        internal void CreateInternal() => m_State.Run(CallOnCreate);

        internal void DestroyInternal()
        {
            if (m_State.m_Running)
            {
                m_State.m_Running = false;
                m_State.Run(CallOnStopRunning);
            }
            m_State.Run(CallOnDestroy);
            m_State.m_World.m_Store.Destroy(m_State.m_SystemEntity);
        }

        public bool ShouldRunSystem() => m_State.ShouldRunSystem();

        /// <summary>Runs the system once if it is enabled and its requirements are met.</summary>
        public void Update()
        {
            var state = m_State;
            if (state.Enabled && state.ShouldRunSystem())
            {
                if (!state.m_Running)
                {
                    state.m_Running = true;
                    state.Run(CallOnStartRunning);
                }
                // OnUpdate runs here with no dependency work around it, whereas Unity completes
                // and combines the system's job dependencies before and after the call.
                state.Run(CallOnUpdate);
            }
            else if (state.m_Running)
            {
                state.m_Running = false;
                state.Run(CallOnStopRunning);
            }
        }

        public EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => m_State.GetEntityQuery(componentTypes);
        public EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => m_State.GetEntityQuery(queryDesc);
        public EntityQuery GetEntityQuery(in EntityQueryBuilder builder) => m_State.GetEntityQuery(builder);
        public void RequireForUpdate<T>() => m_State.RequireForUpdate<T>();
        public void RequireForUpdate(EntityQuery query) => m_State.RequireForUpdate(query);
        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) => m_State.GetComponentLookup<T>(isReadOnly);
        public BufferLookup<T> GetBufferLookup<T>(bool isReadOnly = false) where T : struct, IBufferElementData => m_State.GetBufferLookup<T>(isReadOnly);

        public override string ToString() => GetType().Name;
    }

    /// <summary>A managed system.</summary>
    public abstract class SystemBase : ComponentSystemBase
    {
        public JobHandle Dependency
        {
            get => m_State.Dependency;
            set => m_State.Dependency = value;
        }

        protected abstract void OnUpdate();

        internal override void CallOnUpdate() => OnUpdate();
    }

    /// <summary>Holds an ISystem struct (boxed, so its fields persist) and calls it.</summary>
    internal sealed class UnmanagedSystem : ComponentSystemBase
    {
        internal readonly ISystem m_System;

        public UnmanagedSystem(ISystem system) { m_System = system; }

        internal ref T Ref<T>() where T : struct => ref System.Runtime.CompilerServices.Unsafe.Unbox<T>(m_System);

        internal override void CallOnCreate() => m_System.OnCreate(ref m_State);
        internal override void CallOnUpdate() => m_System.OnUpdate(ref m_State);
        internal override void CallOnDestroy() => m_System.OnDestroy(ref m_State);

        internal override void CallOnStartRunning()
        {
            if (m_System is ISystemStartStop startStop)
                startStop.OnStartRunning(ref m_State);
        }

        internal override void CallOnStopRunning()
        {
            if (m_System is ISystemStartStop startStop)
                startStop.OnStopRunning(ref m_State);
        }

        public override string ToString() => m_System.GetType().Name;
    }

    [Flags]
    public enum WorldSystemFilterFlags : uint
    {
        /// <summary>Takes the default of the group the system is in (client, server and local simulation at the root).</summary>
        Default = 1 << 0,
        /// <summary>
        /// Only these flags are stood in, whereas Unity also defines others, such as Disabled and
        /// Editor.
        /// </summary>
        Presentation = 1 << 7,
        ServerSimulation = 1 << 8,
        ClientSimulation = 1 << 9,
        ThinClientSimulation = 1 << 10,
        LocalSimulation = 1 << 11,
        All = ~0u,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateInGroupAttribute : Attribute
    {
        public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
        public Type GroupType { get; }
        public bool OrderFirst { get; set; }
        public bool OrderLast { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateBeforeAttribute : Attribute
    {
        public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; }
        public Type SystemType { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateAfterAttribute : Attribute
    {
        public UpdateAfterAttribute(Type systemType) { SystemType = systemType; }
        public Type SystemType { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class CreateAfterAttribute : Attribute
    {
        public CreateAfterAttribute(Type systemType) { SystemType = systemType; }
        public Type SystemType { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class CreateBeforeAttribute : Attribute
    {
        public CreateBeforeAttribute(Type systemType) { SystemType = systemType; }
        public Type SystemType { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Assembly)]
    public sealed class DisableAutoCreationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WorldSystemFilterAttribute : Attribute
    {
        public readonly WorldSystemFilterFlags FilterFlags;
        public readonly WorldSystemFilterFlags ChildDefaultFilterFlags;

        public WorldSystemFilterAttribute(WorldSystemFilterFlags flags, WorldSystemFilterFlags childDefaultFlags = WorldSystemFilterFlags.Default)
        {
            FilterFlags = flags;
            ChildDefaultFilterFlags = childDefaultFlags;
        }
    }

    /// <summary>The attribute an ISystem's generated update entry point carries.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallback : Attribute
    {
        /// <summary>
        /// Unity's counterpart is MonoPInvokeCallbackAttribute in the AOT namespace, not a type of
        /// Unity.Entities.
        /// </summary>
        public MonoPInvokeCallback(Type type) { Type = type; }
        public Type Type { get; }
    }

    public static class SystemBaseDelegates
    {
        public delegate void Function(IntPtr systemPtr, IntPtr state);
    }
}

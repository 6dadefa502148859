// Part of the Unity stand-in: Unity.Entities worlds and world time (see README, stubs/).
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Core;

namespace Unity.Core
{
    /// <summary>A world's time: seconds since it started and the length of the current step.</summary>
    public readonly struct TimeData
    {
        public readonly double ElapsedTime;
        public readonly float DeltaTime;

        public TimeData(double elapsedTime, float deltaTime)
        {
            ElapsedTime = elapsedTime;
            DeltaTime = deltaTime;
        }
    }
}

namespace Unity.Entities
{
    [Flags]
    public enum WorldFlags
    {
        None = 0,
        Live = 1,
        Editor = 1 << 1 | Live,
        Game = 1 << 2 | Live,
        Simulation = 1 << 3,
        Conversion = 1 << 4 | Simulation,
        Staging = 1 << 5,
        Shadow = 1 << 6,
        Streaming = 1 << 7,
        GameServer = 1 << 10 | Game,
        GameClient = 1 << 11 | Game,
        GameThinClient = 1 << 12 | Game,
    }

    /// <summary>A read-only view of a list that enumerates without allocating.</summary>
    public readonly struct NoAllocReadOnlyCollection<T> : IReadOnlyList<T>
    {
        readonly List<T> m_List;

        internal NoAllocReadOnlyCollection(List<T> list) { m_List = list; }

        public int Count => m_List.Count;
        public T this[int index] => m_List[index];
        public List<T>.Enumerator GetEnumerator() => m_List.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => m_List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_List.GetEnumerator();
    }

    /// <summary>A world: an entity store, its systems and its time.</summary>
    public class World : IDisposable
    {
        static readonly List<World> s_All = new List<World>();

        public static NoAllocReadOnlyCollection<World> All => new NoAllocReadOnlyCollection<World>(s_All);
        public static World DefaultGameObjectInjectionWorld { get; set; }

        internal readonly EntityStore m_Store;
        internal readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        internal readonly Dictionary<Type, ComponentSystemBase> m_SystemsByType = new Dictionary<Type, ComponentSystemBase>();
        readonly Stack<TimeData> m_TimeStack = new Stack<TimeData>();
        /// <summary>
        /// The world's time is kept in this field alone, so SetTime and PushTime write only here,
        /// whereas Unity keeps it on a WorldTime singleton entity of the world.
        /// </summary>
        TimeData m_Time;

        public World(string name, WorldFlags flags = WorldFlags.Simulation)
        {
            Name = name;
            Flags = flags;
            m_Store = new EntityStore(this);
            IsCreated = true;
            s_All.Add(this);
        }

        public string Name { get; }
        public WorldFlags Flags { get; }
        public bool IsCreated { get; private set; }
        public EntityManager EntityManager => new EntityManager(m_Store);
        public WorldUnmanaged Unmanaged => new WorldUnmanaged(this);

        /// <summary>Longest step the fixed-rate groups catch up in one frame.</summary>
        public float MaximumDeltaTime { get; set; } = 1f / 3f;

        public TimeData Time => m_Time;
        public void SetTime(TimeData newTimeData) => m_Time = newTimeData;

        public void PushTime(TimeData newTimeData)
        {
            m_TimeStack.Push(m_Time);
            m_Time = newTimeData;
        }

        public void PopTime() => m_Time = m_TimeStack.Pop();

        public override string ToString() => Name;

        // ---- systems ----

        internal ComponentSystemBase GetOrCreateSystemInternal(Type type)
        {
            if (m_SystemsByType.TryGetValue(type, out var existing))
                return existing;
            return CreateSystemInternal(type);
        }

        internal ComponentSystemBase CreateSystemInternal(Type type)
        {
            if (!IsCreated)
                throw new InvalidOperationException($"World '{Name}' is disposed.");
            ComponentSystemBase system;
            if (typeof(ComponentSystemBase).IsAssignableFrom(type))
                system = (ComponentSystemBase)Activator.CreateInstance(type, true);
            else if (type.IsValueType && typeof(ISystem).IsAssignableFrom(type))
                system = new UnmanagedSystem((ISystem)Activator.CreateInstance(type));
            else
                throw new ArgumentException($"{type} is neither a ComponentSystemBase nor an ISystem struct.");
            system.Initialize(this, type);
            m_Systems.Add(system);
            if (!m_SystemsByType.ContainsKey(type))
                m_SystemsByType.Add(type, system);
            system.CreateInternal();
            return system;
        }

        internal ComponentSystemBase GetExistingSystemInternal(Type type) =>
            m_SystemsByType.TryGetValue(type, out var system) ? system : null;

        public SystemHandle GetOrCreateSystem<T>() => GetOrCreateSystemInternal(typeof(T)).SystemHandle;
        public SystemHandle GetOrCreateSystem(Type type) => GetOrCreateSystemInternal(type).SystemHandle;
        public SystemHandle CreateSystem<T>() => CreateSystemInternal(typeof(T)).SystemHandle;
        public SystemHandle GetExistingSystem<T>() => GetExistingSystemInternal(typeof(T))?.SystemHandle ?? default;

        public T GetOrCreateSystemManaged<T>() where T : ComponentSystemBase => (T)GetOrCreateSystemInternal(typeof(T));
        public T CreateSystemManaged<T>() where T : ComponentSystemBase => (T)CreateSystemInternal(typeof(T));
        public T GetExistingSystemManaged<T>() where T : ComponentSystemBase => (T)GetExistingSystemInternal(typeof(T));

        /// <summary>Updates the root groups: initialization, simulation, presentation.</summary>
        public void Update()
        {
            GetExistingSystemManaged<InitializationSystemGroup>()?.Update();
            GetExistingSystemManaged<SimulationSystemGroup>()?.Update();
            GetExistingSystemManaged<PresentationSystemGroup>()?.Update();
        }

        public void Dispose()
        {
            if (!IsCreated)
                return;
            for (int i = m_Systems.Count - 1; i >= 0; i--)
            {
                try
                {
                    m_Systems[i].DestroyInternal();
                }
                catch (Exception e)
                {
                    SystemState.Log(e);
                }
            }
            // Apart from the system entities destroyed above, the entity store is not emptied
            // here, whereas Unity's Dispose also disposes the world's EntityManager and every
            // entity in it.
            m_Systems.Clear();
            m_SystemsByType.Clear();
            IsCreated = false;
            s_All.Remove(this);
            if (DefaultGameObjectInjectionWorld == this)
                DefaultGameObjectInjectionWorld = null;
        }
    }

    /// <summary>The unmanaged face of a world (a handle on it).</summary>
    public readonly struct WorldUnmanaged
    {
        internal readonly World m_World;

        internal WorldUnmanaged(World world) { m_World = world; }

        public WorldFlags Flags => m_World.Flags;
        public TimeData Time => m_World.Time;
        public EntityManager EntityManager => m_World.EntityManager;
        public string Name => m_World.Name;
        public bool IsCreated => m_World != null && m_World.IsCreated;

        public SystemHandle GetExistingUnmanagedSystem<T>() where T : struct, ISystem => m_World.GetExistingSystem<T>();

        /// <summary>The state of a system of this world.</summary>
        public ref SystemState ResolveSystemStateRef(SystemHandle handle) => ref handle.m_System.m_State;

        /// <summary>The struct of an ISystem of this world, by reference (changes stay in the system).</summary>
        public ref T GetUnsafeSystemRef<T>(SystemHandle handle) where T : struct, ISystem =>
            ref ((UnmanagedSystem)handle.m_System).Ref<T>();
    }
}

// Part of the Unity stand-in: Unity.Entities creation of a world's systems by WorldSystemFilter and groups (see README, stubs/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    /// <summary>
    /// Finds the systems of the loaded assemblies, creates those that match a world's filter and puts
    /// each in its UpdateInGroup group (SimulationSystemGroup when it names none).
    /// </summary>
    public static class DefaultWorldInitialization
    {
        const WorldSystemFilterFlags RootDefault =
            WorldSystemFilterFlags.LocalSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation;

        static List<Type> s_AllSystemTypes;

        /// <summary>
        /// Creates the worlds: through the game's ICustomBootstrap when one exists and accepts, else one
        /// local world with the LocalSimulation and Presentation systems. Returns the default world.
        /// </summary>
        public static World Initialize(string defaultWorldName, bool editorWorld = false)
        {
            var bootstrapType = FindBootstrapType();
            if (bootstrapType != null)
            {
                var bootstrap = (ICustomBootstrap)Activator.CreateInstance(bootstrapType, true);
                if (bootstrap.Initialize(defaultWorldName))
                    return World.DefaultGameObjectInjectionWorld;
            }
            var world = new World(defaultWorldName, WorldFlags.Game);
            World.DefaultGameObjectInjectionWorld = world;
            AddSystemsToRootLevelSystemGroups(world, GetAllSystems(WorldSystemFilterFlags.Default));
            return world;
        }

        /// <summary>The most derived non-abstract ICustomBootstrap of the loaded assemblies.</summary>
        static Type FindBootstrapType()
        {
            var candidates = LoadedTypes()
                .Where(t => typeof(ICustomBootstrap).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
                    && t.GetCustomAttribute<DisableAutoCreationAttribute>() == null)
                .ToList();
            return candidates.FirstOrDefault(t => !candidates.Any(o => o != t && t.IsAssignableFrom(o)));
        }

        /// <summary>The types of the loaded assemblies, after loading those the entry assembly references.</summary>
        static IEnumerable<Type> LoadedTypes()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                foreach (var name in entry.GetReferencedAssemblies())
                {
                    try
                    {
                        Assembly.Load(name);
                    }
                    catch (Exception)
                    {
                        // An assembly that cannot load holds no systems this process can run.
                    }
                }
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var t in types)
                    yield return t;
            }
        }

        static bool IsSystemType(Type t) =>
            !t.IsAbstract && !t.ContainsGenericParameters
            && (typeof(ComponentSystemBase).IsAssignableFrom(t) || (t.IsValueType && typeof(ISystem).IsAssignableFrom(t)))
            && t != typeof(UnmanagedSystem)
            && t.GetCustomAttribute<DisableAutoCreationAttribute>() == null
            && t.Assembly.GetCustomAttribute<DisableAutoCreationAttribute>() == null;

        /// <summary>
        /// The system types whose filter shares a flag with filterFlags (Default asks for local simulation
        /// and presentation), ordered by full name.
        /// </summary>
        public static IReadOnlyList<Type> GetAllSystems(WorldSystemFilterFlags filterFlags, bool requireExecuteAlways = false)
        {
            if ((filterFlags & WorldSystemFilterFlags.Default) != 0)
                filterFlags = (filterFlags & ~WorldSystemFilterFlags.Default) | WorldSystemFilterFlags.LocalSimulation | WorldSystemFilterFlags.Presentation;
            s_AllSystemTypes ??= LoadedTypes().Where(IsSystemType).OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
            return s_AllSystemTypes.Where(t => (EffectiveFlags(t) & filterFlags) != 0).ToList();
        }

        internal static Type GroupOf(Type systemType)
        {
            var attr = systemType.GetCustomAttribute<UpdateInGroupAttribute>(false);
            if (attr != null)
                return attr.GroupType;
            if (IsRootGroup(systemType))
                return null;
            return typeof(SimulationSystemGroup);
        }

        static bool IsRootGroup(Type t) =>
            t == typeof(InitializationSystemGroup) || t == typeof(SimulationSystemGroup) || t == typeof(PresentationSystemGroup);

        /// <summary>The worlds a system goes to: its own filter, with Default standing for its group's child default.</summary>
        internal static WorldSystemFilterFlags EffectiveFlags(Type systemType)
        {
            var attr = systemType.GetCustomAttribute<WorldSystemFilterAttribute>(false);
            var flags = attr?.FilterFlags ?? WorldSystemFilterFlags.Default;
            if (flags == WorldSystemFilterFlags.All)
                return flags;
            if ((flags & WorldSystemFilterFlags.Default) != 0)
                flags = (flags & ~WorldSystemFilterFlags.Default) | ChildDefaultOf(GroupOf(systemType), 0);
            return flags;
        }

        static WorldSystemFilterFlags ChildDefaultOf(Type groupType, int depth)
        {
            if (groupType == null || depth > 32)
                return RootDefault;
            var attr = groupType.GetCustomAttribute<WorldSystemFilterAttribute>(false);
            var child = attr?.ChildDefaultFilterFlags ?? WorldSystemFilterFlags.Default;
            if (child == WorldSystemFilterFlags.All)
                return RootDefault;
            if ((child & WorldSystemFilterFlags.Default) != 0)
                child = (child & ~WorldSystemFilterFlags.Default) | ChildDefaultOf(GroupOf(groupType), depth + 1);
            return child;
        }

        /// <summary>
        /// Creates the given systems in the world (honouring CreateAfter/CreateBefore among them), the
        /// three root groups always, and adds each system to its group when that group is in the world.
        /// </summary>
        public static void AddSystemsToRootLevelSystemGroups(World world, IReadOnlyList<Type> systemTypes)
        {
            world.GetOrCreateSystemManaged<InitializationSystemGroup>();
            world.GetOrCreateSystemManaged<SimulationSystemGroup>();
            world.GetOrCreateSystemManaged<PresentationSystemGroup>();

            var ordered = CreationOrder(WithTheirGroups(world, systemTypes));
            foreach (var type in ordered)
            {
                try
                {
                    world.GetOrCreateSystemInternal(type);
                }
                catch (Exception e)
                {
                    SystemState.Log(new InvalidOperationException($"Creating {type.FullName} in world '{world.Name}' failed.", e));
                }
            }
            foreach (var type in ordered)
            {
                var system = world.GetExistingSystemInternal(type);
                if (system == null || IsRootGroup(type))
                    continue;
                var groupAttrs = type.GetCustomAttributes<UpdateInGroupAttribute>(false).ToList();
                var groups = groupAttrs.Count > 0 ? groupAttrs.Select(a => a.GroupType) : new[] { typeof(SimulationSystemGroup) };
                foreach (var groupType in groups)
                {
                    if (world.GetExistingSystemInternal(groupType) is ComponentSystemGroup group)
                        group.AddSystemToUpdateList(system);
                }
            }
        }

        /// <summary>The types whose group (and its group, up to a root) is in the list or already in the world.</summary>
        static List<Type> WithTheirGroups(World world, IReadOnlyList<Type> types)
        {
            var kept = new HashSet<Type>(types);
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (var t in kept.ToList())
                {
                    if (IsRootGroup(t))
                        continue;
                    var groups = t.GetCustomAttributes<UpdateInGroupAttribute>(false).Select(a => a.GroupType).ToList();
                    if (groups.Count == 0)
                        continue;
                    if (!groups.Any(g => kept.Contains(g) || world.GetExistingSystemInternal(g) != null))
                    {
                        kept.Remove(t);
                        changed = true;
                    }
                }
            }
            return types.Where(kept.Contains).ToList();
        }

        /// <summary>The list order, changed only where CreateAfter/CreateBefore ask for it.</summary>
        static List<Type> CreationOrder(IReadOnlyList<Type> types)
        {
            var set = new HashSet<Type>(types);
            var before = new Dictionary<Type, List<Type>>(); // type -> types that must be created first
            foreach (var t in types)
                before[t] = new List<Type>();
            foreach (var t in types)
            {
                foreach (var a in t.GetCustomAttributes<CreateAfterAttribute>(false))
                    if (set.Contains(a.SystemType) && a.SystemType != t)
                        before[t].Add(a.SystemType);
                foreach (var a in t.GetCustomAttributes<CreateBeforeAttribute>(false))
                    if (set.Contains(a.SystemType) && a.SystemType != t)
                        before[a.SystemType].Add(t);
            }
            var result = new List<Type>();
            var state = new Dictionary<Type, int>(); // 1 visiting, 2 done
            void Visit(Type t)
            {
                if (state.TryGetValue(t, out int s))
                    return; // done, or a cycle (left in list order)
                state[t] = 1;
                foreach (var dep in before[t])
                    Visit(dep);
                state[t] = 2;
                result.Add(t);
            }
            foreach (var t in types)
                Visit(t);
            return result;
        }
    }
}

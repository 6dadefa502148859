// Part of the Unity stand-in: Unity.Entities system groups, their ordering and fixed-rate updates (see README, stubs/).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Unity.Core;

namespace Unity.Entities
{
    /// <summary>Decides how many times a group updates in one frame (and sets the time for each).</summary>
    public interface IRateManager
    {
        bool ShouldGroupUpdate(ComponentSystemGroup group);
        float Timestep { get; set; }
    }

    public static class RateUtils
    {
        /// <summary>
        /// Updates a group at a fixed rate: as many steps as the world's elapsed time allows (bounded by
        /// World.MaximumDeltaTime), each with the world time pushed to the step's time.
        /// </summary>
        public class FixedRateCatchUpManager : IRateManager
        {
            double m_FixedElapsed = double.NaN;
            int m_Remaining = -1;
            bool m_Pushed;

            public FixedRateCatchUpManager(float timestep) { Timestep = timestep; }

            /// <summary>
            /// The timestep is stored exactly as given in this stub, unlike Unity's
            /// FixedRateCatchUpManager, which clamps it between a minimum and a maximum fixed delta
            /// time.
            /// </summary>
            public float Timestep { get; set; }

            public bool ShouldGroupUpdate(ComponentSystemGroup group)
            {
                var world = group.World;
                if (m_Pushed)
                {
                    world.PopTime();
                    m_Pushed = false;
                }
                if (m_Remaining < 0)
                {
                    double elapsed = world.Time.ElapsedTime;
                    if (double.IsNaN(m_FixedElapsed))
                        m_FixedElapsed = elapsed - Timestep;
                    int steps = (int)Math.Floor((elapsed - m_FixedElapsed) / Timestep + 1e-9);
                    int maxSteps = Math.Max(1, (int)Math.Ceiling(world.MaximumDeltaTime / Timestep));
                    if (steps > maxSteps)
                    {
                        m_FixedElapsed = elapsed - maxSteps * (double)Timestep;
                        steps = maxSteps;
                    }
                    m_Remaining = Math.Max(0, steps);
                }
                if (m_Remaining > 0)
                {
                    m_Remaining--;
                    m_FixedElapsed += Timestep;
                    world.PushTime(new TimeData(m_FixedElapsed, Timestep));
                    m_Pushed = true;
                    return true;
                }
                m_Remaining = -1;
                return false;
            }
        }
    }

    /// <summary>
    /// A system that updates other systems, sorted by OrderFirst/OrderLast and UpdateBefore/UpdateAfter.
    /// Subclasses from any namespace are groups like the built-in ones.
    /// </summary>
    public abstract class ComponentSystemGroup : SystemBase
    {
        readonly List<ComponentSystemBase> m_Systems = new List<ComponentSystemBase>();
        bool m_Dirty;

        public IRateManager RateManager { get; set; }

        public void AddSystemToUpdateList(ComponentSystemBase system)
        {
            if (system == null || system == this || m_Systems.Contains(system))
                return;
            m_Systems.Add(system);
            m_Dirty = true;
        }

        public void AddSystemToUpdateList(SystemHandle system) => AddSystemToUpdateList(system.m_System);

        protected override void OnUpdate()
        {
            if (RateManager == null)
            {
                UpdateAllSystems();
                return;
            }
            while (RateManager.ShouldGroupUpdate(this))
                UpdateAllSystems();
        }

        /// <summary>Updates each member once, in order; an exception is logged and the next system runs.</summary>
        protected void UpdateAllSystems()
        {
            SortSystems();
            foreach (var system in m_Systems.ToArray())
            {
                if (system.World == null || !system.World.IsCreated)
                    continue;
                try
                {
                    system.Update();
                }
                catch (Exception e)
                {
                    SystemState.Log(e);
                }
            }
        }

        internal bool Contains(Type type)
        {
            foreach (var s in m_Systems)
            {
                if (s.m_State.m_SystemType == type)
                    return true;
                if (s is ComponentSystemGroup g && g.Contains(type))
                    return true;
            }
            return false;
        }

        /// <summary>Sorts the members: OrderFirst ones, then the rest, then OrderLast ones; each part by its constraints.</summary>
        public void SortSystems()
        {
            if (!m_Dirty)
                return;
            m_Dirty = false;
            var first = new List<ComponentSystemBase>();
            var middle = new List<ComponentSystemBase>();
            var last = new List<ComponentSystemBase>();
            var groupType = GetType();
            foreach (var s in m_Systems)
            {
                var attr = FindGroupAttribute(s.m_State.m_SystemType, groupType);
                if (attr != null && attr.OrderFirst)
                    first.Add(s);
                else if (attr != null && attr.OrderLast)
                    last.Add(s);
                else
                    middle.Add(s);
            }
            m_Systems.Clear();
            m_Systems.AddRange(SortPart(first));
            m_Systems.AddRange(SortPart(middle));
            m_Systems.AddRange(SortPart(last));
        }

        static UpdateInGroupAttribute FindGroupAttribute(Type systemType, Type groupType)
        {
            UpdateInGroupAttribute found = null;
            foreach (UpdateInGroupAttribute a in Attribute.GetCustomAttributes(systemType, typeof(UpdateInGroupAttribute), false))
            {
                if (a.GroupType == groupType)
                    return a;
                if (a.GroupType.IsAssignableFrom(groupType))
                    found = a;
            }
            return found;
        }

        /// <summary>The member that is, or (as a group) holds, a system of the given type.</summary>
        static int IndexOfTarget(List<ComponentSystemBase> part, Type target)
        {
            for (int i = 0; i < part.Count; i++)
                if (part[i].m_State.m_SystemType == target)
                    return i;
            for (int i = 0; i < part.Count; i++)
                if (part[i] is ComponentSystemGroup g && g.Contains(target))
                    return i;
            return -1;
        }

        static List<ComponentSystemBase> SortPart(List<ComponentSystemBase> part)
        {
            part.Sort((a, b) => string.CompareOrdinal(a.m_State.m_SystemType.FullName, b.m_State.m_SystemType.FullName));
            int n = part.Count;
            var after = new List<int>[n]; // after[i]: members that must run after i
            var incoming = new int[n];
            for (int i = 0; i < n; i++)
                after[i] = new List<int>();
            void Edge(int from, int to)
            {
                if (from < 0 || to < 0 || from == to || after[from].Contains(to))
                    return;
                after[from].Add(to);
                incoming[to]++;
            }
            for (int i = 0; i < n; i++)
            {
                var type = part[i].m_State.m_SystemType;
                foreach (UpdateBeforeAttribute a in Attribute.GetCustomAttributes(type, typeof(UpdateBeforeAttribute), false))
                    Edge(i, IndexOfTarget(part, a.SystemType));
                foreach (UpdateAfterAttribute a in Attribute.GetCustomAttributes(type, typeof(UpdateAfterAttribute), false))
                    Edge(IndexOfTarget(part, a.SystemType), i);
            }
            var result = new List<ComponentSystemBase>(n);
            var done = new bool[n];
            while (result.Count < n)
            {
                int pick = -1;
                for (int i = 0; i < n; i++)
                    if (!done[i] && incoming[i] == 0) { pick = i; break; }
                if (pick < 0)
                {
                    // A cycle: report it and keep the remaining members in name order.
                    var names = new List<string>();
                    for (int i = 0; i < n; i++)
                        if (!done[i]) names.Add(part[i].m_State.m_SystemType.Name);
                    // This stub only logs a cycle and carries on with the remaining members in
                    // name order, unlike Unity, whose system sorter throws an exception on a
                    // circular UpdateBefore/UpdateAfter dependency.
                    SystemState.Log(new InvalidOperationException("Circular UpdateBefore/UpdateAfter among: " + string.Join(", ", names)));
                    for (int i = 0; i < n; i++)
                        if (!done[i]) { done[i] = true; result.Add(part[i]); }
                    break;
                }
                done[pick] = true;
                result.Add(part[pick]);
                foreach (int j in after[pick])
                    incoming[j]--;
            }
            return result;
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    public class InitializationSystemGroup : ComponentSystemGroup { }

    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    public class SimulationSystemGroup : ComponentSystemGroup { }

    [WorldSystemFilter(WorldSystemFilterFlags.Presentation | WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.LocalSimulation, WorldSystemFilterFlags.Presentation)]
    public class PresentationSystemGroup : ComponentSystemGroup { }

    /// <summary>Updates its members at a fixed rate (Timestep, 60 Hz unless set).</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.All, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    public class FixedStepSimulationSystemGroup : ComponentSystemGroup
    {
        public FixedStepSimulationSystemGroup()
        {
            RateManager = new RateUtils.FixedRateCatchUpManager(1f / 60f);
        }

        public float Timestep
        {
            get => RateManager?.Timestep ?? 0f;
            set
            {
                if (RateManager != null)
                    RateManager.Timestep = value;
            }
        }
    }

    /// <summary>
    /// Sets each frame's world time: UnityEngine's Time.deltaTime once the player loop runs frames
    /// (Time.frameCount above zero), else the real time since the last update.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true)]
    public partial class UpdateWorldTimeSystem : SystemBase
    {
        readonly Stopwatch m_Clock = new Stopwatch();
        bool m_Started;

        protected override void OnUpdate()
        {
            float delta;
            if (UnityEngine.Time.frameCount > 0)
            {
                // This stub uses Time.deltaTime as it is, unlike Unity's UpdateWorldTimeSystem,
                // which caps the delta at World.MaximumDeltaTime.
                delta = UnityEngine.Time.deltaTime;
            }
            else
            {
                delta = m_Started ? (float)m_Clock.Elapsed.TotalSeconds : 0f;
                m_Clock.Restart();
            }
            double elapsed = m_Started ? World.Time.ElapsedTime + delta : 0.0;
            m_Started = true;
            World.SetTime(new TimeData(elapsed, delta));
        }
    }

    /// <summary>Lets a game create its worlds itself at start-up.</summary>
    public interface ICustomBootstrap
    {
        bool Initialize(string defaultWorldName);
    }
}

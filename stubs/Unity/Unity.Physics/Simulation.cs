// Part of the Unity stand-in: Unity.Physics simulation singleton, body pairs and collision events (see README, stubs/).
using System.Collections.Generic;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>The singleton through which jobs reach the pairs and events of the current step.</summary>
    public struct SimulationSingleton : IComponentData
    {
        internal Simulation m_Simulation;
    }

    /// <summary>A step's state: its world, the body pairs whose bounds overlap, and the collision events.</summary>
    internal sealed class Simulation
    {
        internal struct BodyPair
        {
            public int BodyIndexA, BodyIndexB;
            public bool Disabled;
        }

        internal CollisionWorld World;
        internal readonly List<BodyPair> Pairs = new List<BodyPair>();
        internal readonly List<CollisionEvent> CollisionEvents = new List<CollisionEvent>();
    }

    /// <summary>Two bodies in contact this step; Normal points from B to A, as in Unity Physics.</summary>
    public struct CollisionEvent
    {
        internal Entity m_EntityA, m_EntityB;
        internal float3 m_Normal;

        public Entity EntityA => m_EntityA;
        public Entity EntityB => m_EntityB;
        public float3 Normal => m_Normal;
    }

    public interface ICollisionEventsJob
    {
        void Execute(CollisionEvent collisionEvent);
    }

    public static class ICollisionEventJobExtensions
    {
        /// <summary>Runs the job now for each collision event of the last step.</summary>
        public static JobHandle Schedule<T>(this T jobData, SimulationSingleton simulationSingleton, JobHandle inputDeps)
            where T : struct, ICollisionEventsJob
        {
            var simulation = simulationSingleton.m_Simulation;
            if (simulation != null)
                foreach (var collisionEvent in simulation.CollisionEvents.ToArray())
                    jobData.Execute(collisionEvent);
            return inputDeps;
        }
    }

    /// <summary>A pair of bodies whose bounds overlap, offered before contacts are made; Disable drops it.</summary>
    public struct ModifiableBodyPair
    {
        internal Entity m_EntityA, m_EntityB;
        internal bool m_Disabled;

        public Entity EntityA => m_EntityA;
        public Entity EntityB => m_EntityB;

        public void Disable() => m_Disabled = true;
    }

    public interface IBodyPairsJob
    {
        void Execute(ref ModifiableBodyPair pair);
    }

    public static class IBodyPairsJobExtensions
    {
        /// <summary>Runs the job now for each body pair of the current step; pairs it disables make no contact.</summary>
        public static JobHandle Schedule<T>(this T jobData, SimulationSingleton simulationSingleton, ref PhysicsWorld world, JobHandle inputDeps)
            where T : struct, IBodyPairsJob
        {
            var simulation = simulationSingleton.m_Simulation;
            if (simulation == null)
                return inputDeps;
            var bodies = simulation.World.m_Bodies;
            for (int i = 0; i < simulation.Pairs.Count; i++)
            {
                var pair = simulation.Pairs[i];
                if (pair.Disabled)
                    continue;
                var modifiable = new ModifiableBodyPair { m_EntityA = bodies[pair.BodyIndexA].Entity, m_EntityB = bodies[pair.BodyIndexB].Entity };
                jobData.Execute(ref modifiable);
                if (modifiable.m_Disabled)
                {
                    pair.Disabled = true;
                    simulation.Pairs[i] = pair;
                }
            }
            return inputDeps;
        }
    }
}

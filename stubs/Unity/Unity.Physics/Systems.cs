// Part of the Unity stand-in: Unity.Physics.Systems groups and the plain physics step (see README, stubs/).
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics.Systems
{
    /// <summary>
    /// One physics step per fixed step: build the world, make body pairs, let jobs drop pairs, raise
    /// collision events, then move the bodies. There is no solver: bodies pass through each other.
    /// </summary>
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    public class PhysicsSystemGroup : ComponentSystemGroup { }

    /// <summary>Builds the physics world from the entities.</summary>
    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    public class PhysicsInitializeGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateAfter(typeof(PhysicsInitializeGroup))]
    public class PhysicsSimulationGroup : ComponentSystemGroup { }

    /// <summary>Finds the pairs of bodies whose bounds overlap; body-pair jobs run after it.</summary>
    [UpdateInGroup(typeof(PhysicsSimulationGroup))]
    public class PhysicsCreateBodyPairsGroup : ComponentSystemGroup { }

    /// <summary>Turns the pairs left enabled into contacts and collision events.</summary>
    [UpdateInGroup(typeof(PhysicsSimulationGroup))]
    [UpdateAfter(typeof(PhysicsCreateBodyPairsGroup))]
    public class PhysicsCreateContactsGroup : ComponentSystemGroup { }

    /// <summary>
    /// Puts the bodies of physics world 0 (or of no world index) into the PhysicsWorldSingleton: those
    /// with PhysicsVelocity first (dynamic and kinematic), then those with only a PhysicsCollider (static).
    /// </summary>
    [UpdateInGroup(typeof(PhysicsInitializeGroup))]
    internal class BuildPhysicsWorld : SystemBase
    {
        EntityQuery m_Bodies;
        Entity m_Singleton;
        Simulation m_Simulation;

        protected override void OnCreate()
        {
            m_Bodies = GetEntityQuery(new EntityQueryDesc
            {
                All = new[] { ComponentType.ReadOnly<LocalTransform>() },
                Any = new[] { ComponentType.ReadOnly<PhysicsCollider>(), ComponentType.ReadOnly<PhysicsVelocity>() },
            });
            m_Simulation = new Simulation { World = new CollisionWorld(new RigidBody[0], 0) };
            m_Singleton = EntityManager.CreateEntity();
            EntityManager.SetName(m_Singleton, "PhysicsWorld");
            EntityManager.AddComponentData(m_Singleton, new PhysicsWorldSingleton { PhysicsWorld = new PhysicsWorld { CollisionWorld = m_Simulation.World } });
            EntityManager.AddComponentData(m_Singleton, new SimulationSingleton { m_Simulation = m_Simulation });
        }

        protected override void OnUpdate()
        {
            var manager = EntityManager;
            var moving = new List<RigidBody>();
            var statics = new List<RigidBody>();
            var entities = m_Bodies.ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                if (manager.HasComponent<PhysicsWorldIndex>(entity) && manager.GetSharedComponent<PhysicsWorldIndex>(entity).Value != 0)
                    continue;
                var transform = manager.GetComponentData<LocalTransform>(entity);
                var body = new RigidBody
                {
                    Entity = entity,
                    WorldFromBody = new RigidTransform(transform.Rotation, transform.Position),
                    Scale = transform.Scale,
                    Collider = manager.HasComponent<PhysicsCollider>(entity) ? manager.GetComponentData<PhysicsCollider>(entity).Value : default,
                };
                (manager.HasComponent<PhysicsVelocity>(entity) ? moving : statics).Add(body);
            }
            entities.Dispose();
            int numDynamic = moving.Count;
            moving.AddRange(statics);
            var world = new CollisionWorld(moving.ToArray(), numDynamic);
            m_Simulation.World = world;
            m_Simulation.Pairs.Clear();
            m_Simulation.CollisionEvents.Clear();
            manager.SetComponentData(m_Singleton, new PhysicsWorldSingleton { PhysicsWorld = new PhysicsWorld { CollisionWorld = world } });
        }
    }

    /// <summary>Pairs every moving body with each body whose bounds overlap its own (sweep along x).</summary>
    [UpdateInGroup(typeof(PhysicsCreateBodyPairsGroup))]
    internal class CreateBodyPairs : SystemBase
    {
        EntityQuery m_Simulation;

        protected override void OnCreate() => m_Simulation = GetEntityQuery(ComponentType.ReadOnly<SimulationSingleton>());

        protected override void OnUpdate()
        {
            if (!m_Simulation.TryGetSingleton(out SimulationSingleton singleton) || singleton.m_Simulation == null)
                return;
            var simulation = singleton.m_Simulation;
            var world = simulation.World;
            var bounds = world.m_Bounds;
            var order = new List<int>();
            for (int i = 0; i < world.NumBodies; i++)
                if (world.m_Leaves[i].Count > 0)
                    order.Add(i);
            order.Sort((a, b) => bounds[a].Min.x != bounds[b].Min.x ? bounds[a].Min.x.CompareTo(bounds[b].Min.x) : a.CompareTo(b));
            var pairs = new List<Simulation.BodyPair>();
            for (int a = 0; a < order.Count; a++)
            {
                int i = order[a];
                for (int b = a + 1; b < order.Count && bounds[order[b]].Min.x <= bounds[i].Max.x; b++)
                {
                    int j = order[b];
                    // Two static bodies never pair.
                    if (i >= world.m_NumDynamicBodies && j >= world.m_NumDynamicBodies)
                        continue;
                    if (!bounds[i].Overlaps(bounds[j]) || !CollisionFilter.IsCollisionEnabled(
                            world.m_Bodies[i].Collider.Value.m_Shape.Filter, world.m_Bodies[j].Collider.Value.m_Shape.Filter))
                        continue;
                    pairs.Add(new Simulation.BodyPair { BodyIndexA = math.min(i, j), BodyIndexB = math.max(i, j) });
                }
            }
            pairs.Sort((p, q) => p.BodyIndexA != q.BodyIndexA ? p.BodyIndexA.CompareTo(q.BodyIndexA) : p.BodyIndexB.CompareTo(q.BodyIndexB));
            simulation.Pairs.Clear();
            simulation.Pairs.AddRange(pairs);
        }
    }

    /// <summary>
    /// Tests each enabled pair's colliders for overlap (spheres exactly, hulls as upright prisms). A touching
    /// pair raises a collision event when a collider in contact asks for one and neither is a trigger.
    /// </summary>
    [UpdateInGroup(typeof(PhysicsCreateContactsGroup))]
    internal class CreateContacts : SystemBase
    {
        EntityQuery m_Simulation;

        protected override void OnCreate() => m_Simulation = GetEntityQuery(ComponentType.ReadOnly<SimulationSingleton>());

        protected override void OnUpdate()
        {
            if (!m_Simulation.TryGetSingleton(out SimulationSingleton singleton) || singleton.m_Simulation == null)
                return;
            var simulation = singleton.m_Simulation;
            var world = simulation.World;
            simulation.CollisionEvents.Clear();
            foreach (var pair in simulation.Pairs)
            {
                if (pair.Disabled)
                    continue;
                bool touching = false;
                var response = CollisionResponsePolicy.Collide;
                float3 normal = float3.zero;
                foreach (var a in world.m_Leaves[pair.BodyIndexA])
                {
                    foreach (var b in world.m_Leaves[pair.BodyIndexB])
                    {
                        if (!a.Bounds.Overlaps(b.Bounds) || !CollisionFilter.IsCollisionEnabled(a.Filter, b.Filter) || !WorldLeaf.Overlap(a, b))
                            continue;
                        if (!touching)
                            normal = math.normalizesafe(a.Center - b.Center, float3.zero);
                        touching = true;
                        response = ShapeMath.Combine(response, ShapeMath.Combine(a.Response, b.Response));
                    }
                }
                // A trigger pair would raise a trigger event, which nothing reads; it never raises a collision event.
                if (!touching || response != CollisionResponsePolicy.CollideRaiseCollisionEvents)
                    continue;
                simulation.CollisionEvents.Add(new CollisionEvent
                {
                    m_EntityA = world.m_Bodies[pair.BodyIndexA].Entity,
                    m_EntityB = world.m_Bodies[pair.BodyIndexB].Entity,
                    m_Normal = normal,
                });
            }
        }
    }

    /// <summary>
    /// Moves the moving bodies by their velocity over the step and writes LocalTransform and PhysicsVelocity.
    /// Dynamic bodies first get gravity (times PhysicsGravityFactor) and PhysicsDamping; kinematic ones
    /// (infinite mass, or PhysicsMassOverride.IsKinematic) keep their velocity; SetVelocityToZero holds a
    /// body still. Angular velocity turns the body about its own axes. With PhysicsStep.SynchronizeCollisionWorld
    /// the collision world is moved too, else queries see the poses from the start of the step.
    /// </summary>
    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateAfter(typeof(PhysicsSimulationGroup))]
    internal class ExportPhysicsWorld : SystemBase
    {
        EntityQuery m_Simulation;
        EntityQuery m_Step;

        protected override void OnCreate()
        {
            m_Simulation = GetEntityQuery(ComponentType.ReadOnly<SimulationSingleton>());
            m_Step = GetEntityQuery(ComponentType.ReadOnly<PhysicsStep>());
        }

        protected override void OnUpdate()
        {
            if (!m_Simulation.TryGetSingleton(out SimulationSingleton singleton) || singleton.m_Simulation == null)
                return;
            var world = singleton.m_Simulation.World;
            PhysicsStep step = m_Step.TryGetSingleton(out PhysicsStep found) ? found : PhysicsStep.Default;
            float dt = World.Time.DeltaTime;
            var manager = EntityManager;
            for (int i = 0; i < world.m_NumDynamicBodies; i++)
            {
                Entity entity = world.m_Bodies[i].Entity;
                if (!manager.Exists(entity) || !manager.HasComponent<PhysicsVelocity>(entity) || !manager.HasComponent<LocalTransform>(entity))
                    continue;
                // A ghost that this world does not simulate keeps the pose it is given.
                if (manager.HasComponent<Simulate>(entity) && !manager.IsComponentEnabled<Simulate>(entity))
                    continue;
                var massOverride = manager.HasComponent<PhysicsMassOverride>(entity) ? manager.GetComponentData<PhysicsMassOverride>(entity) : default;
                if (massOverride.SetVelocityToZero != 0)
                    continue;
                var velocity = manager.GetComponentData<PhysicsVelocity>(entity);
                var mass = manager.HasComponent<PhysicsMass>(entity) ? manager.GetComponentData<PhysicsMass>(entity) : default;
                if (mass.InverseMass > 0f && massOverride.IsKinematic == 0)
                {
                    float gravityFactor = manager.HasComponent<PhysicsGravityFactor>(entity) ? manager.GetComponentData<PhysicsGravityFactor>(entity).Value : 1f;
                    velocity.Linear += step.Gravity * (gravityFactor * dt);
                    if (manager.HasComponent<PhysicsDamping>(entity))
                    {
                        var damping = manager.GetComponentData<PhysicsDamping>(entity);
                        velocity.Linear *= math.clamp(1f - damping.Linear * dt, 0f, 1f);
                        velocity.Angular *= math.clamp(1f - damping.Angular * dt, 0f, 1f);
                    }
                }
                var transform = manager.GetComponentData<LocalTransform>(entity);
                transform.Position += velocity.Linear * dt;
                float3 turn = velocity.Angular * dt;
                float angle = math.length(turn);
                if (angle > 0f)
                    transform.Rotation = math.normalize(math.mul(transform.Rotation, quaternion.AxisAngle(turn / angle, angle)));
                manager.SetComponentData(entity, velocity);
                manager.SetComponentData(entity, transform);
                if (step.SynchronizeCollisionWorld != 0)
                {
                    world.m_Bodies[i].WorldFromBody = new RigidTransform(transform.Rotation, transform.Position);
                    world.UpdateBody(i);
                }
            }
        }
    }
}

// Part of the Unity stand-in: Unity.Physics world, bodies and the queries the game asks (see README, stubs/).
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct Aabb
    {
        public float3 Min;
        public float3 Max;

        internal bool Overlaps(in Aabb other) =>
            Min.x <= other.Max.x && other.Min.x <= Max.x &&
            Min.y <= other.Max.y && other.Min.y <= Max.y &&
            Min.z <= other.Max.z && other.Min.z <= Max.z;

        internal static Aabb Union(in Aabb a, in Aabb b) => new Aabb { Min = math.min(a.Min, b.Min), Max = math.max(a.Max, b.Max) };

        /// <summary>How far a point is outside the box (0 inside).</summary>
        internal float DistanceTo(float3 point)
        {
            float3 d = math.max(math.max(Min - point, point - Max), float3.zero);
            return math.length(d);
        }
    }

    /// <summary>Asks for the bodies within MaxDistance of a point.</summary>
    public struct PointDistanceInput
    {
        public float3 Position;
        public float MaxDistance;
        public CollisionFilter Filter;
    }

    public struct OverlapAabbInput
    {
        public Aabb Aabb;
        public CollisionFilter Filter;
    }

    /// <summary>A body found by a distance query; Distance is to its surface, negative when inside.</summary>
    public struct DistanceHit
    {
        public Entity Entity;
        public int RigidBodyIndex;
        public float Distance;
    }

    /// <summary>A collider cast hit; Fraction is how far along the cast (0 to 1) it first touches.</summary>
    public struct ColliderCastHit
    {
        public float Fraction;
    }

    /// <summary>Receives the hits of a query. A hit is offered only while it is within MaxFraction.</summary>
    public interface ICollector<T> where T : struct
    {
        bool EarlyOutOnFirstHit { get; }
        float MaxFraction { get; }
        int NumHits { get; }
        bool AddHit(T hit);
    }

    /// <summary>A collider placed in the world at a pose and uniform scale.</summary>
    public struct RigidBody
    {
        public BlobAssetReference<Collider> Collider;
        public RigidTransform WorldFromBody;
        public Entity Entity;
        public float Scale;

        /// <summary>True when the body's surface is within MaxDistance of the point.</summary>
        public bool CalculateDistance(PointDistanceInput input) =>
            TryDistance(input.Position, input.Filter, out float distance) && distance <= input.MaxDistance;

        /// <summary>
        /// Sweeps a sphere from position along a unit direction for maxDistance; the hit fraction is where
        /// it first touches the body (0 when it starts overlapping).
        /// </summary>
        public bool SphereCast(float3 position, float radius, float3 direction, float maxDistance, out ColliderCastHit hitInfo,
            CollisionFilter filter)
        {
            hitInfo = default;
            if (!TryDistance(position, filter, out _))
                return false;
            // Conservative advancement: the surface is never nearer than its distance, so step by it.
            const float tolerance = 1e-4f;
            float travelled = 0f;
            for (int i = 0; i < 256; i++)
            {
                TryDistance(position + direction * travelled, filter, out float distance);
                float gap = distance - radius;
                if (gap <= tolerance)
                {
                    hitInfo.Fraction = maxDistance > 0f ? math.saturate(travelled / maxDistance) : 0f;
                    return true;
                }
                travelled += gap;
                if (travelled > maxDistance)
                    return false;
            }
            return false;
        }

        /// <summary>Distance from a world point to the surface, if the body has a collider the filter accepts.</summary>
        internal bool TryDistance(float3 point, CollisionFilter filter, out float distance)
        {
            distance = float.MaxValue;
            if (!Collider.IsCreated)
                return false;
            ColliderShape shape = Collider.Value.m_Shape;
            if (!CollisionFilter.IsCollisionEnabled(filter, shape.Filter))
                return false;
            float scale = math.abs(Scale);
            distance = shape.Distance(ShapeMath.ApplyInverse(WorldFromBody, scale, point)) * scale;
            return true;
        }

        /// <summary>The collider's leaves placed in the world.</summary>
        internal List<WorldLeaf> Leaves()
        {
            var leaves = new List<WorldLeaf>();
            if (Collider.IsCreated)
                Collider.Value.m_Shape.AddLeaves(WorldFromBody, Scale, leaves);
            return leaves;
        }
    }

    /// <summary>The bodies of a step (dynamic ones first) and their world bounds, answering queries.</summary>
    public struct CollisionWorld
    {
        internal RigidBody[] m_Bodies;
        internal List<WorldLeaf>[] m_Leaves;
        internal Aabb[] m_Bounds;
        internal int m_NumDynamicBodies;

        internal CollisionWorld(RigidBody[] bodies, int numDynamicBodies)
        {
            m_Bodies = bodies;
            m_NumDynamicBodies = numDynamicBodies;
            m_Leaves = new List<WorldLeaf>[bodies.Length];
            m_Bounds = new Aabb[bodies.Length];
            for (int i = 0; i < bodies.Length; i++)
                UpdateBody(i);
        }

        public NativeArray<RigidBody> Bodies => new NativeArray<RigidBody>(m_Bodies ?? Array.Empty<RigidBody>(), m_Bodies?.Length ?? 0);

        internal int NumBodies => m_Bodies?.Length ?? 0;

        /// <summary>Recomputes a body's leaves and bounds from its pose.</summary>
        internal void UpdateBody(int index)
        {
            var leaves = m_Bodies[index].Leaves();
            m_Leaves[index] = leaves;
            if (leaves.Count == 0)
            {
                // A body without a collider is a point.
                float3 p = m_Bodies[index].WorldFromBody.pos;
                m_Bounds[index] = new Aabb { Min = p, Max = p };
                return;
            }
            Aabb bounds = leaves[0].Bounds;
            for (int i = 1; i < leaves.Count; i++)
                bounds = Aabb.Union(bounds, leaves[i].Bounds);
            m_Bounds[index] = bounds;
        }

        /// <summary>Offers each body within MaxDistance (and the collector's MaxFraction) of the point.</summary>
        public bool CalculateDistance<T>(PointDistanceInput input, ref T collector) where T : struct, ICollector<DistanceHit>
        {
            for (int i = 0; i < NumBodies; i++)
            {
                if (m_Leaves[i].Count == 0 || m_Bounds[i].DistanceTo(input.Position) > input.MaxDistance)
                    continue;
                if (!m_Bodies[i].TryDistance(input.Position, input.Filter, out float distance) ||
                    distance > input.MaxDistance || distance > collector.MaxFraction)
                    continue;
                bool accepted = collector.AddHit(new DistanceHit { Entity = m_Bodies[i].Entity, RigidBodyIndex = i, Distance = distance });
                if (accepted && collector.EarlyOutOnFirstHit)
                    return true;
            }
            return collector.NumHits > 0;
        }

        /// <summary>Adds the index of each body whose bounds overlap the box.</summary>
        public bool OverlapAabb(OverlapAabbInput input, ref NativeList<int> allHits)
        {
            int before = allHits.Length;
            for (int i = 0; i < NumBodies; i++)
            {
                if (m_Leaves[i].Count == 0 || !m_Bounds[i].Overlaps(input.Aabb) ||
                    !CollisionFilter.IsCollisionEnabled(input.Filter, m_Bodies[i].Collider.Value.m_Shape.Filter))
                    continue;
                allHits.Add(i);
            }
            return allHits.Length > before;
        }
    }

    public struct PhysicsWorld
    {
        public CollisionWorld CollisionWorld;
    }

    /// <summary>The singleton through which systems reach the physics world of the last step.</summary>
    public struct PhysicsWorldSingleton : IComponentData
    {
        public PhysicsWorld PhysicsWorld;

        public CollisionWorld CollisionWorld => PhysicsWorld.CollisionWorld;
    }
}

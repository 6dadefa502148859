// Part of the Unity stand-in: Unity.Physics colliders, filters, materials and mass properties (see README, stubs/).
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>What a collider does on contact: collide, or only report a trigger or collision event.</summary>
    public enum CollisionResponsePolicy : byte
    {
        Collide = 0,
        CollideRaiseCollisionEvents = 1,
        RaiseTriggerEvents = 3,
    }

    /// <summary>Surface properties of a collider; only the response matters to the plain step.</summary>
    public struct Material
    {
        public float Friction;
        public float Restitution;
        public CollisionResponsePolicy CollisionResponse;
    }

    /// <summary>Which layers a collider belongs to and collides with.</summary>
    public struct CollisionFilter
    {
        internal uint BelongsTo;
        internal uint CollidesWith;
        internal int GroupIndex;

        /// <summary>Belongs to every layer and collides with every layer.</summary>
        public static CollisionFilter Default => new CollisionFilter { BelongsTo = ~0u, CollidesWith = ~0u };

        /// <summary>A shared positive group always collides, a shared negative group never; else the layers decide.</summary>
        internal static bool IsCollisionEnabled(CollisionFilter a, CollisionFilter b)
        {
            if (a.GroupIndex != 0 && a.GroupIndex == b.GroupIndex)
                return a.GroupIndex > 0;
            return (a.BelongsTo & b.CollidesWith) != 0 && (b.BelongsTo & a.CollidesWith) != 0;
        }

        internal static CollisionFilter Union(CollisionFilter a, CollisionFilter b) =>
            new CollisionFilter { BelongsTo = a.BelongsTo | b.BelongsTo, CollidesWith = a.CollidesWith | b.CollidesWith };
    }

    /// <summary>Volume, centre of mass and inertia (per unit mass, about the centre of mass) of a collider.</summary>
    public struct MassProperties
    {
        internal float3 CenterOfMass;
        internal float3 InertiaTensor;
        internal float Volume;
    }

    /// <summary>The root of a collider blob; the shape it holds answers distances, bounds and mass.</summary>
    public struct Collider
    {
        internal ColliderShape m_Shape;

        public MassProperties MassProperties => m_Shape.Mass;
    }

    public struct SphereGeometry
    {
        public float3 Center;
        public float Radius;
    }

    /// <summary>Settings of hull generation; the stand-in keeps the exact hull of the points.</summary>
    public struct ConvexHullGenerationParameters
    {
        public static ConvexHullGenerationParameters Default => new ConvexHullGenerationParameters();
    }

    public static class SphereCollider
    {
        public static BlobAssetReference<Collider> Create(SphereGeometry geometry, CollisionFilter filter, Material material) =>
            BlobAssetReference<Collider>.Create(new Collider
            {
                m_Shape = new SphereShape(geometry.Center, geometry.Radius) { Filter = filter, Response = material.CollisionResponse },
            });
    }

    /// <summary>
    /// A convex collider over points. The stand-in keeps it as an upright prism: the convex hull of the
    /// points in x/y, from their lowest to their highest z (exact for the extruded polygons the game bakes).
    /// </summary>
    public static class ConvexCollider
    {
        public static BlobAssetReference<Collider> Create(NativeArray<float3> points, ConvexHullGenerationParameters generationParameters,
            CollisionFilter filter, Material material)
        {
            if (points.Length == 0)
                throw new ArgumentException("A convex collider needs at least one point.", nameof(points));
            var xy = new float2[points.Length];
            float zMin = float.MaxValue, zMax = float.MinValue;
            for (int i = 0; i < points.Length; i++)
            {
                xy[i] = points[i].xy;
                zMin = math.min(zMin, points[i].z);
                zMax = math.max(zMax, points[i].z);
            }
            return BlobAssetReference<Collider>.Create(new Collider
            {
                m_Shape = new PrismShape(ShapeMath.ConvexHull(xy), zMin, zMax) { Filter = filter, Response = material.CollisionResponse },
            });
        }
    }

    public static class CompoundCollider
    {
        public struct ColliderBlobInstance
        {
            public RigidTransform CompoundFromChild;
            public BlobAssetReference<Collider> Collider;
        }

        /// <summary>A collider made of the children; it keeps their shapes, so the child blobs may be disposed.</summary>
        public static BlobAssetReference<Collider> Create(NativeArray<ColliderBlobInstance> children)
        {
            if (children.Length == 0)
                throw new ArgumentException("A compound collider needs at least one child.", nameof(children));
            var parts = new List<(RigidTransform, ColliderShape)>(children.Length);
            for (int i = 0; i < children.Length; i++)
                parts.Add((children[i].CompoundFromChild, children[i].Collider.Value.m_Shape));
            return BlobAssetReference<Collider>.Create(new Collider { m_Shape = new CompoundShape(parts) });
        }
    }

    /// <summary>A collider's shape in its own space. Shapes are not changed once made.</summary>
    internal abstract class ColliderShape
    {
        internal CollisionFilter Filter;
        internal CollisionResponsePolicy Response;
        internal MassProperties Mass;

        /// <summary>Signed distance from a point (shape space) to the surface: negative inside.</summary>
        internal abstract float Distance(float3 point);

        /// <summary>Adds the shape's leaves placed in the world.</summary>
        internal abstract void AddLeaves(RigidTransform worldFromShape, float scale, List<WorldLeaf> leaves);
    }

    internal sealed class SphereShape : ColliderShape
    {
        readonly float3 m_Center;
        readonly float m_Radius;

        internal SphereShape(float3 center, float radius)
        {
            m_Center = center;
            m_Radius = radius;
            Mass = new MassProperties
            {
                CenterOfMass = center,
                InertiaTensor = new float3(0.4f * radius * radius, 0.4f * radius * radius, 0.4f * radius * radius),
                Volume = 4f / 3f * math.PI * radius * radius * radius,
            };
        }

        internal override float Distance(float3 point) => math.length(point - m_Center) - m_Radius;

        internal override void AddLeaves(RigidTransform worldFromShape, float scale, List<WorldLeaf> leaves)
        {
            float3 center = ShapeMath.Apply(worldFromShape, scale, m_Center);
            float radius = m_Radius * math.abs(scale);
            var extent = new float3(radius, radius, radius);
            leaves.Add(new WorldLeaf
            {
                IsSphere = true, Center = center, Radius = radius, Filter = Filter, Response = Response,
                Bounds = new Aabb { Min = center - extent, Max = center + extent },
            });
        }
    }

    /// <summary>An upright prism: a convex polygon (counter-clockwise) in x/y between two heights.</summary>
    internal sealed class PrismShape : ColliderShape
    {
        readonly float2[] m_Polygon;
        readonly float m_ZMin, m_ZMax;

        internal PrismShape(float2[] polygon, float zMin, float zMax)
        {
            m_Polygon = polygon;
            m_ZMin = zMin;
            m_ZMax = zMax;
            Mass = ShapeMath.PrismMass(polygon, zMin, zMax);
        }

        internal override float Distance(float3 point) => ShapeMath.PrismDistance(m_Polygon, m_ZMin, m_ZMax, point);

        internal override void AddLeaves(RigidTransform worldFromShape, float scale, List<WorldLeaf> leaves)
        {
            // The corners placed in the world; their x/y hull and z range make the world prism.
            var xy = new float2[m_Polygon.Length * 2];
            float zMin = float.MaxValue, zMax = float.MinValue;
            for (int i = 0; i < m_Polygon.Length; i++)
            {
                float3 low = ShapeMath.Apply(worldFromShape, scale, new float3(m_Polygon[i], m_ZMin));
                float3 high = ShapeMath.Apply(worldFromShape, scale, new float3(m_Polygon[i], m_ZMax));
                xy[2 * i] = low.xy;
                xy[2 * i + 1] = high.xy;
                zMin = math.min(zMin, math.min(low.z, high.z));
                zMax = math.max(zMax, math.max(low.z, high.z));
            }
            float2[] polygon = ShapeMath.ConvexHull(xy);
            float2 min = polygon[0], max = polygon[0];
            foreach (var p in polygon)
            {
                min = math.min(min, p);
                max = math.max(max, p);
            }
            leaves.Add(new WorldLeaf
            {
                Polygon = polygon, ZMin = zMin, ZMax = zMax, Filter = Filter, Response = Response,
                Center = new float3((min + max) * 0.5f, (zMin + zMax) * 0.5f),
                Bounds = new Aabb { Min = new float3(min, zMin), Max = new float3(max, zMax) },
            });
        }
    }

    internal sealed class CompoundShape : ColliderShape
    {
        readonly List<(RigidTransform FromChild, ColliderShape Shape)> m_Children;

        internal CompoundShape(List<(RigidTransform, ColliderShape)> children)
        {
            m_Children = children;
            Filter = new CollisionFilter();
            Response = CollisionResponsePolicy.Collide;
            float volume = 0f;
            float3 center = float3.zero;
            foreach (var (fromChild, shape) in m_Children)
            {
                Filter = CollisionFilter.Union(Filter, shape.Filter);
                Response = ShapeMath.Combine(Response, shape.Response);
                volume += shape.Mass.Volume;
            }
            // Children weigh by volume (equally when all are flat), inertia moved by the parallel axis rule.
            float Weight(ColliderShape s) => volume > 0f ? s.Mass.Volume / volume : 1f / m_Children.Count;
            foreach (var (fromChild, shape) in m_Children)
                center += Weight(shape) * ShapeMath.Apply(fromChild, 1f, shape.Mass.CenterOfMass);
            float3 inertia = float3.zero;
            foreach (var (fromChild, shape) in m_Children)
            {
                float3 d = ShapeMath.Apply(fromChild, 1f, shape.Mass.CenterOfMass) - center;
                inertia += Weight(shape) * (shape.Mass.InertiaTensor +
                    new float3(d.y * d.y + d.z * d.z, d.x * d.x + d.z * d.z, d.x * d.x + d.y * d.y));
            }
            Mass = new MassProperties { CenterOfMass = center, InertiaTensor = inertia, Volume = volume };
        }

        internal override float Distance(float3 point)
        {
            float best = float.MaxValue;
            foreach (var (fromChild, shape) in m_Children)
                best = math.min(best, shape.Distance(ShapeMath.ApplyInverse(fromChild, 1f, point)));
            return best;
        }

        internal override void AddLeaves(RigidTransform worldFromShape, float scale, List<WorldLeaf> leaves)
        {
            foreach (var (fromChild, shape) in m_Children)
            {
                var worldFromChild = new RigidTransform(math.mul(worldFromShape.rot, fromChild.rot),
                    ShapeMath.Apply(worldFromShape, scale, fromChild.pos));
                shape.AddLeaves(worldFromChild, scale, leaves);
            }
        }
    }

    /// <summary>A sphere or an upright prism placed in the world, with its bounds.</summary>
    internal struct WorldLeaf
    {
        public bool IsSphere;
        public float3 Center;
        public float Radius;
        public float2[] Polygon;
        public float ZMin, ZMax;
        public Aabb Bounds;
        public CollisionFilter Filter;
        public CollisionResponsePolicy Response;

        public float Distance(float3 point) =>
            IsSphere ? math.length(point - Center) - Radius : ShapeMath.PrismDistance(Polygon, ZMin, ZMax, point);

        /// <summary>Spheres exactly; prism against prism by separating axes in x/y and the z ranges.</summary>
        public static bool Overlap(in WorldLeaf a, in WorldLeaf b)
        {
            if (a.IsSphere)
                return b.Distance(a.Center) <= a.Radius;
            if (b.IsSphere)
                return a.Distance(b.Center) <= b.Radius;
            return a.ZMin <= b.ZMax && b.ZMin <= a.ZMax && ShapeMath.PolygonsOverlap(a.Polygon, b.Polygon);
        }
    }

    internal static class ShapeMath
    {
        internal static float3 Apply(RigidTransform t, float scale, float3 point) => t.pos + math.mul(t.rot, point * scale);

        internal static float3 ApplyInverse(RigidTransform t, float scale, float3 point) =>
            math.mul(math.inverse(t.rot), point - t.pos) / scale;

        /// <summary>A trigger wins, then raising collision events, then plain collision.</summary>
        internal static CollisionResponsePolicy Combine(CollisionResponsePolicy a, CollisionResponsePolicy b)
        {
            if (a == CollisionResponsePolicy.RaiseTriggerEvents || b == CollisionResponsePolicy.RaiseTriggerEvents)
                return CollisionResponsePolicy.RaiseTriggerEvents;
            if (a == CollisionResponsePolicy.CollideRaiseCollisionEvents || b == CollisionResponsePolicy.CollideRaiseCollisionEvents)
                return CollisionResponsePolicy.CollideRaiseCollisionEvents;
            return CollisionResponsePolicy.Collide;
        }

        static float Cross(float2 o, float2 a, float2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);

        /// <summary>Counter-clockwise convex hull without repeated or collinear points (monotone chain).</summary>
        internal static float2[] ConvexHull(float2[] points)
        {
            var sorted = (float2[])points.Clone();
            Array.Sort(sorted, (p, q) => p.x != q.x ? p.x.CompareTo(q.x) : p.y.CompareTo(q.y));
            var hull = new float2[sorted.Length * 2];
            int k = 0;
            for (int i = 0; i < sorted.Length; i++)
            {
                while (k >= 2 && Cross(hull[k - 2], hull[k - 1], sorted[i]) <= 0f)
                    k--;
                hull[k++] = sorted[i];
            }
            for (int i = sorted.Length - 2, lower = k + 1; i >= 0; i--)
            {
                while (k >= lower && Cross(hull[k - 2], hull[k - 1], sorted[i]) <= 0f)
                    k--;
                hull[k++] = sorted[i];
            }
            k = Math.Max(1, k - 1);
            // All points the same, or on one line: the two ends (or the one point) remain.
            if (k == 2 && hull[0].x == hull[1].x && hull[0].y == hull[1].y)
                k = 1;
            var result = new float2[k];
            Array.Copy(hull, result, k);
            return result;
        }

        /// <summary>Signed distance to a convex polygon in x/y (negative inside); a point or segment has no inside.</summary>
        internal static float PolygonDistance(float2[] polygon, float2 p)
        {
            bool inside = polygon.Length >= 3;
            float edge = float.MaxValue;
            for (int i = 0; i < polygon.Length; i++)
            {
                float2 a = polygon[i], b = polygon[(i + 1) % polygon.Length];
                float2 e = b - a;
                float ee = math.dot(e, e);
                float t = ee > 0f ? math.clamp(math.dot(p - a, e) / ee, 0f, 1f) : 0f;
                edge = math.min(edge, math.length(p - (a + e * t)));
                if (Cross(a, b, p) < 0f)
                    inside = false;
            }
            return inside ? -edge : edge;
        }

        /// <summary>Signed distance to an upright prism (exact).</summary>
        internal static float PrismDistance(float2[] polygon, float zMin, float zMax, float3 p)
        {
            float dxy = PolygonDistance(polygon, p.xy);
            float dz = math.max(zMin - p.z, p.z - zMax);
            if (dxy <= 0f && dz <= 0f)
                return math.max(dxy, dz);
            float a = math.max(dxy, 0f), b = math.max(dz, 0f);
            return math.sqrt(a * a + b * b);
        }

        /// <summary>Separating axis test of two convex polygons (touching counts as overlap).</summary>
        internal static bool PolygonsOverlap(float2[] a, float2[] b) => !Separates(a, b) && !Separates(b, a);

        static bool Separates(float2[] edges, float2[] other)
        {
            float2[] self = edges;
            for (int i = 0; i < self.Length; i++)
            {
                float2 e = self[(i + 1) % self.Length] - self[i];
                if (self.Length == 1)
                    e = new float2(1f, 0f);
                float2 axis = new float2(-e.y, e.x);
                float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
                foreach (var p in self)
                {
                    minA = math.min(minA, math.dot(p, axis));
                    maxA = math.max(maxA, math.dot(p, axis));
                }
                foreach (var p in other)
                {
                    minB = math.min(minB, math.dot(p, axis));
                    maxB = math.max(maxB, math.dot(p, axis));
                }
                if (maxA < minB || maxB < minA)
                    return true;
            }
            return false;
        }

        /// <summary>Uniform-density prism: volume, centroid and inertia per unit mass (axes x, y, z).</summary>
        internal static MassProperties PrismMass(float2[] polygon, float zMin, float zMax)
        {
            float h = zMax - zMin;
            float area = 0f, cx = 0f, cy = 0f, xx = 0f, yy = 0f;
            for (int i = 0; i < polygon.Length; i++)
            {
                float2 p = polygon[i], q = polygon[(i + 1) % polygon.Length];
                float c = p.x * q.y - q.x * p.y;
                area += 0.5f * c;
                cx += (p.x + q.x) * c / 6f;
                cy += (p.y + q.y) * c / 6f;
                xx += (p.x * p.x + p.x * q.x + q.x * q.x) * c / 12f;
                yy += (p.y * p.y + p.y * q.y + q.y * q.y) * c / 12f;
            }
            if (area <= 1e-9f)
            {
                // A flat hull (a point or a segment): its centre, no volume, no inertia.
                float2 mid = float2.zero;
                foreach (var p in polygon)
                    mid += p / polygon.Length;
                return new MassProperties { CenterOfMass = new float3(mid, (zMin + zMax) * 0.5f) };
            }
            cx /= area;
            cy /= area;
            // Second moments about the centroid, per unit area.
            float sx = xx / area - cx * cx, sy = yy / area - cy * cy;
            float sz = h * h / 12f;
            return new MassProperties
            {
                CenterOfMass = new float3(cx, cy, (zMin + zMax) * 0.5f),
                InertiaTensor = new float3(sy + sz, sx + sz, sx + sy),
                Volume = area * h,
            };
        }
    }
}

// Part of the Unity stand-in: Unity.Transforms components and the system that keeps LocalToWorld up to date (see README, stubs/).
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    /// <summary>An entity's position, rotation and uniform scale relative to its parent (or the world).</summary>
    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public float Scale;
        public quaternion Rotation;

        public static LocalTransform FromPosition(float3 position) =>
            new LocalTransform { Position = position, Scale = 1f, Rotation = quaternion.identity };

        public static LocalTransform FromPositionRotation(float3 position, quaternion rotation) =>
            new LocalTransform { Position = position, Scale = 1f, Rotation = rotation };

        public static LocalTransform FromPositionRotationScale(float3 position, quaternion rotation, float scale) =>
            new LocalTransform { Position = position, Scale = scale, Rotation = rotation };
    }

    /// <summary>The entity's pose in the world, written by LocalToWorldSystem.</summary>
    public struct LocalToWorld : IComponentData
    {
        /// <summary>
        /// Unity's LocalToWorld holds a public float4x4 Value matrix from which Position and
        /// Rotation are derived. This stub instead keeps position, rotation and scale as separate
        /// internal fields and exposes no matrix.
        /// </summary>
        internal float3 m_Position;
        internal quaternion m_Rotation;
        internal float m_Scale;

        public float3 Position => m_Position;
        public quaternion Rotation => m_Rotation;
    }

    /// <summary>The entity's parent; its LocalTransform is relative to the parent's.</summary>
    public struct Parent : IComponentData
    {
        public Entity Value;
    }

    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    public class TransformSystemGroup : ComponentSystemGroup { }

    /// <summary>Writes LocalToWorld from LocalTransform and Parent chains.</summary>
    [UpdateInGroup(typeof(TransformSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.All)]
    public partial class LocalToWorldSystem : SystemBase
    {
        EntityQuery m_Query;

        protected override void OnCreate()
        {
            m_Query = GetEntityQuery(ComponentType.ReadWrite<LocalToWorld>());
        }

        protected override void OnUpdate()
        {
            var manager = EntityManager;
            var worldPose = new Dictionary<Entity, TransformMath.Pose>();
            var entities = m_Query.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < entities.Length; i++)
            {
                var entity = entities[i];
                if (!manager.HasComponent<LocalTransform>(entity) && !manager.HasComponent<Parent>(entity))
                    continue;
                var pose = TransformMath.WorldPose(manager, entity, worldPose, 0);
                manager.SetComponentData(entity, new LocalToWorld
                {
                    m_Position = new float3(pose.px, pose.py, pose.pz),
                    m_Rotation = new quaternion(pose.qx, pose.qy, pose.qz, pose.qw),
                    m_Scale = pose.s,
                });
            }
        }
    }

    /// <summary>Plain float maths for composing transforms.</summary>
    internal static class TransformMath
    {
        internal struct Pose
        {
            public float px, py, pz;
            public float qx, qy, qz, qw;
            public float s;
        }

        static readonly Pose Identity = new Pose { qw = 1f, s = 1f };

        internal static Pose WorldPose(EntityManager manager, Entity entity, Dictionary<Entity, Pose> cache, int depth)
        {
            if (cache.TryGetValue(entity, out var cached))
                return cached;
            var local = Identity;
            if (manager.HasComponent<LocalTransform>(entity))
            {
                var t = manager.GetComponentData<LocalTransform>(entity);
                local = new Pose
                {
                    px = t.Position.x, py = t.Position.y, pz = t.Position.z,
                    qx = t.Rotation.value.x, qy = t.Rotation.value.y, qz = t.Rotation.value.z, qw = t.Rotation.value.w,
                    s = t.Scale,
                };
            }
            var result = local;
            if (depth < 64 && manager.HasComponent<Parent>(entity))
            {
                var parent = manager.GetComponentData<Parent>(entity).Value;
                if (manager.Exists(parent))
                    result = Compose(WorldPose(manager, parent, cache, depth + 1), local);
            }
            cache[entity] = result;
            return result;
        }

        static Pose Compose(Pose parent, Pose local)
        {
            Rotate(parent, local.px * parent.s, local.py * parent.s, local.pz * parent.s, out float rx, out float ry, out float rz);
            return new Pose
            {
                px = parent.px + rx, py = parent.py + ry, pz = parent.pz + rz,
                qw = parent.qw * local.qw - parent.qx * local.qx - parent.qy * local.qy - parent.qz * local.qz,
                qx = parent.qw * local.qx + parent.qx * local.qw + parent.qy * local.qz - parent.qz * local.qy,
                qy = parent.qw * local.qy - parent.qx * local.qz + parent.qy * local.qw + parent.qz * local.qx,
                qz = parent.qw * local.qz + parent.qx * local.qy - parent.qy * local.qx + parent.qz * local.qw,
                s = parent.s * local.s,
            };
        }

        static void Rotate(Pose q, float vx, float vy, float vz, out float x, out float y, out float z)
        {
            // v' = v + 2w(u x v) + 2u x (u x v), u = (qx, qy, qz)
            float tx = 2f * (q.qy * vz - q.qz * vy);
            float ty = 2f * (q.qz * vx - q.qx * vz);
            float tz = 2f * (q.qx * vy - q.qy * vx);
            x = vx + q.qw * tx + (q.qy * tz - q.qz * ty);
            y = vy + q.qw * ty + (q.qz * tx - q.qx * tz);
            z = vz + q.qw * tz + (q.qx * ty - q.qy * tx);
        }
    }
}

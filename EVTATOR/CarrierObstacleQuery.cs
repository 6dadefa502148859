/*
 * Gathers the non-friendly hazards near a point, for steering, into caller-owned lists that the
 * caller sets up before calling Collect. Collect clears both lists, then runs a broad-phase AABB
 * overlap. It keeps asteroids, ships, bases and defense drones that have a transform and
 * CollisionRadius, that are neither Self nor IgnoredTarget, and whose circle overlaps the query
 * circle in xy. Obstacles holds only the result of the latest call.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    public struct CarrierObstacleQuery
    {
        public EntityManager Manager;
        public CollisionWorld World;
        public Entity Self;
        public byte Team;
        public Entity IgnoredTarget;
        public NativeList<int> CandidateIndices;
        public NativeList<AiSteeringObstacle> Obstacles;

        public void Collect(float2 position, float radius)
        {
            CandidateIndices.Clear();
            Obstacles.Clear();
            // The box spans plus and minus radius in z around zero, whatever plane the querier is
            // on.
            World.OverlapAabb(new OverlapAabbInput
            {
                Aabb = new Aabb
                {
                    Min = new float3(position.x - radius, position.y - radius, -radius),
                    Max = new float3(position.x + radius, position.y + radius, radius)
                },
                Filter = CollisionFilter.Default
            }, ref CandidateIndices);
            for (int i = 0; i < CandidateIndices.Length; i++)
            {
                // The overlap returns rigid-body indices, which are mapped back to entities
                // through World.Bodies.
                Entity entity = World.Bodies[CandidateIndices[i]].Entity;
                if (entity == Self || entity == IgnoredTarget || !Manager.Exists(entity)
                    || !Manager.HasComponent<LocalTransform>(entity)
                    || !Manager.HasComponent<CollisionRadius>(entity))
                    continue;
                bool hazard = Manager.HasComponent<AsteroidTag>(entity)
                    || Manager.HasComponent<ShipTag>(entity)
                    || Manager.HasComponent<BaseTag>(entity)
                    || Manager.HasComponent<DefenseDroneTag>(entity);
                // Only ships and defense drones can be friendly; asteroids and bases are always
                // hazards.
                if (!hazard || IsFriendlyShip(Manager, entity, Team))
                    continue;
                float2 obstaclePosition = Manager.GetComponentData<LocalTransform>(entity).Position.xy;
                // Negative radii are clamped to zero.
                float obstacleRadius = math.max(0f, Manager.GetComponentData<CollisionRadius>(entity).Value);
                float combined = radius + obstacleRadius;
                // This is a squared circle-overlap test. With radius 5 and obstacle radius 3, a
                // distance of 9 (81 > 64) is rejected and 7.9 is kept.
                if (math.distancesq(position, obstaclePosition) > combined * combined)
                    continue;
                Obstacles.Add(new AiSteeringObstacle
                {
                    Entity = entity,
                    Position = obstaclePosition,
                    Radius = obstacleRadius
                });
            }
        }

        public static bool IsFriendlyShip(EntityManager manager, Entity entity, byte team)
        {
            // Team 0 is never friendly, so a teamless querier treats every ship as a hazard.
            return team != 0
                && (manager.HasComponent<ShipTag>(entity) || manager.HasComponent<DefenseDroneTag>(entity))
                && manager.HasComponent<TeamId>(entity)
                && manager.GetComponentData<TeamId>(entity).Value == team;
        }
    }
}

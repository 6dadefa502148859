/*
 * Runs on the server in each fixed step after the physics group, so it corrects the positions and
 * velocities that physics has just produced. Each drone looks up its linked carrier's config and
 * transform through the EntityManager.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    // Hard tether between a carrier and its drone: whenever the drone strays beyond
    // the carrier's command radius (less the drone's own collision radius), it is
    // clamped back onto the boundary, and near the boundary any outward velocity
    // component is removed.
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(PhysicsSystemGroup))]
    public partial struct CarrierDroneBoundarySystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var em = state.EntityManager;

            foreach (var (link, radius, transform, velocity) in
                SystemAPI.Query<RefRO<CarrierDroneLink>, RefRO<CollisionRadius>, RefRW<LocalTransform>, RefRW<Unity.Physics.PhysicsVelocity>>())
            {
                var carrier = link.ValueRO.Carrier;
                // Drones whose carrier was destroyed or lacks config or transform are left
                // unconstrained.
                if (!em.Exists(carrier) || !em.HasComponent<CarrierConfig>(carrier) || !em.HasComponent<LocalTransform>(carrier))
                    continue;

                // Never negative. CommandRadius 10 with drone radius 1.5 gives 8.5; a drone radius
                // above 10 gives 0, pinning the drone to the carrier.
                float maxDistance = math.max(0f, em.GetComponentData<CarrierConfig>(carrier).CommandRadius - math.max(0f, radius.ValueRO.Value));
                float2 carrierPosition = em.GetComponentData<LocalTransform>(carrier).Position.xy;
                float2 offset = transform.ValueRO.Position.xy - carrierPosition;
                float distance = math.length(offset);

                // With maxDistance 8.5, drones under 8.45 are untouched; between 8.45 and 8.5 only
                // velocity is trimmed.
                if (distance < maxDistance - 0.05f)
                    continue;

                // A zero offset yields a zero vector, leaving velocity unchanged.
                float2 outward = math.normalizesafe(offset);

                if (distance > maxDistance)
                {
                    // Only xy is rewritten; z is kept.
                    transform.ValueRW.Position.xy = carrierPosition + outward * maxDistance;
                }

                float2 planarVelocity = velocity.ValueRO.Linear.xy;
                float outwardSpeed = math.dot(planarVelocity, outward);

                if (outwardSpeed > 0f)
                {
                    // Keeps tangential and inward motion: outward (1,0) and velocity (3,2) give
                    // (0,2).
                    velocity.ValueRW.Linear.xy = planarVelocity - outward * outwardSpeed;
                }
            }
        }
    }
}

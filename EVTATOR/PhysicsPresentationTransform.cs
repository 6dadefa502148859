/*
 * Returns the transform to render for an entity. This is the logical LocalTransform, with position
 * and rotation taken from LocalToWorld when the entity has physics graphical smoothing or
 * prediction-switch smoothing; scale and other fields stay logical. A prediction switch whose
 * starting offset exceeds 1.5 collision radii falls back to the logical transform.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics.GraphicsIntegration;
using Unity.Transforms;

namespace EVTATOR
{
    // Subframe and prediction-switch offsets belong to presentation only. Collision
    // and client prediction keep the logical validated transform to avoid positional
    // feedback over several frames.
    public static class PhysicsPresentationTransform
    {
        private const float MaximumSwitchSmoothingRadiusFraction = 1.5f;

        public static LocalTransform Read(EntityManager manager, Entity entity)
        {
            var logical = manager.GetComponentData<LocalTransform>(entity);
            if (!manager.HasComponent<PhysicsGraphicalSmoothing>(entity)
                && !manager.HasComponent<SwitchPredictionSmoothing>(entity))
            {
                return logical;
            }
            // Without LocalToWorld there is no smoothed pose to read, so the logical transform is
            // returned.
            if (!manager.HasComponent<LocalToWorld>(entity)) return logical;
            if (IsLargePredictionSwitch(manager, entity)) return logical;

            var world = manager.GetComponentData<LocalToWorld>(entity);
            logical.Position = world.Position;
            logical.Rotation = world.Rotation;
            return logical;
        }

        private static bool IsLargePredictionSwitch(EntityManager manager, Entity entity)
        {
            if (!manager.HasComponent<SwitchPredictionSmoothing>(entity)
                || !manager.HasComponent<CollisionRadius>(entity)) return false;

            var switching = manager.GetComponentData<SwitchPredictionSmoothing>(entity);
            if (switching.CurrentFactor <= 0f) return false;

            // Example: a radius of 0.4 gives a threshold of 0.6, so an InitialPosition offset
            // longer than 0.6 counts as large. The 0.01 floor keeps a zero radius from making
            // every active switch large. Comparing squared lengths avoids a square root.
            var radius = math.max(
                0.01f,
                manager.GetComponentData<CollisionRadius>(entity).Value)
                * MaximumSwitchSmoothingRadiusFraction;
            return math.lengthsq(switching.InitialPosition) > radius * radius;
        }
    }
}

/*
 * Sweeps a sphere along a segment against one moving rigid body and reports the hit fraction. The
 * translation-only overload works in the target's frame by shifting the sweep start by the
 * target's displacement. The rotating overload falls back to it when the rotation barely changed.
 * Otherwise it splits the sweep into eight slices, poses the target at each slice's midpoint, runs
 * a static sweep per slice and returns the first slice that hits.
 */
using Unity.Mathematics;
using Unity.Physics;

namespace EVTATOR
{
    public static class GameplayPhysicsQueries
    {
        private const int RotationSamples = 8;

        /// <summary>
        /// The target sits at its end pose, so adding its displacement to start gives the sphere's
        /// start relative to it. For example, start (0,0,0), displacement (2,0,0) and end (10,0,0)
        /// cast from (2,0,0) over length 8, and the fraction is measured along that relative path.
        /// </summary>
        public static bool TrySweepSphere(in RigidBody target, float3 targetDisplacement, float3 start, float3 end,
            float radius, out float fraction)
        {
            fraction = 0f;
            float3 toTarget = start + targetDisplacement;
            PointDistanceInput overlap = new PointDistanceInput
            {
                Position = toTarget, MaxDistance = radius, Filter = CollisionFilter.Default
            };

            if (target.CalculateDistance(overlap)) return true;

            float3 displacement = end - toTarget;
            float length = math.length(displacement);

            // A near-zero path has no direction to normalise, so it counts as no hit once the
            // overlap test has failed.
            if (length <= 1.1920929E-07f) return false;

            if (!target.SphereCast(toTarget, radius, displacement / length, length,

                out ColliderCastHit hit, CollisionFilter.Default)) return false;

            fraction = hit.Fraction;
            return true;
        }
        public static bool TrySweepSphere(in RigidBody target, float3 targetDisplacement,
            quaternion targetStartRotation, float3 start, float3 end, float radius, out float fraction)
        {
            quaternion endRotation = target.WorldFromBody.rot;
            // The absolute dot is used because q and -q are the same rotation.
            if (math.abs(math.dot(targetStartRotation, endRotation)) > 0.999999f)
                return TrySweepSphere(in target, targetDisplacement, start, end, radius, out fraction);
            float3 endPosition = target.WorldFromBody.pos;
            float3 startPosition = endPosition - targetDisplacement;
            RigidBody sampled = target;
            sampled.WorldFromBody = new RigidTransform(targetStartRotation, startPosition);

            if (Overlaps(in sampled, start, radius))
            {
                fraction = 0f;
                return true;
            }
            // Slices are tested in order, so the first hit is the earliest. For example, slice 2
            // spans 0.25 to 0.375 with the target posed at 0.3125, and a local fraction of 0.5
            // maps back to 0.3125.
            for (int i = 0; i < RotationSamples; i++)
            {
                float minFraction = i / (float)RotationSamples;
                float maxFraction = (i + 1f) / RotationSamples;
                float midpoint = (minFraction + maxFraction) * 0.5f;
                sampled.WorldFromBody = new RigidTransform(math.slerp(
                    targetStartRotation, endRotation, midpoint), math.lerp(startPosition, endPosition, midpoint));
                float3 subStart = math.lerp(start, end, minFraction);
                float3 subEnd = math.lerp(start, end, maxFraction);
                if (TrySweepStatic(in sampled, subStart, subEnd, radius, out float localFraction))
                {
                    fraction = math.lerp(minFraction, maxFraction, localFraction);
                    return true;
                }
            }
            fraction = 0f;
            return false;
        }
        private static bool TrySweepStatic(in RigidBody target, float3 start, float3 end, float radius, out float fraction)
        {
            if (Overlaps(in target, start, radius))
            {
                fraction = 0f;
                return true;
            }
            float3 displacement = end - start;
            float length = math.length(displacement);

            if (length <= 1.1920929E-07f || !target.SphereCast(start, radius, displacement / length, length,
                out ColliderCastHit hit, CollisionFilter.Default))
            {
                fraction = 0f;
                return false;
            }
            fraction = hit.Fraction;
            return true;
        }
        private static bool Overlaps(in RigidBody target, float3 position, float radius)
        {
            PointDistanceInput query = new PointDistanceInput { Position = position,
                MaxDistance = radius, Filter = CollisionFilter.Default };
            return target.CalculateDistance(query);
        }
    }
}

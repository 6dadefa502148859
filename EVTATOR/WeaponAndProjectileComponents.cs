/*
 * Stateless helpers for weapon physics: impulses are normalized, summed into a pending total, then
 * divided by mass and length-clamped into a velocity change, while other helpers rotate a 2D
 * muzzle offset into world space and test for an enabled suppression flag.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public static class WeaponImpulseMath
    {
        /// <summary>
        /// Floor for mass, so a zero or negative mass cannot cause a divide by zero.
        /// </summary>
        private const float MinimumMass = 0.0001f;

        /// <summary>
        /// A zero direction gives a zero impulse, and a negative strength counts as zero.
        /// </summary>
        public static float2 CalculateImpulse(float2 direction, float strength) =>
            math.normalizesafe(direction, float2.zero) * math.max(0f, strength);

        public static void Accumulate(
            ref WeaponImpulseAccumulator accumulator,
            float2 direction,
            float strength)
        {
            accumulator.PendingImpulse += CalculateImpulse(direction, strength);
        }

        public static float2 CalculateVelocityDelta(
            float2 summedImpulse,
            float mass,
            float maximumVelocityDelta)
        {
            var velocityDelta = summedImpulse / math.max(MinimumMass, mass);
            var maximumLengthSquared =
                math.max(0f, maximumVelocityDelta) *
                math.max(0f, maximumVelocityDelta);
            var lengthSquared = math.lengthsq(velocityDelta);
            // Deltas within the limit, or too small to rescale, pass unchanged; e.g. impulse (6,8)
            // on mass 2 with limit 3 gives (3,4), length 5, which is rescaled to (1.8,2.4).
            if (lengthSquared <= maximumLengthSquared ||
                lengthSquared <= math.EPSILON)
            {
                return velocityDelta;
            }

            return velocityDelta *
                (math.max(0f, maximumVelocityDelta) * math.rsqrt(lengthSquared));
        }
    }

    public static class WeaponMuzzleMath
    {
        public static float3 ResolveWorldPosition(
            float3 weaponPosition,
            quaternion weaponRotation,
            float2 localOffset)
        {
            return weaponPosition + math.mul(
                weaponRotation,
                new float3(localOffset, 0f));
        }
    }

    public static class GameplaySuppressionUtility
    {
        public static bool IsSuppressed(
            Entity entity,
            in ComponentLookup<GameplaySuppressed> suppressed)
        {
            // Presence is checked first, so an entity without the component counts as not
            // suppressed.
            return suppressed.HasComponent(entity) &&
                suppressed.IsComponentEnabled(entity);
        }
    }
}

/*
 * Velocity kick that pushes a body along its offset from a destroyed source, falling off linearly
 * to zero at the edge of the influence radius.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class DestructionImpulseMath
    {
        /// <summary>
        /// Influence radius is source radius times rangeMultiplier. Example: radius 2 and range 3
        /// give 6, so at distance 3 attenuation is 0.5; with strength 4 and mass 2 the kick is
        /// 2·4·0.5/2 = 2, then capped at maximumVelocityDelta.
        /// </summary>
        public static float2 CalculateVelocityDelta(
            float2 offset,
            float sourceRadius,
            float rangeMultiplier,
            float strengthMultiplier,
            float targetMass,
            float maximumVelocityDelta)
        {
            var sanitizedRadius = math.max(0f, sourceRadius);
            var influenceRadius = sanitizedRadius * math.max(0f, rangeMultiplier);
            var distance = math.length(offset);
            if (influenceRadius <= 0f || distance >= influenceRadius)
            {
                return float2.zero;
            }

            // Coincident bodies are pushed along +X.
            var direction = distance > 0.0001f ? offset / distance : new float2(1f, 0f);
            var attenuation = 1f - math.saturate(distance / influenceRadius);
            var impulse = sanitizedRadius * math.max(0f, strengthMultiplier) * attenuation
                / math.max(0.0001f, targetMass);
            impulse = math.min(impulse, math.max(0f, maximumVelocityDelta));
            return direction * impulse;
        }
    }
}

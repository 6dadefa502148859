using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Steering directions of AI actors: patrolling an anchor and holding a band of distance to a
    /// target. Results have at most unit length.
    /// </summary>
    public static class AiActorSteeringMath
    {
        public static bool IsOutsideLeash(float2 position, float2 anchor, float leashRadius)
        {
            float radius = math.max(0f, leashRadius);
            return math.distancesq(position, anchor) > radius * radius;
        }

        /// <summary>
        /// Circles the anchor at the patrol radius in the orbit direction; the radial correction
        /// weighs how strongly a drift off that circle is pulled back.
        /// </summary>
        public static float2 CalculatePatrolIntent(
            float2 position,
            float2 anchor,
            float patrolRadius,
            float orbitDirection,
            float radialCorrection)
        {
            float2 offset = position - anchor;
            float distance = math.length(offset);
            float2 outward = math.normalizesafe(offset, new float2(1f, 0f));
            float2 tangent = new float2(-outward.y, outward.x) * (orbitDirection < 0f ? -1f : 1f);
            float radius = math.max(0.01f, patrolRadius);
            float error = math.clamp((radius - distance) / radius, -1f, 1f);
            return math.normalizesafe(tangent + outward * error * math.max(0f, radialCorrection));
        }

        /// <summary>
        /// Closes in beyond the outer range, backs off inside the inner range and circles the
        /// target between them, the orbital bias weighing the circling.
        /// </summary>
        public static float2 CalculateEngageIntent(
            float2 position,
            float2 target,
            float innerRange,
            float outerRange,
            float orbitDirection,
            float orbitalBias)
        {
            float2 toTarget = target - position;
            float distance = math.length(toTarget);
            float2 direction = math.normalizesafe(toTarget, new float2(0f, 1f));
            float2 tangent = new float2(-direction.y, direction.x) * (orbitDirection < 0f ? -1f : 1f);
            float inner = math.max(0f, math.min(innerRange, outerRange));
            float outer = math.max(inner, outerRange);
            float middle = (inner + outer) * 0.5f;
            float halfBand = math.max(0.01f, (outer - inner) * 0.5f);
            float radial = math.clamp((distance - middle) / halfBand, -1f, 1f);
            float2 intent = direction * radial + tangent * math.max(0f, orbitalBias);
            return math.lengthsq(intent) > 1f ? math.normalize(intent) : intent;
        }
    }
}

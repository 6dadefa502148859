/*
 * Target selection helpers: a deterministic entity tiebreak, a distance rule for switching targets
 * within a tier, and the unsigned angle between facing and the target.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public static class AiTargetingMath
    {
        /// <summary>
        /// Orders by Index and then Version, and any candidate comes before Entity.Null, so
        /// equal-priority choices resolve the same way every time.
        /// </summary>
        public static bool IsEntityOrderedBefore(Entity candidate, Entity current)
        {
            return current == Entity.Null
                   || candidate.Index < current.Index
                   || (candidate.Index == current.Index && candidate.Version < current.Version);
        }

        /// <summary>
        /// Switches only if the candidate is closer by at least the switchAdvantage fraction,
        /// compared in squared units. Example: advantage 0.2 and current 100 (distance 10) need a
        /// candidate of 64 or less (distance 8). A current target at zero distance is never
        /// replaced.
        /// </summary>
        public static bool ShouldSwitchWithinTier(
            float currentDistanceSquared,
            float candidateDistanceSquared,
            float switchAdvantage)
        {
            if (currentDistanceSquared <= math.EPSILON)
            {
                return false;
            }

            var normalized = 1f - math.saturate(switchAdvantage);
            return candidateDistanceSquared <= currentDistanceSquared * normalized * normalized;
        }

        public static float AimErrorRadians(float2 forward, float2 toTarget)
        {
            var safeForward = math.normalizesafe(forward, new float2(0f, 1f));
            var safeTarget = math.normalizesafe(toTarget, safeForward);
            // The clamp guards acos against rounding just past ±1; the result is 0..PI with no
            // sign, and a zero toTarget gives 0.
            return math.acos(math.clamp(math.dot(safeForward, safeTarget), -1f, 1f));
        }
    }
}

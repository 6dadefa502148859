/*
 * Pure, stateless helpers for an AI ship's behaviour: picking a goal from health and what the ship
 * can sense, bounding how far it chases, choosing and refreshing wander waypoints, and tracking a
 * distance budget tied to the Collect goal. SelectGoal takes its previous result as input, and
 * that is what gives retreat its hysteresis. ShouldStartMiningWanderLock and
 * CalculateMiningWanderDistanceRemaining both key off Collect, and the second only spends distance
 * while the previous goal was Collect. Nothing is stored here, so callers keep every value that
 * must persist between calls.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class AiShipGoalMath
    {
        /// <summary>
        /// Priority order is retreat or recover, then Combat, Collect, Mine and Wander. Example:
        /// with retreat 0.25 and recovered 0.6, a ship at health 0.3 whose current goal is Retreat
        /// keeps retreating until health reaches 0.6, while a ship in Combat at 0.3 stays in
        /// Combat.
        /// </summary>
        public static AiShipGoal SelectGoal(AiShipGoal current, float healthFraction, float retreatThreshold, float recoveredThreshold, bool isAtHome, bool hasEnemy, bool hasPickup, bool hasAsteroid)
        {
            var health = math.saturate(healthFraction);
            var retreat = math.saturate(retreatThreshold);
            // Recovered is raised to at least retreat so the band cannot invert; a
            // recoveredThreshold below retreat collapses the hysteresis band to nothing.
            var recovered = math.max(retreat, math.saturate(recoveredThreshold));
            var recovering = current == AiShipGoal.Retreat || current == AiShipGoal.Recover;
            // && binds tighter than ||, so this reads: health at or below retreat, or (already
            // recovering and still under recovered).
            if (health <= retreat || recovering && health < recovered)
            {
                // Retreat switches to Recover once the ship is home, and the ship leaves both only
                // when health reaches the recovered threshold.
                return isAtHome ? AiShipGoal.Recover : AiShipGoal.Retreat;
            }

            if (hasEnemy)
            {
                return AiShipGoal.Combat;
            }
            if (hasPickup)
            {
                return AiShipGoal.Collect;
            }
            return hasAsteroid ? AiShipGoal.Mine : AiShipGoal.Wander;
        }

        /// <summary>
        /// Maps persistence in 0..1 linearly from minimum to maximum, and persistence of 1 or more
        /// means unlimited pursuit. Example: persistence 0.5, minimum 10 and maximum 30 give 20; a
        /// minimum of -5 becomes 0, and a maximum below the minimum is raised to it.
        /// </summary>
        public static float CalculatePursuitLeash(float persistence, float minimum, float maximum)
        {
            var normalized = math.saturate(persistence);
            if (normalized >= 1f)
            {
                return float.PositiveInfinity;
            }

            var lower = math.max(0f, minimum);
            var upper = math.max(lower, maximum);
            return math.lerp(lower, upper, normalized);
        }

        public static float2 CalculateWanderTarget(float2 position, float2 fieldSize, float stepDistance, float centerSeeking, float lateralSample, float fallbackAngleFraction, float centerRoamRadius = 12f, float orbitDirection = 1f)
        {
            var halfExtent = math.max(float2.zero, fieldSize * 0.5f);
            // The margin is 2 units per axis, or half the half-extent on small fields. Example: a
            // 100x40 field gives half-extent 50x20, margin 2 and a safe area of 48x18.
            var margin = math.min(new float2(2f), halfExtent * 0.5f);
            var safeHalfExtent = halfExtent - margin;
            var distanceFromCenter = math.length(position);
            var seeking = math.saturate(centerSeeking);
            var maximumStep = math.max(0f, stepDistance);
            // Roam radius is limited to the smaller safe half-extent so the roam circle fits in
            // the field; 12 with a safe area of 48x18 stays 12.
            var centerRoam = math.clamp(math.max(0f, centerRoamRadius), 0f, math.cmin(safeHalfExtent));
            var orbitSign = orbitDirection < 0f ? -1f : 1f;
            if (centerRoam > 0.001f && distanceFromCenter <= centerRoam)
            {
                // The fallback angle is used only when the ship sits at the centre, where the
                // radial direction is undefined; frac wraps it into one turn.
                var angle = math.frac(fallbackAngleFraction) * math.PI * 2f;
                var radial = distanceFromCenter > 0.001f
                    ? position / distanceFromCenter
                    : new float2(math.cos(angle), math.sin(angle));
                // Arc angle is step over radius, e.g. step 6 on roam radius 12 gives 0.5 rad,
                // capped at a quarter turn. The rotated radial is scaled to the roam radius, so
                // the target lies on the roam circle even when the ship is nearer the centre.
                math.sincos(math.min(maximumStep / centerRoam, math.PI * 0.5f) * orbitSign, out var segmentSin, out var segmentCos);
                var tangentialTarget = new float2(
                    radial.x * segmentCos - radial.y * segmentSin,
                    radial.x * segmentSin + radial.y * segmentCos) * centerRoam;
                return math.clamp(tangentialTarget, -safeHalfExtent, safeHalfExtent);
            }

            // Reached only when the roam radius is effectively zero, because any positive roam
            // radius already covers a ship at the centre in the branch above.
            if (distanceFromCenter <= 0.001f)
            {
                return float2.zero;
            }

            // Example: distance 30, step 6 and seeking 0.5 give a desired radius of 27; lateral
            // sample 1 gives 3 units of sideways arc, about 0.111 rad at that radius.
            var desiredRadius = math.max(centerRoam, distanceFromCenter - maximumStep * seeking);
            var lateralDistance = maximumStep * (1f - seeking)
                                * math.clamp(lateralSample, -1f, 1f);
            // The lateral distance is turned into an angle as arc length over radius and clamped
            // to a quarter turn; a radius near zero gives no rotation.
            math.sincos(
                desiredRadius > 0.001f
                    ? math.clamp(lateralDistance / desiredRadius, -math.PI * 0.5f, math.PI * 0.5f)
                    : 0f,
                out var sin,
                out var cos);
            // This is the unit vector from the centre toward the ship; rotating it and scaling by
            // desiredRadius places the target on the smaller circle.
            var inward = position / distanceFromCenter;
            var target = new float2(
                inward.x * cos - inward.y * sin,
                inward.x * sin + inward.y * cos) * desiredRadius;
            return math.clamp(target, -safeHalfExtent, safeHalfExtent);
        }

        /// <summary>
        /// Returns true when there is no target, when the ship is within the arrival radius, when
        /// origin and target coincide, or when the ship has passed the target along the
        /// origin-to-target line.
        /// </summary>
        public static bool ShouldRefreshWanderTarget(
            bool hasTarget,
            float2 origin,
            float2 target,
            float2 position,
            float arrivalRadius)
        {
            if (!hasTarget)
            {
                return true;
            }

            var radius = math.max(0f, arrivalRadius);
            if (math.distancesq(position, target) <= radius * radius)
            {
                return true;
            }

            var segment = target - origin;
            var segmentLengthSquared = math.lengthsq(segment);
            // Origin and target effectively coincide, so there is no direction to project onto.
            if (segmentLengthSquared <= 0.00000011920929f)
            {
                return true;
            }

            // Detect overshoot by projecting onto the segment rather than testing only its endpoint.
            var projectedDistance = math.dot(position - origin, segment);
            // A projection of at least the squared length means the ship is at or beyond the
            // target along the segment, even when it is off to the side by more than the arrival
            // radius. Example: origin (0,0), target (10,0) and position (11,5) give 110 >= 100, so
            // the target is refreshed.
            return projectedDistance >= segmentLengthSquared;
        }

        public static bool ShouldStartMiningWanderLock(
            AiShipGoal currentGoal,
            bool hasPickup)
        {
            // The lock starts when the ship is in Collect and no pickup remains.
            return currentGoal == AiShipGoal.Collect && !hasPickup;
        }

        /// <summary>
        /// Subtracts the distance moved since the previous call from the remaining budget, but only
        /// when the previous goal was Collect; otherwise it returns the budget clamped at zero.
        /// Example: 5 remaining and 2 moved gives 3, while 7 moved gives 0.
        /// </summary>
        public static float CalculateMiningWanderDistanceRemaining(
            float remainingDistance,
            float2 previousPosition,
            float2 currentPosition,
            AiShipGoal previousGoal)
        {
            var sanitizedRemainingDistance = math.max(0f, remainingDistance);
            if (sanitizedRemainingDistance <= 0f
                || previousGoal != AiShipGoal.Collect)
            {
                return sanitizedRemainingDistance;
            }

            return math.max(
                0f,
                sanitizedRemainingDistance
                - math.distance(previousPosition, currentPosition));
        }
    }
}

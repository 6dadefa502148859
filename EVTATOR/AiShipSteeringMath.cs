/*
 * Context steering for AI ships: the desired direction and 15 rotations of it are each scored for
 * alignment with the goal, continuity with the last direction, a small side bias and penalties
 * from obstacles along the candidate's ray. The best candidate wins unless the previous direction
 * scores within a hysteresis margin of it. CollectRelevantObstacles reduces an obstacle array to
 * those within reach, using the same danger radius and base look-ahead rules as the scoring. Bases
 * skip the clearance term, and in scoring neutral bases and bases of the ship's own team are
 * ignored.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public static class AiShipSteeringMath
    {
        /// <summary>
        /// The 16 candidates are 22.5 degrees apart, and candidate 0 is the desired direction
        /// itself.
        /// </summary>
        private const int ContextDirectionCount = 16;
        private const float GoalAlignmentWeight = 1.5f;
        private const float PreviousDirectionWeight = 0.35f;
        private const float PreferredSideWeight = 0.02f;
        /// <summary>
        /// The previous direction is kept if its score is no more than 0.15 below the best, which
        /// damps flicker between near-equal candidates.
        /// </summary>
        private const float DirectionHysteresis = 0.15f;

        public static float CalculateBaseThreatRadius(float safeZoneRadius, float weaponRange, float safetyMargin)
        {
            return math.max(0f, math.max(safeZoneRadius, weaponRange)) + math.max(0f, safetyMargin);
        }

        /// <summary>
        /// The length of desiredDirection, capped at 1, is reapplied to the chosen unit direction
        /// so the caller's throttle is preserved; a zero desired direction returns zero.
        /// </summary>
        public static float2 SelectContextDirection(
            float2 position,
            float2 desiredDirection,
            float2 previousDirection,
            float shipRadius,
            float obstacleClearance,
            float lookAhead,
            float avoidanceWeight,
            float preferredSide,
            byte team,
            Entity ignoredEntity,
            NativeArray<AiSteeringObstacle> obstacles)
        {
            var desiredMagnitude = math.saturate(math.length(desiredDirection));
            var desired = math.normalizesafe(desiredDirection, float2.zero);
            if (math.lengthsq(desired) <= math.EPSILON)
            {
                return desired;
            }

            var previous = math.normalizesafe(previousDirection, float2.zero);
            // The strict comparison below means ties go to the lowest candidate index, starting
            // with the desired direction.
            var bestScore = float.MinValue;
            var selected = desired;
            for (var candidateIndex = 0; candidateIndex < ContextDirectionCount; candidateIndex++)
            {
                var angle = math.PI * 2f * candidateIndex / ContextDirectionCount;
                var candidate = Rotate(desired, angle);
                var score = ScoreDirection(position, candidate, desired, previous, shipRadius, obstacleClearance, lookAhead, avoidanceWeight, preferredSide, team, ignoredEntity, obstacles);
                if (score > bestScore)
                {
                    bestScore = score;
                    selected = candidate;
                }
            }

            // The previous direction is scored separately because it is generally not one of the
            // 16 rotated candidates.
            if (math.lengthsq(previous) > math.EPSILON
                && ScoreDirection(position, previous, desired, previous, shipRadius, obstacleClearance, lookAhead, avoidanceWeight, preferredSide, team, ignoredEntity, obstacles) >= bestScore - DirectionHysteresis)
            {
                return previous * desiredMagnitude;
            }

            return selected * desiredMagnitude;
        }

        /// <summary>
        /// Clears candidates, then keeps each obstacle within lookAhead plus danger of the ship,
        /// where danger is obstacle radius plus ship radius plus clearance for non-bases. Example:
        /// rock radius 3, ship 1, clearance 2 and look-ahead 10 give danger 6, so the rock is kept
        /// within 16. Zero danger or zero look-ahead excludes an obstacle.
        /// </summary>
        public static void CollectRelevantObstacles(
            float2 position,
            float shipRadius,
            float obstacleClearance,
            float lookAhead,
            NativeArray<AiSteeringObstacle> obstacles,
            ref NativeList<AiSteeringObstacle> candidates)
        {
            candidates.Clear();
            var sanitizedShipRadius = math.max(0f, shipRadius);
            var sanitizedClearance = math.max(0f, obstacleClearance);
            var sanitizedLookAhead = math.max(0f, lookAhead);
            for (var index = 0; index < obstacles.Length; index++)
            {
                var obstacle = obstacles[index];
                var isBase = obstacle.IsBase != 0;
                var danger = math.max(0f, obstacle.Radius) + sanitizedShipRadius + (isBase ? 0f : sanitizedClearance);
                // A base's look-ahead is at least its danger radius, so a large base is still seen
                // with a short look-ahead; ScoreDirection uses the same rule.
                var maximumUsefulLookAhead = isBase ? math.max(sanitizedLookAhead, danger) : sanitizedLookAhead;
                if (danger <= 0f || maximumUsefulLookAhead <= 0f)
                {
                    continue;
                }

                var relevantDistance = maximumUsefulLookAhead + danger;
                if (math.distancesq(position, obstacle.Position) <= relevantDistance * relevantDistance)
                {
                    candidates.Add(obstacle);
                }
            }
        }

        /// <summary>
        /// Score is 1.5 times alignment with desired, plus 0.35 times alignment with previous, plus
        /// 0.02 times a side term, minus weighted danger per obstacle. The cross term is the sine
        /// of the angle from desired to candidate, so a positive preferredSide favours candidates
        /// rotated counter-clockwise.
        /// </summary>
        private static float ScoreDirection(
            float2 position,
            float2 candidate,
            float2 desired,
            float2 previous,
            float shipRadius,
            float obstacleClearance,
            float lookAhead,
            float avoidanceWeight,
            float preferredSide,
            byte team,
            Entity ignoredEntity,
            NativeArray<AiSteeringObstacle> obstacles)
        {
            var score = math.dot(candidate, desired) * GoalAlignmentWeight;
            if (math.lengthsq(previous) > math.EPSILON)
            {
                score += math.dot(candidate, previous) * PreviousDirectionWeight;
            }

            var side = preferredSide < 0f ? -1f : 1f;
            score += Cross(desired, candidate) * side * PreferredSideWeight;

            var sanitizedShipRadius = math.max(0f, shipRadius);
            var sanitizedClearance = math.max(0f, obstacleClearance);
            var sanitizedLookAhead = math.max(0f, lookAhead);
            var sanitizedWeight = math.max(0f, avoidanceWeight);
            for (var index = 0; index < obstacles.Length; index++)
            {
                var obstacle = obstacles[index];
                var isBase = obstacle.IsBase != 0;
                // One non-base obstacle can be excluded by entity; bases are never skipped this
                // way.
                if (!isBase && ignoredEntity != Entity.Null && obstacle.Entity == ignoredEntity)
                {
                    continue;
                }

                // Team 0 bases and bases of the ship's own team do not repel.
                if (isBase && (obstacle.Team == 0 || obstacle.Team == team))
                {
                    continue;
                }

                var danger = math.max(0f, obstacle.Radius) + sanitizedShipRadius + (isBase ? 0f : sanitizedClearance);
                var effectiveLookAhead = isBase ? math.max(sanitizedLookAhead, danger) : sanitizedLookAhead;
                var dangerAmount = CalculateCircleDanger(position, candidate, obstacle.Position, danger, effectiveLookAhead);
                // Enemy bases weigh at least 2, or twice the avoidance weight, so they are still
                // avoided when avoidanceWeight is zero.
                var weight = isBase ? math.max(2f, sanitizedWeight * 2f) : sanitizedWeight;
                score -= dangerAmount * weight;
            }

            return score;
        }

        /// <summary>
        /// Inside the circle danger is 4 to 12: 4 when heading straight away and 12 when heading
        /// straight in. A ray that passes closer than the radius scores 1 to 3, so being inside
        /// always outweighs any hit ahead, and everything else scores 0.
        /// </summary>
        private static float CalculateCircleDanger(
            float2 position,
            float2 direction,
            float2 obstaclePosition,
            float radius,
            float lookAhead)
        {
            if (radius <= 0f || lookAhead <= 0f)
            {
                return 0f;
            }

            var toPosition = position - obstaclePosition;
            if (math.length(toPosition) < radius)
            {
                // At the exact centre the fallback is the reverse of the direction, which gives
                // the maximum of 12 for every candidate.
                var away = math.normalizesafe(toPosition, -direction);
                return 4f + (1f - math.dot(direction, away)) * 4f;
            }

            // Obstacles at or behind the ship's line of travel add no danger.
            var distanceAlongRay = math.dot(obstaclePosition - position, direction);
            if (distanceAlongRay <= 0f)
            {
                return 0f;
            }

            // Closest approach is measured on the ray clipped to the look-ahead. Example: radius
            // 6, look-ahead 10 and an obstacle 8 ahead and 3 to the side give separation 3,
            // collision 0.5 and look-ahead term 0.2, so danger is 1.7.
            var clampedDistance = math.min(distanceAlongRay, lookAhead);
            var closestPoint = position + direction * clampedDistance;
            var separation = math.distance(closestPoint, obstaclePosition);
            if (separation >= radius)
            {
                return 0f;
            }

            var collisionAmount = 1f - math.saturate(separation / radius);
            var lookAheadAmount = 1f - math.saturate(clampedDistance / lookAhead);
            return 1f + collisionAmount + lookAheadAmount;
        }

        /// <summary>
        /// Rotates counter-clockwise by angle radians.
        /// </summary>
        private static float2 Rotate(float2 direction, float angle)
        {
            math.sincos(angle, out var sin, out var cos);
            return new float2(direction.x * cos - direction.y * sin, direction.x * sin + direction.y * cos);
        }

        /// <summary>
        /// Z of the 2D cross product, positive when right lies counter-clockwise of left.
        /// </summary>
        private static float Cross(float2 left, float2 right)
        {
            return left.x * right.y - left.y * right.x;
        }
    }
}

using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Pure formation and cursor calculations.
    /// </summary>
    public static class CarrierCommandMath
    {
        public static bool IsTargetWithinReach(
            float2 carrier,
            float2 target,
            float targetRadius,
            float commandRadius,
            float sensorRadius)
        {
            var reach = math.max(0f, commandRadius) + math.max(0f, sensorRadius)
                + math.max(0f, targetRadius);
            return math.distancesq(carrier, target) <= reach * reach;
        }

        /// <summary>
        /// Places a flight group's destination relative to its focus target,
        /// on the side facing the group.  The cursor may shift the destination
        /// by a capped amount; the cap blends from the stationary to the moving
        /// shift as the target's speed approaches the full moving speed.
        /// </summary>
        public static float2 FocusDestination(
            float2 target,
            float2 groupCenter,
            float2 cursor,
            float targetRadius,
            float formationSpacing,
            float avoidanceRadius,
            float targetSpeed,
            float stationaryCursorShift,
            float movingCursorShift,
            float fullMovingSpeed)
        {
            var forward = math.normalizesafe(groupCenter - target,
                math.normalizesafe(cursor - target, new float2(0f, -1f)));
            var inFront = math.max(0f, targetRadius) + math.max(0f, formationSpacing)
                + math.max(0f, avoidanceRadius);
            var motion = math.saturate(math.max(0f, targetSpeed)
                / math.max(0.01f, fullMovingSpeed));
            var maximumShift = math.lerp(
                math.max(0f, stationaryCursorShift),
                math.max(0f, movingCursorShift),
                motion);
            var cursorOffset = cursor - target;
            var alongForward = math.dot(cursorOffset, forward);
            var forwardShift = math.clamp(alongForward, inFront, inFront + maximumShift);
            var lateral = cursorOffset - forward * alongForward;
            var lateralLength = math.length(lateral);
            if (lateralLength > maximumShift)
                lateral *= maximumShift / lateralLength;
            return target + forward * forwardShift + lateral;
        }

        public static float2 ClampCursor(float2 carrier, float2 cursor, float radius)
        {
            if (!math.all(math.isfinite(cursor))) return carrier;
            var offset = cursor - carrier;
            if (math.length(offset) <= radius) return cursor;
            return carrier + math.normalizesafe(offset) * math.max(0f, radius);
        }

        public static float2 FormationOffset(int ordinal, int count, float spacing)
        {
            if (count <= 1) return float2.zero;
            var angle = math.PI * 2f * ordinal / count;
            return new float2(math.cos(angle), math.sin(angle)) * spacing;
        }

        /// <summary>Normalized movement input toward a destination: speed is capped
        /// by the maximum speed and by a braking curve toward the stopping radius.</summary>
        public static float2 ArrivalInput(
            float2 position,
            float2 destination,
            float maximumSpeed,
            float braking,
            float stoppingRadius)
        {
            var delta = destination - position;
            var distance = math.length(delta);
            var remaining = math.max(0f, distance - math.max(0f, stoppingRadius));
            if (remaining <= 0f || maximumSpeed <= 0f) return float2.zero;
            var speed = math.min(maximumSpeed, math.sqrt(
                2f * math.max(0.01f, braking) * remaining));
            return (delta / distance) * (speed / maximumSpeed);
        }
    }
}

/*
 * Works out a warp arrival for a ship entering the field. The start point is past the edge on the
 * ray from the centre through the base, and the endpoint is random near the base. It also gives
 * the facing rotation between them and progress and eased position over time. WarpEntryState holds
 * timing both in seconds and in network ticks. The two GetProgress overloads read separate fields,
 * and EvaluatePosition uses the time-based one.
 */
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    public static class WarpEntryMath
    {
        /// <summary>Точка за краем поля на луче от центра к базе, вынесенная наружу на outsideDistance.</summary>
        public static float2 CalculateStartPosition(
            float2 basePosition,
            float2 fieldSize,
            float outsideDistance)
        {
            // A base at the origin falls back to +X.
            float2 direction = math.normalizesafe(basePosition, new float2(1f, 0f));
            float2 halfField = math.max(new float2(0.01f), fieldSize * 0.5f);
            // Distances along the ray to the vertical and horizontal edges; the smaller is where
            // the ray leaves the rectangle. For example, field 200×100 and direction (0.8, 0.6)
            // give 125 and ≈83.3, so the exit is at ≈83.3.
            float xDistance = math.abs(direction.x) > 0.0001f
                ? halfField.x / math.abs(direction.x)
                : float.MaxValue;
            float yDistance = math.abs(direction.y) > 0.0001f
                ? halfField.y / math.abs(direction.y)
                : float.MaxValue;
            float maximumCorrection = math.min(xDistance, yDistance);
            return direction * (maximumCorrection + math.max(0f, outsideDistance));
        }

        /// <summary>Равномерная случайная точка в диске радиуса scatterRadius вокруг базы.</summary>
        public static float2 CalculateEndpoint(
            float2 basePosition,
            float scatterRadius,
            ref Random random)
        {
            float angle = random.NextFloat(0f, math.PI * 2f);
            // The square root of a uniform sample makes points uniform over the disc area.
            float distance = math.sqrt(random.NextFloat()) * math.max(0f, scatterRadius);
            return basePosition + new float2(math.cos(angle), math.sin(angle)) * distance;
        }

        /// <summary>Поворот по Z, направляющий ось +Y корабля от стартовой точки к конечной.</summary>
        public static quaternion CalculateFacingRotation(
            float2 startPosition,
            float2 endPosition,
            quaternion fallback)
        {
            float2 direction = math.normalizesafe(endPosition - startPosition);
            // Identical start and end points give a zero direction, so the fallback rotation is
            // returned.
            if (math.lengthsq(direction) <= 1.1920929E-07f)
                return fallback;
            // atan2 measures the angle from +X; subtracting π/2 turns the ship's +Y onto the
            // direction.
            return quaternion.RotateZ(math.atan2(direction.y, direction.x) - math.PI * 0.5f);
        }

        public static bool IsActive(in WarpEntryState arrival, double elapsedTime)
        {
            // Active over the half-open span [StartedAt, StartedAt + Duration); a zero duration is
            // never active.
            return arrival.Duration > 0f
                && elapsedTime >= arrival.StartedAt
                && elapsedTime < arrival.StartedAt + arrival.Duration;
        }

        public static float GetProgress(in WarpEntryState arrival, double elapsedTime)
        {
            // A zero or negative duration counts as finished.
            if (arrival.Duration <= 0f)
                return 1f;
            return math.saturate(((float)elapsedTime - arrival.StartedAt) / arrival.Duration);
        }

        /// <summary>Кубический ease-out от стартовой точки к конечной.</summary>
        public static float2 EvaluatePosition(
            in WarpEntryState arrival,
            double elapsedTime)
        {
            float progress = GetProgress(arrival, elapsedTime);
            float inverse = 1f - progress;
            // Ease-out 1 − (1 − p)³, so at p = 0.5 the ship has already covered 87.5% of the path.
            float easeOut = 1f - inverse * inverse * inverse;
            return math.lerp(arrival.StartPosition, arrival.EndPosition, easeOut);
        }

        public static float GetProgress(
            in WarpEntryState arrival,
            NetworkTick currentTick)
        {
            // A zero value in either tick field, or an invalid current tick, reports completion.
            if (arrival.StartedAtTick == 0u
                || arrival.DurationTicks == 0u
                || !currentTick.IsValid)
            {
                return 1f;
            }

            NetworkTick startedAt = new NetworkTick { SerializedData = arrival.StartedAtTick };
            // The elapsed count comes from NetworkTick.TicksSince, and a current tick earlier than
            // the start gives 0.
            long elapsedTicks = math.max(0L, currentTick.TicksSince(startedAt));
            return math.saturate(elapsedTicks / (float)arrival.DurationTicks);
        }
    }
}

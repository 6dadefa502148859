/*
 * Holds the tuning values a carrier entity is baked with: command, sensor, formation and avoidance
 * distances, launch spacing, and how far the formation shifts toward the cursor near a priority
 * target. CarrierAuthoring copies each property into the carrier config once validation succeeds.
 * Validation rejects non-finite values, non-positive distances, negative shifts or spacing, and a
 * moving-target shift larger than the stationary one.
 */
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Carrier Definition", fileName = "CarrierDefinition")]
    public sealed class CarrierDefinition : GameplayDefinition
    {
        [SerializeField, Min(0.1f), Tooltip("Предельное удаление команды курсора от авианосца, в мировых единицах.")]
        private float commandRadius = 20f;
        [SerializeField, Min(0.1f), Tooltip("Радиус обнаружения целей вокруг каждого живого дрона, в мировых единицах.")]
        private float sensorRadius = 10f;
        [SerializeField, Min(0.1f), Tooltip("Расстояние между местами дронов в строю, в мировых единицах.")]
        private float formationSpacing = 1.5f;
        [SerializeField, Min(0.1f), Tooltip("Радиус локального расхождения дронов и обхода препятствий, в мировых единицах.")]
        private float avoidanceRadius = 2f;
        [SerializeField, Min(0f), Tooltip("Минимальная задержка между выпусками дронов одного авианосца, в секундах.")]
        private float launchSpacingSeconds = 0.18f;
        [SerializeField, Min(0f), Tooltip("Максимальный сдвиг строя к курсору возле неподвижной приоритетной цели, в мировых единицах.")]
        private float stationaryTargetCursorShift = 4f;
        [SerializeField, Min(0f), Tooltip("Максимальный сдвиг строя к курсору возле быстро движущейся приоритетной цели, в мировых единицах.")]
        private float movingTargetCursorShift = 1.5f;
        [SerializeField, Min(0.01f), Tooltip("Скорость цели в мировых единицах в секунду, при которой используется сдвиг для движущейся цели.")]
        private float targetCursorFullMovingSpeed = 3f;

        public float CommandRadius => commandRadius;
        public float SensorRadius => sensorRadius;
        public float FormationSpacing => formationSpacing;
        public float AvoidanceRadius => avoidanceRadius;
        public float LaunchSpacingSeconds => launchSpacingSeconds;
        public float StationaryTargetCursorShift => stationaryTargetCursorShift;
        public float MovingTargetCursorShift => movingTargetCursorShift;
        public float TargetCursorFullMovingSpeed => targetCursorFullMovingSpeed;

        /// <summary>
        /// Returns false on any broken rule and always reports the same message, so the message
        /// does not say which field failed.
        /// </summary>
        protected override bool TryValidateDefinition(out string error)
        {
            if (!Valid(commandRadius) || !Valid(sensorRadius) || !Valid(formationSpacing) || !Valid(avoidanceRadius)
                || launchSpacingSeconds < 0f || float.IsNaN(launchSpacingSeconds) || float.IsInfinity(launchSpacingSeconds)
                || !Nonnegative(stationaryTargetCursorShift) || !Nonnegative(movingTargetCursorShift)
                || stationaryTargetCursorShift < movingTargetCursorShift
                || !Valid(targetCursorFullMovingSpeed))
            {
                error = "Carrier ranges and spacing must be finite and positive.";
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Strictly positive and finite; NaN fails the comparison because every comparison with NaN
        /// is false, and infinity is rejected explicitly.
        /// </summary>
        private static bool Valid(float value)
        {
            return value > 0f && !float.IsNaN(value) && !float.IsInfinity(value);
        }

        /// <summary>
        /// Same as Valid, except that zero is accepted.
        /// </summary>
        private static bool Nonnegative(float value)
        {
            return value >= 0f && !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}

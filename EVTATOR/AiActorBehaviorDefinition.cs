/*
 * Holds the tunable numbers for an AI actor as a Unity asset: a detection radius, a patrol orbit
 * around a base with a chase leash and a return radius, a combat corridor given as three factors,
 * and four min/max ranges for per-entity character values. Every field is private and serialized
 * and is exposed through a read-only property. TryValidateDefinition checks the whole set and
 * returns false at the first group that fails, with a message naming the asset.
 */
namespace EVTATOR
{
    using UnityEngine;

    /// <summary>
    /// CreateAssetMenu lets instances be created from the editor's Create menu. The Min attributes
    /// only bound inspector input, and the ordering rules between fields are checked in
    /// TryValidateDefinition, not by the attributes.
    /// </summary>
    [CreateAssetMenu(
        menuName = "EVTATOR/Gameplay/AI Actor Behavior Definition",
        fileName = "AiActorBehaviorDefinition")]
    public sealed class AiActorBehaviorDefinition : GameplayDefinition
    {
        // ─── Perception ─────────────────────────────────────────────────────
        [Header("Perception")]
        // Радиус обнаружения врагов движком агента, мировые единицы.
        [SerializeField, Min(0.01f)]
        [Tooltip("Радиус обнаружения вражеских кораблей actor brain, мировые единицы.")]
        private float acquisitionRadius = 18f;

        // ─── Local base patrol ──────────────────────────────────────────────
        [Header("Base patrol")]
        // Базовый радиус патрульной орбиты вокруг базы, мировые единицы.
        [SerializeField, Min(0.01f)]
        [Tooltip("Радиус патрульной орбиты вокруг базы, мировые единицы.")]
        private float patrolRadius = 5f;

        // Сила радиальной коррекции удержания патрульного радиуса.
        [SerializeField, Min(0f)]
        [Tooltip("Сила возврата к патрульному радиусу при орбитальном движении, безразмерная.")]
        private float patrolRadialCorrection = 0.6f;

        // Максимальное допустимое удаление корабля от базы при погоне.
        [SerializeField, Min(0.01f)]
        [Tooltip("Максимальное расстояние самого дрона от базы при преследовании, мировые единицы.")]
        private float chaseLeashRadius = 16f;

        // Дистанция до базы, после которой граф возвращается к патрулю.
        [SerializeField, Min(0.01f)]
        [Tooltip("Расстояние до базы, после которого возврат сменяется патрулём, мировые единицы.")]
        private float returnArrivalRadius = 5f;

        // ─── Private combat corridor ────────────────────────────────────────
        [Header("Combat corridor")]
        // Внутренняя граница, до которой дрон не подходит вплотную.
        [SerializeField, Min(0f)]
        [Tooltip("Внутренняя граница боя как доля актуальной дальности оружия.")]
        private float innerRangeFactor = 0.58f;

        // Внешняя граница активного боевого коридора.
        [SerializeField, Min(0f)]
        [Tooltip("Внешняя граница боя как доля актуальной дальности оружия.")]
        private float outerRangeFactor = 0.84f;

        // Граница перехода Engage назад в Chase.
        [SerializeField, Min(0f)]
        [Tooltip("Граница выхода из Engage обратно в Chase как доля актуальной дальности оружия.")]
        private float engageExitRangeFactor = 0.92f;

        // ─── Bounded per-entity character tuning ────────────────────────────
        [Header("Character ranges")]
        // Диапазон задержки реакции, секунды.
        [SerializeField]
        [Tooltip("Минимальная и максимальная задержка реакции при обнаружении цели, секунды.")]
        private Vector2 reactionDelaySecondsRange = new Vector2(0.05f, 0.3f);

        // Диапазон собственного смещения боевой дистанции, мировые единицы.
        [SerializeField]
        [Tooltip("Минимальное и максимальное смещение предпочитаемой боевой дистанции, мировые единицы.")]
        private Vector2 preferredDistanceOffsetRange = new Vector2(-0.5f, 0.5f);

        // Диапазон орбитального смещения, безразмерный.
        [SerializeField]
        [Tooltip("Минимальная и максимальная сила орбитального смещения, безразмерная.")]
        private Vector2 orbitalBiasRange = new Vector2(0.7f, 1f);

        // Диапазон приверженности избранной цели, секунды.
        [SerializeField]
        [Tooltip("Минимальное и максимальное время приверженности выбранной цели, секунды.")]
        private Vector2 targetCommitmentSecondsRange = new Vector2(0.8f, 2f);

        /// <summary>
        /// Properties return the serialized values unchanged. The Vector2 ranges hold the minimum
        /// in x and the maximum in y, an order that TryValidateDefinition requires.
        /// </summary>
        public float AcquisitionRadius => acquisitionRadius;
        public float PatrolRadius => patrolRadius;
        public float PatrolRadialCorrection => patrolRadialCorrection;
        public float ChaseLeashRadius => chaseLeashRadius;
        public float ReturnArrivalRadius => returnArrivalRadius;
        public float InnerRangeFactor => innerRangeFactor;
        public float OuterRangeFactor => outerRangeFactor;
        public float EngageExitRangeFactor => engageExitRangeFactor;
        public Vector2 ReactionDelaySecondsRange => reactionDelaySecondsRange;
        public Vector2 PreferredDistanceOffsetRange => preferredDistanceOffsetRange;
        public Vector2 OrbitalBiasRange => orbitalBiasRange;
        public Vector2 TargetCommitmentSecondsRange => targetCommitmentSecondsRange;

        // Проверяеет все числовые границы и порядок боевого коридора.
        protected override bool TryValidateDefinition(out string error)
        {
            // One failure message covers the whole geometry group. The leash must lie strictly
            // beyond the patrol radius, and the return radius may not exceed the patrol radius.
            // The corridor factors must rise strictly, inner < outer < exit, with exit at most 1.
            // With the defaults, 16 > 5, 5 ≤ 5 and 0.58 < 0.84 < 0.92 ≤ 1, so every check passes;
            // setting returnArrivalRadius to 5.1 fails.
            if (!IsFinitePositive(acquisitionRadius)
                || !IsFinitePositive(patrolRadius)
                || !IsFiniteNonNegative(patrolRadialCorrection)
                || !IsFinitePositive(chaseLeashRadius)
                || chaseLeashRadius <= patrolRadius
                || !IsFinitePositive(returnArrivalRadius)
                || returnArrivalRadius > patrolRadius
                || !IsFiniteNonNegative(innerRangeFactor)
                || !IsFiniteNonNegative(outerRangeFactor)
                || !IsFiniteNonNegative(engageExitRangeFactor)
                || innerRangeFactor >= outerRangeFactor
                || outerRangeFactor >= engageExitRangeFactor
                || engageExitRangeFactor > 1f)
            {
                error = name + " contains invalid patrol, leash, or combat corridor values.";
                return false;
            }

            // Reaction delay, orbital bias and target commitment must be non-negative. Only the
            // preferred-distance offset may go below zero, as in its default of -0.5 to 0.5.
            if (!IsValidRange(reactionDelaySecondsRange, false)
                || !IsValidRange(preferredDistanceOffsetRange, true)
                || !IsValidRange(orbitalBiasRange, false)
                || !IsValidRange(targetCommitmentSecondsRange, false))
            {
                error = name + " contains invalid character ranges.";
                return false;
            }

            // error is null exactly when the method returns true.
            error = null;
            return true;
        }

        // Проверяет конечность и порядок диапазона.
        private static bool IsValidRange(Vector2 range, bool allowNegative)
        {
            // Both ends must be finite and ordered min ≤ max, so a collapsed range such as (0.3,
            // 0.3) is accepted. The non-negativity test applies only to x, and together with the
            // ordering it also bounds y.
            return IsFinite(range.x) && IsFinite(range.y)
                && range.x <= range.y
                && (allowNegative || range.x >= 0f);
        }

        // Проверяет положительное конечное значение.
        private static bool IsFinitePositive(float value)
        {
            // Zero fails here, which is why radii such as acquisitionRadius reject 0.
            return IsFinite(value) && value > 0f;
        }

        // Проверяет неотрицательное конечное значение.
        private static bool IsFiniteNonNegative(float value)
        {
            // Zero passes, so a zero correction or factor is allowed on its own, but the ordering
            // checks still forbid the inner and outer factors from being equal.
            return IsFinite(value) && value >= 0f;
        }

        // Исключает NaN и бесконечность.
        private static bool IsFinite(float value)
        {
            // float.IsNaN and float.IsInfinity together cover every non-finite value, both
            // infinities included.
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}

namespace EVTATOR
{
    using UnityEngine;

    // Настройки состава, целей, движения и характера автономных ИИ-кораблей.
    [CreateAssetMenu(
        menuName = "EVTATOR/Gameplay/AI Ship Behavior Definition",
        fileName = "AiShipBehaviorDefinition")]
    public sealed class AiShipBehaviorDefinition : ScriptableObject
    {
        // ─── Population ────────────────────────────────────────────────────
        [Header("Population")]
        // Корпус, с которым ИИ заполняет слот и возрождается.
        [SerializeField]
        [Tooltip("Обычный корпус, которым оснащаются AI-агенты при создании и возрождении.")]
        private ShipDefinition startingShip;

        // Количество постоянных агентов на каждую существующую команду.
        [SerializeField, Min(0)]
        [Tooltip("Число постоянных AI-кораблей на каждую существующую команду.")]
        private int shipsPerTeam = 1;

        // Задержка уничтоженного ИИ-корабля до возрождения.
        [SerializeField, Min(0f)]
        [Tooltip("Задержка возрождения уничтоженного AI-корабля в секундах.")]
        private float respawnDelaySeconds = 5f;

        // ─── Capability goals ───────────────────────────────────────────────
        [Header("Goals")]
        // Радиус обнаружения вражеских кораблей самим агентом.
        [SerializeField, Min(0.1f)]
        [Tooltip("Радиус обнаружения вражеских кораблей самим агентом в мировых единицах.")]
        private float combatAcquisitionRadius = 24f;

        // Радиус поиска астероида для добычи при отсутствии врага.
        [SerializeField, Min(0.1f)]
        [Tooltip("Радиус поиска астероида для добычи при отсутствии врага в мировых единицах.")]
        private float miningAcquisitionRadius = 32f;

        // Минимальная дистанция активного Wander после Mine, чтобы
        // встретившийся по пути астероид не вызывал цикл добыча ↔ движение.
        [SerializeField, Min(0f)]
        [Tooltip("Расстояние, которое бот должен пройти именно в Wander после завершения сбора ресурсов, прежде чем снова искать астероид. Ноль отключает паузу добычи.")]
        private float miningWanderResumeDistance = 16f;

        // Диапазон, из которого агент получает собственный порог отступления.
        // Ниже своего порога агент безусловно отступает к базе.
        [SerializeField]
        [Tooltip("Диапазон доли максимального здоровья для характера агента: ниже своего порога агент безусловно отступает к базе.")]
        private Vector2 retreatHealthFractionRange = new Vector2(0.3f, 0.8f);

        // Доля максимального здоровья, после которой восстановившийся
        // агент покидает базу.
        [SerializeField, Range(0.01f, 1f)]
        [Tooltip("Доля максимального здоровья, после которой восстановившийся агент покидает базу.")]
        private float recoveredHealthFraction = 0.9f;

        // ─── Dynamic movement ───────────────────────────────────────────────
        [Header("Movement")]
        // Длина одного участка wander-маршрута. Большое
        // значение делает каждый участок длинной прямой.
        [SerializeField, Min(0.1f)]
        [Tooltip("Длина одного участка wander-маршрута в мировых единицах. Большое значение создаёт более длинные прямые участки.")]
        private float wanderStepDistance = 8f;

        // Расстояние до конечной Wander-точки, на котором
        // происходит переход к следующей.
        [SerializeField, Min(0.1f)]
        [Tooltip("Расстояние до wander-точки, считающее её достигнутой, в мировых единицах.")]
        private float wanderArrivalRadius = 1.5f;

        // Диапазон стремления агента к центру поля. Высокое значение тянет
        // к центру, низкое — движение вдоль текущего радиуса.
        [SerializeField]
        [Tooltip("Диапазон стремления характера к центру поля: 1 — путь прямо к центру, 0 — движение вдоль текущего радиуса.")]
        private Vector2 wanderCenterSeekingRange = new Vector2(0.3f, 0.75f);

        // Радиус центральной области, достигнув которой корабль перестаёт
        // сходиться в точку и продолжает движение вокруг центра.
        [SerializeField, Min(0.1f)]
        [Tooltip("Радиус центральной roam-области в мировых единицах. Достигнув её, корабль перестаёт сходиться в точку и продолжает движение вокруг центра.")]
        private float wanderCenterRoamRadius = 12f;

        // Внутренняя граница коридора как доля фактической эффективной
        // дальности оружия. Дрон держится между ней и внешней долей.
        [SerializeField, Range(0.05f, 0.95f)]
        [Tooltip("Ближняя граница боевого коридора как доля актуальной эффективной дальности оружия.")]
        private float combatInnerRangeFraction = 0.35f;

        // Внешняя граница боевого коридора в долях актуальной
        // эффективной дальности оружия.
        [SerializeField, Range(0.1f, 1f)]
        [Tooltip("Дальняя граница боевого коридора как доля актуальной эффективной дальности оружия.")]
        private float combatOuterRangeFraction = 0.75f;

        // Скорость коррекции радиальной дистанции боевого маневрирования.
        [SerializeField, Min(0f)]
        [Tooltip("Скорость коррекции ошибки боевой дистанции: желаемая радиальная скорость в мировых единицах в секунду на единицу ошибки дистанции.")]
        private float combatRadialSpeedGain = 0.8f;

        // Орбитальная скорость относительно боевого коридора.
        [SerializeField, Range(0f, 1f)]
        [Tooltip("Орбитальная скорость как доля максимальной скорости корабля до применения характера агента.")]
        private float combatOrbitSpeedFraction = 0.25f;

        // Ошибка относительной скорости как доля максимальной скорости,
        // при которой запрашивается полная тяга.
        [SerializeField, Min(0.01f)]
        [Tooltip("Ошибка относительной скорости как доля максимальной скорости, при которой PD-контроллер запрашивает полную тягу.")]
        private float combatFullThrustVelocityErrorFraction = 0.35f;

        // Радиус достижения базы при отступлении.
        [SerializeField, Min(0.1f)]
        [Tooltip("Радиус прибытия к базе при отступлении в мировых единицах.")]
        private float baseArrivalRadius = 2f;

        // ─── Character, anti-oscillation and orbit ──────────────────────────
        [Header("Character")]
        // Диапазон настойчивости: 0 ограничивает погоню
        // локально, 1 снимает дистанционный leash.
        [SerializeField]
        [Tooltip("Диапазон настойчивости преследования: 0 ограничивает погоню локально, 1 снимает дистанционный leash.")]
        private Vector2 pursuitPersistenceRange = new Vector2(0.15f, 0.9f);

        // Индивидуальная угловая ошибка прицеливания автономного бота.
        // Значение выбирается один раз на сессию и добавляется поверх
        // разброса оружия.
        [SerializeField]
        [Tooltip("Диапазон персональной угловой ошибки автономного бота в градусах. Значение выбирается один раз при создании его сессии и добавляется поверх разброса оружия.")]
        private Vector2 aimErrorDegreesRange = new Vector2(2f, 6f);

        // Минимальный leash преследования от точки начала боя.
        [SerializeField, Min(0.1f)]
        [Tooltip("Минимальный leash преследования от точки начала боя в мировых единицах.")]
        private float minimumPursuitLeash = 12f;

        // Верхняя граница leash настойчивого агента. При значении
        // настойчивости 1 расстояние не ограничивает погоню.
        [SerializeField, Min(0.1f)]
        [Tooltip("Максимальный leash преследования при настойчивости меньше единицы в мировых единицах.")]
        private float maximumPursuitLeash = 55f;

        // Запрет на кратковременный мгновенный reacquire оставленной цели.
        [SerializeField, Min(0f)]
        [Tooltip("Время запрета немедленно повторно выбирать оставленную боевую цель в секундах.")]
        private float abandonedTargetSuppressionSeconds = 4f;

        // Знаковое орбитальное смещение, которое различает
        // траектории одинаковых ИИ-кораблей.
        [SerializeField]
        [Tooltip("Диапазон знакового орбитального смещения, добавляющего различия траекторий одинаковых агентов.")]
        private Vector2 orbitalBiasRange = new Vector2(0.25f, 0.75f);

        // ─── Obstacle and faction-zone safety ───────────────────────────────
        [Header("Avoidance")]
        // Дополнительная граница динамической опасной зоны чужой базы.
        [SerializeField, Min(0f)]
        [Tooltip("Запас к динамической опасной зоне вражеской базы в мировых единицах.")]
        private float enemyBaseSafetyMargin = 8f;

        // Длина локального look-ahead для обхода астероидов.
        [SerializeField, Min(0.1f)]
        [Tooltip("Длина локального look-ahead для обхода астероидов в мировых единицах.")]
        private float obstacleLookAhead = 5f;

        // Дополнительный зазор между кораблём и границей астероида.
        [SerializeField, Min(0f)]
        [Tooltip("Дополнительный зазор между кораблём и астероидом при уклонении в мировых единицах.")]
        private float obstacleClearance = 1.5f;

        // Сила бокового steering-смещения при обходе обнаруженного астероида.
        [SerializeField, Range(0f, 2f)]
        [Tooltip("Вес бокового steering-смещения при обходе астероидов.")]
        private float obstacleAvoidanceWeight = 1f;

        /// <summary>
        /// The getters return the stored values unchanged; TryValidate sets the rules those values
        /// are expected to follow.
        /// </summary>
        public ShipDefinition StartingShip => startingShip;
        public int ShipsPerTeam => shipsPerTeam;
        public float RespawnDelaySeconds => respawnDelaySeconds;
        public float CombatAcquisitionRadius => combatAcquisitionRadius;
        public float MiningAcquisitionRadius => miningAcquisitionRadius;
        public float MiningWanderResumeDistance => miningWanderResumeDistance;
        public Vector2 RetreatHealthFractionRange => retreatHealthFractionRange;
        public float RecoveredHealthFraction => recoveredHealthFraction;
        public float WanderStepDistance => wanderStepDistance;
        public float WanderArrivalRadius => wanderArrivalRadius;
        public Vector2 WanderCenterSeekingRange => wanderCenterSeekingRange;
        public float WanderCenterRoamRadius => wanderCenterRoamRadius;
        public float CombatInnerRangeFraction => combatInnerRangeFraction;
        public float CombatOuterRangeFraction => combatOuterRangeFraction;
        public float CombatRadialSpeedGain => combatRadialSpeedGain;
        public float CombatOrbitSpeedFraction => combatOrbitSpeedFraction;
        public float CombatFullThrustVelocityErrorFraction => combatFullThrustVelocityErrorFraction;
        public float BaseArrivalRadius => baseArrivalRadius;
        public Vector2 PursuitPersistenceRange => pursuitPersistenceRange;
        public Vector2 AimErrorDegreesRange => aimErrorDegreesRange;
        public float MinimumPursuitLeash => minimumPursuitLeash;
        public float MaximumPursuitLeash => maximumPursuitLeash;
        public float AbandonedTargetSuppressionSeconds => abandonedTargetSuppressionSeconds;
        public Vector2 OrbitalBiasRange => orbitalBiasRange;
        public float EnemyBaseSafetyMargin => enemyBaseSafetyMargin;
        public float ObstacleLookAhead => obstacleLookAhead;
        public float ObstacleClearance => obstacleClearance;
        public float ObstacleAvoidanceWeight => obstacleAvoidanceWeight;

        // The starting ship is validated by its own definition first.
        // Numeric checks guarantee an ordered combat corridor and valid movement.
        public bool TryValidate(out string error)
        {
            // The ship is checked before any numbers, so a missing or invalid hull is reported
            // first, with the ship's own error text passed through.
            if (startingShip == null)
            {
                error = name + " requires a valid starting ship.";
                return false;
            }

            // The ship's own TryValidate fills error; it is returned as is, with no prefix from
            // this asset.
            if (!startingShip.TryValidate(out error))
            {
                return false;
            }

            // A team count of zero is allowed and simply spawns no AI ships.
            if (shipsPerTeam < 0
                || !FiniteNonNegative(respawnDelaySeconds)
                || !FinitePositive(combatAcquisitionRadius)
                || !FinitePositive(miningAcquisitionRadius)
                || !FiniteNonNegative(miningWanderResumeDistance)
                || !ValidRange(retreatHealthFractionRange, 0.01f, 1f)
                || retreatHealthFractionRange.y >= recoveredHealthFraction
                || recoveredHealthFraction > 1f
                || !FinitePositive(wanderStepDistance)
                || !FinitePositive(wanderArrivalRadius)
                || !ValidRange(wanderCenterSeekingRange, 0f, 1f)
                || !FinitePositive(wanderCenterRoamRadius)
                || combatInnerRangeFraction <= 0f
                || combatInnerRangeFraction >= combatOuterRangeFraction
                || combatOuterRangeFraction > 1f
                || !FiniteNonNegative(combatRadialSpeedGain)
                || combatOrbitSpeedFraction < 0f
                || combatOrbitSpeedFraction > 1f
                || !FinitePositive(combatFullThrustVelocityErrorFraction)
                || !FinitePositive(baseArrivalRadius)
                || !ValidRange(pursuitPersistenceRange, 0f, 1f)
                || !ValidRange(aimErrorDegreesRange, 0f, 180f)
                || !FinitePositive(minimumPursuitLeash)
                || maximumPursuitLeash < minimumPursuitLeash
                || !FiniteNonNegative(abandonedTargetSuppressionSeconds)
                || !ValidRange(orbitalBiasRange, 0f, 1f)
                || !FiniteNonNegative(enemyBaseSafetyMargin)
                || !FinitePositive(obstacleLookAhead)
                || !FiniteNonNegative(obstacleClearance)
                || !FiniteNonNegative(obstacleAvoidanceWeight))
            {
                // One shared message covers every numeric rule, so it does not say which field
                // failed.
                error = name + " contains invalid AI ship behavior values.";
                return false;
            }

            error = null;
            return true;
        }

        // Инклюзивный диапазон с конечными неотрицательными границами.
        private static bool ValidRange(Vector2 range, float minimum, float maximum)
        {
            // FiniteNonNegative runs first, so any negative end fails even when the minimum passed
            // in is below zero.
            return FiniteNonNegative(range.x)
                && FiniteNonNegative(range.y)
                && range.x >= minimum
                && range.y <= maximum
                && range.x <= range.y;
        }

        // Конечное число без NaN/Infinity с положительным значением.
        private static bool FinitePositive(float value)
        {
            // NaN must be excluded on its own, because every comparison with NaN returns false.
            return !float.IsNaN(value) && !float.IsInfinity(value) && value > 0f;
        }

        // Конечное число без NaN/Infinity с неотрицательным значением.
        private static bool FiniteNonNegative(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && value >= 0f;
        }
    }
}

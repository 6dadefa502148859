/*
 * Stores the balance of a missile weapon: salvo shape, flight and guidance limits, self-targeting
 * search, inert client display time and impact values, together with the ghost prefab the missiles
 * spawn from. CreateFlightConfig turns the flight and explosion fields into the component that
 * MissileAuthoring bakes onto that prefab, converting degrees to radians. TryValidateEffect checks
 * the prefab's required components, the bounds of each field and the cross-field rules the config
 * relies on. Salvo, damage, health and collision radius stay outside the config, and
 * MissileAuthoring reads health and collision radius directly through their properties.
 */
using Unity.NetCode;
using UnityEngine;
using UnityEngine.Serialization;
using static Unity.Mathematics.math;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Fire Effects/Missile", fileName = "MissileFireEffect")]
    public sealed class MissileFireEffectDefinition : WeaponFireEffectDefinition
    {
        [Header("Missile salvo")]
        [SerializeField, Tooltip("Сетевой prefab ракеты с ProjectileAuthoring и MissileAuthoring.")]
        private GameObject projectilePrefab;
        [SerializeField, Min(0.01f), Tooltip("Перезарядка после последней ракеты залпа, в секундах.")]
        private float fireInterval = 2f;
        [SerializeField, Range(1, 32), Tooltip("Количество ракет в одном залпе.")]
        private int salvoShotCount = 1;
        [SerializeField, Min(0f), Tooltip("Пауза между пусками ракет, в секундах; 0 выпускает их одновременно.")]
        private float salvoShotSpacingSeconds;
        [SerializeField, Range(0f, 180f), Tooltip("Полный угол веера залпа, в градусах.")]
        private float salvoFanDegrees;

        [SerializeField, Min(0.01f), Tooltip("Максимальная скорость ракеты после разгона, в игровых единицах за секунду.")]
        private float projectileSpeed = 10f;
        [Header("Flight")]
        [SerializeField, Tooltip("Способ выхода ракеты из установки: вперёд по курсу или без продвижения в плоскости до начала наведения.")]
        private MissileLaunchMode launchMode;
        [SerializeField, FormerlySerializedAs("launchSpeed"), Min(0.01f), Tooltip("Начальная скорость ракеты, в игровых единицах за секунду; вертикальный пуск сохраняет её до конца выхода, курсовой начинает разгон сразу.")]
        private float initialSpeed = 2f;
        /// <summary>
        /// Zero passes validation, and this time counts against the lifetime together with the
        /// acceleration time.
        /// </summary>
        [SerializeField, FormerlySerializedAs("launchDurationSeconds"), Min(0f), Tooltip("Время полёта без наведения в секундах: курсовая ракета летит по курсу корпуса, вертикальная медленно выходит из установки.")]
        private float unguidedDurationSeconds = 0.25f;
        [SerializeField, Min(0.01f), Tooltip("Длительность плавного разгона до максимальной скорости, в секундах.")]
        private float accelerationDurationSeconds = 1f;
        /// <summary>
        /// Must exceed the unguided time plus the acceleration time; with the defaults, 0.25 + 1 =
        /// 1.25 s, so the 1.6 s lifetime passes.
        /// </summary>
        [SerializeField, Min(0.01f), Tooltip("Максимальное время жизни ракеты в секундах.")]
        private float projectileLifetime = 1.6f;
        [SerializeField, Min(0f), Tooltip("Максимальная скорость поворота ракеты в градусах за секунду.")]
        private float turnSpeedDegrees = 180f;
        [SerializeField, Min(0.01f), Tooltip("Максимальное угловое ускорение ракеты, в градусах за секунду в квадрате; меньшие значения дают более тяжёлый вход в поворот.")]
        private float turnAccelerationDegrees = 180f;
        [SerializeField, Min(0.01f), Tooltip("Максимальное боковое ускорение траектории, в игровых единицах за секунду в квадрате; меньшие значения увеличивают инерцию и радиус дуги.")]
        private float lateralAcceleration = 6f;
        [SerializeField, Min(0f), Tooltip("Радиус самостоятельного поиска цели в игровых единицах.")]
        private float acquisitionRadius = 8f;
        [SerializeField, Range(0f, 180f), Tooltip("Полный передний конус самостоятельного поиска цели в градусах.")]
        private float acquisitionConeDegrees = 90f;
        [SerializeField, Min(0f), Tooltip("Сколько секунд после окончания боевого времени жизни клиент показывает инертную ракету без наведения и урона.")]
        private float inertVisualSeconds = 1.5f;

        [Header("Impact")]
        [SerializeField, Tooltip("Малый визуальный взрыв ракеты, уничтоженной защитным вооружением; без боевого урона.")]
        private GameObject interceptionVfxPrefab;
        [SerializeField, Min(0f), Tooltip("Прямой урон ракеты при попадании.")]
        private float projectileDamage = 15f;
        [SerializeField, Min(0.01f), Tooltip("Радиус тела ракеты для столкновений и перехвата.")]
        private float projectileCollisionRadius = 0.14f;
        [SerializeField, Min(0.01f), Tooltip("Прочность ракеты: количество урона, необходимое для перехвата.")]
        private float missileHealth = 12f;
        /// <summary>
        /// Zero passes validation and is carried unchanged into the flight config.
        /// </summary>
        [SerializeField, Min(0f), Tooltip("Радиус боевого взрыва; 0 отключает площадной урон.")]
        private float explosionRadius;
        [SerializeField, Range(0f, 1f), Tooltip("Доля урона на краю боевого взрыва относительно урона в центре.")]
        private float edgeDamageFraction;

        public GameObject ProjectilePrefab => projectilePrefab;
        public float FireInterval => fireInterval;
        public int SalvoShotCount => salvoShotCount;
        public float SalvoShotSpacingSeconds => salvoShotSpacingSeconds;
        public float SalvoFanDegrees => salvoFanDegrees;
        public float ProjectileSpeed => projectileSpeed;
        public MissileLaunchMode LaunchMode => launchMode;
        public float InitialSpeed => initialSpeed;
        public float UnguidedDurationSeconds => unguidedDurationSeconds;
        public float AccelerationDurationSeconds => accelerationDurationSeconds;
        public float ProjectileLifetime => projectileLifetime;
        public float TurnSpeedDegrees => turnSpeedDegrees;
        public float TurnAccelerationDegrees => turnAccelerationDegrees;
        public float LateralAcceleration => lateralAcceleration;
        public float AcquisitionRadius => acquisitionRadius;
        public float AcquisitionConeDegrees => acquisitionConeDegrees;
        public float InertVisualSeconds => inertVisualSeconds;
        public GameObject InterceptionVfxPrefab => interceptionVfxPrefab;
        public float ProjectileDamage => projectileDamage;
        public float ProjectileCollisionRadius => projectileCollisionRadius;
        public float MissileHealth => missileHealth;
        public float ExplosionRadius => explosionRadius;
        public float EdgeDamageFraction => edgeDamageFraction;

        /// <summary>
        /// Copies the flight and explosion fields into the runtime config and converts angles to
        /// radians. The full acquisition cone is halved first, so 90 degrees becomes a 45 degree
        /// half angle of about 0.785 rad, and a 180 degree turn speed becomes about 3.14 rad/s.
        /// </summary>
        public MissileFlightConfig CreateFlightConfig()
        {
            return new MissileFlightConfig
            {
                LaunchMode = launchMode,
                InitialSpeed = initialSpeed,
                MaximumSpeed = projectileSpeed,
                UnguidedDurationSeconds = unguidedDurationSeconds,
                AccelerationDurationSeconds = accelerationDurationSeconds,
                LifetimeSeconds = projectileLifetime,
                TurnRadiansPerSecond = radians(turnSpeedDegrees),
                TurnAccelerationRadiansPerSecondSquared = radians(turnAccelerationDegrees),
                LateralAcceleration = lateralAcceleration,
                AcquisitionRadius = acquisitionRadius,
                AcquisitionHalfAngleRadians = radians(acquisitionConeDegrees * 0.5f),
                ExplosionRadius = explosionRadius,
                EdgeDamageFraction = edgeDamageFraction
            };
        }

        /// <summary>
        /// Prefab checks run first and get their own message. A single combined expression then
        /// checks every numeric field, and any failure there yields one generic message naming the
        /// asset.
        /// </summary>
        protected override bool TryValidateEffect(out string error)
        {
            if (projectilePrefab == null || projectilePrefab.GetComponent<ProjectileAuthoring>() == null
                || projectilePrefab.GetComponent<MissileAuthoring>() == null || projectilePrefab.GetComponent<GhostAuthoringComponent>() == null)
            {
                error = name + " requires a missile ghost prefab.";
                return false;
            }

            // The Range and Min limits are checked again here, and two cross-field rules are
            // added: initial speed may not exceed projectileSpeed, and lifetime must be longer
            // than the unguided time plus the acceleration time. A lower bound of float.Epsilon
            // makes a value strictly positive, so an initialSpeed of 0 fails, while 2 with a
            // projectileSpeed of 10 passes.
            var valid = (launchMode == MissileLaunchMode.Vertical || launchMode == MissileLaunchMode.Forward) && fireInterval > 0f
                && salvoShotCount >= 1 && salvoShotCount <= 32
                && FiniteRange(salvoShotSpacingSeconds, 0f, float.MaxValue) && FiniteRange(salvoFanDegrees, 0f, 180f)
                && projectileSpeed > 0f && FiniteRange(initialSpeed, float.Epsilon, projectileSpeed)
                && FiniteRange(unguidedDurationSeconds, 0f, float.MaxValue) && FiniteRange(accelerationDurationSeconds, float.Epsilon, float.MaxValue)
                && projectileLifetime > 0f && FiniteRange(turnSpeedDegrees, 0f, float.MaxValue)
                && projectileLifetime > unguidedDurationSeconds + accelerationDurationSeconds
                && FiniteRange(turnAccelerationDegrees, float.Epsilon, float.MaxValue)
                && FiniteRange(lateralAcceleration, float.Epsilon, float.MaxValue)
                && FiniteRange(acquisitionRadius, 0f, float.MaxValue) && FiniteRange(acquisitionConeDegrees, 0f, 180f)
                && FiniteRange(inertVisualSeconds, 0f, float.MaxValue)
                && FiniteRange(projectileDamage, 0f, float.MaxValue) && projectileCollisionRadius > 0f && missileHealth > 0f
                && FiniteRange(explosionRadius, 0f, float.MaxValue) && FiniteRange(edgeDamageFraction, 0f, 1f);
            error = valid ? null : name + " contains invalid missile parameters.";
            return valid;
        }

        /// <summary>
        /// float.IsFinite rejects NaN and both infinities before the inclusive bounds are compared,
        /// so a NaN field cannot pass through a false comparison.
        /// </summary>
        private static bool FiniteRange(float value, float minimum, float maximum)
        {
            return float.IsFinite(value) && value >= minimum && value <= maximum;
        }
    }
}

/*
 * Holds the tuning for one play field as a Unity asset: arena size, the magnetosphere that pushes
 * ships back from the edge, base and defence-drone placement, warp entry, two asteroid layers,
 * thresholds for switching asteroids into physics, and collision damage and crumb effects.
 * Read-only properties expose each serialized value to runtime code as stored, with no clamping.
 * TryValidateDefinition checks the values in fixed groups and then checks that the shapes fit
 * together. For the geometric checks it calls GameFieldLayout to get usable areas, target asteroid
 * counts and base positions. OnValidate runs the same validation in the editor but only logs a
 * warning.
 */
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Game Field Definition", fileName = "GameFieldDefinition")]
    public sealed class GameFieldDefinition : GameplayDefinition
    {
        [Header("Field")]
        [Tooltip("Полный размер прямоугольной игровой области по осям X и Y в мировых единицах.")]
        [SerializeField] private Vector2 fieldSize = new Vector2(80f, 50f);
        [Header("Magnetosphere Presentation")]
        [Tooltip("Материал, которым отрисовываются линии и частицы магнитосферы.")]
        [SerializeField] private Material magnetosphereMaterial;
        [Header("Magnetosphere Simulation")]
        [Tooltip("Глубина внешней полосы, на протяжении которой возвратное воздействие достигает полной силы.")]
        [SerializeField, Min(0.01f)] private float returnBandWidth = 8f;
        [Tooltip("Форма нарастания гашения скорости: 1 — линейно, больше 1 — мягче у границы и сильнее в глубине полосы.")]
        [SerializeField, Min(0.01f)] private float outwardVelocityDampingExponent = 1f;
        [Tooltip("Максимальное ускорение, возвращающее корабль к ближайшей точке игровой области.")]
        [SerializeField, Min(0.01f)] private float returnAcceleration = 14f;
        [Tooltip("Расстояние от каждой полосы, на котором она начинает независимо реагировать на корабль игрока.")]
        [SerializeField, Min(0.01f)] private float activationDistance = 8f;
        [Tooltip("Базовая ширина внутренней линии магнитосферы; внешние линии немного толще.")]
        [SerializeField, Min(0.001f)] private float lineWidth = 0.12f;
        [Tooltip("Расстояние между соседними полосами магнитосферы; четыре базы дополнительно отступают от края арены на это значение.")]
        [SerializeField, Min(0.001f)] private float rippleSpacing = 0.45f;
        [Tooltip("Базовая яркость спокойной магнитосферы вдали от корабля.")]
        [SerializeField, Range(0f, 1f)] private float idleVisualIntensity = 0.22f;
        [Tooltip("Множитель амплитуды локального искажения возле корабля.")]
        [SerializeField, Min(0f)] private float activeVisualIntensity = 1.4f;
        [Tooltip("Базовая частота появления частиц возле активных полос.")]
        [SerializeField, Min(0f)] private float activeParticleRate = 18f;
        [Tooltip("Количество неуязвимых защитных дронов, создаваемых для каждой базы.")]
        [SerializeField, Min(0f)] private int defenseDroneCountPerBase = 5;
        [Header("Bases")]
        [Tooltip("Ghost-prefab неуязвимого защитного дрона, создаваемого для защиты базы.")]
        [SerializeField] private GameObject defenseDronePrefab;
        /// <summary>
        /// Must carry a Netcode GhostAuthoringComponent; it is checked together with the drone
        /// prefab in the base group.
        /// </summary>
        [SerializeField] private GameObject basePrefab;
        /// <summary>
        /// The count also selects the edge-clearance rule in the base loop: with four bases only
        /// baseSafeRadius must fit inside the field edge, while two or three bases must also fit
        /// the outer layer's clearance.
        /// </summary>
        [SerializeField, Range(2, 4)] private int baseCount = 2;
        [SerializeField, Min(0.01f)]
        [Tooltip("Расстояние между центрами баз для схем с двумя или тремя командами; четыре базы прижимаются к углам арены по безопасному радиусу.")]
        private float baseDistance = 36f;
        [SerializeField, Min(0f)] private float baseSpawnScatterRadius = 2f;
        /// <summary>
        /// Twice this radius may not exceed the shorter field side (8 ≤ 50 with the defaults). It
        /// is also the starting value for both the outer and the central base clearances used
        /// later.
        /// </summary>
        [SerializeField, Min(0f)] private float baseSafeRadius = 4f;

        [Header("Warp Entry")]
        [SerializeField, Min(0.01f)]
        [Tooltip("Длительность первого варп-входа новой игровой сессии, в секундах.")]
        private float warpEntryDuration = 2f;
        [SerializeField, Min(0f)]
        [Tooltip("Расстояние от внешней границы поля до стартовой точки варп-входа, в мировых единицах.")]
        private float warpEntryOutsideDistance = 8f;
        [SerializeField, Min(0f)]
        [Tooltip("Время показа верхнего уведомления после завершения варп-входа, в секундах.")]
        private float warpNotificationHoldDuration = 1f;

        [SerializeField]
        [Tooltip("Project-owned prefab top-down VFX варп-входа; FORGE3D prefab и scripts напрямую не используются.")]
        private GameObject warpEntryVfxPrefab;

        [SerializeField]
        [Tooltip("OneShot cue полного варп-входа с выходом в SFX mixer group.")]
        private AudioCueDefinition warpEntryAudioCue;

        /// <summary>
        /// Validation enforces at least 1, matching the Min attribute, and also rejects NaN and
        /// infinity.
        /// </summary>
        [SerializeField, Min(1f)] private float baseRegenerationMultiplier = 5f;
        [SerializeField, Min(0f)] private float baseCollisionRadius = 2f;
        /// <summary>
        /// Passed to every GetConfiguredBasePosition call, so the base layout that validation
        /// checks is the one produced for this seed.
        /// </summary>
        [SerializeField] private uint baseSeed = 7331;

        [Header("Asteroid Layers")]
        [SerializeField] private AsteroidLayerDefinition outerLayer = AsteroidLayerDefinition.CreateOuterDefault();
        [SerializeField] private AsteroidLayerDefinition centralLayer = AsteroidLayerDefinition.CreateCentralDefault();

        [Header("Asteroid Physics Interest")]
        [SerializeField, Min(0.01f)]
        [Tooltip("Множитель ShipViewSize для включения астероида в основной physics world; дополнительно учитываются радиусы обоих тел.")]
        private float asteroidPhysicsActivationViewMultiplier = 2f;
        [SerializeField, Min(0.01f)]
        [Tooltip("Множитель ShipViewSize для выключения уже активного астероида; должен быть не меньше порога включения, чтобы обеспечить гистерезис.")]
        private float asteroidPhysicsDeactivationViewMultiplier = 3f;
        [SerializeField, Min(0f)]
        [Tooltip("Сколько секунд относительного движения учитывать, чтобы включить сближающийся астероид до контакта.")]
        private float asteroidPhysicsRelativeMotionLookaheadSeconds = 1f;

        [Header("Collision Response")]
        [SerializeField, Min(0.01f)]
        [Tooltip("Скорость сближения в мировых единицах/с, при которой контактный урон равен значению CollisionDamage с поправкой на массу.")]
        private float collisionReferenceSpeed = 6f;
        [SerializeField, Min(0.01f)]
        [Tooltip("Эталонная приведённая масса: уменьшение значения повышает ударный урон при той же скорости и массах.")]
        private float collisionReferenceMass = 0.25f;
        [SerializeField, Min(0f)]
        [Tooltip("Минимальная нормальная скорость сближения в мировых единицах/с для разового ударного урона.")]
        private float collisionMinimumImpactSpeed = 0.65f;
        [SerializeField, Min(0f)]
        [Tooltip("Максимальный разовый контактный урон одному телу при очень сильном ударе.")]
        private float collisionMaximumImpactDamage = 480f;
        [SerializeField, Min(0f)]
        [Tooltip("Максимальный контактный урон в секунду одному телу при длительном давлении.")]
        private float collisionSustainedDamagePerSecond = 4f;
        [SerializeField, Min(0f)]
        [Tooltip("Порог относительной скорости в мировых единицах/с для появления крошки при ударе или скольжении.")]
        private float collisionCrumbSpeedThreshold = 0.35f;
        [SerializeField, Min(0f)]
        [Tooltip("Число пиксельных частиц на единицу относительной скорости контакта.")]
        private float collisionCrumbParticlesPerSpeed = 4.5f;
        [SerializeField, Min(0.01f)]
        [Tooltip("Минимальный интервал в секундах между событиями крошки одной пары.")]
        private float collisionCrumbEventInterval = 0.12f;
        [SerializeField, Range(3, 32)]
        [Tooltip("Предельное число частиц в одном сетевом событии столкновения.")]
        private int collisionMaximumParticlesPerEvent = 32;
        [SerializeField]
        [Tooltip("Общий прозрачный материал частиц тёмной крошки.")]
        private Material collisionCrumbMaterial;

        [SerializeField]
        [Tooltip("Единый цвет пиксельной крошки при контакте кораблей и астероидов.")]
        private Color collisionCrumbColor = new Color(0.14f, 0.13f, 0.13f, 0.9f);

        /// <summary>
        /// Each accessor returns the serialized field directly; NaN, infinity and range are checked
        /// only by validation.
        /// </summary>
        public Vector2 FieldSize => fieldSize;
        public float ReturnBandWidth => returnBandWidth;
        public float OutwardVelocityDampingExponent => outwardVelocityDampingExponent;
        public float ReturnAcceleration => returnAcceleration;
        public Material MagnetosphereMaterial => magnetosphereMaterial;
        public float ActivationDistance => activationDistance;
        public float LineWidth => lineWidth;
        public float RippleSpacing => rippleSpacing;
        public float IdleVisualIntensity => idleVisualIntensity;
        public float ActiveVisualIntensity => activeVisualIntensity;
        public float ActiveParticleRate => activeParticleRate;
        public GameObject BasePrefab => basePrefab;
        public GameObject DefenseDronePrefab => defenseDronePrefab;
        public int DefenseDroneCountPerBase => defenseDroneCountPerBase;
        public int BaseCount => baseCount;
        public float BaseDistance => baseDistance;
        public float BaseSpawnScatterRadius => baseSpawnScatterRadius;
        public float BaseSafeRadius => baseSafeRadius;

        public float WarpEntryDuration => warpEntryDuration;
        public float WarpEntryOutsideDistance => warpEntryOutsideDistance;
        public float WarpNotificationHoldDuration => warpNotificationHoldDuration;

        public GameObject WarpEntryVfxPrefab => warpEntryVfxPrefab;
        public AudioCueDefinition WarpEntryAudioCue => warpEntryAudioCue;
        public float BaseRegenerationMultiplier => baseRegenerationMultiplier;
        public float BaseCollisionRadius => baseCollisionRadius;
        public uint BaseSeed => baseSeed;
        public AsteroidLayerDefinition OuterLayer => outerLayer;
        public AsteroidLayerDefinition CentralLayer => centralLayer;
        public float AsteroidPhysicsActivationViewMultiplier => asteroidPhysicsActivationViewMultiplier;
        public float AsteroidPhysicsDeactivationViewMultiplier => asteroidPhysicsDeactivationViewMultiplier;
        public float AsteroidPhysicsRelativeMotionLookaheadSeconds => asteroidPhysicsRelativeMotionLookaheadSeconds;
        public float CollisionReferenceSpeed => collisionReferenceSpeed;
        public float CollisionReferenceMass => collisionReferenceMass;
        public float CollisionMinimumImpactSpeed => collisionMinimumImpactSpeed;
        public float CollisionMaximumImpactDamage => collisionMaximumImpactDamage;
        public float CollisionSustainedDamagePerSecond => collisionSustainedDamagePerSecond;
        public float CollisionCrumbSpeedThreshold => collisionCrumbSpeedThreshold;
        public float CollisionCrumbParticlesPerSpeed => collisionCrumbParticlesPerSpeed;
        public float CollisionCrumbEventInterval => collisionCrumbEventInterval;
        public int CollisionMaximumParticlesPerEvent => collisionMaximumParticlesPerEvent;
        public Material CollisionCrumbMaterial => collisionCrumbMaterial;
        public Color CollisionCrumbColor => collisionCrumbColor;

        /// <summary>
        /// Editor changes only log a warning; the asset is still saved when invalid.
        /// </summary>
        private void OnValidate()
        {
            if (!TryValidate(out var error))
            {
                // Passing this asset as the log context lets the editor select it when the warning
                // is clicked; the message gives the reason of the first failed check.
                Debug.LogWarning("Game field configuration is invalid: " + error, this);
            }
        }

        /// <summary>
        /// Groups are checked in order and the first failure wins, so the reported error names only
        /// the earliest broken group.
        /// </summary>
        protected override bool TryValidateDefinition(out string error)
        {
            // This rejects zero and negative sides only; NaN slips past these comparisons.
            if (fieldSize.x <= 0f || fieldSize.y <= 0f)
            {
                // Each message starts with the asset's name, so a warning can be traced to the
                // asset that produced it.
                error = name + " requires a positive field size.";
                return false;
            }

            // Every float here must be finite; the distances, widths and exponent must be strictly
            // positive, and intensities and particle rate may be zero. With the defaults, idle
            // 0.22 lies inside [0,1] and active 1.4 ≥ 0.22, so the group passes.
            if (!IsFinitePositive(returnBandWidth) ||
                !IsFinitePositive(outwardVelocityDampingExponent) ||
                !IsFinitePositive(returnAcceleration) ||
                magnetosphereMaterial == null ||
                !IsFinitePositive(activationDistance) ||
                !IsFinitePositive(lineWidth) ||
                !IsFinitePositive(rippleSpacing) ||
                !IsFiniteNonNegative(idleVisualIntensity) ||
                idleVisualIntensity > 1f ||
                !IsFiniteNonNegative(activeVisualIntensity) ||
                activeVisualIntensity < idleVisualIntensity ||
                !IsFiniteNonNegative(activeParticleRate))
            {
                error = name + " contains an invalid magnetosphere configuration.";
                return false;
            }

            // This group also covers warp timing and regeneration. The base-specific distances are
            // only compared against zero, so NaN in them is not caught here. Both prefab branches
            // test for null before GetComponent is called.
            if (basePrefab == null ||
                basePrefab.GetComponent<Unity.NetCode.GhostAuthoringComponent>() == null ||
                defenseDronePrefab == null ||
                defenseDronePrefab.GetComponent<Unity.NetCode.GhostAuthoringComponent>() == null ||
                defenseDronePrefab.GetComponent<DefenseDroneAuthoring>() == null ||
                defenseDroneCountPerBase < 0 ||
                baseCount is < 2 or > 4 ||
                baseDistance <= 0f ||
                baseSpawnScatterRadius < 0f ||
                baseSafeRadius < 0f ||
                !IsFinitePositive(warpEntryDuration) ||
                !IsFiniteNonNegative(warpEntryOutsideDistance) ||
                !IsFiniteNonNegative(warpNotificationHoldDuration) ||
                baseSafeRadius * 2f > Mathf.Min(fieldSize.x, fieldSize.y) ||
                !IsFinitePositive(baseRegenerationMultiplier) ||
                baseRegenerationMultiplier < 1f ||
                baseCollisionRadius < 0f)
            {
                error = name + " contains an invalid base configuration.";
                return false;
            }

            // Must run before any layer member is read; everything after this point dereferences
            // both layers.
            if (outerLayer == null || centralLayer == null)
            {
                error = name + " requires both asteroid layers.";
                return false;
            }

            // Beyond finiteness, the only relation required here is the hysteresis order between
            // the two multipliers.
            if (!IsFinitePositive(asteroidPhysicsActivationViewMultiplier) ||
                !IsFinitePositive(asteroidPhysicsDeactivationViewMultiplier) ||
                asteroidPhysicsDeactivationViewMultiplier < asteroidPhysicsActivationViewMultiplier ||
                !IsFiniteNonNegative(asteroidPhysicsRelativeMotionLookaheadSeconds))
            {
                error = name + " contains an invalid asteroid physics interest configuration.";
                return false;
            }

            // The particle cap is checked with the same 3–32 bounds as its Range attribute, and
            // the crumb event interval must be strictly positive.
            if (!IsFinitePositive(collisionReferenceSpeed) ||
                !IsFinitePositive(collisionReferenceMass) ||
                !IsFiniteNonNegative(collisionMinimumImpactSpeed) ||
                !IsFiniteNonNegative(collisionMaximumImpactDamage) ||
                !IsFiniteNonNegative(collisionSustainedDamagePerSecond) ||
                !IsFiniteNonNegative(collisionCrumbSpeedThreshold) ||
                !IsFiniteNonNegative(collisionCrumbParticlesPerSpeed) ||
                !IsFinitePositive(collisionCrumbEventInterval) ||
                collisionMaximumParticlesPerEvent is < 3 or > 32 ||
                collisionCrumbMaterial == null)
            {
                error = name + " contains an invalid collision response configuration.";
                return false;
            }

            // Layer checks run only after the null check above, and each layer is validated
            // against the shape it plays, hollow outer or compact central.
            if (!outerLayer.TryValidate(AsteroidLayerShape.Rectangle, out error) ||
                !centralLayer.TryValidate(AsteroidLayerShape.Circle, out error))
            {
                // No message is set here because the failing layer's TryValidate has already
                // written its reason into error.
                return false;
            }

            var centralRadius = centralLayer.Radius;
            // The radius kept free of outer asteroids around the centre; it also reduces the outer
            // usable area computed below.
            var effectiveExclusion = centralRadius + outerLayer.CentralExclusionClearance;
            // The central circle plus the outer layer's clearance must fit inside half the shorter
            // field side; e.g. on an 80x50 field the limit is 25 units.
            if (effectiveExclusion > Mathf.Min(fieldSize.x, fieldSize.y) * 0.5f)
            {
                error = name + " central asteroid exclusion does not fit the field.";
                return false;
            }

            // The outer clearance is used three times: for the outer usable area, for base edge
            // fit when there are fewer than four bases, and for the minimum distance between
            // bases.
            var outerBaseClearance = baseSafeRadius + outerLayer.BaseSafeZoneClearance;
            var centralBaseClearance = baseSafeRadius + centralLayer.BaseSafeZoneClearance;
            var outerArea = GameFieldLayout.GetOuterUsableArea(
                new Unity.Mathematics.float2(fieldSize.x, fieldSize.y),
                effectiveExclusion,
                baseCount,
                outerBaseClearance);
            // The central layer's area is just its circle, so its target count depends only on the
            // radius and the density.
            var centralArea = GameFieldLayout.GetCircleArea(centralRadius);
            // A prefab with positive weight is only required when the density and usable area
            // yield at least one asteroid; a zero target count allows an empty or all-zero-weight
            // layer.
            if (GameFieldLayout.CalculateTargetCount(outerArea, outerLayer.DensityPerHundredSquareUnits) > 0 &&
                !outerLayer.HasPositivelyWeightedVariant)
            {
                error = name + " outer asteroid layer requires a positively weighted prefab.";
                return false;
            }

            if (GameFieldLayout.CalculateTargetCount(centralArea, centralLayer.DensityPerHundredSquareUnits) > 0 &&
                !centralLayer.HasPositivelyWeightedVariant)
            {
                error = name + " central asteroid layer requires a positively weighted prefab.";
                return false;
            }

            // Base positions are rebuilt from the stored size, safe radius, ripple spacing,
            // distance and seed, so any of these inputs can make a base check fail.
            for (var index = 0; index < baseCount; index++)
            {
                Vector2 position = GameFieldLayout.GetConfiguredBasePosition(
                    baseCount,
                    index,
                    new Unity.Mathematics.float2(fieldSize.x, fieldSize.y),
                    baseSafeRadius,
                    rippleSpacing,
                    baseDistance,
                    baseSeed);
                // With four bases the layout places them by safe radius alone, so only that radius
                // must fit the field edge; other counts also keep the outer layer's clearance.
                var baseClearance = baseCount == 4 ? baseSafeRadius : outerBaseClearance;
                // Half extents are compared per axis. For example, on 80x50 a base at y = 20 with
                // a clearance of 6 reaches 26 > 25 and fails, while x = 30 reaches 36 ≤ 40 and
                // passes.
                if (Mathf.Abs(position.x) + baseClearance > fieldSize.x * 0.5f ||
                    Mathf.Abs(position.y) + baseClearance > fieldSize.y * 0.5f)
                {
                    error = name + " base asteroid exclusion does not fit the field.";
                    return false;
                }

                // Compared squared to avoid a square root: the base centre must lie outside the
                // central radius plus the central layer's clearance around the base.
                if (position.sqrMagnitude < Mathf.Pow(centralRadius + centralBaseClearance, 2f))
                {
                    error = name + " base safe zone intersects the central asteroid area.";
                    return false;
                }

                // Only earlier indices are checked, so each unordered pair of bases is tested
                // exactly once.
                for (var otherIndex = 0; otherIndex < index; otherIndex++)
                {
                    // The other position is recomputed instead of cached. With at most four bases
                    // this means at most six pair checks.
                    Vector2 otherPosition = GameFieldLayout.GetConfiguredBasePosition(
                        baseCount,
                        otherIndex,
                        new Unity.Mathematics.float2(fieldSize.x, fieldSize.y),
                        baseSafeRadius,
                        rippleSpacing,
                        baseDistance,
                        baseSeed);
                    // Two bases must be at least twice the outer clearance apart, so their
                    // asteroid-free circles never overlap; e.g. safe radius 4 plus clearance 2
                    // needs 12 units between centres.
                    if ((position - otherPosition).sqrMagnitude < Mathf.Pow(outerBaseClearance * 2f, 2f))
                    {
                        error = name + " base asteroid exclusions intersect.";
                        return false;
                    }
                }
            }

            // A successful result is signalled by both true and a null error.
            error = null;
            return true;
        }

        /// <summary>
        /// Rejects NaN and both infinities, which plain comparisons would let through or mishandle.
        /// </summary>
        private static bool IsFinitePositive(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && value > 0f;
        }

        /// <summary>
        /// Same as the positive check but accepts exactly zero.
        /// </summary>
        private static bool IsFiniteNonNegative(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && value >= 0f;
        }
    }
}

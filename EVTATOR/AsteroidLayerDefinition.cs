/*
 * Describes how one layer of asteroids is placed and refilled: target density, spacing, respawn
 * pacing under deficit and player count, grid balancing, exclusion around ships, noise-driven
 * placement, and the weighted list of asteroid types it draws from. AsteroidLayerDefinition is a
 * serializable plain class stored inside whatever object holds it, and that holder supplies the
 * AsteroidLayerShape when calling TryValidate. Two factory methods give outer and central presets.
 * AsteroidSpawnVariantDefinition pairs an AsteroidDefinition with a relative weight, and
 * validating a layer also validates every variant's definition.
 */
using System;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Authored parameters for one asteroid layer.</summary>
    [Serializable]
    public sealed class AsteroidLayerDefinition
    {
        [SerializeField, Min(0f)] private float densityPerHundredSquareUnits = 3f;
        [SerializeField, Min(0f)] private float minimumDistance = 2.2f;
        [SerializeField, Min(0f)] private float respawnCooldownSeconds = 4f;
        [SerializeField, Min(0f), Tooltip("Минимальный интервал респавна, сек. Ограничивает максимальную скорость восполнения слоя при сильном дефиците.")]
        private float minimumRespawnCooldownSeconds = 0.25f;
        [SerializeField, Min(1f), Tooltip("Максимальное ускорение респавна при полностью опустевшем слое. Значение 1 отключает влияние дефицита.")]
        private float maximumDeficitRespawnMultiplier = 4f;
        [SerializeField, Min(0f), Tooltip("Дополнительный множитель скорости респавна за каждый активный корабль после первого. Отключённые игроки не учитываются.")]
        private float additionalRespawnMultiplierPerShip = 0.08f;
        [SerializeField, Min(1f), Tooltip("Размер ячейки сеточного контроля распределения астероидов, в мировых единицах. Меньшее значение сильнее выравнивает локальную плотность.")]
        private float spatialBalanceCellSize = 15f;
        [SerializeField, Min(0f), Tooltip("Минимальное расстояние от существующего корабля до точки появления астероида, в мировых единицах. Ноль отключает ограничение.")]
        private float shipSpawnExclusionRadius = 5f;
        [SerializeField] private uint seed = 1337u;
        [SerializeField, Min(0.0001f)] private float noiseScale = 0.04f;
        [SerializeField, Range(0f, 1f)] private float noiseInfluence = 0.5f;
        [SerializeField, Min(0f)] private float radius = 14f;
        [SerializeField, Min(0f)] private float centralExclusionClearance;
        [SerializeField, Min(0f)] private float baseSafeZoneClearance;
        [SerializeField] private AsteroidSpawnVariantDefinition[] variants;

        public float DensityPerHundredSquareUnits => densityPerHundredSquareUnits;
        public float MinimumDistance => minimumDistance;
        public float RespawnCooldownSeconds => respawnCooldownSeconds;
        public float MinimumRespawnCooldownSeconds => minimumRespawnCooldownSeconds;
        public float MaximumDeficitRespawnMultiplier => maximumDeficitRespawnMultiplier;
        public float AdditionalRespawnMultiplierPerShip => additionalRespawnMultiplierPerShip;
        public float SpatialBalanceCellSize => spatialBalanceCellSize;
        public float ShipSpawnExclusionRadius => shipSpawnExclusionRadius;
        public uint Seed => seed;
        public float NoiseScale => noiseScale;
        public float NoiseInfluence => noiseInfluence;
        public float Radius => radius;
        public float CentralExclusionClearance => centralExclusionClearance;
        public float BaseSafeZoneClearance => baseSafeZoneClearance;
        public AsteroidSpawnVariantDefinition[] Variants => variants;

        /// <summary>
        /// True when at least one non-null variant has a weight above zero: weights {0, null, 2}
        /// give true, while {0, 0}, an empty array or a null array give false. Zero-weight variants
        /// pass TryValidate but do not count here, so a layer can validate and still have nothing
        /// to pick from.
        /// </summary>
        public bool HasPositivelyWeightedVariant
        {
            get
            {
                if (variants == null)
                    return false;
                foreach (var variant in variants)
                {
                    if (variant != null && variant.Weight > 0f)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The object initializer runs after the field initializers, so fields it omits keep their
        /// declared defaults. Radius stays 14, both clearances stay 0 and variants stays null, so a
        /// fresh preset reports no positively weighted variant until variants are assigned.
        /// </summary>
        public static AsteroidLayerDefinition CreateOuterDefault() => new()
        {
            densityPerHundredSquareUnits = 2f,
            minimumDistance = 2.2f,
            respawnCooldownSeconds = 3f,
            minimumRespawnCooldownSeconds = 0.25f,
            maximumDeficitRespawnMultiplier = 4f,
            additionalRespawnMultiplierPerShip = 0.08f,
            spatialBalanceCellSize = 15f,
            shipSpawnExclusionRadius = 5f,
            seed = 1337u,
            noiseScale = 0.035f,
            noiseInfluence = 0.55f
        };

        /// <summary>
        /// Compared with the outer preset, this one is denser, uses a finer balance grid (5 instead
        /// of 15), and respawns more slowly with a smaller deficit boost. It sets radius
        /// explicitly, and a Circle-shaped layer must have a positive radius to validate.
        /// </summary>
        public static AsteroidLayerDefinition CreateCentralDefault() => new()
        {
            densityPerHundredSquareUnits = 6f,
            minimumDistance = 2.5f,
            respawnCooldownSeconds = 5f,
            minimumRespawnCooldownSeconds = 1f,
            maximumDeficitRespawnMultiplier = 3f,
            additionalRespawnMultiplierPerShip = 0.04f,
            spatialBalanceCellSize = 5f,
            shipSpawnExclusionRadius = 5f,
            seed = 7331u,
            noiseScale = 0.09f,
            noiseInfluence = 0.35f,
            radius = 14f
        };

        /// <summary>
        /// Validates layer settings using the map shape supplied by the owning configuration.
        /// </summary>
        public bool TryValidate(AsteroidLayerShape shape, out string error)
        {
            // Min and Range attributes only constrain Inspector editing, so the same bounds are
            // checked again here for values set by scripts or loaded from serialized data. The
            // minimum respawn cooldown must not exceed the regular one: 0.25 against 4 passes, and
            // 5 against 4 fails.
            if (densityPerHundredSquareUnits < 0f ||
                minimumDistance < 0f ||
                respawnCooldownSeconds < 0f ||
                minimumRespawnCooldownSeconds < 0f ||
                minimumRespawnCooldownSeconds > respawnCooldownSeconds ||
                maximumDeficitRespawnMultiplier < 1f ||
                additionalRespawnMultiplierPerShip < 0f ||
                spatialBalanceCellSize <= 0f ||
                shipSpawnExclusionRadius < 0f ||
                noiseScale <= 0f ||
                noiseInfluence < 0f ||
                noiseInfluence > 1f ||
                radius < 0f ||
                centralExclusionClearance < 0f ||
                baseSafeZoneClearance < 0f)
            {
                error = "Asteroid layer contains an invalid numeric value.";
                return false;
            }

            // Only Circle layers need a positive radius; other shapes accept a radius of 0.
            if (shape == AsteroidLayerShape.Circle && radius <= 0f)
            {
                error = "Central asteroid layer requires a positive radius.";
                return false;
            }

            // A null or empty variant list passes. Each entry must be non-null, reference a
            // definition, have a non-negative weight and pass that definition's own TryValidate.
            // The definition's message is discarded in favour of the generic one below.
            if (variants != null)
            {
                foreach (var variant in variants)
                {
                    if (variant == null || variant.Definition == null || variant.Weight < 0f || !variant.Definition.TryValidate(out _))
                    {
                        error = "Asteroid layer variant requires a valid asteroid definition and a non-negative weight.";
                        return false;
                    }
                }
            }

            error = null;
            return true;
        }
    }

    /// <summary>
    /// Serializable pair that binds an asteroid type to its relative spawn weight within a layer;
    /// outside serialization, both values are read-only.
    /// </summary>
    [Serializable]
    public sealed class AsteroidSpawnVariantDefinition
    {
        [SerializeField] private AsteroidDefinition definition;
        [SerializeField, Min(0f), Tooltip("Относительная вероятность внутри этого слоя: шанс варианта равен Weight / сумме положительных Weight. Например, веса 9 и 1 дают примерно 90% и 10%; 0 отключает вариант.")] private float weight = 1f;
        public AsteroidDefinition Definition => definition;
        public float Weight => weight;
    }
}

/*
 * Configures a continuous laser weapon effect. For the simulation it sets the damage rate, range,
 * beam radius, tick interval, distance falloff and a contact ramp; for the look it sets the beam
 * prefab, wave shape, segment count and texture scrolling. TryValidateEffect overrides the base
 * fire-effect check: it walks the fields in a fixed order and stops at the first bad one,
 * returning false with a message built by InvalidValue or written inline. It ends by requiring the
 * inherited MuzzleVfxPrefab and a beam prefab that contains a LineRenderer. The static predicates
 * at the end hold the finiteness and range rules these checks share.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Луч постоянного урона: параметры серверной симуляции и визуального prefab луча.
    /// </summary>
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Fire Effects/Continuous Laser", fileName = "ContinuousLaserEffect")]
    public sealed class ContinuousLaserEffectDefinition : WeaponFireEffectDefinition
    {
        [Header("Simulation")]
        [SerializeField, Min(0f)]
        private float damagePerSecond = 20f;
        [SerializeField, Min(0.01f)]
        private float maximumRange = 12f;
        [SerializeField, Min(0f)]
        private float beamRadius = 0.08f;
        [SerializeField, Min(0.01f)]
        private float damageTickInterval = 0.1f;

        [Header("Beam VFX")]
        [SerializeField]
        private GameObject beamVfxPrefab;
        [SerializeField, Min(0f)]
        private float visualAmplitude;
        [SerializeField, Min(0f)]
        private float visualFrequency = 1f;
        [SerializeField, Range(2, 64)]
        private int visualSegments = 16;
        [SerializeField]
        private float visualScrollSpeed = 4f;
        [SerializeField]
        [Tooltip("Текстура тела луча; назначается LineRenderer через MaterialPropertyBlock без создания отдельного материала.")]
        private Texture2D beamTexture;
        [SerializeField, Min(0.001f)]
        [Tooltip("Число повторов текстуры на одну мировую единицу длины луча.")]
        private float beamTextureTilesPerUnit = 0.1f;
        [SerializeField]
        [Tooltip("Скорость прокрутки UV текстуры луча в циклах в секунду; отрицательное значение меняет направление.")]
        private float beamUvScrollSpeed = -6f;
        [SerializeField, Min(0f)]
        private float falloffStartDistance = 4f;
        [SerializeField, Range(0f, 1f)]
        private float minimumDamageMultiplier = 0.35f;
        [SerializeField, Min(0f)]
        private float contactRampDuration = 1f;
        [SerializeField, Range(0f, 1f)]
        private float initialContactDamageMultiplier = 0.35f;

        public float DamagePerSecond => damagePerSecond;
        public float MaximumRange => maximumRange;
        public float BeamRadius => beamRadius;
        public float DamageTickInterval => damageTickInterval;
        public float FalloffStartDistance => falloffStartDistance;
        public float MinimumDamageMultiplier => minimumDamageMultiplier;
        public float ContactRampDuration => contactRampDuration;
        public float InitialContactDamageMultiplier => initialContactDamageMultiplier;
        public GameObject BeamVfxPrefab => beamVfxPrefab;
        public float VisualAmplitude => visualAmplitude;
        public float VisualFrequency => visualFrequency;
        public int VisualSegments => visualSegments;
        public float VisualScrollSpeed => visualScrollSpeed;
        public Texture2D BeamTexture => beamTexture;
        public float BeamTextureTilesPerUnit => beamTextureTilesPerUnit;
        public float BeamUvScrollSpeed => beamUvScrollSpeed;

        /// <summary>
        /// Re-checks limits that the Min and Range attributes already set, because those attributes
        /// constrain only inspector editing and cannot reject NaN or Infinity. Each check returns
        /// at once, so a caller sees only the first failing field, and correcting it may surface
        /// the next.
        /// </summary>
        protected override bool TryValidateEffect(out string error)
        {
            if (!IsFiniteNonNegative(damagePerSecond)) return InvalidValue(nameof(damagePerSecond), damagePerSecond, "must be finite and >= 0", out error);
            if (!IsFinitePositive(maximumRange)) return InvalidValue(nameof(maximumRange), maximumRange, "must be finite and > 0", out error);
            if (!IsFiniteNonNegative(beamRadius)) return InvalidValue(nameof(beamRadius), beamRadius, "must be finite and >= 0", out error);
            if (!IsFinitePositive(damageTickInterval)) return InvalidValue(nameof(damageTickInterval), damageTickInterval, "must be finite and > 0", out error);
            if (!IsFiniteNonNegative(falloffStartDistance)) return InvalidValue(nameof(falloffStartDistance), falloffStartDistance, "must be finite and >= 0", out error);
            // Cross-field rule that falloff must begin within range. For example,
            // falloffStartDistance 4 with maximumRange 12 passes, while 15 with 12 fails with this
            // message. It runs after both values are known to be finite.
            if (falloffStartDistance > maximumRange)
            {
                error = $"{name} has invalid laser configuration: {nameof(falloffStartDistance)}={falloffStartDistance} must be <= {nameof(maximumRange)}={maximumRange}.";
                return false;
            }
            if (!IsFiniteUnitInterval(minimumDamageMultiplier)) return InvalidValue(nameof(minimumDamageMultiplier), minimumDamageMultiplier, "must be finite and between 0 and 1", out error);
            if (!IsFiniteNonNegative(contactRampDuration)) return InvalidValue(nameof(contactRampDuration), contactRampDuration, "must be finite and >= 0", out error);
            if (!IsFiniteUnitInterval(initialContactDamageMultiplier)) return InvalidValue(nameof(initialContactDamageMultiplier), initialContactDamageMultiplier, "must be finite and between 0 and 1", out error);
            if (!IsFiniteNonNegative(visualAmplitude)) return InvalidValue(nameof(visualAmplitude), visualAmplitude, "must be finite and >= 0", out error);
            if (!IsFiniteNonNegative(visualFrequency)) return InvalidValue(nameof(visualFrequency), visualFrequency, "must be finite and >= 0", out error);
            // This is an integer field, so it needs no finiteness check. A value such as 1 or 65
            // is reported through InvalidValue, which widens it to float for the message.
            if (visualSegments < 2 || visualSegments > 64) return InvalidValue(nameof(visualSegments), visualSegments, "must be between 2 and 64", out error);
            if (!IsFinitePositive(beamTextureTilesPerUnit))
                return InvalidValue(nameof(beamTextureTilesPerUnit), beamTextureTilesPerUnit, "must be finite and > 0", out error);
            if (!IsFinite(beamUvScrollSpeed))
                return InvalidValue(nameof(beamUvScrollSpeed), beamUvScrollSpeed, "must be finite", out error);
            // Because of short-circuit order, a missing muzzle prefab is reported before the beam
            // is inspected. GetComponentInChildren with true also searches inactive children, so a
            // LineRenderer on a disabled child object satisfies the check.
            if (MuzzleVfxPrefab == null || beamVfxPrefab == null || beamVfxPrefab.GetComponentInChildren<LineRenderer>(true) == null)
            {
                error = $"{name} requires world-space muzzle VFX and a beam prefab with LineRenderer.";
                return false;
            }

            // On success, error is set to null, so it is unset whenever the method returns true.
            error = null;
            return true;
        }

        /// <summary>
        /// Formats a uniform failure message from the asset name, field name, offending value and
        /// requirement, for example maximumRange=0 with "must be finite and &gt; 0". It always
        /// returns false, so callers can return its result directly.
        /// </summary>
        private bool InvalidValue(string fieldName, float value, string requirement, out string error)
        {
            error = $"{name} has invalid laser value: {fieldName}={value} {requirement}.";
            return false;
        }

        /// <summary>
        /// NaN and both infinities fail this test, and the other predicates build on it.
        /// IsFiniteUnitInterval accepts both ends, so 0 and 1 are valid multipliers.
        /// </summary>
        private static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
        private static bool IsFinitePositive(float value) => IsFinite(value) && value > 0f;
        private static bool IsFiniteNonNegative(float value) => IsFinite(value) && value >= 0f;
        private static bool IsFiniteUnitInterval(float value) => IsFinite(value) && value >= 0f && value <= 1f;
    }
}

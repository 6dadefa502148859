/*
 * Groups the tuning for server-side fragmentation: how many large fragments a break produces, the
 * shared debris cap, debris mass, lifetime, scatter, spin, inherited velocity and deceleration,
 * and the blast impulse pushed onto nearby targets. It is a plain serializable class embedded in
 * another asset rather than an asset of its own. BuildRuntime copies the tuning into a
 * FractureProfile together with a debris entity supplied by the caller. TryValidate checks the
 * authored GameObject prefab and every numeric field, and TryValidateVfxPrefab separately checks a
 * destruction VFX prefab handed in by the caller.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Все настраиваемые параметры серверного фрагментационного разрушения.
    /// </summary>
    [Serializable]
    public sealed class FractureSettings
    {
        [SerializeField, Range(2, 5)]
        [Tooltip("Минимальное число крупных физических частей runtime-разлома.")]
        private int minimumFragmentCount = 2;
        [SerializeField, Range(2, 5)]
        [Tooltip("Максимальное число крупных физических частей runtime-разлома.")]
        private int maximumFragmentCount = 5;
        [SerializeField, Min(1)]
        [Tooltip("Общий серверный лимит одновременно существующих физических обломков.")]
        private int maximumActiveDebris = 64;
        [SerializeField, Min(0.001f)]
        [Tooltip("Масса каждого обломка как доля массы уничтоженного объекта.")]
        private float debrisMassFraction = .12f;
        [SerializeField, Min(.1f)]
        [Tooltip("Среднее время жизни физического обломка, секунды.")]
        private float debrisLifetimeSeconds = 8f;
        [SerializeField, Min(0)]
        [Tooltip("Базовая скорость разлёта обломков, мировые единицы/с.")]
        private float debrisScatterSpeed = 3f;
        [SerializeField, Min(0)]
        [Tooltip("Максимальная угловая скорость обломков, радианы/с.")]
        private float debrisAngularSpeed = 4f;
        [SerializeField, Range(0, 1)]
        [Tooltip("Доля скорости уничтоженного объекта, которую наследуют его обломки.")]
        private float debrisInheritedVelocityFraction = .05f;
        [SerializeField, Min(0)]
        [Tooltip("Максимальная наследуемая обломком скорость, мировые единицы/с.")]
        private float maximumInheritedDebrisSpeed = .25f;
        [SerializeField, Min(0)]
        [Tooltip("Равномерное торможение обломков до полной остановки, мировые единицы/с².")]
        private float debrisLinearDeceleration = .12f;
        [SerializeField, Min(0)]
        [Tooltip("Радиус толчка как множитель CollisionRadius уничтоженного объекта.")]
        private float impulseRangeMultiplier = 4f;
        [SerializeField, Min(0)]
        [Tooltip("Сила толчка на единицу CollisionRadius до учёта расстояния и массы цели.")]
        private float impulseStrengthMultiplier = 5f;
        [SerializeField, Min(0)]
        [Tooltip("Максимальное изменение скорости цели от одного взрыва, мировые единицы/с.")]
        private float maximumImpulseVelocityDelta = 6f;
        [SerializeField]
        [Tooltip("Сетевой prefab нейтрального физического обломка.")]
        private GameObject debrisPrefab;
        /// <summary>
        /// Fragment counts and the GameObject prefab are exposed here instead of being copied into
        /// FractureProfile. The profile receives only the numeric debris and impulse values plus
        /// the entity prefab.
        /// </summary>
        public GameObject DebrisPrefab => debrisPrefab;
        public int MinimumFragmentCount => minimumFragmentCount;
        public int MaximumFragmentCount => maximumFragmentCount;

        /// <summary>
        /// Copies the fields as they stand, without validating them. The GameObject debrisPrefab is
        /// not used here; the entity passed in takes its place in the profile.
        /// </summary>
        public FractureProfile BuildRuntime(Entity debrisEntityPrefab)
        {
            return new FractureProfile
            {
                DebrisPrefab = debrisEntityPrefab, MaximumActiveDebris = maximumActiveDebris,
                DebrisMassFraction = debrisMassFraction, DebrisLifetimeSeconds = debrisLifetimeSeconds,
                DebrisScatterSpeed = debrisScatterSpeed, DebrisAngularSpeed = debrisAngularSpeed,
                DebrisInheritedVelocityFraction = debrisInheritedVelocityFraction,
                MaximumInheritedDebrisSpeed = maximumInheritedDebrisSpeed,
                DebrisLinearDeceleration = debrisLinearDeceleration,
                ImpulseRangeMultiplier = impulseRangeMultiplier,
                ImpulseStrengthMultiplier = impulseStrengthMultiplier,
                MaximumImpulseVelocityDelta = maximumImpulseVelocityDelta
            };
        }

        public bool TryValidate(out string error)
        {
            // GetComponent looks at the prefab root only, so a DebrisAuthoring or NetCode
            // GhostAuthoringComponent on a child does not count.
            if (debrisPrefab == null || debrisPrefab.GetComponent<DebrisAuthoring>() == null || debrisPrefab.GetComponent<Unity.NetCode.GhostAuthoringComponent>() == null)
            { error = "fracture settings require a debris ghost prefab with DebrisAuthoring."; return false; }
            // All the numeric rules share one message. The count rules together keep 2 <= minimum
            // <= maximum <= 5. For example, minimum 3 with maximum 2 fails, and a minimum above 5
            // or a maximum below 2 is caught by the pairwise check.
            if (minimumFragmentCount < 2 || maximumFragmentCount > 5 || minimumFragmentCount > maximumFragmentCount ||
                maximumActiveDebris <= 0 || !FinitePositive(debrisMassFraction) || !FinitePositive(debrisLifetimeSeconds) ||
                !FiniteNonNegative(debrisScatterSpeed) || !FiniteNonNegative(debrisAngularSpeed) ||
                !FiniteNonNegative(debrisInheritedVelocityFraction) || debrisInheritedVelocityFraction > 1 ||
                !FiniteNonNegative(maximumInheritedDebrisSpeed) || !FiniteNonNegative(debrisLinearDeceleration) ||
                !FiniteNonNegative(impulseRangeMultiplier) || !FiniteNonNegative(impulseStrengthMultiplier) ||
                !FiniteNonNegative(maximumImpulseVelocityDelta))
            { error = "fracture settings contain an invalid value."; return false; }
            error = null; return true;
        }

        /// <summary>
        /// Compares each root MonoBehaviour's full type name with a string, so no type reference to
        /// PresentationVfxLifetime is needed here. Null entries, which Unity returns for components
        /// whose script is missing, are skipped. The first match succeeds.
        /// </summary>
        internal static bool TryValidateVfxPrefab(GameObject prefab, out string error)
        {
            if (prefab == null) { error = "destruction VFX prefab is missing."; return false; }
            foreach (var component in prefab.GetComponents<MonoBehaviour>())
                if (component != null && component.GetType().FullName == "EVTATOR.PresentationVfxLifetime") { error = null; return true; }
            error = prefab.name + " requires PresentationVfxLifetime on the prefab root."; return false;
        }

        private static bool FinitePositive(float value) => !float.IsNaN(value) && !float.IsInfinity(value) && value > 0;
        private static bool FiniteNonNegative(float value) => !float.IsNaN(value) && !float.IsInfinity(value) && value >= 0;
    }
}

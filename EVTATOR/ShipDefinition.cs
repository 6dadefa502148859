/*
 * Configures a ship or a defense drone and exposes all of its settings read-only. These cover
 * presentation, a networked prefab, fracture and destruction effects, optional audio, ship upgrade
 * options, and movement, durability and pickup values. The overridden validation hook runs its
 * checks in a fixed order and returns the first failure with the asset's name in front. The order
 * is prefab components, fracture settings, destruction effect, back-references from the prefab,
 * upgrade options, numeric values, and finally audio cue playback kinds. A private helper
 * validates each optional cue and matches its playback kind by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Unity.NetCode;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Ship Definition", fileName = "ShipDefinition")]
    public sealed class ShipDefinition : GameplayDefinition
    {
        [Header("Presentation")]
        [SerializeField] private Sprite icon;
        [SerializeField, Min(0.01f)]
        [Tooltip("Вертикальный полувидимый размер gameplay-плоскости в мировых единицах; перспектива достигает его дистанцией камеры, а AI использует значение как базу честной боевой видимости.")]
        private float orthographicViewSize = 10f;

        [Header("Prefab")]
        [SerializeField] private GameObject prefab;
        [SerializeField]
        [Tooltip("Клиентский VFX уничтожения корабля.")]
        private GameObject destructionVfxPrefab;
        /// <summary>
        /// With this attribute, values saved under the field name "destruction" still load into
        /// this field. The same holds for the attributes on braking and
        /// regenerationPercentPerSecond.
        /// </summary>
        [FormerlySerializedAs("destruction")]
        [SerializeField]
        [Tooltip("Параметры runtime-разлома корпуса, физических частей и импульса уничтожения.")]
        private FractureSettings fracture = new FractureSettings();

        [Header("Audio")]
        [SerializeField]
        [Tooltip("Опциональный звук двигателя. Оставьте поле пустым для бесшумного корабля; если звук задан, он должен использовать Loop или StartLoopStop.")]
        private AudioCueDefinition engineAudioCue;
        [SerializeField]
        [Tooltip("Опциональный звук уничтожения корабля. Оставьте поле пустым для тихого уничтожения; если звук задан, он должен использовать OneShot.")]
        private AudioCueDefinition destructionAudioCue;

        [Header("Progression")]
        [SerializeField] private ShipDefinition[] upgradeOptions;

        [Header("Movement")]
        [SerializeField, Min(0f)] private float acceleration = 18f;
        [SerializeField, Min(0f)] private float maxSpeed = 8f;
        [SerializeField, Min(0f)]
        [Tooltip("Скорость гашения боковой составляющей импульса при смене направления, мировые единицы/с².")]
        private float velocityResponsiveness = 5f;
        [FormerlySerializedAs("drag")]
        [SerializeField, Min(0f)]
        [Tooltip("Замедление без ввода и при превышении направленного лимита скорости, мировые единицы/с².")]
        private float braking = 5f;
        [SerializeField, Min(0f)] private float turnSpeedDegrees = 180f;

        [Header("Durability")]
        [SerializeField, Min(0.01f)] private float maximumHealth = 100f;
        [FormerlySerializedAs("regenerationPerSecond")]
        [SerializeField, Min(0f)]
        [Tooltip("Базовая регенерация корабля в процентах от максимального здоровья в секунду; 1 означает 1% HP/с. Улучшения и зона базы умножают это значение.")]
        private float regenerationPercentPerSecond = 1f;
        [SerializeField, Min(0f)] private float collisionRadius = 0.5f;
        [SerializeField, Min(0f)]
        [Tooltip("Контактный урон цели при эталонной скорости сближения и приведённой массе; фактический урон зависит от скорости и массы.")]
        private float collisionDamage = 3f;
        [SerializeField, Min(0.01f)] private float collisionMass = 1f;
        [Header("Resource Pickup")]
        [SerializeField, Min(0f)] private float resourceAttractionRange = 3f;
        /// <summary>
        /// Validation requires this padding to be no larger than resourceAttractionRange. A range
        /// of 3 with padding 0.25 passes, while padding 4 fails.
        /// </summary>
        [SerializeField, Min(0f)] private float resourceCollectionPadding = 0.25f;

        public Sprite Icon => icon;
        public float OrthographicViewSize => orthographicViewSize;
        public GameObject Prefab => prefab;
        public GameObject DestructionVfxPrefab => destructionVfxPrefab;
        public FractureSettings Fracture => fracture;
        public AudioCueDefinition EngineAudioCue => engineAudioCue;
        public AudioCueDefinition DestructionAudioCue => destructionAudioCue;
        public IReadOnlyList<ShipDefinition> UpgradeOptions => upgradeOptions ?? Array.Empty<ShipDefinition>();
        public float Acceleration => acceleration;
        public float MaxSpeed => maxSpeed;
        public float VelocityResponsiveness => velocityResponsiveness;
        public float Braking => braking;
        public float TurnSpeedDegrees => turnSpeedDegrees;
        public float MaximumHealth => maximumHealth;
        public float RegenerationPercentPerSecond => regenerationPercentPerSecond;
        public float CollisionRadius => collisionRadius;
        public float CollisionDamage => collisionDamage;
        public float CollisionMass => collisionMass;
        public float ResourceAttractionRange => resourceAttractionRange;
        public float ResourceCollectionPadding => resourceCollectionPadding;

        protected override bool TryValidateDefinition(out string error)
        {
            // Both component lookups are guarded, so a missing prefab yields null instead of a
            // call on null. Later checks reuse both results.
            var shipAuthoring = prefab != null ? prefab.GetComponent<ShipAuthoring>() : null;
            var droneAuthoring = prefab != null ? prefab.GetComponent<DefenseDroneAuthoring>() : null;
            // The prefab must be a ghost and must carry at least one of the two authoring types. A
            // missing destruction effect or fracture block also fails here.
            if (prefab == null || destructionVfxPrefab == null || fracture == null
                || prefab.GetComponent<GhostAuthoringComponent>() == null
                || (shipAuthoring == null && droneAuthoring == null))
            {
                error = name + " requires a ship or defense drone ghost prefab.";
                return false;
            }
            // The fracture message is wrapped with this asset's name, replacing the value that the
            // nested call wrote into error.
            if (!fracture.TryValidate(out error))
            {
                error = name + " has invalid fracture settings: " + error;
                return false;
            }
            if (!FractureSettings.TryValidateVfxPrefab(destructionVfxPrefab, out error))
            {
                error = name + " has invalid destruction VFX: " + error;
                return false;
            }
            // Having both authoring types is rejected, so exactly one of them is present after
            // this point.
            if (shipAuthoring != null && droneAuthoring != null)
            {
                error = name + " prefab cannot combine ShipAuthoring and DefenseDroneAuthoring.";
                return false;
            }
            // The prefab's authoring must point back at this very asset. A prefab that is wired to
            // a different definition fails.
            if (shipAuthoring != null && shipAuthoring.Definition != this)
            {
                error = name + " requires a prefab whose ShipAuthoring references this definition.";
                return false;
            }
            if (droneAuthoring != null && droneAuthoring.MovementDefinition != this)
            {
                error = name + " requires a prefab whose DefenseDroneAuthoring references this definition.";
                return false;
            }
            if (upgradeOptions != null)
            {
                // The set catches the same asset listed twice, and the self test stops a ship from
                // listing itself as its own upgrade option.
                var optionIds = new HashSet<ShipDefinition>();
                foreach (var option in upgradeOptions)
                {
                    if (option == null || option == this || !optionIds.Add(option))
                    {
                        error = name + " contains an invalid or duplicate ship upgrade option.";
                        return false;
                    }
                }
            }
            // The movement values and the view size must be finite. The durability and pickup
            // values are only checked by sign, plus the rule that the range is at least the
            // padding.
            if (!IsFiniteNonNegative(acceleration) || !IsFiniteNonNegative(maxSpeed)
                || !IsFiniteNonNegative(velocityResponsiveness)
                || !IsFiniteNonNegative(braking) || !IsFiniteNonNegative(turnSpeedDegrees)
                || !IsFinitePositive(orthographicViewSize)
                || maximumHealth <= 0f || !IsFiniteNonNegative(regenerationPercentPerSecond)
                || collisionRadius < 0f || collisionDamage < 0f
                || collisionMass <= 0f || resourceAttractionRange < 0f
                || resourceCollectionPadding < 0f
                || resourceAttractionRange < resourceCollectionPadding)
            {
                error = name + " contains an invalid ship value.";
                return false;
            }
            // Because of short-circuiting, the destruction cue is checked only when the engine cue
            // passes. The failing helper has already set a message with the asset's name, so it is
            // returned as is.
            if (!TryValidateAudioCue(engineAudioCue, "engine", out error, "Loop", "StartLoopStop")
                || !TryValidateAudioCue(destructionAudioCue, "destruction", out error, "OneShot"))
            {
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Used for values that may be zero, such as braking or regeneration.
        /// </summary>
        private static bool IsFiniteNonNegative(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && value >= 0f;
        }

        /// <summary>
        /// Used only for the view size, which must be above zero.
        /// </summary>
        private static bool IsFinitePositive(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && value > 0f;
        }

        /// <summary>
        /// A null cue passes, since both cues are optional. Otherwise the cue first validates
        /// itself. Then the enum name of its playback kind is compared, case-sensitively, with each
        /// allowed name. For example, an engine cue whose kind is OneShot fails with a message that
        /// lists "Loop or StartLoopStop".
        /// </summary>
        private bool TryValidateAudioCue(
            AudioCueDefinition cue, string cueLabel, out string error, params string[] validKinds)
        {
            if (cue == null)
            {
                error = null;
                return true;
            }
            if (!cue.TryValidate(out error))
            {
                error = name + " has an invalid " + cueLabel + " audio cue: " + error;
                return false;
            }
            var playbackKind = cue.PlaybackKind.ToString();
            foreach (var validKind in validKinds)
                if (string.Equals(playbackKind, validKind, StringComparison.Ordinal))
                {
                    error = null;
                    return true;
                }
            error = name + " requires a " + cueLabel + " audio cue with playback kind "
                + string.Join(" or ", validKinds) + ".";
            return false;
        }
    }
}

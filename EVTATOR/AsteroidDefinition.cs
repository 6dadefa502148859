/*
 * Holds the tuning for one asteroid type as a Unity asset: appearance, the ghost prefabs spawned
 * for the asteroid and its resource drops, destruction effects, durability and collision values,
 * drop amounts and motion damping. Private serialized fields are exposed only through read-only
 * properties, so other code can read the authored values but not assign them.
 * TryValidateDefinition checks the asset in a fixed order and stops at the first failure, handing
 * back a message that names the asset. The nested checks on the VFX prefab, the optional audio cue
 * and the fracture settings keep their own detail inside that message.
 */
using System;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.Serialization;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Asteroid Definition", fileName = "AsteroidDefinition")]
    public sealed class AsteroidDefinition : GameplayDefinition
    {
        [Header("Appearance")]
        [SerializeField, Range(0f, 1f), Tooltip("Максимальная прибавка размера при спавне, доля базового authored масштаба: 0.2 означает от +0 до +20%. Пропорционально увеличивает радиус столкновения.")]
        private float maximumSizeIncrease;

        [SerializeField, Range(0f, 1f), Tooltip("Минимальная доля яркости emission при пульсации: 1 отключает изменение яркости, 0 полностью гасит emission. Частота берётся из общего материала.")]
        private float emissionPulseMinimum = 1f;

        [Header("Prefabs")]
        [SerializeField] private GameObject prefab;
        [SerializeField] private GameObject resourcePickupPrefab;
        [SerializeField] private GameObject destructionVfxPrefab;
        [SerializeField, Tooltip("Опциональный звук разрушения астероида. Оставьте поле пустым для тихого разрушения; если звук задан, он должен использовать OneShot.")]
        private AudioCueDefinition destructionAudioCue;

        /// <summary>
        /// FormerlySerializedAs makes asset data stored under the name "destruction" load into this
        /// field, so the attribute must stay if the field is renamed again; resourceValuePerPickup
        /// below uses the same mechanism.
        /// </summary>
        [FormerlySerializedAs("destruction"), SerializeField, Tooltip("Параметры runtime-разлома sprite, физических частей и импульса разрушения астероида.")]
        private FractureSettings fracture = new();

        [Header("Durability")]
        [SerializeField, Min(0.01f)] private float maximumHealth = 30f;
        [SerializeField, Min(0f)] private float collisionRadius = 0.55f;
        [SerializeField, Min(0f), Tooltip("Контактный урон цели при эталонной скорости сближения и приведённой массе; фактический урон зависит от скорости и массы.")]
        private float collisionDamage = 2f;
        [SerializeField, Min(0.01f)] private float collisionMass = 2f;

        [Header("Resource Drop")]
        [SerializeField, Min(0)] private int resourcePickupCount = 1;
        [FormerlySerializedAs("destructionReward"), SerializeField, Min(0)] private int resourceValuePerPickup = 1;

        [SerializeField, Min(0f), Tooltip("Линейное затухание скорости, 1/с. Ноль отключает drag; 0,1 уменьшает скорость примерно вдвое за 7 секунд.")]
        private float linearDamping = 0.1f;
        [SerializeField, Min(0f), Tooltip("Угловое затухание вращения, 1/с. Ноль сохраняет вращение без замедления; 0,2 уменьшает угловую скорость примерно вдвое за 3,5 секунды.")]
        private float angularDamping = 0.2f;

        public GameObject Prefab => prefab;
        public float MaximumSizeIncrease => maximumSizeIncrease;
        public float EmissionPulseMinimum => emissionPulseMinimum;
        public GameObject ResourcePickupPrefab => resourcePickupPrefab;
        public GameObject DestructionVfxPrefab => destructionVfxPrefab;
        public AudioCueDefinition DestructionAudioCue => destructionAudioCue;
        public FractureSettings Fracture => fracture;
        public float MaximumHealth => maximumHealth;
        public float CollisionRadius => collisionRadius;
        public float CollisionDamage => collisionDamage;
        public float CollisionMass => collisionMass;
        public float LinearDamping => linearDamping;
        public float AngularDamping => angularDamping;
        public int ResourcePickupCount => resourcePickupCount;
        public int ResourceValuePerPickup => resourceValuePerPickup;

        /// <summary>
        /// The order is appearance ranges, prefab presence and components, numeric ranges, VFX
        /// prefab, audio cue, then fracture. The first failure sets error and returns false, and
        /// success leaves error null. Each prefab must carry both its gameplay authoring component
        /// and a GhostAuthoringComponent, the Netcode for Entities component that marks it as a
        /// networked ghost.
        /// </summary>
        protected override bool TryValidateDefinition(out string error)
        {
            // float.IsFinite runs before the bounds because NaN compares false against every
            // bound, so the range tests alone would let it through.
            if (!float.IsFinite(maximumSizeIncrease)
                || maximumSizeIncrease < 0f
                || maximumSizeIncrease > 1f
                || !float.IsFinite(emissionPulseMinimum)
                || emissionPulseMinimum < 0f
                || emissionPulseMinimum > 1f)
            {
                error = $"{name} contains invalid asteroid appearance settings.";
                return false;
            }

            // The null check on destructionVfxPrefab here means TryValidateVfxPrefab below is
            // reached only with a non-null prefab.
            if (prefab == null || prefab.GetComponent<AsteroidAuthoring>() == null || prefab.GetComponent<GhostAuthoringComponent>() == null ||
                destructionVfxPrefab == null ||
                resourcePickupPrefab == null || resourcePickupPrefab.GetComponent<ResourcePickupAuthoring>() == null ||
                resourcePickupPrefab.GetComponent<GhostAuthoringComponent>() == null)
            {
                error = $"{name} requires asteroid/resource ghost prefabs and a destruction VFX prefab.";
                return false;
            }

            // Health and collision mass must be strictly positive, while radius, damage, damping
            // and drop counts may be zero: collisionMass 0 fails, but collisionRadius 0 passes.
            if (!float.IsFinite(linearDamping) || linearDamping < 0f ||
                !float.IsFinite(angularDamping) || angularDamping < 0f ||
                maximumHealth <= 0f || collisionRadius < 0f || collisionDamage < 0f || collisionMass <= 0f ||
                resourcePickupCount < 0 || resourceValuePerPickup < 0)
            {
                error = $"{name} contains an invalid asteroid value.";
                return false;
            }

            // The callee's message is read into the new string before error is overwritten, so its
            // detail survives behind the asset-name prefix.
            if (!FractureSettings.TryValidateVfxPrefab(destructionVfxPrefab, out error))
            {
                error = $"{name} has invalid destruction VFX: {error}";
                return false;
            }

            // No prefix is added here because TryValidateAudioCue already puts the asset name and
            // cue label into its message.
            if (!TryValidateAudioCue(destructionAudioCue, "destruction", out error))
                return false;

            // A null fracture object also fails this step.
            if (fracture == null || !fracture.TryValidate(out error))
            {
                error = $"{name} has invalid fracture settings: {error}";
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// A missing cue is accepted and gives silent destruction. A present cue must pass its own
        /// validation and use OneShot playback. cueLabel only shapes the message text.
        /// </summary>
        private bool TryValidateAudioCue(AudioCueDefinition cue, string cueLabel, out string error)
        {
            if (cue == null)
            {
                error = null;
                return true;
            }

            if (!cue.TryValidate(out error))
            {
                error = $"{name} has an invalid {cueLabel} audio cue: {error}";
                return false;
            }

            // The kind is compared by its enum name with an ordinal string comparison, so only the
            // member named OneShot passes; Loop and StartLoopStop cues are rejected.
            if (!string.Equals(cue.PlaybackKind.ToString(), nameof(AudioPlaybackKind.OneShot), StringComparison.Ordinal))
            {
                error = $"{name} requires a {cueLabel} audio cue with playback kind {nameof(AudioPlaybackKind.OneShot)}.";
                return false;
            }

            error = null;
            return true;
        }
    }
}

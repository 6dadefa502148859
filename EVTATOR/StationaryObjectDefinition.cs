/*
 * Holds the tunable values for a stationary object and exposes them read-only. It overrides
 * GameplayDefinition's validation hook to reject inconsistent assets.
 */
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Stationary Object Definition", fileName = "StationaryObjectDefinition")]
    public sealed class StationaryObjectDefinition : GameplayDefinition
    {
        [SerializeField, Min(0.01f), Tooltip("Максимальное здоровье объекта.")]
        private float maximumHealth = 1000f;
        [SerializeField, Tooltip("Тип стационарного объекта: база или оборонительная турель.")]
        private StationaryObjectKind kind;
        [SerializeField, Tooltip("Unity-owned prefab объекта; Excel это поле не изменяет.")]
        private GameObject prefab;
        [SerializeField, Tooltip("Клиентский prefab визуального представления объекта, создаваемый в обычной игровой сцене вне DOTS CompanionScene.")]
        private GameObject presentationPrefab;
        [SerializeField, Min(0f), Tooltip("Радиус столкновения в мировых единицах.")]
        private float collisionRadius = 2f;
        [SerializeField, Min(0f), Tooltip("Радиус безопасной зоны базы в мировых единицах.")]
        private float safeZoneRadius = 4f;
        /// <summary>
        /// Values below 1 fail validation, so being inside the safe zone cannot lower regeneration.
        /// </summary>
        [SerializeField, Min(1f), Tooltip("Множитель регенерации кораблей внутри безопасной зоны.")]
        private float regenerationMultiplier = 5f;

        public StationaryObjectKind Kind => kind;
        public GameObject Prefab => prefab;
        public GameObject PresentationPrefab => presentationPrefab;
        public float MaximumHealth => maximumHealth;
        public float CollisionRadius => collisionRadius;
        public float SafeZoneRadius => safeZoneRadius;
        public float RegenerationMultiplier => regenerationMultiplier;

        /// <summary>
        /// The inspector's Min attributes only limit editing there, so the limits are checked
        /// again. Any failure returns the same message, which does not say which field failed.
        /// </summary>
        protected override bool TryValidateDefinition(out string error)
        {
            // The prefab null check comes first, so GetComponent is never called on a missing
            // prefab. A presentation prefab is required only for the Base kind, and the prefab
            // must carry a GhostAuthoringComponent.
            if (prefab == null
                || (kind == StationaryObjectKind.Base && presentationPrefab == null)
                || prefab.GetComponent<Unity.NetCode.GhostAuthoringComponent>() == null
                || maximumHealth <= 0f || collisionRadius < 0f
                || safeZoneRadius < 0f || regenerationMultiplier < 1f)
            {
                error = name + " contains invalid stationary-object values.";
                return false;
            }
            error = null;
            return true;
        }
    }
}

/*
 * Describes one hangar: which drone ship definition it launches, how many drones it holds, the
 * cooldown before a lost drone is replaced and the launch duration. CarrierAuthoring reads it once
 * per hangar and adds Capacity slots to the carrier, skipping the hangar when validation fails.
 */
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Carrier Hangar Definition", fileName = "CarrierHangarDefinition")]
    public sealed class CarrierHangarDefinition : GameplayDefinition
    {
        [SerializeField, Tooltip("Определение уязвимого дрона с собственным корабельным prefab и игровыми характеристиками.")]
        private ShipDefinition drone;
        [SerializeField, Min(1), Tooltip("Максимум одновременно выпущенных дронов из этой точки; по умолчанию один.")]
        private int capacity = 1;
        [SerializeField, Min(0f), Tooltip("Задержка повторного выпуска каждого погибшего дрона, в секундах.")]
        private float replacementCooldownSeconds = 8f;
        [SerializeField, Min(0f), Tooltip("Длительность прямого вылета вдоль локальной оси Y ангара, в секундах; действует при старте и повторном выпуске.")]
        private float launchDurationSeconds = 0.6f;

        public ShipDefinition Drone => drone;
        public int Capacity => capacity;
        public float ReplacementCooldownSeconds => replacementCooldownSeconds;
        public float LaunchDurationSeconds => launchDurationSeconds;

        protected override bool TryValidateDefinition(out string error)
        {
            // The drone prefab must carry CarrierDroneAuthoring; any message from the drone's own
            // validation is replaced by this one.
            if (drone == null || drone.Prefab == null || drone.Prefab.GetComponent<CarrierDroneAuthoring>() == null || !drone.TryValidate(out error))
            {
                error = "Hangar requires a valid carrier drone ShipDefinition and prefab.";
                return false;
            }

            // A capacity of zero is rejected here as well as by Min(1) in the inspector, while a
            // zero cooldown and a zero launch duration are allowed.
            if (capacity < 1 || replacementCooldownSeconds < 0f || float.IsNaN(replacementCooldownSeconds) || float.IsInfinity(replacementCooldownSeconds)
                || launchDurationSeconds < 0f || float.IsNaN(launchDurationSeconds) || float.IsInfinity(launchDurationSeconds))
            {
                error = "Hangar capacity or replacement cooldown is invalid.";
                return false;
            }

            error = null;
            return true;
        }
    }
}

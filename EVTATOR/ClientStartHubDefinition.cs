/*
 * Holds designer-tuned values for the start hub: the flight area size and its soft boundary
 * return, patrol drone and cargo ship speeds, cargo departure intervals, the gate label discovery
 * distance, and the timings and distance of warp presentation. The asset is created from the Unity
 * asset menu and edited in the inspector. The class runs no logic of its own, so each field
 * reaches readers exactly as serialized, through the read-only properties at the end. The units
 * and meaning of each value are stated in its tooltip.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Конфигурация свободного прибытия игрока в стартовый sandbox-хаб.
    /// Значения обеспечивают физический возврат в границы без жёсткой телепортации.
    /// </summary>
    [CreateAssetMenu(menuName = "EVTATOR/Presentation/Client Start Hub", fileName = "ClientStartHub")]
    public sealed class ClientStartHubDefinition : ScriptableObject
    {
        /// <summary>
        /// Unlike the float fields below, this Vector2 and cargoIntervalSeconds carry no Min or
        /// Range attribute, so the inspector does not clamp either of their components.
        /// </summary>
        [SerializeField]
        [Tooltip("Полуоси доступной эллиптической области хаба в мировых единицах.")]
        private Vector2 flightRadii = new Vector2(42f, 28f);
        /// <summary>
        /// Range keeps the inspector slider between 0 and 0.99, so the value stays below 1 when
        /// edited there. Like every Min and Range attribute in this class, it limits inspector
        /// editing only and does not clamp values that reach the serialized data by other means.
        /// </summary>
        [SerializeField, Range(0f, 0.99f)]
        [Tooltip("Доля радиуса, с которой начинается мягкое сопротивление границы.")]
        private float returnBandStart = 0.76f;
        [SerializeField, Min(0f)]
        [Tooltip("Ускорение возврата к центру за пределами внутренней области, мировые единицы/с².")]
        private float returnAcceleration = 18f;
        [SerializeField, Min(0f)]
        [Tooltip("Скорость гашения направленной наружу скорости в полосе возврата, 1/с.")]
        private float outwardDamping = 10f;
        [SerializeField, Min(0f)]
        [Tooltip("Скорость патрульного дрона по замкнутому маршруту, мировые единицы/с.")]
        private float droneSpeed = 3f;
        [SerializeField, Min(0f)]
        [Tooltip("Скорость грузового корабля по маршруту, мировые единицы/с.")]
        private float cargoSpeed = 2.4f;
        [SerializeField, Min(0f)]
        [Tooltip("Максимальная скорость плавного поворота декоративных кораблей по маршруту, градусов/с.")]
        private float routeTurnSpeedDegrees = 120f;
        [SerializeField]
        [Tooltip("Минимальная и максимальная пауза между грузовыми рейсами, секунды.")]
        private Vector2 cargoIntervalSeconds = new Vector2(18f, 38f);
        /// <summary>
        /// Min(0.01f) here and on most warp timings below keeps the value strictly positive in the
        /// inspector. Among the durations, only warpPresentationSyncSeconds allows exactly zero,
        /// and warpTravelDistance is held at 0.1 or more.
        /// </summary>
        [SerializeField, Min(0.01f)]
        [Tooltip("Дистанция обнаружения надписи неактивного кольца, мировые единицы.")]
        private float gateDiscoveryDistance = 9f;
        [SerializeField, Min(0.01f)]
        [Tooltip("Длительность закрывающей полноэкранной фазы исходящего варпа, секунды.")]
        private float warpCoverSeconds = 0.35f;
        [SerializeField, Min(0.01f)]
        [Tooltip("Длительность раскрытия целевой сцены после смены камеры, секунды.")]
        private float warpRevealSeconds = 0.55f;
        [SerializeField, Range(0f, 1f)]
        [Tooltip("Доля длительности угасания полноэкранной вспышки до запуска выхода из варпа. 0 запускает выход сразу при смене сцены, 1 — после полного угасания вспышки.")]
        private float warpExitDelayFraction = 0.15f;
        [SerializeField, Min(0f)]
        [Tooltip("Длительность плавной передачи корабля от клиентского прилёта к актуальной серверной позиции, секунды.")]
        private float warpPresentationSyncSeconds = 0.2f;
        [SerializeField, Min(0.01f)]
        [Tooltip("Длительность видимого входа корабля игрока в варп перед полноэкранной вспышкой, секунды.")]
        private float playerWarpDepartureSeconds = 0.5f;
        [SerializeField, Min(0.01f)]
        [Tooltip("Длительность плавного доворота корабля игрока к направлению прыжка перед началом варпа, секунды.")]
        private float playerWarpAlignmentSeconds = 0.4f;
        [SerializeField, Min(0.01f)]
        [Tooltip("Длительность входа в варп и выхода из него для фонового грузового корабля, секунды.")]
        private float cargoWarpSeconds = 0.8f;
        [SerializeField, Min(0.1f)]
        [Tooltip("Дистанция видимого варп-рывка локальных кораблей в мировых единицах.")]
        private float warpTravelDistance = 9f;

        /// <summary>
        /// Getter-only properties expose the serialized fields to runtime code without setters, so
        /// runtime readers cannot change the tuning through this API.
        /// </summary>
        public Vector2 FlightRadii => flightRadii;
        public float ReturnBandStart => returnBandStart;
        public float ReturnAcceleration => returnAcceleration;
        public float OutwardDamping => outwardDamping;
        public float DroneSpeed => droneSpeed;
        public float CargoSpeed => cargoSpeed;
        public float RouteTurnSpeedDegrees => routeTurnSpeedDegrees;
        public Vector2 CargoIntervalSeconds => cargoIntervalSeconds;
        public float GateDiscoveryDistance => gateDiscoveryDistance;
        public float WarpCoverSeconds => warpCoverSeconds;
        public float WarpRevealSeconds => warpRevealSeconds;
        public float WarpExitDelayFraction => warpExitDelayFraction;
        public float WarpPresentationSyncSeconds => warpPresentationSyncSeconds;
        public float PlayerWarpDepartureSeconds => playerWarpDepartureSeconds;
        public float PlayerWarpAlignmentSeconds => playerWarpAlignmentSeconds;
        public float CargoWarpSeconds => cargoWarpSeconds;
        public float WarpTravelDistance => warpTravelDistance;
    }
}

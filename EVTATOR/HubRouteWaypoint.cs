using UnityEngine;

namespace EVTATOR
{
    /// <summary>Задает дополнительную остановку декоративного корабля в точке его маршрута.</summary>
    [DisallowMultipleComponent]
    public sealed class HubRouteWaypoint : MonoBehaviour
    {
        [SerializeField, Min(0f), Tooltip("Время остановки корабля в этой точке для имитации загрузки или разгрузки, секунды.")]
        float stopSeconds;

        /// <summary>
        /// Negative serialized values read as no stop.
        /// </summary>
        public float StopSeconds => Mathf.Max(0f, stopSeconds);
    }
}

/*
 * Draws the serialized route in Scene View as wire spheres linked by lines, plus an optional
 * closing segment from the last point back to the first.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Рисует поточечный маршрут, не создавая runtime-объекты и не перемещая корабль в режиме редактирования.</summary>
    [DisallowMultipleComponent]
    public sealed class HubRouteGizmo : MonoBehaviour
    {
        [SerializeField, Tooltip("Точки маршрута в порядке движения корабля.")]
        Transform[] waypoints;
        [SerializeField, Tooltip("Соединять последнюю точку маршрута с первой.")]
        bool loop;
        [SerializeField, Tooltip("Цвет маршрута в Scene View.")]
        Color routeColor = new(0.2f, 0.85f, 1f, 0.8f);

        void OnDrawGizmos()
        {
            if (waypoints == null || waypoints.Length == 0) return;
            Gizmos.color = routeColor;
            for (var i = 0; i < waypoints.Length; i++)
            {
                var point = waypoints[i];
                if (point == null) continue;
                var stopSeconds = point.GetComponent<HubRouteWaypoint>()?.StopSeconds ?? 0f;
                // A larger sphere marks a point that has a positive stop time.
                Gizmos.DrawWireSphere(point.position, stopSeconds > 0f ? 0.55f : 0.28f);
                var next = i + 1;
                // A null point breaks the line on both sides of it, but the other points are still
                // drawn.
                if (next < waypoints.Length && waypoints[next] != null)
                    Gizmos.DrawLine(point.position, waypoints[next].position);
            }
            // The closing segment needs at least two points and both ends present.
            if (loop && waypoints.Length > 1 && waypoints[^1] != null && waypoints[0] != null)
                Gizmos.DrawLine(waypoints[^1].position, waypoints[0].position);
        }
    }
}

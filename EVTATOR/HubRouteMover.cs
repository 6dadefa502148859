/*
 * Moves a ship along a list of positions, stopping at points that have a stop time and turning
 * toward each target at a capped rate. The route comes either from Initialize or, if Initialize
 * was not called, from the serialized waypoints in Start. When a route that does not loop ends,
 * the mover invokes the completion callback once and, by default, destroys the ship.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Непрерывно проводит декоративный корабль через ручные точки уровня, разворачивая его к следующему отрезку маршрута.</summary>
    [DisallowMultipleComponent]
    public sealed class HubRouteMover : MonoBehaviour
    {
        [SerializeField, Min(0f), Tooltip("Скорость движения по маршруту, мировые единицы/с.")]
        float speed = 2f;
        [SerializeField, Min(0f), Tooltip("Максимальная скорость плавного поворота к следующей точке, градусов/с.")]
        float turnSpeedDegrees = 120f;
        [SerializeField, Tooltip("Последовательность точек декоративного маршрута.")]
        Transform[] waypoints;
        [SerializeField, Tooltip("После последней точки продолжать маршрут с первой точки.")]
        bool loop = true;
        [SerializeField, Tooltip("Опциональный источник канонической скорости патрульного дрона.")]
        ClientStartHubDefinition definition;
        [SerializeField, Tooltip("Использовать Drone Speed из definition вместо локального значения скорости.")]
        bool useDroneSpeed;

        Vector3[] runtimeWaypoints;
        float[] runtimeStopSeconds;
        int waypointIndex;
        float waitRemaining;
        bool completionPending;
        /// <summary>
        /// When true, CompleteRoute destroys the GameObject after invoking the callback.
        /// </summary>
        bool destroyOnComplete = true;
        System.Action completed;

        /// <summary>
        /// Uses no stops and the current turn speed, and keeps destroyWhenComplete at its default
        /// of true.
        /// </summary>
        public void Initialize(Vector3[] points, float movementSpeed, bool shouldLoop, System.Action onCompleted = null)
        {
            Initialize(points, null, movementSpeed, turnSpeedDegrees, shouldLoop, onCompleted);
        }

        public void Initialize(
            Vector3[] points,
            float[] stopSeconds,
            float movementSpeed,
            float rotationSpeedDegrees,
            bool shouldLoop,
            System.Action onCompleted = null,
            bool destroyWhenComplete = true)
        {
            runtimeWaypoints = points;
            runtimeStopSeconds = stopSeconds;
            speed = Mathf.Max(0f, movementSpeed);
            turnSpeedDegrees = Mathf.Max(0f, rotationSpeedDegrees);
            loop = shouldLoop;
            completed = onCompleted;
            destroyOnComplete = destroyWhenComplete;
            // The ship is placed on point 0, which waits its own stop time first, and then heads
            // for point 1. A single-point route keeps index 0 and never moves, because Advance
            // needs two points.
            waypointIndex = runtimeWaypoints != null && runtimeWaypoints.Length > 1 ? 1 : 0;
            completionPending = false;
            waitRemaining = GetStopSeconds(0);
            if (runtimeWaypoints != null && runtimeWaypoints.Length > 0)
                PresentationTransform.ApplyWorldPosePreservingDepth(
                    transform, runtimeWaypoints[0], transform.rotation);
        }

        void Start()
        {
            if (runtimeWaypoints == null && waypoints != null)
            {
                runtimeWaypoints = new Vector3[waypoints.Length];
                runtimeStopSeconds = new float[waypoints.Length];
                for (var i = 0; i < waypoints.Length; i++)
                {
                    // A null waypoint falls back to the mover's current position.
                    runtimeWaypoints[i] = waypoints[i] != null ? waypoints[i].position : transform.position;
                    runtimeStopSeconds[i] = waypoints[i] != null
                        ? waypoints[i].GetComponent<HubRouteWaypoint>()?.StopSeconds ?? 0f
                        : 0f;
                }
                waypointIndex = runtimeWaypoints.Length > 1 ? 1 : 0;
                waitRemaining = GetStopSeconds(0);
                if (runtimeWaypoints.Length > 0)
                    PresentationTransform.ApplyWorldPosePreservingDepth(
                        transform, runtimeWaypoints[0], transform.rotation);
            }
        }

        void Update()
        {
            var movementSpeed = useDroneSpeed && definition != null ? definition.DroneSpeed : speed;
            // Whenever a definition is set, its turn speed overrides the local and Initialize
            // values. Movement speed comes from the definition only when useDroneSpeed is set.
            var rotationSpeed = definition != null ? definition.RouteTurnSpeedDegrees : turnSpeedDegrees;
            Advance(Time.deltaTime, movementSpeed, rotationSpeed);
        }

        void Advance(float deltaTime, float movementSpeed, float rotationSpeed)
        {
            // If the route has fewer than two points or the speed is zero, the ship stays where it
            // is.
            if (runtimeWaypoints == null || runtimeWaypoints.Length < 2 || movementSpeed <= 0f) return;
            if (waitRemaining > 0f)
            {
                waitRemaining = Mathf.Max(0f, waitRemaining - Mathf.Max(0f, deltaTime));
                return;
            }
            if (completionPending)
            {
                CompleteRoute();
                return;
            }
            var target = runtimeWaypoints[waypointIndex];
            // The target takes the ship's own z, so movement and turning stay in the XY plane.
            target.z = transform.position.z;
            var toTarget = target - transform.position;
            if (toTarget.sqrMagnitude > 0.0001f)
            {
                var requested = Quaternion.FromToRotation(Vector3.up, toTarget.normalized);
                transform.rotation = Quaternion.RotateTowards(
                    transform.rotation, requested, Mathf.Max(0f, rotationSpeed) * Mathf.Max(0f, deltaTime));
            }
            transform.position = Vector3.MoveTowards(
                transform.position, target, movementSpeed * Mathf.Max(0f, deltaTime));
            // Arrival means being within 0.01 units of the target.
            if ((target - transform.position).sqrMagnitude <= 0.0001f)
                ArriveAtWaypoint();
        }

        void ArriveAtWaypoint()
        {
            PresentationTransform.ApplyWorldPosePreservingDepth(
                transform, runtimeWaypoints[waypointIndex], transform.rotation);
            waitRemaining = GetStopSeconds(waypointIndex);
            waypointIndex++;
            // Example with three points and no loop: reaching point 2 makes the index 3, which is
            // at least the length. completionPending is then set, and the route completes either
            // here or after point 2's stop.
            if (waypointIndex >= runtimeWaypoints.Length)
            {
                if (loop) waypointIndex = 0;
                else completionPending = true;
            }
            // With no stop time at the last point, the route completes on the frame of arrival.
            // Otherwise Advance completes it once the wait ends.
            if (completionPending && waitRemaining <= 0f) CompleteRoute();
        }

        float GetStopSeconds(int index)
        {
            // A missing stop array, an index out of range, or a negative value all give 0.
            if (runtimeStopSeconds == null || index < 0 || index >= runtimeStopSeconds.Length) return 0f;
            return Mathf.Max(0f, runtimeStopSeconds[index]);
        }

        void CompleteRoute()
        {
            // The mover is disabled and the callback is cleared before it is invoked, so it fires
            // only once even if the callback touches this mover.
            enabled = false;
            var callback = completed;
            completed = null;
            callback?.Invoke();
            if (destroyOnComplete) Destroy(gameObject);
        }
    }
}

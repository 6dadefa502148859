/*
 * Runs one decorative cargo ship at a time. It warps the ship in to the first waypoint, lets a
 * HubRouteMover fly the route once without looping, then warps the ship out along its facing and
 * destroys it. Update starts a flight only when no cargo is active and nextSpawnTime has passed.
 * After that, ArriveThenFollowRoute, the mover's completion callback and DepartAndReleaseCargo run
 * in that order, and the last one calls ScheduleNext. activeCargo is the shared state that blocks
 * a second spawn.
 */
using System.Collections;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Периодически выводит декоративный грузовой корабль из варпа, проводит его по маршруту и уводит обратно в варп.</summary>
    [DisallowMultipleComponent]
    public sealed class HubCargoTrafficController : MonoBehaviour
    {
        [SerializeField, Tooltip("Чистый presentation-prefab грузового корабля без gameplay-компонентов.")]
        GameObject cargoPrefab;
        [SerializeField, Tooltip("Маршрут грузового корабля вне центральной зоны свободного полёта.")]
        Transform[] waypoints;
        [SerializeField, Tooltip("Параметры скорости и периода грузового движения.")]
        ClientStartHubDefinition definition;
        [SerializeField, Tooltip("Общий presentation-prefab варп-эффекта для появления и ухода транспортника.")]
        GameObject warpVfxPrefab;

        /// <summary>
        /// A non-null value means a flight is in progress, so Update will not spawn another ship.
        /// </summary>
        GameObject activeCargo;
        /// <summary>
        /// Compared with Time.time. ScheduleNext sets it to infinity when there is no definition,
        /// which stops spawning.
        /// </summary>
        float nextSpawnTime;

        void OnEnable() { ScheduleNext(initial:true); }
        void OnDisable()
        {
            StopAllCoroutines();
            if (activeCargo != null) Destroy(activeCargo);
            activeCargo = null;
            // Warp effects are parented here and are only destroyed at the end of PlayWarpTravel,
            // so once the coroutines stop, every leftover effect, including inactive ones, is
            // removed here.
            var orphanVfx = GetComponentsInChildren<WarpEntryVfxView>(true);
            for (var i = 0; i < orphanVfx.Length; i++)
                if (orphanVfx[i] != null) Destroy(orphanVfx[i].gameObject);
        }

        void Update()
        {
            if (activeCargo != null || Time.time < nextSpawnTime || cargoPrefab == null ||
                definition == null || waypoints == null || waypoints.Length < 2)
                return;

            var points = new Vector3[waypoints.Length];
            var stops = new float[waypoints.Length];
            for (var i = 0; i < waypoints.Length; i++)
            {
                // A missing waypoint cancels this frame's spawn, and the check runs again each
                // frame.
                if (waypoints[i] == null) return;
                points[i] = waypoints[i].position;
                stops[i] = waypoints[i].GetComponent<HubRouteWaypoint>()?.StopSeconds ?? 0f;
            }

            var direction = WarpPresentationMath.ResolveDirection(points[0], points[1], Vector2.up);
            // The ship starts WarpTravelDistance behind point 0, against the first leg's
            // direction, so the arrival warp ends exactly on point 0.
            var arrivalStart = points[0] - (Vector3)(direction * definition.WarpTravelDistance);
            activeCargo = Instantiate(cargoPrefab, transform);
            PresentationTransform.ApplyWorldPosePreservingDepth(
                activeCargo.transform,
                arrivalStart,
                Quaternion.FromToRotation(Vector3.up, direction));
            activeCargo.name = "Ambient Cargo Flight";
            // A mover already on the prefab is reused. It stays disabled during the arrival warp
            // so it cannot move the ship. Initialize fills its route before it is enabled, so its
            // Start keeps that route.
            var mover = activeCargo.TryGetComponent<HubRouteMover>(out var existingMover) ? existingMover : activeCargo.AddComponent<HubRouteMover>();
            mover.enabled = false;
            StartCoroutine(ArriveThenFollowRoute(mover, points, stops, arrivalStart));
        }

        IEnumerator ArriveThenFollowRoute(HubRouteMover mover, Vector3[] points, float[] stopSeconds, Vector3 arrivalStart)
        {
            yield return PlayWarpTravel(
                activeCargo, arrivalStart, points[0], definition.CargoWarpSeconds, WarpTravelMode.Arrival);
            // The objects may have been destroyed during the warp.
            if (activeCargo == null || mover == null) yield break;
            // destroyWhenComplete is false, so the ship survives the route and the controller can
            // run the departure warp itself.
            mover.Initialize(
                points, stopSeconds, definition.CargoSpeed, definition.RouteTurnSpeedDegrees,
                shouldLoop:false, onCompleted:OnRouteCompleted, destroyWhenComplete:false);
            mover.enabled = true;
        }

        void OnRouteCompleted()
        {
            if (activeCargo == null) return;
            StartCoroutine(DepartAndReleaseCargo(activeCargo));
        }

        IEnumerator DepartAndReleaseCargo(GameObject cargo)
        {
            var direction = (Vector2)cargo.transform.up;
            var start = cargo.transform.position;
            var end = start + (Vector3)(direction * definition.WarpTravelDistance);
            yield return PlayWarpTravel(
                cargo, start, end, definition.CargoWarpSeconds, WarpTravelMode.Departure);
            if (cargo != null) Destroy(cargo);
            // The field is cleared only if it still holds this ship, and then the next spawn time
            // is drawn.
            if (activeCargo == cargo) activeCargo = null;
            ScheduleNext(initial:false);
        }

        IEnumerator PlayWarpTravel(
            GameObject cargo, Vector3 start, Vector3 end, float duration, WarpTravelMode mode)
        {
            if (cargo == null) yield break;
            var effect = CreateWarpEffect(start, end, mode);
            var direction = WarpPresentationMath.ResolveDirection(start, end, cargo.transform.up);
            var rotation = Quaternion.FromToRotation(Vector3.up, direction);
            var elapsed = 0f;
            // The floor of 0.01 seconds keeps the division below from dividing by zero.
            duration = Mathf.Max(0.01f, duration);
            while (elapsed < duration && cargo != null)
            {
                elapsed += Time.deltaTime;
                var progress = Mathf.Clamp01(elapsed / duration);
                // The position follows the eased curve, while the effect receives the linear
                // progress.
                var easedProgress = WarpPresentationMath.EvaluateTravelProgress(progress, mode);
                PresentationTransform.ApplyWorldPosePreservingDepth(
                    cargo.transform, Vector3.LerpUnclamped(start, end, easedProgress), rotation);
                effect?.SetProgress(progress);
                yield return null;
            }
            // Snaps the ship to the exact end pose after the loop finishes.
            if (cargo != null) PresentationTransform.ApplyWorldPosePreservingDepth(cargo.transform, end, rotation);
            if (effect != null) Destroy(effect.gameObject, 0.8f);
        }

        WarpEntryVfxView CreateWarpEffect(Vector3 start, Vector3 end, WarpTravelMode mode)
        {
            if (warpVfxPrefab == null) return null;
            var view = Instantiate(warpVfxPrefab, transform).GetComponent<WarpEntryVfxView>();
            var palette = TeamVisualPalette.FromTeamColor(Color.cyan);
            if (mode == WarpTravelMode.Departure)
                view?.InitializeDeparture(start, end, palette);
            else
                view?.Initialize(start, end, palette);
            return view;
        }

        void ScheduleNext(bool initial)
        {
            if (definition == null) { nextSpawnTime = float.PositiveInfinity; return; }
            var interval = definition.CargoIntervalSeconds;
            // The two interval components may be given in either order, and negatives are clamped
            // to 0. For example, (30, 10) gives a delay between 10 and 30 seconds, and a first
            // delay of that size is capped at 5.
            var minimum = Mathf.Max(0f, Mathf.Min(interval.x, interval.y));
            var maximum = Mathf.Max(minimum, Mathf.Max(interval.x, interval.y));
            var next = Random.Range(minimum, maximum);
            nextSpawnTime = Time.time + (initial ? Mathf.Min(5f, next) : next);
        }
    }
}

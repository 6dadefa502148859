using System.Collections;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// The player's ship shown in the Hub: plays its warp departure before the arena is revealed
    /// (turn to the warp direction, then accelerate away) and puts it back afterwards.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class HubShipController : MonoBehaviour
    {
        Vector3 restPosition;
        Quaternion restRotation;
        bool departed;
        HubRouteMover routeMover;
        bool routeMoverWasEnabled;

        /// <summary>
        /// Runs as a coroutine step of the scene flow. The pose before departure is kept for
        /// <see cref="ResetPresentationAfterWarp"/>; a route mover on the ship is paused meanwhile.
        /// </summary>
        public IEnumerator PlayWarpDeparture(Vector2 direction, float alignmentSeconds, float departureSeconds,
            float travelDistance)
        {
            Transform ship = transform;
            if (!departed)
            {
                restPosition = ship.position;
                restRotation = ship.rotation;
                routeMover = GetComponent<HubRouteMover>();
                routeMoverWasEnabled = routeMover != null && routeMover.enabled;
                departed = true;
            }
            if (routeMover != null)
                routeMover.enabled = false;

            Vector2 heading = WarpPresentationMath.ResolveDirection(Vector2.zero, direction, ship.up);
            Quaternion startRotation = ship.rotation;
            Quaternion targetRotation = Quaternion.FromToRotation(Vector3.up, heading);
            float alignment = Mathf.Max(0f, alignmentSeconds);
            for (float elapsed = 0f; elapsed < alignment && this != null; )
            {
                elapsed += Time.deltaTime;
                ship.rotation = WarpPresentationMath.EvaluateAlignmentRotation(
                    startRotation, targetRotation, elapsed / alignment);
                yield return null;
            }
            if (this == null)
                yield break;

            Vector3 start = ship.position;
            Vector3 end = start + (Vector3)(heading * Mathf.Max(0f, travelDistance));
            // The 0.01 s floor keeps a zero departure time from dividing by zero.
            float duration = Mathf.Max(0.01f, departureSeconds);
            for (float elapsed = 0f; elapsed < duration && this != null; )
            {
                elapsed += Time.deltaTime;
                float progress = WarpPresentationMath.EvaluateTravelProgress(elapsed / duration, WarpTravelMode.Departure);
                PresentationTransform.ApplyWorldPosePreservingDepth(
                    ship, Vector3.LerpUnclamped(start, end, progress), targetRotation);
                yield return null;
            }
            if (this != null)
                PresentationTransform.ApplyWorldPosePreservingDepth(ship, end, targetRotation);
        }

        /// <summary>
        /// Restores the pose from before the departure and resumes the route mover; does nothing
        /// when no departure was played.
        /// </summary>
        public void ResetPresentationAfterWarp()
        {
            if (!departed)
                return;
            transform.SetPositionAndRotation(restPosition, restRotation);
            if (routeMover != null)
                routeMover.enabled = routeMoverWasEnabled;
            departed = false;
        }
    }
}

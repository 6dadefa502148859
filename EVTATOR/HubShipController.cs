using System.Collections;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// The player's ship shown in the Hub: flies from the Move action inside the hub ellipse, is
    /// the hub camera's target, plays its warp departure before the arena is revealed (turn to the
    /// warp direction, then accelerate away) and puts it back afterwards.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class HubShipController : MonoBehaviour
    {
        [SerializeField, Tooltip("Каталог баланса: корабль хаба летит с движением корабля по умолчанию и общими настройками тяги.")]
        GameBalanceCatalog catalog;

        Vector2 velocity;
        Vector3 restPosition;
        Quaternion restRotation;
        bool departed;
        HubRouteMover routeMover;
        bool routeMoverWasEnabled;

        void Start()
        {
            ClientSceneFlowController.Current?.RegisterHubCameraTarget(transform);
        }

        /// <summary>
        /// Steps the ship as the arena's movement code steps a ship, with the catalog's default ship,
        /// while the Hub is shown and input is free; the hub definition's ellipse around the origin
        /// pulls it back softly. A departure in progress holds it.
        /// </summary>
        void Update()
        {
            ClientSceneFlowController flow = ClientSceneFlowController.Current;
            ClientStartHubDefinition definition = flow != null ? flow.Definition : null;
            ShipDefinition ship = catalog != null ? catalog.DefaultShip : null;
            if (departed || definition == null || ship == null || catalog.MovementTuning == null || flow.ArenaActive)
                return;

            bool blocked = flow.InputBlocked || ClientInputActions.GameplayBlocked || ClientInputActions.IsRebinding;
            Vector2 input = blocked ? Vector2.zero : ClientInputActions.Move.ReadValue<Vector2>();
            float deltaTime = Time.deltaTime;
            ShipMovementStep step = ShipMovementMath.CalculateStep(velocity, input, transform.rotation,
                new ShipMovementConfig
                {
                    Acceleration = ship.Acceleration,
                    MaxSpeed = ship.MaxSpeed,
                    VelocityResponsiveness = ship.VelocityResponsiveness,
                    Braking = ship.Braking
                },
                new ShipMovementGlobalConfig
                {
                    StrafeEfficiency = catalog.MovementTuning.StrafeEfficiency,
                    ReverseEfficiency = catalog.MovementTuning.ReverseEfficiency
                },
                deltaTime);
            velocity = HubBoundaryMath.ApplyEllipseReturn((Vector2)transform.position, step.Velocity, definition.FlightRadii,
                definition.ReturnBandStart, definition.ReturnAcceleration, definition.OutwardDamping, deltaTime);
            transform.position += (Vector3)(velocity * deltaTime);
        }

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
                velocity = Vector2.zero;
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

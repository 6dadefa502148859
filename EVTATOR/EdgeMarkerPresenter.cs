/*
 * Each LateUpdate reads the client world's single edge-marker snapshot entity
 * (EdgeMarkerLocalState plus its EdgeMarkerTarget buffer) and fills PlayerHudView marker slots
 * between BeginEdgeMarkerFrame and EndEdgeMarkerFrame. RenderTargets assigns slots by role: 1 for
 * the nearest enemy base in danger range, 2 for the off-screen own ship, 0 for an off-screen own
 * base, and 3 onward for other off-screen targets. Each marker position is placed on the safe-rect
 * edge, pushed away from markers already placed this frame, then smoothed per slot along the
 * safe-rect perimeter. A drop in own-ship health tints its marker with a fading pulse.
 */
using EVTATOR.UI;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Materializes presentation-neutral edge markers into the persistent HUD slots.
    /// Gameplay still owns all facts; this adapter only maps camera-space geometry.
    /// </summary>
    [DefaultExecutionOrder(200)]
    [RequireComponent(typeof(PlayerHudView))]
    public sealed class EdgeMarkerPresenter : MonoBehaviour
    {
        /// <summary>
        /// Fixed capacity for per-frame occupied positions and per-slot tracking; slots at or above
        /// it are not smoothed, and extra positions are not recorded for separation.
        /// </summary>
        private const int MaximumMarkerPositions = 32;
        private const float SeparationPixels = 48f;
        /// <summary>
        /// The dead zone, smoothing rate and snap threshold are measured in perimeter pixels.
        /// </summary>
        private const float PositionDeadZonePixels = 1.5f;
        private const float PositionSmoothingRate = 14f;
        private const float PositionSmoothingMaxDeltaPixels = 128f;
        private const float DamageAlertDuration = 1.25f;
        private const float DamageAlertFrequency = 18f;
        private static readonly Color DamageAlertColor = new Color(1f, 0.23f, 0.16f);

        [SerializeField, Tooltip("UI Toolkit view игрового HUD, в котором показываются маркеры.")] private PlayerHudView view;
        [SerializeField, Tooltip("Gameplay-камера, по которой определяется выход цели за экран.")] private Camera targetCamera;
        [SerializeField, Tooltip("Настройки представления команд, включая опережение предупреждения о чужой базе.")] private TeamPresentationDefinition definition;

        /// <summary>
        /// Holds positions placed earlier this frame; occupiedCount in RenderTargets says how many
        /// are valid.
        /// </summary>
        private readonly Vector2[] occupied = new Vector2[MaximumMarkerPositions];
        /// <summary>
        /// Per-slot memory of the last entity, position and frame stamp; Stabilize smooths a slot
        /// only if it held the same entity in the previous frame.
        /// </summary>
        private readonly Entity[] markerEntities = new Entity[MaximumMarkerPositions];
        private readonly Vector2[] markerPositions = new Vector2[MaximumMarkerPositions];
        private readonly uint[] markerFrames = new uint[MaximumMarkerPositions];
        private uint markerFrame;
        private World world;
        private EntityManager manager;
        private EntityQuery snapshotQuery;
        private bool queryCreated;
        private uint observedSessionId;
        private Entity observedShip;
        /// <summary>
        /// NaN means there is no baseline, so the first health sample of a ship never raises an
        /// alert.
        /// </summary>
        private float observedHealth = float.NaN;
        /// <summary>
        /// Deadline in unscaled time; zero or past means no alert.
        /// </summary>
        private float damageAlertUntil;

        private void Awake()
        {
            if (view == null)
                view = GetComponent<PlayerHudView>();
        }

        private void LateUpdate()
        {
            // The frame counter advances even on early returns, so a skipped frame breaks slot
            // continuity.
            markerFrame++;
            if (view == null || !view.CanShowEdgeMarkers || definition == null || !EnsureQuery())
            {
                view?.ClearEdgeMarkers();
                return;
            }

            if (targetCamera == null)
                targetCamera = Camera.main;
            if (targetCamera == null || !EntityQuerySelection.TryGetSingleEntity(snapshotQuery, out var snapshotEntity))
            {
                view.ClearEdgeMarkers();
                return;
            }

            var snapshot = manager.GetComponentData<EdgeMarkerLocalState>(snapshotEntity);
            // A new session drops smoothing and health history from the old one.
            if (snapshot.SessionId != observedSessionId)
            {
                observedSessionId = snapshot.SessionId;
                ResetMarkerTracking();
                view.ClearEdgeMarkers();
            }
            view.BeginEdgeMarkerFrame();

            // With no local ship, or one without a transform, no markers are placed this frame and
            // the health baseline is cleared.
            if (snapshot.Ship == Entity.Null || !TryGetPosition(snapshot.Ship, out var shipPosition))
            {
                ResetShipHealthTracking();
                view.EndEdgeMarkerFrame();
                return;
            }
            ObserveLocalShipHealth(snapshot.Ship);

            var cameraRect = targetCamera.pixelRect;
            // The safe rect is inset 32 px on the left, right and top, and by the view's own inset
            // at the bottom.
            var safeRect = Rect.MinMaxRect(cameraRect.xMin + 32f, cameraRect.yMin + view.EdgeMarkerBottomInsetPixels, cameraRect.xMax - 32f, cameraRect.yMax - 32f);
            if (safeRect.width <= 0f || safeRect.height <= 0f)
            {
                view.EndEdgeMarkerFrame();
                return;
            }

            var targets = manager.GetBuffer<EdgeMarkerTarget>(snapshotEntity, true);
            RenderTargets(targets, snapshot.Ship, snapshot.Team, shipPosition, cameraRect, safeRect);
            view.EndEdgeMarkerFrame();
        }

        private void RenderTargets(DynamicBuffer<EdgeMarkerTarget> targets, Entity ownShip, byte ownTeam, Vector3 shipPosition, Rect cameraRect, Rect safeRect)
        {
            var occupiedCount = 0;
            // First pass: among enemy bases within defence radius plus lead distance, pick the
            // nearest by squared 3D distance.
            var dangerIndex = -1;
            var dangerDistance = float.MaxValue;
            for (var index = 0; index < targets.Length; index++)
            {
                var target = targets[index];
                if (target.Kind == EdgeMarkerKind.EnemyBase && TryGetPosition(target.Entity, out var basePosition) && EdgeMarkerMath.IsNearDanger((Vector2)shipPosition, (Vector2)basePosition, target.DefenseRadius, definition.EdgeDangerLeadDistance))
                {
                    var distance = (shipPosition - basePosition).sqrMagnitude;
                    if (distance < dangerDistance)
                    {
                        dangerDistance = distance;
                        dangerIndex = index;
                    }
                }
            }

            if (dangerIndex >= 0 && TryGetPosition(targets[dangerIndex].Entity, out var dangerPosition))
                ShowMarker(1, targets[dangerIndex], dangerPosition, cameraRect, safeRect, ref occupiedCount);

            // The own ship gets a marker only when it leaves the camera view.
            var ownScreenPoint = targetCamera.WorldToScreenPoint(shipPosition);
            if (EdgeMarkerMath.IsOffscreen(ownScreenPoint, cameraRect))
            {
                var ownTarget = new EdgeMarkerTarget
                {
                    Entity = ownShip,
                    Team = new TeamId { Value = ownTeam },
                    Kind = EdgeMarkerKind.OwnShip
                };
                ShowMarker(2, ownTarget, shipPosition, cameraRect, safeRect, ref occupiedCount, ResolveOwnShipColor(ownTarget.Team));
            }

            // Non-base targets take consecutive slots from 3 in buffer order, counting only those
            // currently off screen.
            var auxiliarySlot = 3;
            for (var index = 0; index < targets.Length; index++)
            {
                var target = targets[index];
                // Enemy bases are skipped here; they appear only through the danger slot above.
                if (target.Kind == EdgeMarkerKind.EnemyBase || !TryGetPosition(target.Entity, out var position))
                    continue;
                if (!EdgeMarkerMath.IsOffscreen(targetCamera.WorldToScreenPoint(position), cameraRect))
                    continue;

                var slot = target.Kind == EdgeMarkerKind.OwnBase ? 0 : auxiliarySlot++;
                ShowMarker(slot, target, position, cameraRect, safeRect, ref occupiedCount);
            }
        }

        private void ShowMarker(int slot, EdgeMarkerTarget target, Vector3 position, Rect cameraRect, Rect safeRect, ref int occupiedCount, Color? colorOverride = null)
        {
            var projected = targetCamera.WorldToScreenPoint(position);
            var edgePosition = EdgeMarkerMath.PlaceOnEdge(projected, cameraRect, safeRect);
            // Order matters: Separate checks against markers placed earlier this frame, so the
            // danger and own-ship markers keep their spots and later ones move.
            edgePosition = Separate(edgePosition, safeRect, occupiedCount);
            edgePosition = Stabilize(slot, target.Entity, edgePosition, safeRect);
            if (occupiedCount < occupied.Length)
                occupied[occupiedCount++] = edgePosition;

            definition.TryGetVisualColor(target.Team, TeamVisualColorRole.Light, out var color);
            view.SetEdgeMarker(slot, target.Kind, edgePosition, target.Name, colorOverride ?? color);
        }

        private void ObserveLocalShipHealth(Entity ship)
        {
            // Switching ships resets the baseline, so the health change between two ships is not
            // read as damage.
            if (ship != observedShip)
            {
                observedShip = ship;
                observedHealth = float.NaN;
                damageAlertUntil = 0f;
            }

            if (!manager.HasComponent<Health>(ship))
                return;

            var currentHealth = manager.GetComponentData<Health>(ship).Current;
            if (EdgeMarkerMath.TookDamage(observedHealth, currentHealth))
                damageAlertUntil = Time.unscaledTime + DamageAlertDuration;
            observedHealth = currentHealth;
        }

        private Color ResolveOwnShipColor(TeamId team)
        {
            definition.TryGetVisualColor(team, TeamVisualColorRole.Light, out var baseColor);
            var remainingTime = damageAlertUntil - Time.unscaledTime;
            if (remainingTime <= 0f)
                return baseColor;

            var pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * DamageAlertFrequency);
            // The pulse swings between 0 and 1, and strength is the fade-out times 0.5..1.
            // Example: with 0.625 s left the fade is 0.5, so strength swings between 0.25 and 0.5.
            var alertStrength = Mathf.Clamp01(remainingTime / DamageAlertDuration) * (0.5f + 0.5f * pulse);
            return Color.Lerp(baseColor, DamageAlertColor, alertStrength);
        }

        private void ResetShipHealthTracking()
        {
            observedShip = Entity.Null;
            observedHealth = float.NaN;
            damageAlertUntil = 0f;
        }

        private Vector2 Stabilize(int slot, Entity entity, Vector2 candidate, Rect bounds)
        {
            if (slot >= markerPositions.Length)
                return candidate;

            var previous = markerPositions[slot];
            var perimeter = 2f * (bounds.width + bounds.height);
            // Smoothing needs the same entity in this slot last frame and both points lying on the
            // bounds perimeter; otherwise the candidate is used as is.
            if (markerEntities[slot] == entity && markerFrames[slot] == markerFrame - 1u && perimeter > 0f && TryGetPerimeterPosition(previous, bounds, out var previousPosition) && TryGetPerimeterPosition(candidate, bounds, out var candidatePosition))
            {
                // This is the signed shortest move around the perimeter loop. Example: perimeter
                // 4000, previous 3990, candidate 10 gives a delta of +20 rather than −3980.
                var delta = Mathf.Repeat(candidatePosition - previousPosition + perimeter * 0.5f, perimeter) - perimeter * 0.5f;
                // Suppress offscreen-projection jitter, but let large jumps snap directly.
                // Smoothing removes the visible frame-to-frame snap.
                if (Mathf.Abs(delta) <= PositionDeadZonePixels)
                    candidate = previous;
                else if (Mathf.Abs(delta) < PositionSmoothingMaxDeltaPixels)
                {
                    // Exponential smoothing that does not depend on frame rate; at 60 fps the step
                    // is about 1 − e^(−14/60) ≈ 0.21 of the remaining gap.
                    var smoothingStep = 1f - Mathf.Exp(-PositionSmoothingRate * Time.unscaledDeltaTime);
                    candidate = FromPerimeterPosition(previousPosition + delta * smoothingStep, bounds);
                }
            }

            // The stored value is the final output, so the next frame smooths from what was
            // actually shown.
            markerEntities[slot] = entity;
            markerPositions[slot] = candidate;
            markerFrames[slot] = markerFrame;
            return candidate;
        }

        /// <summary>
        /// Maps a point on the rect border to a distance measured clockwise from the top-left
        /// corner: along the top, down the right side, back along the bottom, then up the left
        /// side. Points more than 0.1 px from every edge return false.
        /// </summary>
        private static bool TryGetPerimeterPosition(Vector2 point, Rect bounds, out float position)
        {
            if (Mathf.Abs(point.y - bounds.yMax) < 0.1f)
                position = point.x - bounds.xMin;
            else if (Mathf.Abs(point.x - bounds.xMax) < 0.1f)
                position = bounds.width + bounds.yMax - point.y;
            else if (Mathf.Abs(point.y - bounds.yMin) < 0.1f)
                position = bounds.width + bounds.height + bounds.xMax - point.x;
            else if (Mathf.Abs(point.x - bounds.xMin) < 0.1f)
                position = 2f * bounds.width + bounds.height + point.y - bounds.yMin;
            else
            {
                position = 0f;
                return false;
            }
            return true;
        }

        private static Vector2 FromPerimeterPosition(float position, Rect bounds)
        {
            // Inverse of TryGetPerimeterPosition; wrapping lets smoothed values that pass either
            // end of the loop land back on the border.
            var wrapped = Mathf.Repeat(position, 2f * (bounds.width + bounds.height));
            if (wrapped <= bounds.width)
                return new Vector2(bounds.xMin + wrapped, bounds.yMax);
            wrapped -= bounds.width;
            if (wrapped <= bounds.height)
                return new Vector2(bounds.xMax, bounds.yMax - wrapped);
            wrapped -= bounds.height;
            if (wrapped <= bounds.width)
                return new Vector2(bounds.xMax - wrapped, bounds.yMin);
            return new Vector2(bounds.xMin, bounds.yMin + wrapped - bounds.width);
        }

        private void ResetMarkerTracking()
        {
            // Cleared frame stamps stop matching markerFrame − 1 once the counter is past 1, so
            // every slot restarts without smoothing.
            for (var index = 0; index < markerFrames.Length; index++)
                markerFrames[index] = 0u;
            ResetShipHealthTracking();
        }

        /// <summary>
        /// Tries offsets of 48, 96 and so on pixels, first positive then negative, for up to count
        /// steps. Points on the left or right edge move vertically; others move horizontally. If no
        /// free spot inside the bounds is found, the overlapping candidate is kept.
        /// </summary>
        private Vector2 Separate(Vector2 candidate, Rect bounds, int count)
        {
            if (IsFree(candidate, count))
                return candidate;
            var horizontalEdge = Mathf.Abs(candidate.x - bounds.xMin) < 1f || Mathf.Abs(candidate.x - bounds.xMax) < 1f;
            for (var step = 1; step <= count; step++)
            {
                var offset = step * SeparationPixels;
                var first = horizontalEdge ? new Vector2(candidate.x, candidate.y + offset) : new Vector2(candidate.x + offset, candidate.y);
                if (IsInside(first, bounds) && IsFree(first, count))
                    return first;
                var second = horizontalEdge ? new Vector2(candidate.x, candidate.y - offset) : new Vector2(candidate.x - offset, candidate.y);
                if (IsInside(second, bounds) && IsFree(second, count))
                    return second;
            }
            return candidate;
        }

        /// <summary>
        /// A spot is free when it is at least 24 px, half the separation, from every marker placed
        /// so far.
        /// </summary>
        private bool IsFree(Vector2 position, int count)
        {
            for (var index = 0; index < count; index++)
                if ((occupied[index] - position).sqrMagnitude < (0.5f * SeparationPixels) * (0.5f * SeparationPixels))
                    return false;
            return true;
        }

        private static bool IsInside(Vector2 position, Rect bounds) =>
            position.x >= bounds.xMin && position.x <= bounds.xMax && position.y >= bounds.yMin && position.y <= bounds.yMax;

        private bool TryGetPosition(Entity entity, out Vector3 position)
        {
            position = default;
            if (!manager.Exists(entity) || !manager.HasComponent<LocalTransform>(entity))
                return false;
            // The position is read through PhysicsPresentationTransform rather than the raw
            // LocalTransform.
            var value = PhysicsPresentationTransform.Read(manager, entity).Position;
            position = new Vector3(value.x, value.y, value.z);
            return true;
        }

        private bool EnsureQuery()
        {
            // Only a client default world is used; otherwise LateUpdate clears the markers.
            var current = World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(current))
                return false;
            // The existing query is reused until the default world instance changes.
            if (ReferenceEquals(world, current) && queryCreated)
                return true;

            DisposeQuery();
            world = current;
            manager = current.EntityManager;
            snapshotQuery = manager.CreateEntityQuery(ComponentType.ReadOnly<EdgeMarkerLocalState>(), ComponentType.ReadOnly<EdgeMarkerTarget>());
            queryCreated = true;
            return true;
        }

        private void DisposeQuery()
        {
            // The query is disposed only while its world still exists, but the flag and tracking
            // reset either way.
            if (queryCreated && world != null && world.IsCreated)
                snapshotQuery.Dispose();
            queryCreated = false;
            observedSessionId = 0u;
            ResetMarkerTracking();
            view?.ClearEdgeMarkers();
        }

        private void OnDisable() => DisposeQuery();
        private void OnDestroy() => DisposeQuery();
    }
}

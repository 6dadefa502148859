/*
 * Tracks the client-side presentation of each ship's warp arrival, turning a server WarpEntryState
 * into a snapshot of phase, position and progress that is driven by local unscaled time. Callers
 * use the static TryEvaluate or IsGameplayBlocked each frame, and the single active instance held
 * in Current keeps one Entry per ship entity. An entry is recreated when the arrival's start tick
 * changes, and all entries are cleared when the scene flow's arena reveal sequence changes. A ship
 * waits in Pending until the reveal is ready, then moves through Travel, Synchronization and
 * Complete using ClientWarpPresentationMath, and the local ship's entry drives the camera's start
 * and exit impulses.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// The early execution order makes this Awake run ahead of default-order scripts, so Current is
    /// normally set before they query it.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    [DisallowMultipleComponent]
    public sealed class ClientWarpPresentationController : MonoBehaviour
    {
        /// <summary>
        /// Per-ship warp state, tied to one warp by StartedAtTick; once HasStarted is set,
        /// StartedAt and both route positions stay fixed for the rest of that warp.
        /// </summary>
        private sealed class Entry
        {
            /// <summary>
            /// Each new Entry begins with a fresh impulse state, so a new warp can play its start
            /// and exit impulses again.
            /// </summary>
            public CameraWarpImpulseState CameraImpulseState;

            public Entry(uint startedAtTick)
            {
                StartedAtTick = startedAtTick;
            }

            public uint StartedAtTick { get; }
            public bool HasStarted { get; set; }
            public float StartedAt { get; set; }
            public Vector2 StartPosition { get; set; }
            public Vector2 EndPosition { get; set; }
            public bool IsLocal { get; set; }
        }

        public static ClientWarpPresentationController Current { get; private set; }

        private readonly Dictionary<Entity, Entry> entries = new Dictionary<Entity, Entry>();
        /// <summary>
        /// The last arena reveal sequence that was seen; a change in the scene flow's value marks a
        /// new reveal and discards every entry.
        /// </summary>
        private uint observedArenaRevealSequence;

        private void Awake()
        {
            // A duplicate instance disables itself and leaves Current pointing at the first one,
            // and the identity check in OnDestroy stops the duplicate from clearing Current.
            if (Current != null && Current != this)
            {
                Debug.LogError("Only one ClientWarpPresentationController may be active.", this);
                enabled = false;
                return;
            }

            Current = this;
        }

        public static bool TryEvaluate(
            Entity ship,
            in WarpEntryState arrival,
            bool isLocal,
            Vector2 authoritativePosition,
            out ClientWarpPresentationSnapshot snapshot)
        {
            // With no instance, or with a zero-length arrival, there is nothing to animate, so the
            // ship is reported Complete at its authoritative position with progress 1, and the
            // snapshot does not block gameplay.
            if (Current == null ||
                arrival.DurationTicks == 0u ||
                arrival.Duration <= 0f)
            {
                snapshot = new ClientWarpPresentationSnapshot(
                    ClientWarpPresentationPhase.Complete,
                    authoritativePosition,
                    1f);
                return false;
            }

            return Current.Evaluate(
                ship,
                arrival,
                isLocal,
                authoritativePosition,
                out snapshot);
        }

        public static bool IsGameplayBlocked(
            Entity ship,
            in WarpEntryState arrival,
            Vector2 authoritativePosition)
        {
            // Evaluating as the local ship applies the local readiness and endpoint rules, and it
            // may create an entry or trigger camera impulses as a side effect.
            TryEvaluate(
                ship,
                arrival,
                true,
                authoritativePosition,
                out var snapshot);
            return snapshot.BlocksGameplay;
        }

        public static void Forget(Entity ship)
        {
            Current?.ForgetEntry(ship);
        }

        private bool Evaluate(
            Entity ship,
            in WarpEntryState arrival,
            bool isLocal,
            Vector2 authoritativePosition,
            out ClientWarpPresentationSnapshot snapshot)
        {
            var sceneFlow = ClientSceneFlowController.Current;
            // With no scene flow the expected sequence is 0, so existing entries survive until a
            // scene flow reports another value.
            uint expectedSequence = sceneFlow != null ? sceneFlow.ArenaRevealSequence : 0u;
            if (observedArenaRevealSequence != expectedSequence)
            {
                ClearEntries();
                observedArenaRevealSequence = expectedSequence;
            }

            // A different StartedAtTick means a new warp for the same entity, so a local entry's
            // camera impulse is cancelled before the entry is replaced.
            if (!entries.TryGetValue(ship, out var entry) ||
                entry.StartedAtTick != arrival.StartedAtTick)
            {
                if (entry != null && entry.IsLocal)
                {
                    CameraFollow2D.Current?.CancelWarpImpulse();
                }

                entry = new Entry(arrival.StartedAtTick);
                entries[ship] = entry;
            }
            // The role is refreshed on every call, so ForgetEntry and ClearEntries cancel the
            // camera according to the latest value.
            entry.IsLocal = isLocal;

            var startSource = (Vector2)arrival.StartPosition;
            var endSource = (Vector2)arrival.EndPosition;
            // Only the local ship, and only when the scene flow asks for it, re-anchors its route
            // onto the authoritative position.
            bool useAuthoritativeEndpoint =
                isLocal &&
                sceneFlow != null &&
                sceneFlow.ArenaArrivalUsesAuthoritativeEndpoint;
            ClientWarpPresentationMath.ResolveRoute(
                startSource,
                endSource,
                authoritativePosition,
                useAuthoritativeEndpoint,
                out var startPosition,
                out var endPosition);

            // With no scene flow, the ship is ready at once; otherwise a local ship waits for
            // warp-exit readiness and a remote ship waits for the arena to be active.
            bool revealReady = sceneFlow == null ||
                (isLocal ? ClientSceneFlowController.IsArenaWarpExitReady() : sceneFlow.ArenaActive);
            // The start time and route are captured only once, so later authoritative movement
            // does not bend the travel path and is reconciled only during Synchronization.
            if (!entry.HasStarted && revealReady)
            {
                entry.HasStarted = true;
                entry.StartedAt = Time.unscaledTime;
                entry.StartPosition = startPosition;
                entry.EndPosition = endPosition;
            }

            if (!entry.HasStarted)
            {
                snapshot = new ClientWarpPresentationSnapshot(
                    ClientWarpPresentationPhase.Pending,
                    startPosition,
                    0f);
                NotifyLocalCamera(entry, isLocal, snapshot.Phase);
                return true;
            }

            // Falls back to a 0.2 second synchronization window when there is no scene flow or no
            // definition.
            float synchronizationSeconds = sceneFlow != null && sceneFlow.Definition != null
                ? sceneFlow.Definition.WarpPresentationSyncSeconds
                : 0.2f;
            // For example, with a duration of 1 s and a sync window of 0.2 s, an elapsed time of
            // 0.5 s gives Travel at the route midpoint, 1.1 s gives Synchronization blending from
            // the end toward the authoritative position, and 1.2 s or more gives Complete.
            snapshot = ClientWarpPresentationMath.Evaluate(
                entry.StartPosition,
                entry.EndPosition,
                authoritativePosition,
                Time.unscaledTime - entry.StartedAt,
                arrival.Duration,
                synchronizationSeconds);
            NotifyLocalCamera(entry, isLocal, snapshot.Phase);
            return true;
        }

        private static void NotifyLocalCamera(
            Entry entry,
            bool isLocal,
            ClientWarpPresentationPhase phase)
        {
            if (!isLocal || CameraFollow2D.Current == null)
            {
                return;
            }

            // Each Start or Exit transition plays one impulse, and any other transition plays
            // nothing.
            var transition = entry.CameraImpulseState.Advance(phase);
            if (transition == CameraWarpImpulseTransition.Start)
            {
                CameraFollow2D.Current.PlayWarpStartImpulse();
            }
            else if (transition == CameraWarpImpulseTransition.Exit)
            {
                CameraFollow2D.Current.PlayWarpExitImpulse();
            }
        }

        private void OnDestroy()
        {
            // Clearing the entries first cancels any local camera impulse before Current is
            // released.
            ClearEntries();
            if (Current == this)
            {
                Current = null;
            }
        }

        private void ForgetEntry(Entity ship)
        {
            if (!entries.TryGetValue(ship, out var entry))
            {
                return;
            }

            if (entry.IsLocal)
            {
                CameraFollow2D.Current?.CancelWarpImpulse();
            }
            entries.Remove(ship);
        }

        private void ClearEntries()
        {
            foreach (var entry in entries.Values)
            {
                // A single cancel is enough for the camera, so the loop stops at the first local
                // entry.
                if (entry.IsLocal)
                {
                    CameraFollow2D.Current?.CancelWarpImpulse();
                    break;
                }
            }
            entries.Clear();
        }
    }

    public readonly struct ClientWarpPresentationSnapshot
    {
        public ClientWarpPresentationSnapshot(
            ClientWarpPresentationPhase phase,
            Vector2 position,
            float travelProgress)
        {
            Phase = phase;
            Position = position;
            TravelProgress = travelProgress;
        }

        public ClientWarpPresentationPhase Phase { get; }
        public Vector2 Position { get; }
        public float TravelProgress { get; }
        /// <summary>
        /// Pending, Travel and Synchronization all block gameplay.
        /// </summary>
        public bool BlocksGameplay =>
            Phase != ClientWarpPresentationPhase.Complete;
    }

    public static class ClientWarpPresentationMath
    {
        public static void ResolveRoute(
            Vector2 authoredStartPosition,
            Vector2 authoredEndPosition,
            Vector2 authoritativePosition,
            bool useAuthoritativeEndpoint,
            out Vector2 startPosition,
            out Vector2 endPosition)
        {
            if (!useAuthoritativeEndpoint)
            {
                startPosition = authoredStartPosition;
                endPosition = authoredEndPosition;
                return;
            }

            // Keeps the authored displacement but ends the route at the authoritative position;
            // for example, an authored route from (0,0) to (10,0) with an authoritative position
            // of (12,3) becomes (2,3) to (12,3).
            var authoredDisplacement = authoredEndPosition - authoredStartPosition;
            endPosition = authoritativePosition;
            startPosition = authoritativePosition - authoredDisplacement;
        }

        public static ClientWarpPresentationSnapshot Evaluate(
            Vector2 startPosition,
            Vector2 endPosition,
            Vector2 authoritativePosition,
            float elapsedSeconds,
            float travelSeconds,
            float synchronizationSeconds)
        {
            // The 0.0001 floor avoids dividing by zero, and a negative elapsed time counts as 0,
            // so progress always lies between 0 and 1.
            float safeTravelSeconds = Mathf.Max(0.0001f, travelSeconds);
            float safeElapsedSeconds = Mathf.Max(0f, elapsedSeconds);
            float travelProgress = Mathf.Clamp01(safeElapsedSeconds / safeTravelSeconds);
            if (travelProgress < 1f)
            {
                return new ClientWarpPresentationSnapshot(
                    ClientWarpPresentationPhase.Travel,
                    Vector2.Lerp(startPosition, endPosition, travelProgress),
                    travelProgress);
            }

            float safeSynchronizationSeconds = Mathf.Max(0f, synchronizationSeconds);
            // A sync window of 0.0001 s or less skips Synchronization and snaps straight to
            // Complete once travel ends.
            if (safeSynchronizationSeconds <= 0.0001f ||
                safeElapsedSeconds >= safeTravelSeconds + safeSynchronizationSeconds)
            {
                return new ClientWarpPresentationSnapshot(
                    ClientWarpPresentationPhase.Complete,
                    authoritativePosition,
                    1f);
            }

            // Passes the normalized time inside the sync window, from 0 to just under 1, to get
            // the blend factor from the travel end toward the authoritative position.
            float alignmentProgress = WarpPresentationMath.EvaluateAlignmentProgress(
                (safeElapsedSeconds - safeTravelSeconds) / safeSynchronizationSeconds);
            return new ClientWarpPresentationSnapshot(
                ClientWarpPresentationPhase.Synchronization,
                Vector2.Lerp(endPosition, authoritativePosition, alignmentProgress),
                1f);
        }
    }
}

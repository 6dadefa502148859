/*
 * Shows the local player's death overlay while their session is respawning, and sends a respawn
 * RPC when the overlay's primary action is pressed after the countdown ends. LateUpdate reads the
 * local session entity from the client world and turns its death-event ticks into a timing through
 * PlayerMajorEventTimeline. Once the reveal delay has passed, it pushes a built presentation to
 * the overlay every frame. EnsureQuery rebuilds the ECS queries whenever the default world
 * changes, and RequestRespawn relies on the timing stored by the last LateUpdate.
 */
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;

namespace EVTATOR.UI
{
    [DisallowMultipleComponent]
    public sealed class PlayerMajorEventHudController : MonoBehaviour
    {
        [SerializeField, Tooltip("Контроллер общих overlay игрового интерфейса.")]
        private GameUiOverlayController overlayController;

        [SerializeField, Tooltip("Scope каталога строк игрового HUD.")]
        private UiLocalizationScope localization;

        private World world;
        private EntityManager entityManager;
        private EntityQuery sessionQuery;
        private EntityQuery networkTimeQuery;
        private EntityQuery tickRateQuery;
        private EntityQuery connectionQuery;
        /// <summary>
        /// Set once the four queries exist for world; DisposeQueries clears it.
        /// </summary>
        private bool queryCreated;
        /// <summary>
        /// True while this component has a major event on the overlay; HideDeath only calls
        /// HideMajorEvent in that state.
        /// </summary>
        private bool showingDeath;
        /// <summary>
        /// Timing from the last frame the overlay was shown, read by RequestRespawn.
        /// </summary>
        private PlayerMajorEventTiming currentTiming;

        private void OnEnable()
        {
            if (overlayController != null)
            {
                overlayController.MajorEventPrimaryRequested += RequestRespawn;
            }
        }

        private void OnDisable()
        {
            if (overlayController != null)
            {
                overlayController.MajorEventPrimaryRequested -= RequestRespawn;
            }
        }

        private void LateUpdate()
        {
            if (overlayController == null ||
                !overlayController.IsSessionActive ||
                !EnsureQuery() ||
                !EntityQuerySelection.TryGetSingleEntity(sessionQuery, out var session))
            {
                // Any missing piece hides an overlay this component showed, instead of leaving a
                // stale one.
                HideDeath();
                return;
            }

            var presence = entityManager
                .GetComponentData<PlayerSessionState>(session)
                .Value;
            if (presence != PlayerSessionPresence.Respawning)
            {
                HideDeath();
                return;
            }

            // With no single NetworkTime the tick stays invalid, and the timeline then counts
            // elapsed time as zero.
            var currentTick = NetworkTick.Invalid;
            if (networkTimeQuery.CalculateEntityCount() == 1)
            {
                currentTick = networkTimeQuery
                    .GetSingleton<Unity.NetCode.NetworkTime>()
                    .ServerTick;
            }

            // Falls back to 60 ticks per second when the tick rate singleton is absent.
            var simulationTickRate = tickRateQuery.CalculateEntityCount() == 1
                ? tickRateQuery
                    .GetSingleton<ClientServerTickRate>()
                    .SimulationTickRate
                : 60;
            var deathState = entityManager
                .GetComponentData<PlayerDeathEventState>(session);
            var timing = PlayerMajorEventTimeline.Calculate(
                deathState.StartedAtTick,
                deathState.DurationTicks,
                deathState.RevealDurationTicks,
                currentTick,
                simulationTickRate);
            // Before the first show, the overlay waits until RevealDurationTicks worth of seconds
            // have elapsed; at 60 ticks per second a reveal of 90 ticks means 1.5 seconds. Once
            // shown, it updates every frame without this check.
            if (!showingDeath &&
                !timing.HasElapsed(
                    deathState.RevealDurationTicks /
                    (double)simulationTickRate))
            {
                return;
            }

            currentTiming = timing;
            var presentation = PlayerDeathPresentationBuilder.Build(
                in deathState,
                timing,
                localization?.Resolver);
            overlayController?.ShowMajorEvent(in presentation);
            showingDeath = true;
        }

        private bool EnsureQuery()
        {
            var nextWorld = World.DefaultGameObjectInjectionWorld;
            // Only a client world is used; the queries are rebuilt when the default world instance
            // changes.
            if (!NetworkWorldSelection.IsClientWorld(nextWorld))
            {
                return false;
            }

            if (ReferenceEquals(world, nextWorld) && queryCreated)
            {
                return true;
            }

            DisposeQueries();
            world = nextWorld;
            entityManager = world.EntityManager;
            // GhostOwnerIsLocal limits the session query to the local player's entity.
            sessionQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerSessionState>(),
                ComponentType.ReadOnly<PlayerDeathEventState>(),
                ComponentType.ReadOnly<GhostOwnerIsLocal>());
            networkTimeQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<Unity.NetCode.NetworkTime>());
            tickRateQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ClientServerTickRate>());
            connectionQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NetworkId>(),
                ComponentType.ReadOnly<NetworkStreamInGame>());
            queryCreated = true;
            return true;
        }

        private void RequestRespawn()
        {
            // Needs a shown overlay whose countdown has reached zero, plus exactly one session
            // entity and one in-game connection.
            if (!showingDeath ||
                currentTiming.RemainingSeconds > 0d ||
                !EnsureQuery() ||
                !EntityQuerySelection.TryGetSingleEntity(sessionQuery, out var session) ||
                !EntityQuerySelection.TryGetSingleEntity(
                    connectionQuery,
                    out var connection))
            {
                return;
            }

            var sequence = entityManager
                .GetComponentData<PlayerDeathEventState>(session)
                .Sequence;
            // The RPC entity carries the current death Sequence and targets the connection found
            // above.
            var request = entityManager.CreateEntity(
                typeof(PlayerRespawnRpc),
                typeof(SendRpcCommandRequest));
            entityManager.SetComponentData(
                request,
                new PlayerRespawnRpc { DeathSequence = sequence });
            entityManager.SetComponentData(
                request,
                new SendRpcCommandRequest { TargetConnection = connection });
        }

        private void HideDeath()
        {
            if (!showingDeath)
            {
                return;
            }

            overlayController?.HideMajorEvent();
            showingDeath = false;
        }

        private void DisposeQueries()
        {
            // Queries of a world that is no longer created are not disposed here; the flag is
            // cleared either way.
            if (queryCreated && world != null && world.IsCreated)
            {
                sessionQuery.Dispose();
                networkTimeQuery.Dispose();
                tickRateQuery.Dispose();
                connectionQuery.Dispose();
            }

            queryCreated = false;
        }

        private void OnDestroy()
        {
            DisposeQueries();
        }
    }
}

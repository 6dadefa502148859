/*
 * Each LateUpdate, the controller works only against the default injection world when it is a
 * client world, and rebuilds its two entity queries (local ship with health, and the leaderboard
 * singleton) whenever that world changes. It pushes the leaderboard buffers to the view only when
 * the singleton's Version changes. It pushes clamped health only when the refresh state reports a
 * change. The local ship entity is cached across frames and re-checked, and losing or switching
 * the ship invalidates the health state and resets the damage display. A view reload or a world
 * change drops every cache so the next frame redraws from scratch.
 */
using System;
using EVTATOR.UI;
using Unity.Entities;
using Unity.NetCode;
using Unity.Profiling;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// MonoBehaviour-мост между UI Toolkit и ECS. Отображает только локального корабля:
    /// призрак игрока имеет <see cref="GhostOwnerIsLocal"/>, а серверные сущности в клиентском мире отсутствуют.
    /// </summary>
    public sealed class PlayerHudController : MonoBehaviour
    {
        private static readonly ProfilerMarker HealthMarker = new("EVTATOR.PlayerHudController.Health");
        private static readonly ProfilerMarker LeaderboardMarker = new("EVTATOR.PlayerHudController.Leaderboard");

        [SerializeField, Tooltip("UI Toolkit view составного игрового HUD.")]
        private PlayerHudView view;

        private World world;
        private EntityManager entityManager;
        private EntityQuery hudStateQuery;
        private EntityQuery leaderboardQuery;
        private Entity playerEntity = Entity.Null;
        /// <summary>
        /// uint.MaxValue is the "nothing bound" value, restored on clear, reload and dispose so
        /// that the next version compare forces a rebind.
        /// </summary>
        private uint leaderboardVersion = uint.MaxValue;
        private bool hasLeaderboardSnapshot;
        /// <summary>
        /// EntityQuery is a struct, so this flag, not the query fields, records whether the queries
        /// belong to world and still need disposing.
        /// </summary>
        private bool queryCreated;
        private HealthHudRefreshState healthRefreshState;

        private void Awake()
        {
            if (view == null)
            {
                view = GetComponent<PlayerHudView>();
            }
        }

        private void OnEnable()
        {
            if (view != null)
            {
                // The view's Reloaded event is only handled while the component is enabled, so a
                // reload resets caches only during that time.
                view.Reloaded += HandleViewReloaded;
            }
        }

        private void OnDisable()
        {
            if (view != null)
            {
                view.Reloaded -= HandleViewReloaded;
            }
        }

        private void Start()
        {
            // The leaderboard starts empty until a snapshot is bound.
            view?.ClearLeaderboard();
            EnsureQuery();
        }

        private void LateUpdate()
        {
            if (!EnsureQuery())
            {
                return;
            }

            using (LeaderboardMarker.Auto())
            {
                ApplyLeaderboard();
            }

            // Кэшированный сущность избегает EntityQuery на каждом кадре и снижает shared-chunk
            // pressure в мгновение смены локального корабля. Stale ссылка заменяется только
            // проверенным единственным владельцем или скрывает HUD.
            using (HealthMarker.Auto())
            {
                // With no local ship, a default Health with all fields zero is applied, which
                // ApplyState clamps to 0 of 0.
                Health health = TryGetPlayer(out Entity player) ? entityManager.GetComponentData<Health>(player) : default;
                ApplyState(health);
            }
        }

        private bool TryGetPlayer(out Entity player)
        {
            // The cached entity is reused only while it still meets every requirement of
            // hudStateQuery, so the query runs only on a miss.
            if (playerEntity != Entity.Null
                && entityManager.Exists(playerEntity)
                && entityManager.HasComponent<Health>(playerEntity)
                && entityManager.HasComponent<GhostOwnerIsLocal>(playerEntity)
                && entityManager.IsComponentEnabled<GhostOwnerIsLocal>(playerEntity))
            {
                player = playerEntity;
                return true;
            }

            if (!EntityQuerySelection.TryGetSingleEntity(hudStateQuery, out player))
            {
                // Resetting only when an entity was cached keeps frames without a ship from
                // invalidating the state again on every frame.
                if (playerEntity != Entity.Null)
                {
                    healthRefreshState.Invalidate();
                    view?.ResetHealthDamage();
                }
                playerEntity = Entity.Null;
                return false;
            }
            // A different ship must not inherit the previous ship's damage effect or skip its
            // first health update.
            if (playerEntity != player)
            {
                healthRefreshState.Invalidate();
                view?.ResetHealthDamage();
            }
            playerEntity = player;
            return true;
        }

        private void ApplyState(Health health)
        {
            // Example: Maximum -5 with Current 30 gives 0 of 0, and Maximum 100 with Current 130
            // gives 100 of 100.
            float maximum = Mathf.Max(0f, health.Maximum);
            float current = Mathf.Clamp(health.Current, 0f, maximum);
            // The view is touched only when Observe returns true.
            if (!healthRefreshState.Observe(current, maximum)) return;
            var presentation = HealthHudPresentation.Resolve(current, maximum);
            view?.ApplyHealth(current, maximum, presentation);
        }

        private void HandleViewReloaded()
        {
            healthRefreshState.Invalidate();
            // Both fields are cleared so that the next frame rebinds the leaderboard even if its
            // Version has not moved.
            leaderboardVersion = uint.MaxValue;
            hasLeaderboardSnapshot = false;
        }

        private void ApplyLeaderboard()
        {
            if (view == null) return;
            bool hasSingleton = EntityQuerySelection.TryGetSingleEntity(leaderboardQuery, out Entity leaderboardEntity);
            if (!hasSingleton)
            {
                // The view is cleared once, when the singleton disappears after a snapshot was
                // shown.
                if (hasLeaderboardSnapshot)
                {
                    view.ClearLeaderboard();
                    hasLeaderboardSnapshot = false;
                    leaderboardVersion = uint.MaxValue;
                }
                return;
            }

            // Стабильный table-epoch сравнивается до обращения к version-буферам. Повторный пакет
            // с той же версией не инвалидирует component chunks и не вызывает UI Toolkit mutation.
            entityManager.CompleteDependencyBeforeRO<PlayerLeaderboardState>();
            PlayerLeaderboardState leaderboard = entityManager.GetComponentData<PlayerLeaderboardState>(leaderboardEntity);
            // An unchanged Version skips buffer access and view rebinding.
            if (leaderboard.Version == leaderboardVersion) return;

            leaderboardVersion = leaderboard.Version;
            DynamicBuffer<TeamLeaderboardEntry> teams = entityManager.GetBuffer<TeamLeaderboardEntry>(leaderboardEntity, true);
            DynamicBuffer<PlayerLeaderboardEntry> players = entityManager.GetBuffer<PlayerLeaderboardEntry>(leaderboardEntity, true);

            view.BindLeaderboard(teams.AsNativeArray(), players.AsNativeArray());
            hasLeaderboardSnapshot = true;
        }

        private bool EnsureQuery()
        {
            World activeWorld = World.DefaultGameObjectInjectionWorld;
            // Outside a client world nothing is queried and the HUD keeps its last content.
            if (!NetworkWorldSelection.IsClientWorld(activeWorld))
            {
                return false;
            }
            if (ReferenceEquals(world, activeWorld) && queryCreated) return true;

            // Entities and versions cached from the previous world mean nothing in the new one, so
            // caches and the view are reset first.
            DisposeQuery();
            world = activeWorld;
            entityManager = world.EntityManager;
            hudStateQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ShipTag>(),
                ComponentType.ReadOnly<GhostOwnerIsLocal>(),
                ComponentType.ReadOnly<Health>());
            leaderboardQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerLeaderboardState>(),
                ComponentType.ReadOnly<PlayerLeaderboardEntry>(),
                ComponentType.ReadOnly<TeamLeaderboardEntry>());
            queryCreated = true;
            return true;
        }

        private void DisposeQuery()
        {
            // The queries are disposed only while their owning world still exists.
            if (queryCreated && world != null && world.IsCreated)
            {
                hudStateQuery.Dispose();
                leaderboardQuery.Dispose();
            }
            queryCreated = false;
            playerEntity = Entity.Null;
            leaderboardVersion = uint.MaxValue;
            hasLeaderboardSnapshot = false;
            healthRefreshState.Invalidate();
            view?.ResetHealthDamage();
            view?.ClearLeaderboard();
        }

        private void OnDestroy()
        {
            DisposeQuery();
        }
    }
}

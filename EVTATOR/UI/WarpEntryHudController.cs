/*
 * Each LateUpdate, reads the local ship and network time from the client world and decides whether
 * the gameplay HUD layer is shown. The layer is hidden while there is no client world, no single
 * local ship or no single NetworkTime, or while a warp entry is running or its presentation blocks
 * gameplay. An enabled ShipTerminalState shows it at once. The first warp seen for a ship entity
 * shows one arrival notification, and showingWarp keeps the view from being called unless
 * visibility changes.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR.UI
{
    /// <summary>Ведёт HUD входа через варп без запуска игровой логики.</summary>
    [DisallowMultipleComponent]
    public sealed class WarpEntryHudController : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Каталог с настраиваемой длительностью удержания уведомления после прибытия.")]
        private GameBalanceCatalog catalog;
        [SerializeField]
        [Tooltip("UI Toolkit view, управляющий gameplay-слоем и уведомлениями HUD.")]
        private PlayerHudView view;

        private World world; private EntityManager entityManager; private EntityQuery localShipQuery, networkTimeQuery; private bool queriesCreated;
        private Entity notifiedShip = Entity.Null;
        private bool showingWarp;

        private void Awake()
        {
            if (view == null) view = GetComponent<PlayerHudView>();
            // showingWarp starts false, so this call flips it to true and really hides the layer
            // at startup.
            SetGameplayVisible(false);
        }
        private void LateUpdate()
        {
            if (!EnsureQueries() || !EntityQuerySelection.TryGetSingleEntity(localShipQuery, out Entity ship) || networkTimeQuery.CalculateEntityCount() != 1) { SetGameplayVisible(false); return; }
            // A ship in an enabled terminal state always shows gameplay and drops its warp
            // presentation before any warp check.
            if (entityManager.HasComponent<ShipTerminalState>(ship) && entityManager.IsComponentEnabled<ShipTerminalState>(ship))
            {
                ClientWarpPresentationController.Forget(ship);
                SetGameplayVisible(true);
                return;
            }

            var state = entityManager.GetComponentData<WarpEntryState>(ship);
            NetworkTick serverTick = networkTimeQuery.GetSingleton<NetworkTime>().ServerTick;
            float progress = WarpEntryMath.GetProgress(ref state, serverTick);
            var transform = entityManager.GetComponentData<LocalTransform>(ship);
            bool presentationBlocked = ClientWarpPresentationController.IsGameplayBlocked(ship, state, transform.Position.xy);
            // A DurationTicks of zero means no timed warp, so only the presentation block can hide
            // gameplay.
            bool showsWarp = (state.DurationTicks > 0 && progress < 1f) || presentationBlocked;
            SetGameplayVisible(ShouldShowGameplay(true, true, true, showsWarp));
            // notifiedShip is never reset, so each ship entity gets at most one arrival
            // notification during this component's lifetime.
            if (!showsWarp || notifiedShip == ship) return;

            float hold = catalog != null && catalog.GameField != null ? catalog.GameField.WarpNotificationHoldDuration : 1f;
            // The notification lasts for the remaining warp plus the hold, at least 0.1: Duration
            // 2, progress 0.25 and hold 1 give 2 × 0.75 + 1 = 2.5. The hold is 1 when no catalog
            // is set.
            view?.ShowNotification(new HudNotificationPresentation(UnityUiTextResolver.Instance.Resolve(UiTextKey.WarpArrival), Mathf.Max(0.1f, state.Duration * (1f - progress) + hold), UiColorToken.Accent, HudNotificationIcon.Warp));
            notifiedShip = ship;
        }
        /// <summary>
        /// Gameplay is visible only when all three sources exist and no warp is active.
        /// </summary>
        internal static bool ShouldShowGameplay(bool hasClientWorld, bool hasLocalShip, bool hasNetworkTime, bool warpActive)
        { return hasClientWorld && hasLocalShip && hasNetworkTime && !warpActive; }
        /// <summary>
        /// showingWarp stores the inverse of the last requested visibility, so repeated requests
        /// for the same state skip the view call.
        /// </summary>
        private void SetGameplayVisible(bool visible)
        { if (showingWarp == !visible) return; showingWarp = !visible; view?.SetGameplayVisible(visible); }
        private bool EnsureQueries()
        {
            // Both queries are rebuilt whenever the default world changes to another client world.
            World defaultWorld = World.DefaultGameObjectInjectionWorld; if (!NetworkWorldSelection.IsClientWorld(defaultWorld)) return false; if (world == defaultWorld && queriesCreated) return true;
            DisposeQueries(); world = defaultWorld; entityManager = world.EntityManager;
            localShipQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<ShipTag>(), ComponentType.ReadOnly<WarpEntryState>(), ComponentType.ReadOnly<LocalTransform>(), ComponentType.ReadOnly<GhostOwnerIsLocal>());
            networkTimeQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkTime>()); queriesCreated = true; return true;
        }
        private void DisposeQueries()
        { if (queriesCreated && world != null && world.IsCreated) { localShipQuery.Dispose(); networkTimeQuery.Dispose(); } queriesCreated = false; }
        private void OnDestroy() { DisposeQueries(); }
    }
}

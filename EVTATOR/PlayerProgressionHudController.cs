/*
 * Mirrors the local player's ECS session into the game HUD on every LateUpdate, and turns the
 * view's button events back into ECS requests. EnsureQuery binds four queries to the default
 * injection world, but only when that world is a client world. LateUpdate then looks for the
 * locally owned session entity. If it finds one, it pushes resources, level progress, fire-control
 * mode, the ship panel and the upgrade rows to the view; if not, it applies a placeholder state
 * once. Change detection relies on shared caches and baselines that world, session, locale and
 * view-reload changes clear, so the next frame redraws. Upgrade and ship choices leave as NetCode
 * RPC entities aimed at the in-game connection, and selection results, destruction notifications
 * and tutorial events are read back from that same connection entity.
 */
using System.Collections.Generic;

using EVTATOR.UI;

using Unity.Collections;
using Unity.Entities;

using UnityEngine;
using UnityEngine.Localization.Settings;

namespace EVTATOR
{
    public sealed partial class PlayerProgressionHudController : MonoBehaviour
    {
        /// <summary>
        /// Awake falls back to a scope on the same GameObject when this is unset. With no scope at
        /// all, ResolveText returns the bracketed key name instead of localized text.
        /// </summary>
        [SerializeField][Tooltip("Scope каталога строк игрового HUD.")]
        private UiLocalizationScope localization;
        /// <summary>
        /// Source of upgrade definitions, ships, the default ship and level thresholds. When it or
        /// its LevelProgression is null, the progress bar stays empty and no upgrade rows or
        /// multipliers are produced.
        /// </summary>
        [SerializeField] private GameBalanceCatalog balanceCatalog;

        [SerializeField][Tooltip("UI Toolkit view составного игрового HUD.")]
        private PlayerHudView view;
        /// <summary>
        /// Read only by OrderUpgradeDefinitions. Listing an effect twice does not duplicate rows,
        /// because each definition is placed at most once.
        /// </summary>
        [SerializeField][Tooltip("Порядок характеристик в расширенной панели сверху вниз. Неуказанные доступные характеристики добавляются в конец.")]
        private PlayerUpgradeEffect[] attributeDisplayOrder;

        /// <summary>
        /// These durations are passed straight into the HudNotificationPresentation or kill-feed
        /// entries built when the matching event is observed.
        /// </summary>
        [SerializeField][Min(0f)][Tooltip("Время показа уведомления о сбросе улучшений после смерти, в секундах.")]
        private float resetMessageDuration = 3f;
        [SerializeField][Min(0f)][Tooltip("Время показа уведомления о повышении уровня, в секундах.")]
        private float levelUpMessageDuration = 3f;
        [SerializeField][Min(0f)][Tooltip("Время показа личного уведомления об уничтожении корабля, в секундах.")]
        private float destructionMessageDuration = 3f;
        [SerializeField][Min(0f)][Tooltip("Время показа строки общего журнала уничтожений, в секундах.")]
        private float killFeedMessageDuration = 5f;

        /// <summary>
        /// Reads false when there is no view. It decides whether ship selection results are read
        /// and whether the missing-ship placeholder is drawn.
        /// </summary>
        public bool IsUpgradesPanelVisible => view?.IsUpgradesVisible ?? false;

        /// <summary>
        /// Set together with entityManager in EnsureQuery. The four queries belong to this world
        /// only while queryCreated is true.
        /// </summary>
        private World world;
        private EntityManager entityManager;
        private EntityQuery sessionQuery;
        private EntityQuery connectionQuery;
        private EntityQuery localShipQuery;
        private EntityQuery uiInputRequestQuery;
        /// <summary>
        /// Cached session entity, rechecked on each frame by TryGetSession before it is reused.
        /// </summary>
        private Entity sessionEntity;
        private bool queryCreated;
        /// <summary>
        /// The hasObserved flags mark whether the matching last-seen value is a real baseline. The
        /// first observation only records a value, so joining a session never fires a reset or
        /// level-up notification.
        /// </summary>
        private bool hasObservedResetVersion;
        private bool hasObservedLevel;
        private int lastObservedLevel;
        private uint lastResetVersion;

        /// <summary>
        /// Next hulls of the current ship's branch, filled by RefreshShipPanel and cleared whenever
        /// the panel enters a placeholder or transition state.
        /// </summary>
        private readonly List<ShipDefinition> availableShipOptions = new();
        /// <summary>
        /// Per-effect multiplier at the player's current ranks, for example 1.15 for a 15% bonus.
        /// GetUpgradeMultiplier returns 1 for effects that are not listed.
        /// </summary>
        private readonly Dictionary<PlayerUpgradeEffect, float> upgradeMultipliers = new();
        /// <summary>
        /// Per-effect multiplier at each upgrade's maximum bonus. It is used only while
        /// CacheAttributeMaximums measures ships.
        /// </summary>
        private readonly Dictionary<PlayerUpgradeEffect, float> maximumUpgradeMultipliers = new();
        /// <summary>
        /// Largest metric any catalog ship reaches for an effect at maximum bonus. Upgrade rows use
        /// it as the common scale for their progress bars.
        /// </summary>
        private readonly Dictionary<PlayerUpgradeEffect, float> attributeMaximums = new();
        private ShipDefinition currentShipDefinition;
        /// <summary>
        /// selectedShipDefinition is the hull named in a pending selection request.
        /// previewShipDefinition is the hull the view reports as previewed; while it is set, the
        /// upgrade rows compare hulls instead of ranks.
        /// </summary>
        private ShipDefinition selectedShipDefinition;
        private ShipDefinition previewShipDefinition;
        private string currentPlayerName;
        /// <summary>
        /// These values are the key for the ship-panel cache. RefreshShipPanel rebuilds only when
        /// one of them differs or shipPanelCacheValid has been cleared.
        /// </summary>
        private FixedString64Bytes lastShipDefinitionId;
        private int lastShipPanelLevel;
        private uint lastShipPanelResetVersion;
        private int lastShipPanelUnspentPoints;
        /// <summary>
        /// Sequence of the last ship selection result already handled. Each result is acted on
        /// once, even though the component stays on the connection.
        /// </summary>
        private uint lastShipSelectionSequence;
        private bool shipPanelCacheValid;
        /// <summary>
        /// One-shot guards. They keep the missing-ship and transition placeholders from being
        /// rebound on every frame while the state persists.
        /// </summary>
        private bool shipMissingStateApplied;
        private bool shipTransitionStateApplied;
        /// <summary>
        /// True from sending a ship request until its result arrives. While it is set, further
        /// requests are refused and the option tiles are disabled.
        /// </summary>
        private bool shipSelectionPending;
        private bool shipOptionsUnlocked;
        /// <summary>
        /// Its Observe result decides whether the whole HUD is redrawn this frame. Invalidate is
        /// called everywhere a full redraw must be forced on the next session frame.
        /// </summary>
        private readonly PlayerProgressionHudRefreshState refreshState = new();
        private bool missingSessionStateApplied;
        private bool hasObservedResources;
        private int lastObservedResources;
        private FirstRunTutorialProgress tutorialProgress;
        private bool tutorialExpanded;
        /// <summary>
        /// Optional message that SetShipStatus appends under the ship status. It stays in place
        /// until a new result replaces it or an accepted selection clears it.
        /// </summary>
        private UiTextKey? shipSelectionFeedbackKey;
        /// <summary>
        /// Hull id that the server reported after a selection. Until the local ship shows this id,
        /// the panel stays in its transition state instead of drawing the old hull.
        /// </summary>
        private FixedString64Bytes expectedShipDefinitionId;

        private void Awake()
        {
            // Restores the saved tutorial step and expanded flag before any session frame runs, so
            // ObserveTutorial compares against the persisted step.
            tutorialProgress = new FirstRunTutorialProgress(FirstRunTutorialStorage.LoadStep());
            tutorialExpanded = FirstRunTutorialStorage.LoadExpanded();
            // Awake runs before OnEnable, so the view found here is the one OnEnable subscribes
            // to.
            if (view == null)
            {
                view = GetComponent<PlayerHudView>();
            }
            if (localization == null)
            {
                localization = GetComponent<UiLocalizationScope>();
            }
        }
        private void OnEnable()
        {
            // Every subscription here is removed in OnDisable, so a disabled HUD neither reacts to
            // view events nor re-localizes.
            LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
            if (view != null)
            {
                view.TutorialDismissed += DismissTutorial;
                view.TutorialOpenRequested += OpenTutorial;
                view.ToggleUpgradesRequested += ToggleUpgradesPanel;
                view.CloseUpgradesRequested += CloseUpgradesPanel;
                view.FireControlToggleRequested += RequestFireControlModeToggle;
                view.UpgradeRequested += RequestUpgrade;
                view.ShipRequested += RequestShipSelection;
                view.ShipPreviewRequested += PreviewShip;
                view.ShipPreviewEnded += EndShipPreview;
                view.Reloaded += HandleViewReloaded;
            }
        }
        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
            if (view != null)
            {
                view.TutorialDismissed -= DismissTutorial;
                view.TutorialOpenRequested -= OpenTutorial;
                view.ToggleUpgradesRequested -= ToggleUpgradesPanel;
                view.CloseUpgradesRequested -= CloseUpgradesPanel;
                view.FireControlToggleRequested -= RequestFireControlModeToggle;
                view.UpgradeRequested -= RequestUpgrade;
                view.ShipRequested -= RequestShipSelection;
                view.ShipPreviewRequested -= PreviewShip;
                view.ShipPreviewEnded -= EndShipPreview;
                view.Reloaded -= HandleViewReloaded;
            }
        }

        private void Start()
        {
            // Maximums must be cached before any rows are drawn, because ApplyUpgradeRows and
            // ApplyCurrentShipUpgrade scale their bars by attributeMaximums. This runs only here,
            // so later catalog edits are not picked up.
            CacheAttributeMaximums();
            view?.ConfigureUpgrades(OrderUpgradeDefinitions(balanceCatalog?.LevelProgression?.Upgrades,
                attributeDisplayOrder));
            // The panel starts hidden, so ship selection results are not read until the player
            // opens it.
            view?.SetUpgradesVisible(false);
            EnsureQuery();
        }

        private void LateUpdate()
        {
            // Outside a client world nothing is drawn or polled, and the HUD keeps whatever it
            // last showed.
            if (!EnsureQuery())
            {
                return;
            }

            // The hotkey is handled before the session update, so a panel opened this frame has
            // its ship state observed in the same frame.
            HandlePanelHotkey();
            if (TryGetSession(out Entity session))
            {
                ApplySessionState(session);
            }
            else
            {
                ApplyMissingSessionState();
            }
        }

        private bool TryGetSession(out Entity session)
        {
            // Fast path. It reuses the cached entity only while it still exists, still carries
            // every component the session query asks for, and still has GhostOwnerIsLocal enabled.
            if (sessionEntity != Entity.Null &&
                entityManager.Exists(sessionEntity) &&
                entityManager.HasComponent<ActorResources>(sessionEntity) &&
                entityManager.HasComponent<PlayerLevelState>(sessionEntity) &&
                entityManager.HasComponent<PlayerUpgradeRank>(sessionEntity) &&
                entityManager.HasComponent<PlayerFireControlMode>(sessionEntity) &&
                entityManager.HasComponent<Unity.NetCode.GhostOwnerIsLocal>(sessionEntity) &&
                entityManager.IsComponentEnabled<Unity.NetCode.GhostOwnerIsLocal>(sessionEntity))
            {
                session = sessionEntity;
                return true;
            }
            if (!EntityQuerySelection.TryGetSingleEntity(sessionQuery, out session))
            {
                sessionEntity = Entity.Null;
                return false;
            }
            // A different session entity means every baseline belongs to someone else. Without
            // these resets, for example, a new session's full resource total would appear as a
            // resource gain.
            if (sessionEntity != session)
            {
                refreshState.Invalidate();
                missingSessionStateApplied = false;
                shipPanelCacheValid = false;
                hasObservedResources = false;
                hasObservedResetVersion = false;
                hasObservedLevel = false;
                view?.ResetResourceFeedback();
            }
            sessionEntity = session;
            return true;
        }

        private void ApplySessionState(Entity session)
        {
            ActorResources resources = entityManager.GetComponentData<ActorResources>(session);
            PlayerLevelState levelState = entityManager.GetComponentData<PlayerLevelState>(session);
            // This compares against the reset version recorded on an earlier frame, so it must run
            // before ObserveReset updates lastResetVersion further down. After a reset the
            // resource baseline is dropped instead of being compared.
            if (hasObservedResetVersion && levelState.ResetVersion != lastResetVersion)
            {
                hasObservedResources = false;
                view?.ResetResourceFeedback();
            }
            // Only increases produce feedback. For example, a baseline of 120 and a value of 150
            // shows a gain of 30, while a drop after spending or a reset shows nothing.
            if (hasObservedResources && resources.Value > lastObservedResources)
            {
                view?.ShowResourceGain(resources.Value - lastObservedResources);
            }
            lastObservedResources = resources.Value;
            hasObservedResources = true;
            PlayerFireControlMode fireControlMode = entityManager.GetComponentData<PlayerFireControlMode>(session);
            DynamicBuffer<PlayerUpgradeRank> ranks = entityManager.GetBuffer<PlayerUpgradeRank>(session, true);
            // The name is optional. When PlayerName is absent the default empty string is used,
            // and the pilot label shows nothing.
            FixedString64Bytes playerName = entityManager.HasComponent<PlayerName>(session) ? entityManager.GetComponentData<PlayerName>(session).Value : default;
            bool changed = refreshState.Observe(resources.Value, in levelState, in fireControlMode, in playerName, ranks);
            missingSessionStateApplied = false;
            if (changed)
            {
                // Multipliers are refreshed before the ship panel and the rows, because both read
                // them through GetUpgradeMultiplier.
                UpdateUpgradeMultipliers(ranks);
                string playerNameText = playerName.ToString();
                // The pilot name appears in the ship panel, so a rename forces the panel to
                // rebuild even when its other cache keys still match.
                if (currentPlayerName != playerNameText)
                {
                    currentPlayerName = playerNameText;
                    shipPanelCacheValid = false;
                }
                view?.SetResources(resources.Value.ToString());
                view?.SetLevel(levelState.Level.ToString());
                view?.SetUpgradesButton(ResolveText(UiTextKey.HudOpenUpgradesWithPointsFormat,
                    levelState.UnspentPoints), levelState.UnspentPoints);
                view?.SetAttributesTitle(ResolveText(UiTextKey.UpgradesAttributesTitle));
                view?.SetFireControlMode(FireControlModePresentation.Format(fireControlMode.Value,
                    localization?.Resolver));
                ApplyLevelProgress(resources.Value, levelState.Level);
            }
            if (IsUpgradesPanelVisible)
            {
                // Results are polled only while the panel is open. A result that arrives while it
                // is closed is still handled on reopening, because results are matched by sequence
                // rather than by arrival.
                ObserveShipSelectionResult();
            }
            // This is called on every frame, but RefreshShipPanel returns early through its own
            // cache, so it mostly costs an id lookup.
            RefreshShipPanel(levelState, levelState.UnspentPoints);
            if (changed)
            {
                // Rows are drawn after the ship panel, so currentShipDefinition and any cleared
                // preview are already up to date.
                ApplyUpgradeRows(ranks, levelState.UnspentPoints);
            }
            // These observers run on every session frame regardless of the changed flag, because
            // they track their own baselines or drain event buffers.
            ObserveLevel(levelState.Level);
            ObserveReset(levelState.ResetVersion);
            ObserveTutorial(levelState, ranks);
            ObserveShipDestructionNotifications(session);
        }

        private void ApplyLevelProgress(int resources, int level)
        {
            LevelProgressionDefinition progression = balanceCatalog != null
                ? balanceCatalog.LevelProgression
                : null;
            if (progression == null)
            {
                SetProgress(0f, string.Empty);
                return;
            }
            // At or above the maximum level the bar is full and shows the localized maximum label
            // instead of numbers.
            if (level >= progression.MaximumLevel)
            {
                SetProgress(1f, ResolveText(UiTextKey.CommonMaximum));
                return;
            }
            int currentThreshold = progression.CalculateThreshold(level);
            int nextThreshold = progression.CalculateThreshold(level + 1);
            // Worked case: if CalculateThreshold gives 100 for the current level and 250 for the
            // next, and resources are 160, then range is 150, progressed is 60, the fill is 0.4
            // and the label reads "60 / 150". The floor of 1 keeps the division defined when two
            // thresholds are equal.
            int range = Mathf.Max(1, nextThreshold - currentThreshold);
            // Clamping keeps the bar within 0..1 when resources sit below the current threshold or
            // above the next one.
            int progressed = Mathf.Clamp(resources - currentThreshold, 0, range);
            SetProgress((float)progressed / range, $"{progressed} / {range}");
        }

        private void UpdateUpgradeMultipliers(DynamicBuffer<PlayerUpgradeRank> ranks)
        {
            IReadOnlyList<PlayerUpgradeDefinition> upgrades = balanceCatalog?.LevelProgression?.Upgrades;
            if (upgrades == null)
            {
                // With no upgrade list the dictionary is not cleared, so the multipliers from the
                // last successful pass stay in effect.
                return;
            }
            upgradeMultipliers.Clear();
            foreach (PlayerUpgradeDefinition definition in upgrades)
            {
                if (definition == null)
                {
                    continue;
                }
                // A missing rank entry counts as rank 0. With several definitions of one effect,
                // the last one in the list sets its multiplier.
                int index = PlayerUpgradeRules.FindRank(ranks, new FixedString64Bytes(definition.StableId));
                int rank = index >= 0 ? ranks[index].Rank : 0;
                upgradeMultipliers[definition.Effect] = 1f + definition.CalculateRoundedBonusPercent(rank) / 100f;
            }
        }

        private void ApplyUpgradeRows(DynamicBuffer<PlayerUpgradeRank> ranks, int unspentPoints)
        {
            IReadOnlyList<PlayerUpgradeDefinition> upgrades = balanceCatalog?.LevelProgression?.Upgrades;
            if (upgrades == null)
            {
                return;
            }
            foreach (PlayerUpgradeDefinition definition in upgrades)
            {
                if (definition == null)
                {
                    continue;
                }
                int index = PlayerUpgradeRules.FindRank(ranks, new FixedString64Bytes(definition.StableId));
                int rank = index >= 0 ? ranks[index].Rank : 0;
                // During a hull preview each row compares the current hull with the previewed
                // hull, both at the player's current multipliers. Otherwise the row compares the
                // current rank with the next rank on the current hull.
                if (previewShipDefinition != null && currentShipDefinition != null)
                {
                    var current = ShipUpgradePresentationBuilder.BuildAttribute(currentShipDefinition,
                        definition.Effect, GetUpgradeMultiplier);
                    var preview = ShipUpgradePresentationBuilder.BuildAttribute(previewShipDefinition,
                        definition.Effect, GetUpgradeMultiplier);
                    // The shared catalog-wide maximum keeps bars comparable across hulls. Only
                    // effects that are absent from it fall back to the larger of the two metrics
                    // shown.
                    float maximum = attributeMaximums.TryGetValue(definition.Effect, out float absoluteMaximum)
                        ? absoluteMaximum
                        : Mathf.Max(current.Metric, preview.Metric);
                    ShipAttributeComparisonPresentation comparison = BuildHullPreviewProgression(current, preview,
                        maximum);
                    view?.ApplyUpgradeComparison(definition, comparison.CurrentValue, comparison.CandidateValue,
                        comparison.CurrentProgress, comparison.CandidateProgress);
                }
                else
                {
                    ApplyCurrentShipUpgrade(definition, rank, unspentPoints);
                }
            }
        }

        private void ApplyCurrentShipUpgrade(
            PlayerUpgradeDefinition definition,
            int rank,
            int unspentPoints)
        {
            // Before a ship is known, the catalog's default ship is measured. With neither
            // available, the row shows its rank without any attribute values.
            ShipDefinition ship = currentShipDefinition ?? balanceCatalog?.DefaultShip;
            if (ship == null)
            {
                view?.ApplyUpgrade(definition, rank, unspentPoints);
                return;
            }
            var current = ShipUpgradePresentationBuilder.BuildAttribute(ship, definition.Effect,
                GetUpgradeMultiplier);
            // The next rank is capped, so at maximum rank the candidate equals the current value.
            // For example, rank 2 of 5 previews rank 3 for this effect only.
            int nextRank = Mathf.Min(rank + 1, definition.MaximumRank);
            float nextMultiplier = 1f + definition.CalculateRoundedBonusPercent(nextRank) / 100f;
            var next = ShipUpgradePresentationBuilder.BuildAttribute(ship, definition.Effect,
                effect => effect == definition.Effect ? nextMultiplier : GetUpgradeMultiplier(effect));
            float maximum = attributeMaximums.TryGetValue(definition.Effect, out float absoluteMaximum)
                ? absoluteMaximum
                : Mathf.Max(current.Metric, next.Metric);
            ShipAttributeComparisonPresentation comparison = ShipUpgradePresentationBuilder.BuildProgression(
                in current, in next, maximum);
            // At maximum rank the candidate column shows the localized maximum label instead of
            // repeating the current value.
            string nextValue = rank >= definition.MaximumRank
                ? ResolveText(UiTextKey.CommonMaximum)
                : comparison.CandidateValue;
            view?.ApplyUpgradeValues(definition, rank, unspentPoints, comparison.CurrentValue, nextValue,
                comparison.CurrentProgress, comparison.CandidateProgress);
        }

        private float GetUpgradeMultiplier(PlayerUpgradeEffect effect)
        {
            // Effects with no upgrade definition, or read before the first update, count as
            // unmodified, with a multiplier of 1.
            return upgradeMultipliers.TryGetValue(effect, out float multiplier) ? multiplier : 1f;
        }

        /// <summary>
        /// Builds the same current-to-candidate progression as the upgrade rows, but here the
        /// candidate is another hull at identical multipliers rather than the next rank.
        /// </summary>
        internal static ShipAttributeComparisonPresentation BuildHullPreviewProgression(
            in ShipAttributePresentation current,
            in ShipAttributePresentation candidate,
            float maximumMetric)
        {
            return ShipUpgradePresentationBuilder.BuildProgression(in current, in candidate, maximumMetric);
        }

        /// <summary>
        /// Worked case: definitions [A(Speed), B(Damage), C(Speed)] with the order [Speed] give [A,
        /// C, B]. Configured effects come first in configuration order, keeping list order within
        /// each effect; everything left follows in list order. Null entries are dropped, and a null
        /// list yields an empty result.
        /// </summary>
        internal static IReadOnlyList<PlayerUpgradeDefinition> OrderUpgradeDefinitions(
            IReadOnlyList<PlayerUpgradeDefinition> definitions,
            IReadOnlyList<PlayerUpgradeEffect> configuredOrder)
        {
            var ordered = new List<PlayerUpgradeDefinition>();
            if (definitions == null)
            {
                return ordered;
            }
            var seen = new HashSet<PlayerUpgradeDefinition>();
            if (configuredOrder != null)
            {
                for (int orderIndex = 0; orderIndex < configuredOrder.Count; orderIndex++)
                {
                    PlayerUpgradeEffect effect = configuredOrder[orderIndex];
                    for (int definitionIndex = 0; definitionIndex < definitions.Count; definitionIndex++)
                    {
                        PlayerUpgradeDefinition definition = definitions[definitionIndex];
                        // The seen set ensures a definition appears once, even if its effect is
                        // configured twice or the same instance is listed twice.
                        if (definition != null && definition.Effect == effect && seen.Add(definition))
                        {
                            ordered.Add(definition);
                        }
                    }
                }
            }
            for (int definitionIndex = 0; definitionIndex < definitions.Count; definitionIndex++)
            {
                PlayerUpgradeDefinition definition = definitions[definitionIndex];
                if (definition != null && seen.Add(definition))
                {
                    ordered.Add(definition);
                }
            }
            return ordered;
        }

        private float GetMaximumUpgradeMultiplier(PlayerUpgradeEffect effect)
        {
            return maximumUpgradeMultipliers.TryGetValue(effect, out float multiplier) ? multiplier : 1f;
        }

        private void CacheAttributeMaximums()
        {
            // Both dictionaries are cleared first, so a missing catalog leaves them empty instead
            // of stale.
            maximumUpgradeMultipliers.Clear();
            attributeMaximums.Clear();
            IReadOnlyList<PlayerUpgradeDefinition> upgrades = balanceCatalog?.LevelProgression?.Upgrades;
            IReadOnlyList<ShipDefinition> ships = balanceCatalog?.Ships;
            if (upgrades == null || ships == null)
            {
                return;
            }
            // All maximum multipliers must exist before any ship is measured, because
            // BuildAttribute can ask the delegate about effects other than the one being measured.
            foreach (PlayerUpgradeDefinition upgrade in upgrades)
            {
                if (upgrade != null)
                {
                    maximumUpgradeMultipliers[upgrade.Effect] = 1f + upgrade.MaximumBonusPercent / 100f;
                }
            }
            foreach (PlayerUpgradeDefinition upgrade in upgrades)
            {
                if (upgrade == null)
                {
                    continue;
                }
                float maximum = 0f;
                foreach (ShipDefinition ship in ships)
                {
                    if (ship == null)
                    {
                        continue;
                    }
                    var presentation = ShipUpgradePresentationBuilder.BuildAttribute(ship, upgrade.Effect,
                        GetMaximumUpgradeMultiplier);
                    maximum = Mathf.Max(maximum, presentation.Metric);
                }
                // The 0.001 floor keeps the scale positive even when every ship reports a metric
                // of 0 for this effect.
                attributeMaximums[upgrade.Effect] = Mathf.Max(0.001f, maximum);
            }
        }

        private void ApplyMissingSessionState()
        {
            // The placeholder is applied once per absence. ApplySessionState clears the flag, as
            // do the world, locale and view-reload paths, so the next absence redraws it.
            if (missingSessionStateApplied)
            {
                return;
            }

            missingSessionStateApplied = true;
            // Baselines are dropped so that a returning session is treated as a first observation,
            // without resource gains or notifications.
            refreshState.Invalidate();
            hasObservedResources = false;
            view?.ResetResourceFeedback();
            hasObservedLevel = false;
            hasObservedResetVersion = false;
            view?.SetResources(ResolveText(UiTextKey.CommonMissingValue));
            view?.SetLevel(ResolveText(UiTextKey.CommonMissingValue));
            view?.SetUpgradesButton(ResolveText(UiTextKey.HudOpenUpgradesWithPointsFormat, 0), 0);
            view?.SetAttributesTitle(ResolveText(UiTextKey.UpgradesAttributesTitle));
            view?.SetFireControlMode(FireControlModePresentation.Missing(localization?.Resolver));
            SetProgress(0f, string.Empty);
            // The ship placeholder is applied only when the panel is open. A closed panel is
            // rebuilt anyway when it is next opened, because opening clears the ship cache.
            if (IsUpgradesPanelVisible)
            {
                ApplyMissingShipState();
            }
        }

        private void RequestUpgrade(PlayerUpgradeDefinition definition)
        {
            // Without a client world or a single in-game connection, the click is dropped with no
            // feedback.
            if (definition == null ||
                !EnsureQuery() ||
                !EntityQuerySelection.TryGetSingleEntity(connectionQuery, out Entity connectionEntity))
            {
                return;
            }
            // Creating an entity with SendRpcCommandRequest queues the upgrade RPC for NetCode to
            // send to the target connection. The HUD changes only when the server-driven session
            // components change.
            Entity requestEntity = entityManager.CreateEntity(
                typeof(UpgradeRpc),
                typeof(Unity.NetCode.SendRpcCommandRequest));
            entityManager.SetComponentData(requestEntity, new UpgradeRpc
            {
                UpgradeId = new FixedString64Bytes(definition.StableId)
            });
            entityManager.SetComponentData(requestEntity, new Unity.NetCode.SendRpcCommandRequest
            {
                TargetConnection = connectionEntity
            });
        }

        private void HandlePanelHotkey()
        {
            // The hotkey is ignored while gameplay input is blocked or a binding is being rebound,
            // so typing a new key does not also toggle the panel.
            if (ClientInputActions.Upgrades.WasPressedThisFrame()
                && !ClientInputActions.GameplayBlocked
                && !ClientInputActions.IsRebinding)
            {
                ToggleUpgradesPanel();
            }
        }

        private void ToggleUpgradesPanel()
        {
            bool visible = !IsUpgradesPanelVisible;
            view?.SetUpgradesVisible(visible);
            if (visible)
            {
                // Opening forces a ship-panel rebuild, because the panel is not kept current in
                // some cases while hidden, such as the missing-session path.
                shipPanelCacheValid = false;
            }
        }

        private void RequestFireControlModeToggle()
        {
            if (!EnsureQuery()
                || !EntityQuerySelection.TryGetSingleEntity(uiInputRequestQuery, out Entity requestEntity))
            {
                return;
            }
            // This only raises a flag on the shared client request entity and writes it back. The
            // mode shown in the HUD changes once the session's PlayerFireControlMode does.
            var request = entityManager.GetComponentData<ClientUiInputRequest>(requestEntity);
            request.ToggleFireControlMode = true;
            entityManager.SetComponentData(requestEntity, request);
        }

        public void CloseUpgradesPanel()
        {
            // The tutorial is pushed again before hiding, so the view shows the current step and
            // expanded flag once the panel is gone.
            view?.SetTutorial(tutorialProgress.Step, tutorialExpanded);
            view?.SetUpgradesVisible(false);
        }

        private bool TryGetCurrentShipDefinitionId(out FixedString64Bytes definitionId)
        {
            if (EntityQuerySelection.TryGetSingleEntity(localShipQuery, out Entity shipEntity))
            {
                definitionId = entityManager.GetComponentData<GameplayDefinitionId>(shipEntity).Value;
                // An empty definition id is treated as no ship, and leads to the missing-ship
                // placeholder.
                return !definitionId.IsEmpty;
            }
            definitionId = default;
            return false;
        }

        /// <summary>
        /// Rebuilds the ship part of the panel when the local ship, level, unspent points or reset
        /// version changed since the last build: pilot and current ship, the next ships of its
        /// branch, and whether the level unlocks them. With no ship, or while an accepted
        /// selection waits for its new hull, the matching placeholder state is applied instead.
        /// </summary>
        private void RefreshShipPanel(PlayerLevelState levelState, int unspentPoints)
        {
            if (!TryGetCurrentShipDefinitionId(out FixedString64Bytes definitionId))
            {
                ApplyMissingShipState();
                return;
            }
            // After a server-confirmed selection, the old hull may still be reported for some
            // frames. Showing the transition state avoids briefly redrawing the old branch.
            if (!expectedShipDefinitionId.IsEmpty && !expectedShipDefinitionId.Equals(definitionId))
            {
                ApplyShipTransitionState();
                return;
            }
            // All four keys must match a valid cache for the rebuild to be skipped. A change in
            // level, reset, unspent points or hull rebuilds the panel.
            if (shipPanelCacheValid &&
                definitionId.Equals(lastShipDefinitionId) &&
                levelState.Level == lastShipPanelLevel &&
                levelState.ResetVersion == lastShipPanelResetVersion &&
                unspentPoints == lastShipPanelUnspentPoints)
            {
                return;
            }
            shipPanelCacheValid = true;
            lastShipDefinitionId = definitionId;
            lastShipPanelLevel = levelState.Level;
            lastShipPanelResetVersion = levelState.ResetVersion;
            lastShipPanelUnspentPoints = unspentPoints;
            // A successful rebuild ends both placeholder states, so they can be applied again
            // later.
            shipMissingStateApplied = false;
            shipTransitionStateApplied = false;
            // The expected hull has arrived, so later ship changes are shown as they come.
            expectedShipDefinitionId = default;
            availableShipOptions.Clear();
            shipOptionsUnlocked = false;
            // An id that the catalog does not know yields a null current ship, and the panel shows
            // the unavailable status with no options.
            currentShipDefinition = balanceCatalog != null &&
                balanceCatalog.TryGetShip(definitionId.ToString(), out ShipDefinition ship)
                    ? ship
                    : null;
            if (currentShipDefinition == null)
            {
                view?.SetPilotAndCurrentShip(currentPlayerName, null, string.Empty);
                SetShipStatus(ResolveText(UiTextKey.ShipCurrentUnavailable));
                BindShipOptionTiles();
                return;
            }

            view?.SetPilotAndCurrentShip(currentPlayerName, currentShipDefinition,
                ShipUpgradePresentationBuilder.BuildCompactCombatStats(currentShipDefinition,
                    localization?.Resolver, GetUpgradeMultiplier));
            // Null entries in the upgrade options are skipped, so a branch whose options are all
            // null is reported as final.
            foreach (ShipDefinition option in currentShipDefinition.UpgradeOptions)
            {
                if (option != null)
                {
                    availableShipOptions.Add(option);
                }
            }
            // The level needed for the next hull is the progression entry at the current ship's
            // depth in the tree, the same entry the ship tree shows for its children.
            string status;
            if (availableShipOptions.Count == 0)
            {
                status = ResolveText(UiTextKey.ShipFinalBranch);
            }
            else if (!balanceCatalog.TryGetShipDepth(currentShipDefinition, out int depth) ||
                     balanceCatalog.LevelProgression == null ||
                     depth >= balanceCatalog.LevelProgression.ShipUpgradeLevels.Count)
            {
                status = ResolveText(UiTextKey.ShipTransitionMissing);
            }
            else if (levelState.Level < balanceCatalog.LevelProgression.ShipUpgradeLevels[depth])
            {
                status = ResolveText(UiTextKey.ShipNextSelectionLevelFormat,
                    balanceCatalog.LevelProgression.ShipUpgradeLevels[depth]);
            }
            else
            {
                shipOptionsUnlocked = true;
                status = ResolveText(UiTextKey.ShipSelectPrompt);
            }
            SetShipStatus(status);
            BindShipOptionTiles();
        }

        private void BindShipOptionTiles()
        {
            // Tiles accept input only while no selection is pending. The pending hull stays marked
            // as selected, and unlocked mirrors the level check made in RefreshShipPanel.
            view?.BindShipOptions(
                availableShipOptions,
                option => ShipUpgradePresentationBuilder.BuildCompactCombatStats(option,
                    localization?.Resolver, GetUpgradeMultiplier),
                selectedShipDefinition,
                !shipSelectionPending,
                shipOptionsUnlocked);
        }

        private void PreviewShip(ShipDefinition definition)
        {
            previewShipDefinition = definition;
            // Invalidating makes the next Observe report a change, so the upgrade rows switch
            // between rank and hull comparison on the following frame.
            refreshState.Invalidate();
        }

        private void EndShipPreview()
        {
            previewShipDefinition = null;
            refreshState.Invalidate();
        }

        private void RequestShipSelection(ShipDefinition definition)
        {
            // Requests are refused without a known current hull or while one is pending, which
            // keeps at most one selection in flight.
            if (definition == null ||
                currentShipDefinition == null ||
                shipSelectionPending ||
                !EnsureQuery() ||
                !EntityQuerySelection.TryGetSingleEntity(connectionQuery,
                    out Entity connectionEntity))
            {
                return;
            }
            Entity requestEntity = entityManager.CreateEntity(
                typeof(ShipSelectionRpc),
                typeof(Unity.NetCode.SendRpcCommandRequest));
            entityManager.SetComponentData(requestEntity, new ShipSelectionRpc
            {
                ExpectedCurrentDefinitionId = new FixedString64Bytes(currentShipDefinition.StableId),
                RequestedDefinitionId = new FixedString64Bytes(definition.StableId)
            });
            entityManager.SetComponentData(requestEntity, new Unity.NetCode.SendRpcCommandRequest
            {
                TargetConnection = connectionEntity
            });
            // Status text is cleared and tiles are rebound at once, so the await message shows and
            // the tiles lock before the server answers.
            selectedShipDefinition = definition;
            shipSelectionPending = true;
            shipSelectionFeedbackKey = UiTextKey.ShipAwaitServer;
            SetShipStatus(string.Empty);
            BindShipOptionTiles();
        }

        private void ObserveShipSelectionResult()
        {
            if (!EntityQuerySelection.TryGetSingleEntity(connectionQuery,
                    out Entity connectionEntity) ||
                !entityManager.HasComponent<ClientShipSelectionState>(connectionEntity))
            {
                return;
            }
            var result = entityManager.GetComponentData<ClientShipSelectionState>(connectionEntity);
            // A sequence of 0 means no result has been written yet. Equal sequences are results
            // already handled.
            if (result.Sequence == 0u || result.Sequence == lastShipSelectionSequence)
            {
                return;
            }
            lastShipSelectionSequence = result.Sequence;
            shipSelectionPending = false;
            selectedShipDefinition = null;
            // Codes other than the three named ones fall back to the generic unavailable message.
            shipSelectionFeedbackKey = result.Code switch
            {
                ShipSelectionResultCode.Accepted => null,
                ShipSelectionResultCode.InsufficientLevel => UiTextKey.ShipSelectionInsufficientLevel,
                ShipSelectionResultCode.StaleRequest => UiTextKey.ShipSelectionStale,
                _ => UiTextKey.ShipSelectionUnavailable
            };
            // Both codes carry the server's current hull. The panel then waits in its transition
            // state until the local ship reports that hull, rather than drawing the old options.
            if (result.Code == ShipSelectionResultCode.Accepted ||
                result.Code == ShipSelectionResultCode.StaleRequest)
            {
                expectedShipDefinitionId = result.CurrentDefinitionId;
                shipPanelCacheValid = false;
                availableShipOptions.Clear();
            }
            SetShipStatus(string.Empty);
            BindShipOptionTiles();
        }

        private void ApplyShipTransitionState()
        {
            // This guard keeps the transition from being reapplied on every frame. A successful
            // RefreshShipPanel or ApplyMissingShipState clears it.
            if (shipTransitionStateApplied)
            {
                return;
            }
            shipTransitionStateApplied = true;
            shipMissingStateApplied = false;
            shipPanelCacheValid = false;
            // The preview is cleared as well, so the upgrade rows stop comparing against a hull
            // from the old branch.
            selectedShipDefinition = null;
            previewShipDefinition = null;
            shipOptionsUnlocked = false;
            availableShipOptions.Clear();
            SetShipStatus(string.Empty);
            BindShipOptionTiles();
        }

        private void SetShipStatus(string status)
        {
            // Combination rules: with a status of "Select" and feedback of "Awaiting server", the
            // text is "Select" then "Awaiting server" on a new line. If either part is empty, only
            // the other is shown.
            string feedback = shipSelectionFeedbackKey.HasValue
                ? ResolveText(shipSelectionFeedbackKey.Value)
                : string.Empty;
            string text = string.IsNullOrEmpty(feedback)
                ? status
                : string.IsNullOrEmpty(status) ? feedback : status + "\n" + feedback;
            view?.SetShipStatus(text);
        }

        private void OnSelectedLocaleChanged(UnityEngine.Localization.Locale locale)
        {
            // Definitions are reconfigured and all caches are dropped, so every label is resolved
            // again in the new locale on the next frame. Option tiles are rebound immediately.
            view?.ConfigureUpgrades(OrderUpgradeDefinitions(balanceCatalog?.LevelProgression?.Upgrades,
                attributeDisplayOrder));
            refreshState.Invalidate();
            missingSessionStateApplied = false;
            shipPanelCacheValid = false;
            BindShipOptionTiles();
        }

        /// <summary>
        /// A reloaded view has lost its drawn state. Dropping the resource baseline keeps the full
        /// total from showing as a gain on the rebuilt view.
        /// </summary>
        private void HandleViewReloaded()
        {
            refreshState.Invalidate();
            hasObservedResources = false;
            missingSessionStateApplied = false;
            shipPanelCacheValid = false;
        }

        private void ApplyMissingShipState()
        {
            // Like the transition guard, this stops the placeholder from being rebound on every
            // frame while no ship exists.
            if (shipMissingStateApplied)
            {
                return;
            }
            shipMissingStateApplied = true;
            shipTransitionStateApplied = false;
            shipPanelCacheValid = false;
            // Clearing the current ship makes later ship requests refuse until a hull is known
            // again.
            currentShipDefinition = null;
            selectedShipDefinition = null;
            previewShipDefinition = null;
            shipOptionsUnlocked = false;
            availableShipOptions.Clear();
            view?.SetPilotAndCurrentShip(currentPlayerName, null, string.Empty);
            SetShipStatus(ResolveText(UiTextKey.ShipAwaitData));
            BindShipOptionTiles();
        }

        private void ObserveReset(uint resetVersion)
        {
            // The first value seen is only a baseline, so joining mid-session shows no reset
            // notification.
            if (!hasObservedResetVersion)
            {
                hasObservedResetVersion = true;
                lastResetVersion = resetVersion;
                return;
            }
            if (resetVersion == lastResetVersion)
            {
                return;
            }
            lastResetVersion = resetVersion;
            // After a reset, a pending or awaited selection is abandoned. Without this, the panel
            // could stay locked or stuck in transition waiting for a hull that will not arrive.
            expectedShipDefinitionId = default;
            shipTransitionStateApplied = false;
            shipSelectionPending = false;
            shipPanelCacheValid = false;
            view?.ShowNotification(new HudNotificationPresentation(ResolveText(
                UiTextKey.NotificationUpgradesReset),
                resetMessageDuration, UiColorToken.Warning, HudNotificationIcon.Warning));
        }

        private void ObserveLevel(int level)
        {
            // The first level seen is only a baseline. LevelUpNotificationPolicy decides
            // afterwards whether a given change deserves a notification.
            if (!hasObservedLevel)
            {
                hasObservedLevel = true;
                lastObservedLevel = level;
                return;
            }
            if (LevelUpNotificationPolicy.TryCreate(lastObservedLevel, level,
                    localization?.Resolver, out string title))
            {
                view?.ShowNotification(new HudNotificationPresentation(
                    title,
                    ResolveText(UiTextKey.NotificationUpgradePointAvailable),
                    levelUpMessageDuration,
                    UiColorToken.Warning,
                    HudNotificationIcon.LevelUp));
            }

            // The baseline moves on every call, so a level drop simply becomes the new reference
            // point.
            lastObservedLevel = level;
        }

        private void ObserveShipDestructionNotifications(Entity session)
        {
            if (!EntityQuerySelection.TryGetSingleEntity(connectionQuery,
                    out Entity connectionEntity) ||
                !entityManager.HasBuffer<ClientShipDestructionNotification>(connectionEntity))
            {
                return;
            }
            // Without a PlayerSessionId the local id is taken as 0 for the killer comparison.
            uint localSession = entityManager.HasComponent<PlayerSessionId>(session)
                ? entityManager.GetComponentData<PlayerSessionId>(session).Value
                : 0u;
            DynamicBuffer<ClientShipDestructionNotification> notifications =
                entityManager.GetBuffer<ClientShipDestructionNotification>(connectionEntity);
            for (int index = 0; index < notifications.Length; index++)
            {
                ClientShipDestructionNotification notification = notifications[index];
                // Every queued destruction goes to the shared kill feed. The personal notification
                // is added only when the local session is recorded as the killer.
                view?.ShowKillFeed(KillFeedPresentationBuilder.Build(notification,
                    balanceCatalog, killFeedMessageDuration));
                if (notification.HasKiller != 0 && notification.KillerSessionId == localSession)
                {
                    view?.ShowNotification(
                        ShipDestructionNotificationPresentationBuilder.BuildPersonalKill(
                            notification, localization?.Resolver, destructionMessageDuration));
                }
            }
            // The buffer is cleared after reading, so each destruction is shown exactly once.
            notifications.Clear();
        }

        private void ObserveTutorial(
            PlayerLevelState levelState,
            DynamicBuffer<PlayerUpgradeRank> ranks)
        {
            // The expanded flag is reloaded from storage on every call, so changes saved by
            // DismissTutorial and OpenTutorial are picked up here.
            tutorialExpanded = FirstRunTutorialStorage.LoadExpanded();
            FirstRunTutorialStep previousStep = tutorialProgress.Step;
            // Entering the arena is reported on every session frame. Event counters are read from
            // the connection, and only positive counts are forwarded.
            tutorialProgress.EnterArena();
            if (EntityQuerySelection.TryGetSingleEntity(connectionQuery,
                    out Entity observer) &&
                entityManager.HasComponent<FirstRunTutorialEventState>(observer))
            {
                FirstRunTutorialEventState events = entityManager.GetComponentData<FirstRunTutorialEventState>(observer);
                if (events.AsteroidsDestroyed > 0)
                {
                    tutorialProgress.ObserveAsteroidDestroyed();
                }
                if (events.ResourcesCollected > 0)
                {
                    tutorialProgress.ObserveResourceCollected();
                }
            }
            bool hasAppliedUpgrade = false;
            for (int index = 0; index < ranks.Length; index++)
            {
                if (ranks[index].Rank > 0)
                {
                    hasAppliedUpgrade = true;
                    break;
                }
            }
            // Any rank above 0 counts as an applied upgrade. That takes precedence over merely
            // having points to spend.
            if (hasAppliedUpgrade)
            {
                tutorialProgress.ObserveUpgradeApplied();
            }
            else if (levelState.UnspentPoints > 0)
            {
                tutorialProgress.ObserveUpgradeAvailable();
            }
            // The step is saved and pushed to the view only when it changes, so storage is not
            // rewritten on every frame.
            if (tutorialProgress.Step != previousStep)
            {
                FirstRunTutorialStorage.SaveStep(tutorialProgress.Step);
                view?.SetTutorial(tutorialProgress.Step, tutorialExpanded);
            }
        }

        private void DismissTutorial()
        {
            // Only the flag and its storage change here. The view receives it on the next step
            // change or when the panel closes.
            tutorialExpanded = false;
            FirstRunTutorialStorage.SaveExpanded(false);
        }

        private void OpenTutorial()
        {
            tutorialExpanded = true;
            FirstRunTutorialStorage.SaveExpanded(true);
        }

        private void SetProgress(float fill, string text)
        {
            view?.SetLevelProgress(fill, text);
        }

        private string ResolveText(UiTextKey key, params object[] arguments)
        {
            // Without a localization scope, the bracketed key name is returned and the arguments
            // are ignored.
            return localization == null ? $"[{key}]" : localization.Resolve(key, arguments);
        }

        private bool EnsureQuery()
        {
            // The world is read on every call, so switching worlds rebuilds the queries, and a
            // non-client world disables the HUD and all requests.
            var currentWorld = World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(currentWorld))
            {
                return false;
            }
            if (world == currentWorld && queryCreated)
            {
                return true;
            }
            // Queries from a previous world are released, and every cache tied to it is reset,
            // before new queries are built.
            DisposeQuery();
            world = currentWorld;
            entityManager = world.EntityManager;
            sessionQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ActorResources>(),
                ComponentType.ReadOnly<PlayerLevelState>(),
                ComponentType.ReadOnly<PlayerUpgradeRank>(),
                ComponentType.ReadOnly<PlayerFireControlMode>(),
                ComponentType.ReadOnly<Unity.NetCode.GhostOwnerIsLocal>());
            // The connection query matches the in-game NetworkId entity. It is the RPC target and
            // also carries selection results, destruction notifications and tutorial events.
            connectionQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<Unity.NetCode.NetworkId>(),
                ComponentType.ReadOnly<Unity.NetCode.NetworkStreamInGame>());
            localShipQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ShipTag>(),
                ComponentType.ReadOnly<GameplayDefinitionId>(),
                ComponentType.ReadOnly<Unity.NetCode.GhostOwnerIsLocal>());
            uiInputRequestQuery = entityManager.CreateEntityQuery(ComponentType.ReadWrite<ClientUiInputRequest>());
            queryCreated = true;
            return true;
        }

        private void DisposeQuery()
        {
            // Dispose is skipped once the owning world is gone, while the flags and caches are
            // reset in every case.
            if (queryCreated && world != null && world.IsCreated)
            {
                sessionQuery.Dispose();
                connectionQuery.Dispose();
                localShipQuery.Dispose();
                uiInputRequestQuery.Dispose();
            }
            queryCreated = false;
            sessionEntity = Entity.Null;
            refreshState.Invalidate();
            hasObservedResources = false;
            view?.ResetResourceFeedback();
            missingSessionStateApplied = false;
            shipPanelCacheValid = false;
        }
        private void OnDestroy()
        {
            // Releases the queries when the HUD is destroyed. The caches cleared alongside them no
            // longer matter at that point.
            DisposeQuery();
        }
    }
}

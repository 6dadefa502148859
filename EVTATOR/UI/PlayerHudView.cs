/*
 * Hosts the player HUD on a PanelRenderer: each UI reload builds a new PlayerHudDocument from the
 * loaded tree, and nearly every public method forwards to that document. A call made while no
 * document exists is dropped. Visibility flags, upgrade definitions, pilot and ship data and the
 * tutorial step are kept in fields and replayed on each reload. Other values, such as resources,
 * health or ship options, are not kept and must be pushed again after Reloaded fires. Document
 * events are re-raised as this component's own events, so subscribers stay attached across
 * reloads. Locale picks are applied one frame later through a coroutine, and locale changes
 * refresh the document's text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.NetCode;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;
namespace EVTATOR.UI
{
    /// <summary>
    /// Requires the PanelRenderer on the same GameObject; Awake, Start and RefreshPanelCallback
    /// fall back to GetComponent when the field is unassigned.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(PanelRenderer))]
    public sealed class PlayerHudView : MonoBehaviour
    {
        /// <summary>
        /// Source of the UI reload callback that builds each new document from the freshly loaded
        /// root.
        /// </summary>
        [SerializeField, Tooltip("Panel Renderer, загружающий составной visual tree игрового HUD.")]
        private PanelRenderer panelRenderer;

        /// <summary>
        /// Passed unchanged into every new PlayerHudDocument built on reload.
        /// </summary>
        [SerializeField, Tooltip("Настройки времени показа и затухания прироста ресурсов и недавнего урона.")]
        private HudFeedbackDefinition feedbackDefinition;

        /// <summary>
        /// Replaced on every UI reload. It is null before the first reload and after OnDestroy,
        /// which turns the forwarding methods into no-ops.
        /// </summary>
        private PlayerHudDocument document;
        /// <summary>
        /// Edge markers of the current document; null until a reload finds the marker layer and
        /// bottom dock in the tree.
        /// </summary>
        private EdgeMarkerDocument edgeMarkers;
        /// <summary>
        /// Optional; taken from the same GameObject in Awake when unassigned, and asked to refresh
        /// its buttons whenever the document's buttons may have changed.
        /// </summary>
        private UiToolkitActionFeedback actionFeedback;
        /// <summary>
        /// Lets RefreshPanelCallback and OnDestroy unregister HandleUiReload before registering
        /// again, so repeated calls from Awake, Start and OnEnable leave a single registration.
        /// </summary>
        private bool callbackRegistered;
        /// <summary>
        /// These three flags mirror the last Set*Visible calls so HandleUiReload can restore them
        /// on a fresh document.
        /// </summary>
        private bool sessionVisible;
        private bool gameplayVisible;
        private bool systemMenuVisible;
        /// <summary>
        /// Last list passed to ConfigureUpgrades, replayed on reload; null until the first call,
        /// and passed on as is.
        /// </summary>
        private IReadOnlyList<PlayerUpgradeDefinition> upgradeDefinitions;
        private string currentPilotName = string.Empty;
        private ShipDefinition currentShip;
        private string currentShipDetails = string.Empty;
        /// <summary>
        /// Distinguishes "never set" from an empty pilot name or a null ship, so a reload replays
        /// SetPilotAndCurrentShip only after a caller has made that call.
        /// </summary>
        private bool hasCurrentShipPresentation;
        /// <summary>
        /// Non-null while a locale pick is waiting for the next frame; SelectLocale uses it to keep
        /// at most one routine running.
        /// </summary>
        private Coroutine localeSelectionRoutine;
        private FirstRunTutorialStep tutorialStep;
        /// <summary>
        /// Starts expanded; together with tutorialStep it is replayed on every reload.
        /// </summary>
        private bool tutorialExpanded = true;
        /// <summary>
        /// Latest index picked in the document; a later pick in the same frame overwrites an
        /// earlier one.
        /// </summary>
        private int pendingLocaleIndex;

        public event Action FireControlToggleRequested;
        public event Action ToggleUpgradesRequested;
        public event Action CloseUpgradesRequested;
        public event Action ContinueRequested;
        public event Action LeaveSessionRequested;
        public event Action QuitRequested;
        public event Action DevelopmentCloseRequested;
        public event Action MajorPrimaryRequested;
        public event Action MajorExitRequested;
        public event Action<PlayerUpgradeDefinition> UpgradeRequested;
        public event Action<ShipDefinition> ShipRequested;
        public event Action<ShipDefinition> ShipPreviewRequested;
        public event Action Reloaded;
        public event Action TutorialDismissed;
        public event Action TutorialOpenRequested;
        public event Action ShipPreviewEnded;
        /// <summary>
        /// True from a reload until the next DisposeDocument.
        /// </summary>
        public bool IsReady => document != null;
        /// <summary>
        /// These visibility queries report false while there is no document.
        /// </summary>
        public bool IsUpgradesVisible => document?.IsUpgradesVisible == true;
        public bool IsSystemMenuVisible => document?.IsSystemMenuVisible == true;
        public bool IsDevelopmentVisible => document?.IsDevelopmentVisible == true;
        /// <summary>
        /// The shared resolver instance is handed to each new document on reload.
        /// </summary>
        public IUiTextResolver TextResolver => UnityUiTextResolver.Instance;
        /// <summary>
        /// Edge markers are shown only during gameplay and only once the document has its marker
        /// layer.
        /// </summary>
        public bool CanShowEdgeMarkers => edgeMarkers != null && gameplayVisible;
        /// <summary>
        /// Returns 0 when the loaded tree lacks the marker elements.
        /// </summary>
        public float EdgeMarkerBottomInsetPixels => edgeMarkers?.BottomInsetPixels ?? 0f;

        private void Awake()
        {
            if (panelRenderer == null)
            {
                panelRenderer = GetComponent<PanelRenderer>();
            }

            if (actionFeedback == null)
            {
                actionFeedback = GetComponent<UiToolkitActionFeedback>();
            }

            // Registers early so a reload raised during startup is caught; later calls re-register
            // without duplicating the handler.
            RefreshPanelCallback();
        }

        private IEnumerator Start()
        {
            // Waits one frame, then retries the lookup and registration in case the PanelRenderer
            // was not available in Awake; logs an error and stops if it is still missing.
            yield return null;

            if (panelRenderer == null)
            {
                panelRenderer = GetComponent<PanelRenderer>();
            }

            if (panelRenderer == null)
            {
                Debug.LogError("PlayerHudView requires a PanelRenderer.", this);
                yield break;
            }

            RefreshPanelCallback();
        }

        private void OnEnable()
        {
            RefreshPanelCallback();
            LocalizationSettings.SelectedLocaleChanged += HandleLocaleChanged;
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= HandleLocaleChanged;
            // Stopping the routine drops a locale pick not yet applied; clearing the field lets a
            // later SelectLocale start a new one.
            if (localeSelectionRoutine != null)
            {
                StopCoroutine(localeSelectionRoutine);
                localeSelectionRoutine = null;
            }
        }

        private void Update()
        {
            // Unscaled time keeps the document's timed feedback running while Time.timeScale is
            // zero.
            document?.Tick(Time.unscaledDeltaTime);
        }

        private void OnDestroy()
        {
            if (panelRenderer != null && callbackRegistered)
            {
                panelRenderer.UnregisterUIReloadCallback(HandleUiReload);
            }

            DisposeDocument();
        }

        private void RefreshPanelCallback()
        {
            if (panelRenderer == null)
            {
                panelRenderer = GetComponent<PanelRenderer>();
            }

            if (panelRenderer == null)
            {
                return;
            }

            // Unregistering first keeps the handler from being registered twice, since this method
            // runs from Awake, Start and OnEnable.
            if (callbackRegistered)
            {
                panelRenderer.UnregisterUIReloadCallback(HandleUiReload);
            }

            panelRenderer.RegisterUIReloadCallback(HandleUiReload);
            callbackRegistered = true;
        }

        public void ApplyHealth(
            float current,
            float maximum,
            in HealthHudPresentation presentation)
        {
            document?.ApplyHealth(current, maximum, in presentation);
        }

        public void ResetHealthDamage()
        {
            document?.ResetHealthDamage();
        }

        public void ShowResourceGain(int amount)
        {
            document?.ShowResourceGain(amount);
        }

        public void ResetResourceFeedback()
        {
            document?.ResetResourceFeedback();
        }

        public void BindLeaderboard(
            NativeArray<TeamLeaderboardEntry> teams,
            NativeArray<PlayerLeaderboardEntry> players)
        {
            document?.BindLeaderboard(teams, players);
        }

        public void ClearLeaderboard()
        {
            document?.ClearLeaderboard();
        }

        public void ConfigureUpgrades(
            IReadOnlyList<PlayerUpgradeDefinition> definitions)
        {
            // Cached before forwarding, so a later reload can rebuild the upgrade list even if
            // this call arrives while no document exists.
            upgradeDefinitions = definitions;
            document?.ConfigureUpgrades(definitions);
            // Asks actionFeedback to refresh its buttons, as the document may have rebuilt its
            // upgrade entries.
            actionFeedback?.RefreshButtons();
        }

        public void ApplyProgression(
            string resources,
            string level,
            string upgrades,
            string attributes,
            string fireMode,
            float progress,
            string progressText,
            int points)
        {
            document?.ApplyProgression(
                resources,
                level,
                upgrades,
                attributes,
                fireMode,
                progress,
                progressText,
                points);
        }

        public void ApplyUpgrade(
            PlayerUpgradeDefinition definition,
            int rank,
            int points)
        {
            document?.ApplyUpgrade(definition, rank, points);
        }

        public void ApplyUpgradeValues(
            PlayerUpgradeDefinition definition,
            int rank,
            int points,
            string current,
            string next,
            float currentProgress,
            float nextProgress)
        {
            document?.ApplyUpgradeValues(
                definition,
                rank,
                points,
                current,
                next,
                currentProgress,
                nextProgress);
        }

        public void ApplyUpgradeComparison(
            PlayerUpgradeDefinition definition,
            string current,
            string candidate,
            float currentProgress,
            float candidateProgress)
        {
            document?.ApplyUpgradeComparison(
                definition,
                current,
                candidate,
                currentProgress,
                candidateProgress);
        }

        public void SetResources(string value)
        {
            document?.SetResources(value);
        }

        public void SetLevel(string value)
        {
            document?.SetLevel(value);
        }

        public void SetUpgradesButton(string value, int points)
        {
            document?.SetUpgradesButton(value, points);
        }

        public void SetAttributesTitle(string value)
        {
            document?.SetAttributesTitle(value);
        }

        public void SetFireControlMode(string value)
        {
            document?.SetFireControlMode(value);
        }

        public void SetLevelProgress(float value, string text)
        {
            document?.SetLevelProgress(value, text);
        }

        public void SetPilotAndCurrentShip(string player, ShipDefinition ship, string details)
        {
            // Null pilot name and details are stored as empty strings; the values and the flag are
            // kept for replay on reload.
            currentPilotName = player ?? string.Empty;
            currentShip = ship;
            currentShipDetails = details ?? string.Empty;
            hasCurrentShipPresentation = true;
            document?.SetPilotAndCurrentShip(
                currentPilotName,
                currentShip,
                currentShipDetails);
        }

        public void BindShipOptions(
            IReadOnlyList<ShipDefinition> definitions,
            Func<ShipDefinition, string> summary,
            ShipDefinition selected,
            bool interactable,
            bool unlocked = true)
        {
            // Ship options are not cached, so after a reload the caller has to bind them again,
            // for example from a Reloaded handler.
            document?.BindShipOptions(
                definitions,
                summary,
                selected,
                interactable,
                unlocked);
            actionFeedback?.RefreshButtons();
        }

        public void SetShipStatus(string status)
        {
            document?.SetShipStatus(status);
        }

        public void SetUpgradesVisible(bool visible)
        {
            document?.SetUpgradesVisible(visible);
        }

        public void SetSessionVisible(bool visible)
        {
            sessionVisible = visible;
            document?.SetSessionVisible(visible);
        }

        public void SetTutorial(FirstRunTutorialStep step, bool expanded)
        {
            // Step and expanded state are cached for replay on reload.
            tutorialStep = step;
            tutorialExpanded = expanded;
            document?.SetTutorial(step, expanded);
        }

        public void SetGameplayVisible(bool visible)
        {
            gameplayVisible = visible;
            document?.SetGameplayVisible(visible);
        }

        public void SetNetworkMetrics(string value)
        {
            document?.SetNetworkMetrics(value);
        }

        public void SetSystemMenuVisible(bool visible)
        {
            systemMenuVisible = visible;
            // Sets the static ClientInputActions.GameplayBlocked to the menu's visibility even
            // while there is no document.
            ClientInputActions.GameplayBlocked = visible;
            document?.SetSystemMenuVisible(visible);
        }

        public bool CloseSystemSettings()
        {
            // Returns false when there is no document.
            return document?.CloseSystemSettings() == true;
        }

        public void SetDevelopmentVisible(bool visible)
        {
            document?.SetDevelopmentVisible(visible);
        }

        public void SetApplicationMetadata(string product, string version, string server)
        {
            document?.SetApplicationMetadata(product, version, server);
        }

        public void ShowMajorEvent(in MajorEventPresentation presentation)
        {
            document?.ShowMajorEvent(in presentation);
        }

        public void HideMajorEvent()
        {
            document?.HideMajorEvent();
        }

        public void ShowNotification(in HudNotificationPresentation presentation)
        {
            document?.ShowNotification(in presentation);
        }

        public void ShowKillFeed(in KillFeedPresentation presentation)
        {
            document?.ShowKillFeed(in presentation);
        }

        /// <summary>
        /// Per-frame marker pass: call BeginEdgeMarkerFrame, then SetEdgeMarker for each slot to
        /// show, then EndEdgeMarkerFrame. All three calls do nothing while edgeMarkers is null.
        /// </summary>
        public void BeginEdgeMarkerFrame()
        {
            edgeMarkers?.BeginFrame();
        }

        public void SetEdgeMarker(int slot, EdgeMarkerKind kind, Vector2 screenPosition, FixedString64Bytes name, Color color)
        {
            edgeMarkers?.Set(slot, kind, screenPosition, name, color);
        }

        /// <summary>Hides the markers not set since BeginEdgeMarkerFrame.</summary>
        public void EndEdgeMarkerFrame()
        {
            edgeMarkers?.EndFrame();
        }

        public void ClearEdgeMarkers()
        {
            edgeMarkers?.Clear();
        }

        private void HandleUiReload(
            PanelRenderer _,
            VisualElement root,
            int __)
        {
            // Disposes the previous document, which also drops its edge markers, before building a
            // new document on the new root.
            DisposeDocument();
            document = new PlayerHudDocument(
                root,
                TextResolver,
                feedbackDefinition);
            // Document events are wired to the Raise* relays, which forward them to this
            // component's events.
            SubscribeDocument();
            VisualElement hud = root.Q<VisualElement>("playerHud");
            VisualElement edgeMarkerLayer = root.Q<VisualElement>("edgeMarkerLayer");
            VisualElement bottomDock = root.Q<VisualElement>("bottomDock");
            // Markers need all three elements; if any one is missing, edgeMarkers stays null and
            // CanShowEdgeMarkers is false.
            edgeMarkers = hud != null && edgeMarkerLayer != null && bottomDock != null
                ? new EdgeMarkerDocument(hud, edgeMarkerLayer, bottomDock)
                : null;
            // Replays the cached state onto the fresh document; values this component does not
            // cache stay at the document's defaults.
            document.SetSessionVisible(sessionVisible);
            document.SetGameplayVisible(gameplayVisible);
            document.SetSystemMenuVisible(systemMenuVisible);
            document.ConfigureUpgrades(upgradeDefinitions);
            if (hasCurrentShipPresentation)
            {
                document.SetPilotAndCurrentShip(
                    currentPilotName,
                    currentShip,
                    currentShipDetails);
            }

            document.SetTutorial(tutorialStep, tutorialExpanded);
            // Rebuilds the locale option labels and marks the currently selected locale.
            RefreshLocaleOptions(LocalizationSettings.SelectedLocale);
            actionFeedback?.RefreshButtons();
            // Raised last, after cached state and locale options are restored, so handlers can
            // push the uncached values onto a complete document.
            Reloaded?.Invoke();
        }

        private void HandleLocaleChanged(Locale locale)
        {
            // Runs on every SelectedLocaleChanged, including changes made by
            // ApplyPendingLocaleSelection, to redraw text and sync the selected index.
            document?.RefreshLocalizedText();
            document?.SetSelectedLocale(UiLocaleCatalog.FindIndex(locale?.Identifier.Code));
        }

        private void SubscribeDocument()
        {
            document.FireControlToggleRequested += RaiseFireControlToggle;
            document.ToggleUpgradesRequested += RaiseToggleUpgrades;
            document.CloseUpgradesRequested += RaiseCloseUpgrades;
            document.ContinueRequested += RaiseContinue;
            document.LeaveSessionRequested += RaiseLeaveSession;
            document.QuitRequested += RaiseQuit;
            document.DevelopmentCloseRequested += RaiseDevelopmentClose;
            document.MajorPrimaryRequested += RaiseMajorPrimary;
            document.MajorExitRequested += RaiseMajorExit;
            document.UpgradeRequested += RaiseUpgrade;
            document.ShipRequested += RaiseShip;
            document.ShipPreviewRequested += RaiseShipPreview;
            document.ShipPreviewEnded += RaiseShipPreviewEnded;
            document.TutorialDismissed += RaiseTutorialDismissed;
            document.TutorialOpenRequested += RaiseTutorialOpenRequested;
            // Locale picks go to SelectLocale instead of a public event.
            document.LocaleSelected += SelectLocale;
        }

        private void DisposeDocument()
        {
            // Returns early when there is no document; otherwise it disposes the document and
            // clears both document and edgeMarkers.
            if (document == null)
            {
                return;
            }

            document.Dispose();
            document = null;
            edgeMarkers = null;
        }

        private void RefreshLocaleOptions(Locale selectedLocale)
        {
            if (document == null)
            {
                return;
            }

            var labels = new List<string>(UiLocaleCatalog.Count);
            // Builds one label per catalog entry in catalog order, so a label's position matches
            // the index used by FindIndex and GetCode. A code with no available locale shows the
            // raw code as its label.
            for (var index = 0; index < UiLocaleCatalog.Count; index++)
            {
                var code = UiLocaleCatalog.GetCode(index);
                var locale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier(code));
                labels.Add(locale?.LocaleName ?? code);
            }

            document.SetLocaleOptions(labels, UiLocaleCatalog.FindIndex(selectedLocale?.Identifier.Code));
        }

        private void SelectLocale(int index)
        {
            // Only the latest index is kept; a routine that is already waiting will apply this
            // value.
            pendingLocaleIndex = index;
            if (localeSelectionRoutine == null)
            {
                localeSelectionRoutine = StartCoroutine(ApplyPendingLocaleSelection());
            }
        }

        private IEnumerator ApplyPendingLocaleSelection()
        {
            // Waits one frame, so the locale change happens after the callback that raised
            // LocaleSelected has returned.
            yield return null;
            var index = pendingLocaleIndex;
            // The field is cleared before the change, so a pick raised while the locale switches
            // starts a new routine.
            localeSelectionRoutine = null;
            var locale = LocalizationSettings.AvailableLocales.GetLocale(
                new LocaleIdentifier(UiLocaleCatalog.GetCode(index)));
            // Skips unknown codes and the locale already selected, so a no-op pick raises no
            // SelectedLocaleChanged.
            if (locale != null &&
                LocalizationSettings.SelectedLocale != locale)
            {
                LocalizationSettings.SelectedLocale = locale;
            }
        }

        /// <summary>
        /// The Raise* methods relay document events to this component's events, so subscribers
        /// attach here once and keep working across reloads.
        /// </summary>
        private void RaiseFireControlToggle()
        {
            FireControlToggleRequested?.Invoke();
        }

        private void RaiseToggleUpgrades()
        {
            ToggleUpgradesRequested?.Invoke();
        }

        private void RaiseCloseUpgrades()
        {
            CloseUpgradesRequested?.Invoke();
        }

        private void RaiseContinue()
        {
            ContinueRequested?.Invoke();
        }

        private void RaiseLeaveSession()
        {
            LeaveSessionRequested?.Invoke();
        }

        private void RaiseQuit()
        {
            QuitRequested?.Invoke();
        }

        private void RaiseDevelopmentClose()
        {
            DevelopmentCloseRequested?.Invoke();
        }

        private void RaiseMajorPrimary()
        {
            MajorPrimaryRequested?.Invoke();
        }

        private void RaiseMajorExit()
        {
            MajorExitRequested?.Invoke();
        }

        private void RaiseUpgrade(PlayerUpgradeDefinition definition)
        {
            UpgradeRequested?.Invoke(definition);
        }

        private void RaiseShip(ShipDefinition definition)
        {
            ShipRequested?.Invoke(definition);
        }

        private void RaiseShipPreview(ShipDefinition definition)
        {
            ShipPreviewRequested?.Invoke(definition);
        }

        private void RaiseTutorialDismissed()
        {
            TutorialDismissed?.Invoke();
        }

        private void RaiseTutorialOpenRequested()
        {
            TutorialOpenRequested?.Invoke();
        }

        private void RaiseShipPreviewEnded()
        {
            ShipPreviewEnded?.Invoke();
        }
    }
}

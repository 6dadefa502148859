/*
 * Connects a UI Toolkit connection screen to its owner. The constructor looks up every named
 * element from the UXML and throws if one is missing. It builds the settings and tutorial
 * sub-documents and registers the callbacks. The owner pushes state in through Apply with a
 * presentation snapshot and through setters for choices, metadata and status. User actions come
 * back out as events. Apply, the focus handling, the locale handlers and Dispose share mutable
 * flags: formEditable, canCancel, settingsVisible, synchronizingLocaleSelection, knownLocaleIndex
 * and suppressAutomaticKeyboardFocus.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    public sealed class ConnectionScreenDocument : IDisposable
    {
        /// <summary>
        /// Every show and hide goes through SetShown, which toggles this USS class rather than
        /// writing display styles directly.
        /// </summary>
        private const string HiddenClass = "is-hidden";
        /// <summary>
        /// ApplyStatusTone removes all three tone classes before adding one, so the label and the
        /// status element each carry exactly one tone at a time.
        /// </summary>
        private const string NeutralStatusClass = "status--neutral";
        private const string WarningStatusClass = "status--warning";
        private const string NegativeStatusClass = "status--negative";

        private readonly IUiTextResolver textResolver;
        private readonly VisualElement screen;
        private readonly VisualElement connectionPanel;
        private readonly VisualElement settingsHost;
        private readonly SettingsPanelDocument settings;
        private readonly Button settingsOpenButton;
        /// <summary>
        /// While true, SetSettingsVisible also holds ClientInputActions.GameplayBlocked on, and
        /// Dispose releases that block if the panel is still open.
        /// </summary>
        private bool settingsVisible;
        private readonly VisualElement form;
        private readonly VisualElement pendingActions;
        private readonly VisualElement developmentTools;
        private readonly TextField playerNameInput;
        private readonly TextField groupKeyInput;
        private readonly DropdownField arenaDropdown;
        private readonly Label arenaLabel;
        private readonly DropdownField localeDropdown;
        private readonly Label subtitleLabel;
        private readonly Label playerNameLabel;
        private readonly Label groupKeyLabel;
        private readonly VisualElement statusElement;
        private readonly Label statusCaption;
        private readonly Label developmentTitle;
        private readonly Label statusLabel;
        private readonly Label serverStatusLabel;
        private readonly Label teamLabel;
        private readonly Label submittedGroupKeyLabel;
        private readonly Label productNameLabel;
        private readonly Label buildServerLabel;
        private readonly Button connectButton;
        private readonly Button hostButton;
        private readonly Button cancelButton;
        private readonly Button createGroupKeyButton;
        private readonly Button clearGroupKeyButton;
        private readonly Button copyGroupKeyButton;
        private readonly Button joinAnyTeamButton;
        private readonly Button retryAdmissionButton;
        private readonly Button reconnectButton;
        private readonly Button quitButton;
        private readonly VisualElement alphaNoticeDetails;
        private readonly Label alphaNoticeTitle;
        private readonly Label alphaNoticeBody;
        private readonly Button alphaNoticeAcknowledgeButton;
        private readonly FirstRunTutorialDocument tutorial;
        private readonly Button alphaNoticeOpenButton;
        /// <summary>
        /// Fixed at construction. It gates both the development tools section and the host button
        /// in Apply.
        /// </summary>
        private readonly bool developmentToolsAvailable;

        /// <summary>
        /// Holds CanEditForm from the previous Apply so the next Apply can detect the switch from
        /// non-editable to editable.
        /// </summary>
        private bool formEditable;
        /// <summary>
        /// Set when the form becomes editable and cleared by HandlePanelPointerDown once the user
        /// presses inside a string field.
        /// </summary>
        private bool suppressAutomaticKeyboardFocus;
        private bool canCancel;
        /// <summary>
        /// While set, HandleLocaleChanged ignores every change event, so programmatic selection is
        /// not reported back as a user choice.
        /// </summary>
        private bool synchronizingLocaleSelection;
        private string endpointText = string.Empty;
        /// <summary>
        /// Holds the locale index last applied or reported, or -1 when there are no choices. It
        /// filters out repeated notifications for the same index.
        /// </summary>
        private int knownLocaleIndex = -1;
        public ConnectionScreenDocument(
            VisualElement root,
            IUiTextResolver textResolver,
            bool developmentToolsAvailable)
        {
            if (root == null)
            {
                throw new ArgumentNullException(nameof(root));
            }

            // The root is stretched to fill its parent. With picking ignored, presses on areas not
            // covered by child elements are not caught by the root itself.
            root.style.flexGrow = 1f;
            root.style.width = Length.Percent(100f);
            root.style.height = Length.Percent(100f);
            root.pickingMode = PickingMode.Ignore;

            this.textResolver = textResolver ?? throw new ArgumentNullException(nameof(textResolver));
            this.developmentToolsAvailable = developmentToolsAvailable;
            // RegisterCallbacks and RefreshLocalizedText run only after every Require below has
            // succeeded, because both touch nearly all of these fields.
            screen = Require<VisualElement>(root, "connectionScreen");
            connectionPanel = Require<VisualElement>(root, "connectionPanel");
            settingsHost = Require<VisualElement>(root, "hubSettingsPanel");
            settingsOpenButton = Require<Button>(root, "settingsOpenButton");
            settings = new SettingsPanelDocument(settingsHost, textResolver);
            // The panel's own close request goes through CloseSettings, which does not save,
            // unlike CloseSettingsFromInput.
            settings.CloseRequested += CloseSettings;
            // The settings panel starts hidden while settingsVisible is false, so the two agree
            // from the start.
            SetShown(settingsHost, false);
            // Width changes re-evaluate the narrow-layout class while the settings panel is open.
            screen.RegisterCallback<GeometryChangedEvent>(HandleSettingsGeometry);
            form = Require<VisualElement>(root, "connectionForm");
            pendingActions = Require<VisualElement>(root, "pendingActions");
            developmentTools = Require<VisualElement>(root, "developmentTools");
            playerNameInput = Require<TextField>(root, "playerNameInput");
            groupKeyInput = Require<TextField>(root, "groupKeyInput");
            arenaDropdown = Require<DropdownField>(root, "arenaDropdown");
            arenaLabel = Require<Label>(root, "arenaLabel");
            // Unlike the other lookups, the locale dropdown is searched under the settings host
            // rather than the whole root.
            localeDropdown = Require<DropdownField>(settingsHost, "settingsLocaleDropdown");
            subtitleLabel = Require<Label>(root, "subtitleLabel");
            playerNameLabel = Require<Label>(root, "playerNameLabel");
            groupKeyLabel = Require<Label>(root, "groupKeyLabel");
            statusElement = Require<VisualElement>(root, "connectionStatus");
            statusCaption = Require<Label>(root, "statusCaption");
            developmentTitle = Require<Label>(root, "developmentTitle");
            statusLabel = Require<Label>(root, "statusLabel");
            serverStatusLabel = Require<Label>(root, "serverStatusLabel");
            teamLabel = Require<Label>(root, "teamLabel");
            submittedGroupKeyLabel = Require<Label>(root, "submittedGroupKeyLabel");
            productNameLabel = Require<Label>(root, "productNameLabel");
            buildServerLabel = Require<Label>(root, "buildServerLabel");
            connectButton = Require<Button>(root, "connectButton");
            hostButton = Require<Button>(root, "hostButton");
            cancelButton = Require<Button>(root, "cancelButton");
            createGroupKeyButton = Require<Button>(root, "createGroupKeyButton");
            clearGroupKeyButton = Require<Button>(root, "clearGroupKeyButton");
            copyGroupKeyButton = Require<Button>(root, "copyGroupKeyButton");
            joinAnyTeamButton = Require<Button>(root, "joinAnyTeamButton");
            retryAdmissionButton = Require<Button>(root, "retryAdmissionButton");
            reconnectButton = Require<Button>(root, "reconnectButton");
            quitButton = Require<Button>(root, "quitButton");
            alphaNoticeDetails = Require<VisualElement>(root, "alphaNoticeDetails");
            alphaNoticeTitle = Require<Label>(root, "alphaNoticeTitle");
            alphaNoticeBody = Require<Label>(root, "alphaNoticeBody");
            alphaNoticeAcknowledgeButton = Require<Button>(root, "alphaNoticeAcknowledgeButton");
            tutorial = new FirstRunTutorialDocument(root, textResolver);
            // Tutorial events are re-raised under this document's own events, so the owner
            // subscribes only here.
            tutorial.Dismissed += RaiseTutorialDismissed;
            tutorial.OpenRequested += RaiseTutorialOpenRequested;
            alphaNoticeOpenButton = Require<Button>(root, "alphaNoticeOpenButton");
            // The alpha notice starts expanded. The owner can collapse it with
            // SetAlphaNoticeExpanded.
            SetAlphaNoticeExpanded(true);
            SetShown(developmentTools, developmentToolsAvailable);
            RegisterCallbacks();
            // This sets the connect button to the plain Connect text. A later Apply may replace it
            // with the join-team wording.
            RefreshLocalizedText();
        }

        public event Action ConnectRequested;
        public event Action<int> ArenaSelected;
        public event Action HostRequested;
        public event Action CancelRequested;
        public event Action CreateGroupKeyRequested;
        public event Action ClearGroupKeyRequested;
        public event Action CopyGroupKeyRequested;
        public event Action JoinAnyTeamRequested;
        public event Action RetryAdmissionRequested;
        public event Action ReconnectRequested;
        public event Action QuitRequested;
        public event Action TutorialDismissed;
        public event Action TutorialOpenRequested;
        public event Action AlphaNoticeAcknowledged;
        public bool IsAlphaNoticeExpanded { get; private set; }

        public event Action KeyboardFocusReleaseRequested;
        public event Action<int> LocaleSelected;

        /// <summary>
        /// Both flags are required, so suppression stops as soon as Apply hides the form, even if
        /// the flag itself is still set.
        /// </summary>
        public bool SuppressesAutomaticKeyboardFocus =>
            suppressAutomaticKeyboardFocus && formEditable;

        public bool IsSettingsVisible => settingsVisible;

        public string EndpointText
        {
            get => endpointText;
            // Null is stored as empty, so the getter never returns null.
            set => endpointText = value ?? string.Empty;
        }

        /// <summary>
        /// Replaces the arena list only when its content differs, hides the dropdown and its label
        /// when the list is empty, and sets the selection without raising ArenaSelected.
        /// </summary>
        public void SetArenaChoices(IList<string> choices, int selectedIndex)
        {
            SynchronizeChoices(arenaDropdown.choices, choices);
            bool hasChoices = arenaDropdown.choices.Count > 0;
            SetShown(arenaDropdown, hasChoices);
            SetShown(arenaLabel, hasChoices);
            // An out-of-range index clears the selection instead of clamping it. With 3 choices,
            // selectedIndex 5 becomes -1 and the value becomes the empty string.
            int normalizedIndex = selectedIndex >= 0 && selectedIndex < arenaDropdown.choices.Count
                ? selectedIndex
                : -1;
            arenaDropdown.SetValueWithoutNotify(
                normalizedIndex >= 0 ? arenaDropdown.choices[normalizedIndex] : string.Empty);
        }

        public string PlayerNameText
        {
            get => playerNameInput.value ?? string.Empty;

            // Setting without notify keeps programmatic fills from raising change callbacks on the
            // field.
            set => playerNameInput.SetValueWithoutNotify(value ?? string.Empty);
        }

        public string GroupKeyText
        {
            get => groupKeyInput.value ?? string.Empty;
            set => groupKeyInput.SetValueWithoutNotify(value ?? string.Empty);
        }

        /// <summary>
        /// Applies one presentation snapshot: visibility of the form, buttons and labels, the
        /// status text and tone, and the team and key labels. The enablement flags it stores are
        /// read later by TryRequestCancel and the focus logic.
        /// </summary>
        public void Apply(in ConnectionScreenPresentation presentation)
        {
            // Computed before formEditable is overwritten, because it needs the previous value to
            // see the transition.
            bool enteringEditableForm = presentation.CanEditForm && !formEditable;
            formEditable = presentation.CanEditForm;
            canCancel = presentation.CanCancel;
            // Hiding the overlay also closes an open settings panel, which releases the gameplay
            // input block.
            SetShown(screen, presentation.IsOverlayVisible); if (!presentation.IsOverlayVisible && settingsVisible) { CloseSettings(); }

            SetShown(form, presentation.CanEditForm);
            SetShown(pendingActions, presentation.ShouldShowPendingActions);
            SetShown(connectButton, presentation.CanStartFreshConnection);
            // The text is re-chosen on every Apply, so it overrides the plain Connect text written
            // by RefreshLocalizedText.
            connectButton.text = Resolve(
                presentation.CanChangeTeam
                    ? UiTextKey.ConnectionJoinTeam
                    : UiTextKey.ConnectionConnect);
            // Development hosting is offered only when a fresh connection is possible and
            // development tools were enabled at construction.
            SetShown(hostButton, presentation.CanStartFreshConnection && developmentToolsAvailable);
            SetShown(cancelButton, presentation.CanCancel);
            SetShown(joinAnyTeamButton, presentation.CanJoinAnyTeam);
            SetShown(retryAdmissionButton, presentation.CanRetryAdmission);
            SetShown(reconnectButton, presentation.CanReconnect);
            SetShown(copyGroupKeyButton, !string.IsNullOrEmpty(presentation.SubmittedGroupKey));
            SetShown(teamLabel, !string.IsNullOrEmpty(presentation.Team));
            // The submitted-key label replaces the editable form while the form is locked. Its
            // text is still rewritten on every call.
            SetShown(submittedGroupKeyLabel, !presentation.CanEditForm);
            statusLabel.text = presentation.Status;
            ApplyStatusTone(presentation.StatusTone);
            teamLabel.text = string.IsNullOrEmpty(presentation.Team)
                ? string.Empty
                : Resolve(UiTextKey.ConnectionTeamFormat, presentation.Team);
            // An empty submitted key shows the "without group key" text instead of a formatted
            // empty key.
            submittedGroupKeyLabel.text = string.IsNullOrEmpty(presentation.SubmittedGroupKey)
                ? Resolve(UiTextKey.ConnectionWithoutGroupKey)
                : Resolve(UiTextKey.ConnectionSubmittedKeyFormat, presentation.SubmittedGroupKey);
            // This fires only on the transition. For CanEditForm values false, true, true across
            // three calls, only the second call turns on suppression and releases focus.
            if (enteringEditableForm)
            {
                suppressAutomaticKeyboardFocus = true;
                ReleaseAutomaticKeyboardFocus();
            }
        }

        /// <summary>
        /// Does nothing unless suppression is active and the form is editable. Otherwise it blurs
        /// whichever element currently holds focus in this panel and asks the owner, through the
        /// event, to release keyboard focus elsewhere.
        /// </summary>
        public void ReleaseAutomaticKeyboardFocus()
        {
            if (!SuppressesAutomaticKeyboardFocus)
            {
                return;
            }

            VisualElement focusedElement =
                screen.panel?.focusController?.focusedElement as VisualElement;
            focusedElement?.Blur();
            KeyboardFocusReleaseRequested?.Invoke();
        }

        public void SetApplicationMetadata(string productName, string version, string serverDisplayName)
        {
            productNameLabel.text = productName ?? string.Empty;
            // Version and server name are formatted by ApplicationMetadataText, not here.
            buildServerLabel.text = ApplicationMetadataText.Format(version, serverDisplayName);
        }

        public void SetServerStatus(string value)
        {
            serverStatusLabel.text = value ?? string.Empty;
        }

        public void SetConnectEnabled(bool enabled)
        {
            // This only changes enabled state. Whether the button is shown is decided separately
            // by Apply.
            connectButton.SetEnabled(enabled);
        }

        /// <summary>
        /// The guard is saved and restored rather than reset to false. The nested SetSelectedLocale
        /// uses the same pattern, so the inner call does not clear the outer guard early. The
        /// finally block restores it even if an exception is thrown.
        /// </summary>
        public void SetLocaleOptions(IList<string> choices, int selectedIndex)
        {
            bool previousSynchronization = synchronizingLocaleSelection;
            synchronizingLocaleSelection = true;
            try
            {
                SynchronizeChoices(localeDropdown.choices, choices);
                SetSelectedLocale(selectedIndex);
            }
            finally
            {
                synchronizingLocaleSelection = previousSynchronization;
            }
        }

        public void SetSelectedLocale(int selectedIndex)
        {
            // Unlike the arena list, an out-of-range locale index falls back to the first entry.
            // With 4 choices, -1 becomes 0.
            int normalizedIndex = selectedIndex >= 0 && selectedIndex < localeDropdown.choices.Count
                ? selectedIndex
                : 0;
            // Recording the applied index means a later user pick of that same entry is not
            // reported again. With no choices it becomes -1 and the value is cleared.
            knownLocaleIndex = localeDropdown.choices.Count == 0 ? -1 : normalizedIndex;
            bool previousSynchronization = synchronizingLocaleSelection;
            synchronizingLocaleSelection = true;
            try
            {
                localeDropdown.SetValueWithoutNotify(
                    localeDropdown.choices.Count == 0
                        ? string.Empty
                        : localeDropdown.choices[normalizedIndex]);
            }
            finally
            {
                synchronizingLocaleSelection = previousSynchronization;
            }
        }

        public void SetTutorial(FirstRunTutorialStep step, bool expanded)
        {
            tutorial.Apply(step, expanded);
        }

        /// <summary>
        /// Re-resolves every static text through the resolver, including the settings panel and the
        /// tutorial, so it should be called after a locale change.
        /// </summary>
        public void RefreshLocalizedText()
        {
            settings.RefreshLocalizedText();
            settingsOpenButton.text = Resolve(UiTextKey.SettingsOpen);
            subtitleLabel.text = Resolve(UiTextKey.ConnectionSubtitle);
            arenaLabel.text = Resolve(UiTextKey.ConnectionServerLabel);
            playerNameLabel.text = Resolve(UiTextKey.ConnectionPlayerNameLabel);
            groupKeyLabel.text = Resolve(UiTextKey.ConnectionGroupKeyLabel);
            statusCaption.text = Resolve(UiTextKey.ConnectionStatusLabel);
            // Only a blank server status gets the unavailable text, so a value already set by
            // SetServerStatus is not overwritten here.
            if (string.IsNullOrEmpty(serverStatusLabel.text))
            {
                serverStatusLabel.text = Resolve(UiTextKey.ConnectionServerStatusUnavailable);
            }

            developmentTitle.text = Resolve(UiTextKey.ConnectionDevelopmentTools);
            localeDropdown.label = Resolve(UiTextKey.LanguageLabel);
            playerNameInput.textEdition.placeholder =
                Resolve(UiTextKey.ConnectionOptionalPlaceholder);
            groupKeyInput.textEdition.placeholder =
                Resolve(UiTextKey.ConnectionOptionalPlaceholder);
            // This resets the button to Connect, so the join-team wording returns only on the next
            // Apply.
            connectButton.text = Resolve(UiTextKey.ConnectionConnect);
            hostButton.text = Resolve(UiTextKey.ConnectionHostDevelopment);
            cancelButton.text = Resolve(UiTextKey.ConnectionCancel);
            createGroupKeyButton.text = Resolve(UiTextKey.ConnectionCreateKey);
            clearGroupKeyButton.text = Resolve(UiTextKey.ConnectionClear);
            copyGroupKeyButton.text = Resolve(UiTextKey.ConnectionCopyKey);
            joinAnyTeamButton.text = Resolve(UiTextKey.ConnectionJoinAnyTeam);
            retryAdmissionButton.text = Resolve(UiTextKey.ConnectionRetryAdmission);
            reconnectButton.text = Resolve(UiTextKey.ConnectionReconnect);
            quitButton.text = Resolve(UiTextKey.ActionQuitGame);
            alphaNoticeTitle.text = Resolve(UiTextKey.AlphaNoticeTitle);
            alphaNoticeBody.text = Resolve(UiTextKey.AlphaNoticeBody);
            alphaNoticeAcknowledgeButton.text = Resolve(UiTextKey.AlphaNoticeAcknowledge);
            tutorial.RefreshLocalizedText();
            alphaNoticeOpenButton.text = Resolve(UiTextKey.AlphaNoticeOpen);
        }

        /// <summary>
        /// The details and the open button are always in opposite states, and IsAlphaNoticeExpanded
        /// mirrors which one is shown.
        /// </summary>
        public void SetAlphaNoticeExpanded(bool expanded)
        {
            IsAlphaNoticeExpanded = expanded;
            SetShown(alphaNoticeDetails, expanded);
            SetShown(alphaNoticeOpenButton, !expanded);
        }

        private void AcknowledgeAlphaNotice()
        {
            // The notice is collapsed before AlphaNoticeAcknowledged is raised, so handlers
            // already see IsAlphaNoticeExpanded as false.
            SetAlphaNoticeExpanded(false);
            AlphaNoticeAcknowledged?.Invoke();
        }

        private void OpenAlphaNotice() =>
            SetAlphaNoticeExpanded(true);

        /// <summary>
        /// Reads canCancel from the last Apply. It returns true only when CancelRequested was
        /// actually raised, which lets callers decide whether the input was consumed.
        /// </summary>
        public bool TryRequestCancel()
        {
            if (!canCancel)
            {
                return false;
            }

            RaiseCancel();
            return true;
        }

        /// <summary>
        /// Mirrors the constructor and RegisterCallbacks subscription for subscription, and also
        /// disposes the settings and tutorial sub-documents.
        /// </summary>
        public void Dispose()
        {
            settings.CloseRequested -= CloseSettings;
            settings.Dispose();
            settingsOpenButton.clicked -= ToggleSettings;
            screen.UnregisterCallback<GeometryChangedEvent>(HandleSettingsGeometry);
            // Without this, closing the screen with settings open would leave gameplay input
            // blocked.
            if (settingsVisible) { ClientInputActions.GameplayBlocked = false; }
            tutorial.Dismissed -= RaiseTutorialDismissed;
            tutorial.OpenRequested -= RaiseTutorialOpenRequested;
            tutorial.Dispose();
            connectButton.clicked -= RaiseConnect;
            hostButton.clicked -= RaiseHost;
            cancelButton.clicked -= RaiseCancel;
            createGroupKeyButton.clicked -= RaiseCreateGroupKey;
            clearGroupKeyButton.clicked -= RaiseClearGroupKey;
            copyGroupKeyButton.clicked -= RaiseCopyGroupKey;
            joinAnyTeamButton.clicked -= RaiseJoinAnyTeam;
            retryAdmissionButton.clicked -= RaiseRetryAdmission;
            reconnectButton.clicked -= RaiseReconnect;
            quitButton.clicked -= RaiseQuit;
            alphaNoticeAcknowledgeButton.clicked -= AcknowledgeAlphaNotice;
            alphaNoticeOpenButton.clicked -= OpenAlphaNotice;
            localeDropdown.UnregisterValueChangedCallback(HandleLocaleChanged);
            arenaDropdown.UnregisterValueChangedCallback(HandleArenaChanged);
            // The trickle-down phase must match the one used at registration, or the pointer
            // callback stays attached.
            screen.UnregisterCallback<PointerDownEvent>(
                HandlePanelPointerDown,
                TrickleDown.TrickleDown);
            screen.UnregisterCallback<NavigationCancelEvent>(HandleNavigationCancel);
        }

        /// <summary>
        /// Called once from the constructor. A second call would add every handler again, because
        /// += on these delegates does not deduplicate.
        /// </summary>
        private void RegisterCallbacks()
        {
            settingsOpenButton.clicked += ToggleSettings;
            connectButton.clicked += RaiseConnect;
            hostButton.clicked += RaiseHost;
            cancelButton.clicked += RaiseCancel;
            createGroupKeyButton.clicked += RaiseCreateGroupKey;
            clearGroupKeyButton.clicked += RaiseClearGroupKey;
            copyGroupKeyButton.clicked += RaiseCopyGroupKey;
            joinAnyTeamButton.clicked += RaiseJoinAnyTeam;
            retryAdmissionButton.clicked += RaiseRetryAdmission;
            reconnectButton.clicked += RaiseReconnect;
            quitButton.clicked += RaiseQuit;
            alphaNoticeAcknowledgeButton.clicked += AcknowledgeAlphaNotice;
            alphaNoticeOpenButton.clicked += OpenAlphaNotice;
            localeDropdown.RegisterValueChangedCallback(HandleLocaleChanged);
            arenaDropdown.RegisterValueChangedCallback(HandleArenaChanged);
            // Registered in the trickle-down phase, so the screen sees each press before the
            // pressed child handles it.
            screen.RegisterCallback<PointerDownEvent>(
                HandlePanelPointerDown,
                TrickleDown.TrickleDown);
            screen.RegisterCallback<NavigationCancelEvent>(HandleNavigationCancel);
        }

        private void ToggleSettings() => SetSettingsVisible(!settingsVisible);
        private void CloseSettings() => SetSettingsVisible(false);
        /// <summary>
        /// Saves client settings before closing and does nothing when the panel is already closed.
        /// This is the path used by the navigation-cancel handling.
        /// </summary>
        public void CloseSettingsFromInput()
        {
            if (!settingsVisible) return;
            ClientGameSettings.Save();
            SetSettingsVisible(false);
        }
        /// <summary>
        /// Visibility, the gameplay input block and the narrow-layout class are updated together,
        /// so they cannot drift apart.
        /// </summary>
        private void SetSettingsVisible(bool visible)
        {
            settingsVisible = visible;
            SetShown(settingsHost, visible);
            ClientInputActions.GameplayBlocked = visible;
            UpdateSettingsLayout();
        }
        private void HandleSettingsGeometry(GeometryChangedEvent evt) => UpdateSettingsLayout();
        private void UpdateSettingsLayout()
        {
            const float smallLimit = 680f;
            // The narrow class applies only with settings open and a screen under 680 wide. At
            // width 600 it is added; at 800, or with settings closed, it is removed. A width of
            // NaN compares false and counts as wide.
            bool small = settingsVisible && screen.resolvedStyle.width < smallLimit;
            screen.EnableInClassList("connection-screen--settings-small", small);
        }

        /// <summary>
        /// Reports a locale only for a real user change. It skips changes during synchronization, a
        /// value that matches no choice (index -1) and a repeat of the known index. For example,
        /// picking index 2 when 2 is already known raises nothing.
        /// </summary>
        private void HandleLocaleChanged(ChangeEvent<string> evt)
        {
            if (synchronizingLocaleSelection)
            {
                return;
            }

            int selectedIndex = localeDropdown.index;
            if (selectedIndex < 0 || selectedIndex == knownLocaleIndex)
            {
                return;
            }

            knownLocaleIndex = selectedIndex;
            LocaleSelected?.Invoke(selectedIndex);
        }

        private void HandleArenaChanged(ChangeEvent<string> evt)
        {
            // Unlike the locale handler, there is no known-index filter here, so every change to a
            // valid index is reported.
            int selectedIndex = arenaDropdown.index;
            if (selectedIndex >= 0)
            {
                ArenaSelected?.Invoke(selectedIndex);
            }
        }

        /// <summary>
        /// An open settings panel takes precedence: cancel first closes and saves it. Only then is
        /// a connection cancel attempted. Propagation stops only when one of these handled the
        /// event, so otherwise it continues upward.
        /// </summary>
        private void HandleNavigationCancel(NavigationCancelEvent navigationEvent)
        {
            if (settingsVisible)
            {
                CloseSettingsFromInput();
                navigationEvent.StopPropagation();
                return;
            }

            if (TryRequestCancel())
            {
                navigationEvent.StopPropagation();
            }
        }

        private void ApplyStatusTone(ConnectionStatusTone tone)
        {
            statusLabel.RemoveFromClassList(NeutralStatusClass);
            statusLabel.RemoveFromClassList(WarningStatusClass);
            statusLabel.RemoveFromClassList(NegativeStatusClass);
            statusElement.RemoveFromClassList(NeutralStatusClass);
            statusElement.RemoveFromClassList(WarningStatusClass);
            statusElement.RemoveFromClassList(NegativeStatusClass);

            // Neutral is also the fallback for any tone not matched below.
            string toneClass = tone switch
            {
                ConnectionStatusTone.Warning => WarningStatusClass,
                ConnectionStatusTone.Negative => NegativeStatusClass,
                _ => NeutralStatusClass
            };

            statusLabel.AddToClassList(toneClass);
            statusElement.AddToClassList(toneClass);
        }

        /// <summary>
        /// The arguments array is passed straight through to the resolver, which fills the format
        /// keys used by Apply.
        /// </summary>
        private string Resolve(UiTextKey key, params object[] arguments) =>
            textResolver.Resolve(key, arguments);

        /// <summary>
        /// Looks up the first descendant with this name and type, and throws with both in the
        /// message if it is absent. A UXML mismatch therefore fails at construction instead of
        /// later as a null reference.
        /// </summary>
        private static T Require<T>(VisualElement root, string name)
            where T : VisualElement
        {
            T element = root.Q<T>(name);
            if (element == null)
            {
                throw new InvalidOperationException(
                    $"Connection screen UXML misses required {typeof(T).Name} '{name}'.");
            }

            return element;
        }

        private static void SetShown(VisualElement element, bool shown)
        {
            element.EnableInClassList(HiddenClass, !shown);
        }

        /// <summary>
        /// Rewrites the target list only when its content differs by ordinal comparison, so
        /// repeated calls with equal lists leave the dropdown untouched. A null source empties the
        /// target. For example, target [a,b] and source [a,c] produce a clear followed by adding a
        /// and c.
        /// </summary>
        private static void SynchronizeChoices(
            IList<string> target,
            IList<string> source)
        {
            // Same-list input must return here, because clearing the target would also empty the
            // source before it is copied.
            if (ReferenceEquals(target, source))
            {
                return;
            }

            if (source != null && target.Count == source.Count)
            {
                bool equal = true;
                for (int index = 0; index < source.Count; index++)
                {
                    if (!string.Equals(
                            target[index],
                            source[index],
                            StringComparison.Ordinal))
                    {
                        equal = false;
                        break;
                    }
                }

                if (equal)
                {
                    return;
                }
            }

            target.Clear();
            if (source == null)
            {
                return;
            }

            for (int index = 0; index < source.Count; index++)
            {
                target.Add(source[index]);
            }
        }

        private void RaiseConnect() => ConnectRequested?.Invoke();

        private void RaiseHost() => HostRequested?.Invoke();

        private void RaiseCancel() => CancelRequested?.Invoke();

        private void RaiseCreateGroupKey() => CreateGroupKeyRequested?.Invoke();

        private void RaiseClearGroupKey() => ClearGroupKeyRequested?.Invoke();

        private void RaiseCopyGroupKey() => CopyGroupKeyRequested?.Invoke();

        private void RaiseJoinAnyTeam() => JoinAnyTeamRequested?.Invoke();

        private void RaiseRetryAdmission() => RetryAdmissionRequested?.Invoke();

        private void RaiseReconnect() => ReconnectRequested?.Invoke();

        private void RaiseTutorialDismissed() => TutorialDismissed?.Invoke();

        private void RaiseTutorialOpenRequested() => TutorialOpenRequested?.Invoke();

        private void RaiseQuit() => QuitRequested?.Invoke();

        /// <summary>
        /// Walks from the pressed element up toward the screen. If any element on that path is a
        /// string field, such as a text field or dropdown, the user has chosen to type or select,
        /// so automatic focus suppression ends. Presses on buttons or empty space leave suppression
        /// on.
        /// </summary>
        private void HandlePanelPointerDown(PointerDownEvent pointerDown)
        {
            for (VisualElement current = pointerDown.target as VisualElement;
                 current != null && current != screen;
                 current = current.parent)
            {
                if (current is BaseField<string>)
                {
                    suppressAutomaticKeyboardFocus = false;
                    return;
                }
            }
        }
    }
}

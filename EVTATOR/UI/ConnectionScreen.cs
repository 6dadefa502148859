/*
 * Turns connection flags into what a connection overlay shows, and hosts that overlay on a UI
 * Toolkit panel. ConnectionScreenStateResolver picks a screen state from the connection flags, and
 * ConnectionScreenPresentation pairs that state with status text and the allowed actions, then
 * derives overlay visibility, form editability and status tone from them. ConnectionScreenView
 * keeps a copy of every value it receives, because PanelRenderer can rebuild the visual tree at
 * any time; each rebuild creates a new ConnectionScreenDocument, refills it from those copies and
 * re-raises its events as the view's own. The view also advances the first-run tutorial from
 * movement input, stores the tutorial and alpha-notice flags, and applies locale picks one frame
 * later. ConnectionStatusFormatter builds localized status lines, FirstRunTutorialDocument toggles
 * the tutorial elements, and GameUiEscapePolicy decides what Escape does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;


namespace EVTATOR.UI
{
    public readonly struct ConnectionScreenPresentation
    {
        /// <summary>
        /// Null strings become empty, so readers never need null checks; canChangeTeam is false
        /// unless passed.
        /// </summary>
        public ConnectionScreenPresentation(
            ConnectionScreenState state,
            string status,
            string team,
            string submittedGroupKey,
            bool canCancel,
            bool canJoinAnyTeam,
            bool canRetryAdmission,
            bool canReconnect,
            bool canChangeTeam = false)
        {
            State = state;
            Status = status ?? string.Empty;
            Team = team ?? string.Empty;
            SubmittedGroupKey = submittedGroupKey ?? string.Empty;
            CanCancel = canCancel;
            CanJoinAnyTeam = canJoinAnyTeam;
            CanRetryAdmission = canRetryAdmission;
            CanReconnect = canReconnect;
            CanChangeTeam = canChangeTeam;
        }

        public ConnectionScreenState State { get; }
        public string Status { get; }
        public string Team { get; }
        public string SubmittedGroupKey { get; }
        public bool CanCancel { get; }
        public bool CanJoinAnyTeam { get; }
        public bool CanRetryAdmission { get; }
        public bool CanReconnect { get; }
        public bool CanChangeTeam { get; }

        /// <summary>
        /// The overlay stays up in every state except Connected.
        /// </summary>
        public bool IsOverlayVisible => State != ConnectionScreenState.Connected;
        /// <summary>
        /// Only NotConnected, Cancelled and Failure leave the form open to edits; the in-progress
        /// states lock it.
        /// </summary>
        public bool CanEditForm => State == ConnectionScreenState.NotConnected ||
                                   State == ConnectionScreenState.Cancelled ||
                                   State == ConnectionScreenState.Failure;
        /// <summary>
        /// True only when the form is editable, neither join-any-team nor retry is offered, and
        /// reconnect is either not offered or a team change is allowed. Example: Failure with
        /// CanReconnect true and CanChangeTeam false gives false, so the screen offers reconnecting
        /// rather than a fresh connect.
        /// </summary>
        public bool CanStartFreshConnection => CanEditForm && (!CanReconnect || CanChangeTeam) &&
                                               !CanJoinAnyTeam && !CanRetryAdmission;
        /// <summary>
        /// Pending actions show while the overlay is up and either the form is locked or some
        /// recovery action is available. Example: NotConnected with every flag false gives false,
        /// so only the form appears.
        /// </summary>
        public bool ShouldShowPendingActions =>
            IsOverlayVisible &&
            (!CanEditForm || CanReconnect || CanCancel || CanJoinAnyTeam || CanRetryAdmission);

        /// <summary>
        /// Failure maps to negative, the three in-progress states map to warning, and any other
        /// state falls to neutral.
        /// </summary>
        public ConnectionStatusTone StatusTone => State switch
        {
            ConnectionScreenState.Failure => ConnectionStatusTone.Negative,
            ConnectionScreenState.Connecting => ConnectionStatusTone.Warning,
            ConnectionScreenState.AdmissionPending => ConnectionStatusTone.Warning,
            ConnectionScreenState.Reconnecting => ConnectionStatusTone.Warning,
            _ => ConnectionStatusTone.Neutral
        };
    }

    public static class ConnectionScreenStateResolver
    {
        /// <summary>
        /// Checks run in priority order, and the first match wins. Example: accepted and connected
        /// but isSessionPresentationReady false, no reconnect, an entity present and fallback
        /// NotConnected skips the first three checks and returns AdmissionPending.
        /// </summary>
        public static ConnectionScreenState Resolve(
            bool isAccepted,
            bool isConnected,
            bool isReconnecting,
            bool hasConnectionEntity,
            ConnectionScreenState fallbackState,
            bool isSessionPresentationReady = true)
        {
            // Connected needs acceptance, a live connection and a ready session presentation all
            // at once.
            if (isAccepted && isConnected && isSessionPresentationReady)
            {
                return ConnectionScreenState.Connected;
            }

            // A Cancelled or Failure fallback wins over any leftover connection entity. Example:
            // fallback Failure with an unconnected entity returns Failure, not Connecting. Only an
            // active reconnect overrides it.
            if (!isReconnecting && IsEditableTerminalState(fallbackState))
            {
                return fallbackState;
            }

            if (isReconnecting)
            {
                return ConnectionScreenState.Reconnecting;
            }

            // With no connection entity there is nothing in progress, so the caller's fallback,
            // such as NotConnected, stands.
            if (!hasConnectionEntity)
            {
                return fallbackState;
            }

            // A live connection that reaches this point was not accepted, or its session
            // presentation is not ready yet, so it waits for admission. Without a live connection
            // it is still connecting.
            return isConnected
                ? ConnectionScreenState.AdmissionPending
                : ConnectionScreenState.Connecting;
        }

        /// <summary>
        /// These are the states a connection attempt can end in that still leave the form open to
        /// edits.
        /// </summary>
        public static bool IsEditableTerminalState(ConnectionScreenState state)
        {
            return state == ConnectionScreenState.Cancelled ||
                   state == ConnectionScreenState.Failure;
        }
    }

    /// <summary>
    /// Owns no UI itself: every value set from outside is kept in a field and pushed into the
    /// current document, if there is one, so it survives each visual-tree reload.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(PanelRenderer))]
    public sealed class ConnectionScreenView : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Panel Renderer, загружающий visual tree панели подключения.")]
        private PanelRenderer panelRenderer;

        [SerializeField]
        [Tooltip("Микшер Master, Music, SFX и UI; параметры громкости открыты для runtime-настроек.")]
        private UnityEngine.Audio.AudioMixer gameAudioMixer;

        [SerializeField]
        [Tooltip("Глобальный post-process Volume, в котором настраивается интенсивность Bloom.")]
        private UnityEngine.Rendering.Volume postProcessVolume;

        /// <summary>
        /// Stores 1 once the alpha notice is acknowledged; a missing or zero value means the notice
        /// opens expanded.
        /// </summary>
        private const string AlphaNoticeAcknowledgedPreference =
            "evtator.ui.alpha-notice.acknowledged";
        /// <summary>
        /// Stays null until PanelRenderer's reload callback builds it, and is replaced on each
        /// reload, so every use checks for null.
        /// </summary>
        private ConnectionScreenDocument document;
        private bool alphaNoticeExpanded = true;
        private string endpointText = string.Empty;
        private string playerNameText = string.Empty;
        private string groupKeyText = string.Empty;
        private string productName = string.Empty;
        private string version = string.Empty;
        private string serverDisplayName = string.Empty;
        private string serverStatusText = string.Empty;
        /// <summary>
        /// Kept so a rebuilt document gets the last state. It is replayed only when hasPresentation
        /// is set, never as the default struct.
        /// </summary>
        private ConnectionScreenPresentation presentation;
        private bool hasPresentation;
        private bool connectEnabled = true;
        private readonly List<string> arenaChoices = new();
        /// <summary>
        /// Stays -1 until SetArenaChoices or a user pick sets it, and is passed to the document as
        /// given.
        /// </summary>
        private int selectedArenaIndex = -1;
        private bool documentSubscribed;
        private bool panelCallbackRegistered;
        private Coroutine localeSelectionRoutine;
        /// <summary>
        /// Bumped on each document rebuild and each locale change, so outside code can compare
        /// values to tell that the displayed text was replaced.
        /// </summary>
        private uint presentationRevision;
        private FirstRunTutorialProgress tutorialProgress;
        private bool tutorialExpanded;
        /// <summary>
        /// Holds the latest locale pick. The coroutine reads it a frame later, so several picks
        /// within one frame collapse to the last.
        /// </summary>
        private int pendingLocaleIndex;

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

        public IUiTextResolver TextResolver => UnityUiTextResolver.Instance;
        public uint PresentationRevision => presentationRevision;
        /// <summary>
        /// False while no document exists.
        /// </summary>
        public bool SuppressesAutomaticKeyboardFocus =>
            document?.SuppressesAutomaticKeyboardFocus ?? false;

        /// <summary>
        /// The getter prefers the live document, which holds what the user typed; the setter
        /// updates both the copy and the document. The same pattern is used for the name and group
        /// key.
        /// </summary>
        public string EndpointText
        {
            get => document?.EndpointText ?? endpointText;
            set
            {
                endpointText = value ?? string.Empty;
                if (document != null)
                {
                    document.EndpointText = endpointText;
                }
            }
        }

        public string PlayerNameText
        {
            get => document?.PlayerNameText ?? playerNameText;
            set
            {
                playerNameText = value ?? string.Empty;
                if (document != null)
                {
                    document.PlayerNameText = playerNameText;
                }
            }
        }

        public string GroupKeyText
        {
            get => document?.GroupKeyText ?? groupKeyText;
            set
            {
                groupKeyText = value ?? string.Empty;
                if (document != null)
                {
                    document.GroupKeyText = groupKeyText;
                }
            }
        }

        /// <summary>
        /// The tutorial step is reloaded from storage each time the overlay is shown, so the screen
        /// reflects the stored step rather than the one loaded in Awake. The value is kept even
        /// without a document and replayed on the next rebuild.
        /// </summary>
        public void Apply(in ConnectionScreenPresentation value)
        {
            presentation = value;
            hasPresentation = true;
            if (value.IsOverlayVisible)
            {
                tutorialProgress = new FirstRunTutorialProgress(FirstRunTutorialStorage.LoadStep());
                tutorialExpanded = FirstRunTutorialStorage.LoadExpanded();
                document?.SetTutorial(tutorialProgress.Step, tutorialExpanded);
            }
            document?.Apply(value);
        }

        /// <summary>
        /// Null values become empty, and the values are kept for replay after a reload.
        /// </summary>
        public void SetApplicationMetadata(string applicationName, string applicationVersion, string publicServerName)
        {
            productName = applicationName ?? string.Empty;
            version = applicationVersion ?? string.Empty;
            serverDisplayName = publicServerName ?? string.Empty;
            document?.SetApplicationMetadata(productName, version, serverDisplayName);
        }
        public string Resolve(UiTextKey key, params object[] arguments) => TextResolver.Resolve(key, arguments);

        /// <summary>
        /// An empty or null value makes ApplyServerStatus show the localized "unavailable" text
        /// instead.
        /// </summary>
        public void SetServerStatus(string value)
        {
            serverStatusText = value ?? string.Empty;
            ApplyServerStatus();
        }

        public void SetConnectEnabled(bool enabled)
        {
            connectEnabled = enabled;
            document?.SetConnectEnabled(enabled);
        }

        /// <summary>
        /// Copies the items into the view's own list so the replay after a reload does not depend
        /// on the caller's list; null yields an empty list.
        /// </summary>
        public void SetArenaChoices(IList<string> choices, int selectedIndex)
        {
            arenaChoices.Clear();
            if (choices != null)
            {
                for (var index = 0; index < choices.Count; index++)
                {
                    arenaChoices.Add(choices[index]);
                }
            }
            selectedArenaIndex = selectedIndex;
            document?.SetArenaChoices(arenaChoices, selectedArenaIndex);
        }

        /// <summary>
        /// Loads the persisted tutorial state and alpha-notice flag before any document exists, so
        /// the first reload can apply them.
        /// </summary>
        private void Awake()
        {
            ClientGameSettings.Initialize(gameAudioMixer, postProcessVolume);
            tutorialProgress = new FirstRunTutorialProgress(FirstRunTutorialStorage.LoadStep());
            tutorialExpanded = FirstRunTutorialStorage.LoadExpanded();
            alphaNoticeExpanded = PlayerPrefs.GetInt(AlphaNoticeAcknowledgedPreference, 0) == 0;
            if (panelRenderer == null)
            {
                panelRenderer = GetComponent<PanelRenderer>();
            }
        }

        /// <summary>
        /// Waits one frame, then registers the reload callback again; RefreshPanelCallback
        /// unregisters first, so this call together with OnEnable's leaves one registration.
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;
            RefreshPanelCallback();
            if (!panelCallbackRegistered)
            {
                Debug.LogError("ConnectionScreenView requires a PanelRenderer.", this);
            }
        }

        private void Update()
        {
            // Menu closes settings only when no rebind is running or just finished this frame, so
            // the key pressed to bind an action does not also close the panel.
            if (document != null &&
                document.IsSettingsVisible &&
                !ClientInputActions.IsRebinding &&
                !ClientInputActions.RebindInputConsumedThisFrame &&
                ClientInputActions.Menu.WasPressedThisFrame())
            {
                document.CloseSettingsFromInput();
            }

            // Tutorial tracking runs only during the HubControls step while the overlay is
            // visible.
            if (tutorialProgress == null || tutorialProgress.Step != FirstRunTutorialStep.HubControls ||
                !hasPresentation || !presentation.IsOverlayVisible)
            {
                return;
            }

            // Movement counts only when the stick or keys give a nonzero vector and gameplay input
            // is neither blocked nor being rebound.
            var movementRequested = ClientInputActions.Move.ReadValue<Vector2>().sqrMagnitude > 0f &&
                !ClientInputActions.GameplayBlocked && !ClientInputActions.IsRebinding;
            var previous = tutorialProgress.Step;
            tutorialProgress.ObserveHubMovement(movementRequested);
            // Saves and redraws only when the step actually changed, not on every frame.
            if (tutorialProgress.Step != previous)
            {
                FirstRunTutorialStorage.SaveStep(tutorialProgress.Step);
                document?.SetTutorial(tutorialProgress.Step, tutorialExpanded);
            }
        }

        /// <summary>
        /// Subscribing here covers re-enabling after a reload; if no document exists yet,
        /// HandleUiReload subscribes later.
        /// </summary>
        private void OnEnable()
        {
            RefreshPanelCallback();
            SubscribeDocument();
            LocalizationSettings.SelectedLocaleChanged += HandleSelectedLocaleChanged;
        }

        private void LateUpdate()
        {
            // Runs every frame after Update so any focus the document took automatically is handed
            // back.
            document?.ReleaseAutomaticKeyboardFocus();
        }

        /// <summary>
        /// Stops a queued locale switch so it cannot run while disabled; that pending pick is
        /// dropped.
        /// </summary>
        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= HandleSelectedLocaleChanged;
            if (localeSelectionRoutine != null)
            {
                StopCoroutine(localeSelectionRoutine);
                localeSelectionRoutine = null;
            }
            UnsubscribeDocument();
        }

        private void OnDestroy()
        {
            if (panelRenderer != null && panelCallbackRegistered)
            {
                panelRenderer.UnregisterUIReloadCallback(HandleUiReload);
            }

            DisposeDocument();
        }

        /// <summary>
        /// Looks up PanelRenderer again if it is missing and returns quietly when none exists;
        /// Start turns that case into an error.
        /// </summary>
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

            // Unregisters before registering so repeated calls never leave two callbacks.
            if (panelCallbackRegistered)
            {
                panelRenderer.UnregisterUIReloadCallback(HandleUiReload);
            }

            panelCallbackRegistered = true;
            panelRenderer.RegisterUIReloadCallback(HandleUiReload);
        }

        /// <summary>
        /// Called by PanelRenderer with each new visual tree. The old document is disposed first so
        /// its user-typed text is copied into the fields that the replay below then writes into the
        /// new one.
        /// </summary>
        private void HandleUiReload(PanelRenderer _, VisualElement root, int __)
        {
            if (root == null)
            {
                Debug.LogError("PanelRenderer returned an empty connection visual tree.", this);
                return;
            }

            DisposeDocument();
            // DevelopmentToolsAvailable is fixed at false here.
            document = new ConnectionScreenDocument(
                root,
                TextResolver,
                DevelopmentToolsAvailable);
            presentationRevision++;
            document.SetTutorial(tutorialProgress.Step, tutorialExpanded);
            document.SetAlphaNoticeExpanded(alphaNoticeExpanded);
            // While disabled the document stays unsubscribed; OnEnable subscribes it later.
            if (isActiveAndEnabled)
            {
                SubscribeDocument();
            }
            document.EndpointText = endpointText;
            document.PlayerNameText = playerNameText;
            document.GroupKeyText = groupKeyText;
            document.SetArenaChoices(arenaChoices, selectedArenaIndex);
            document.SetConnectEnabled(connectEnabled);
            document.SetApplicationMetadata(productName, version, serverDisplayName);
            ApplyServerStatus();
            // Locale labels and the selected entry are rebuilt from the currently selected locale.
            RefreshLocaleOptions(LocalizationSettings.SelectedLocale);
            if (hasPresentation)
            {
                document.Apply(presentation);
            }
        }

        /// <summary>
        /// Copies the alpha-notice state and the three text fields out of the document before
        /// disposing it, so a reload keeps what the user typed.
        /// </summary>
        private void DisposeDocument()
        {
            if (document == null)
            {
                return;
            }
            alphaNoticeExpanded = document.IsAlphaNoticeExpanded;
            endpointText = document.EndpointText;
            playerNameText = document.PlayerNameText;
            groupKeyText = document.GroupKeyText;
            UnsubscribeDocument();
            document.Dispose();
            document = null;
        }

        /// <summary>
        /// The documentSubscribed flag stops double handlers when both OnEnable and HandleUiReload
        /// call this.
        /// </summary>
        private void SubscribeDocument()
        {
            if (document == null || documentSubscribed)
            {
                return;
            }
            document.ConnectRequested += RaiseConnect;
            document.ArenaSelected += RaiseArenaSelected;
            document.HostRequested += RaiseHost;
            document.CancelRequested += RaiseCancel;
            document.CreateGroupKeyRequested += RaiseCreateGroupKey;
            document.ClearGroupKeyRequested += RaiseClearGroupKey;
            document.CopyGroupKeyRequested += RaiseCopyGroupKey;
            document.JoinAnyTeamRequested += RaiseJoinAnyTeam;
            document.RetryAdmissionRequested += RaiseRetryAdmission;
            document.ReconnectRequested += RaiseReconnect;
            document.QuitRequested += RaiseQuit;
            document.TutorialDismissed += DismissTutorial;
            document.TutorialOpenRequested += OpenTutorial;
            document.AlphaNoticeAcknowledged += AcknowledgeAlphaNotice;
            document.KeyboardFocusReleaseRequested += ReleaseEventSystemKeyboardFocus;
            document.LocaleSelected += SelectLocale;
            documentSubscribed = true;
        }

        private void UnsubscribeDocument()
        {
            if (document == null || !documentSubscribed)
            {
                return;
            }
            document.ConnectRequested -= RaiseConnect;
            document.ArenaSelected -= RaiseArenaSelected;
            document.HostRequested -= RaiseHost;
            document.CancelRequested -= RaiseCancel;
            document.CreateGroupKeyRequested -= RaiseCreateGroupKey;
            document.ClearGroupKeyRequested -= RaiseClearGroupKey;
            document.CopyGroupKeyRequested -= RaiseCopyGroupKey;
            document.JoinAnyTeamRequested -= RaiseJoinAnyTeam;
            document.RetryAdmissionRequested -= RaiseRetryAdmission;
            document.ReconnectRequested -= RaiseReconnect;
            document.QuitRequested -= RaiseQuit;
            document.TutorialDismissed -= DismissTutorial;
            document.TutorialOpenRequested -= OpenTutorial;
            document.AlphaNoticeAcknowledged -= AcknowledgeAlphaNotice;
            document.KeyboardFocusReleaseRequested -= ReleaseEventSystemKeyboardFocus;
            document.LocaleSelected -= SelectLocale;
            documentSubscribed = false;
        }

        /// <summary>
        /// One label per catalog entry, in catalog order. A locale's display name is used when
        /// available, otherwise its raw code; the selected index comes from FindIndex on the
        /// current locale's code.
        /// </summary>
        private void RefreshLocaleOptions(Locale selectedLocale)
        {
            if (document == null)
            {
                return;
            }

            var labels = new List<string>(UiLocaleCatalog.Count);
            for (var index = 0; index < UiLocaleCatalog.Count; index++)
            {
                var code = UiLocaleCatalog.GetCode(index);
                var locale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier(code));
                labels.Add(locale?.LocaleName ?? code);
            }
            document.SetLocaleOptions(labels, UiLocaleCatalog.FindIndex(selectedLocale?.Identifier.Code));
        }

        /// <summary>
        /// Starts at most one coroutine; later picks in the same frame only overwrite
        /// pendingLocaleIndex.
        /// </summary>
        private void SelectLocale(int index)
        {
            pendingLocaleIndex = index;
            if (localeSelectionRoutine == null)
            {
                localeSelectionRoutine = StartCoroutine(ApplyPendingLocaleSelection());
            }
        }

        /// <summary>
        /// The routine field is cleared before the switch, so a pick made during the locale change
        /// starts a fresh routine. The locale is set only if it exists and differs from the current
        /// one.
        /// </summary>
        private IEnumerator ApplyPendingLocaleSelection()
        {
            yield return null;
            var targetIndex = pendingLocaleIndex;
            localeSelectionRoutine = null;
            var locale = LocalizationSettings.AvailableLocales.GetLocale(
                new LocaleIdentifier(UiLocaleCatalog.GetCode(targetIndex)));
            if (locale != null && LocalizationSettings.SelectedLocale != locale)
            {
                LocalizationSettings.SelectedLocale = locale;
            }
        }

        /// <summary>
        /// Bumps the revision, then re-resolves the document text and server status and marks the
        /// new locale in the selector.
        /// </summary>
        private void HandleSelectedLocaleChanged(Locale locale)
        {
            presentationRevision++;
            document?.RefreshLocalizedText();
            ApplyServerStatus();
            document?.SetSelectedLocale(UiLocaleCatalog.FindIndex(locale?.Identifier.Code));
        }

        private static bool DevelopmentToolsAvailable => false;
        private void RaiseConnect()
        {
            ConnectRequested?.Invoke();
        }

        /// <summary>
        /// Stores the pick first so a later reload replays the user's selection, then forwards it.
        /// </summary>
        private void RaiseArenaSelected(int index)
        {
            selectedArenaIndex = index;
            ArenaSelected?.Invoke(index);
        }

        private void RaiseHost()
        {
            HostRequested?.Invoke();
        }

        private void RaiseCancel()
        {
            CancelRequested?.Invoke();
        }

        private void RaiseCreateGroupKey()
        {
            CreateGroupKeyRequested?.Invoke();
        }

        private void RaiseClearGroupKey()
        {
            ClearGroupKeyRequested?.Invoke();
        }

        private void RaiseCopyGroupKey()
        {
            CopyGroupKeyRequested?.Invoke();
        }

        private void RaiseJoinAnyTeam()
        {
            JoinAnyTeamRequested?.Invoke();
        }

        private void RaiseRetryAdmission()
        {
            RetryAdmissionRequested?.Invoke();
        }

        private void RaiseReconnect()
        {
            ReconnectRequested?.Invoke();
        }

        private void RaiseQuit()
        {
            QuitRequested?.Invoke();
        }

        /// <summary>
        /// Only stores the flag; the tutorial document has already hidden its details itself.
        /// </summary>
        private void DismissTutorial()
        {
            tutorialExpanded = false;
            FirstRunTutorialStorage.SaveExpanded(false);
        }

        private void OpenTutorial()
        {
            tutorialExpanded = true;
            FirstRunTutorialStorage.SaveExpanded(true);
        }

        /// <summary>
        /// Saved at once, so the notice stays collapsed on later launches.
        /// </summary>
        private void AcknowledgeAlphaNotice()
        {
            alphaNoticeExpanded = false;
            PlayerPrefs.SetInt(AlphaNoticeAcknowledgedPreference, 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Clears the EventSystem selection to release keyboard focus; nothing happens when no
        /// EventSystem is current.
        /// </summary>
        private static void ReleaseEventSystemKeyboardFocus()
        {
            UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(null);
        }

        private void ApplyServerStatus()
        {
            if (document == null)
            {
                return;
            }

            // Falls back to the localized "unavailable" text when no status was set.
            var status = string.IsNullOrEmpty(serverStatusText)
                ? Resolve(UiTextKey.ConnectionServerStatusUnavailable)
                : serverStatusText;
            document.SetServerStatus(status);
        }
    }

    public static class ConnectionStatusFormatter
    {
        /// <summary>
        /// Without a resolver this returns the format key's name in brackets. Otherwise the
        /// localized kind, localized stage and detail (empty if null) fill the format string.
        /// </summary>
        public static string Format(
            IUiTextResolver resolver,
            ConnectionStatusKind kind,
            ConnectionStatusStage stage,
            string detail)
        {
            if (resolver == null)
            {
                return $"[{UiTextKey.ConnectionStatusFormat}]";
            }

            return resolver.Resolve(
                UiTextKey.ConnectionStatusFormat,
                resolver.Resolve(ResolveKind(kind)),
                resolver.Resolve(ResolveStage(stage)),
                detail ?? string.Empty);
        }

        /// <summary>
        /// Any unlisted kind maps to Information.
        /// </summary>
        private static UiTextKey ResolveKind(ConnectionStatusKind kind) => kind switch
        {
            ConnectionStatusKind.Progress => UiTextKey.ConnectionKindProgress,
            ConnectionStatusKind.Success => UiTextKey.ConnectionKindSuccess,
            ConnectionStatusKind.Error => UiTextKey.ConnectionKindError,
            _ => UiTextKey.ConnectionKindInformation
        };

        /// <summary>
        /// Any unlisted stage maps to Session.
        /// </summary>
        private static UiTextKey ResolveStage(ConnectionStatusStage stage) => stage switch
        {
            ConnectionStatusStage.Configuration => UiTextKey.ConnectionStageConfiguration,
            ConnectionStatusStage.Endpoint => UiTextKey.ConnectionStageEndpoint,
            ConnectionStatusStage.Transport => UiTextKey.ConnectionStageTransport,
            ConnectionStatusStage.AccessKey => UiTextKey.ConnectionStageAccessKey,
            ConnectionStatusStage.Admission => UiTextKey.ConnectionStageAdmission,
            ConnectionStatusStage.TeamKey => UiTextKey.ConnectionStageTeamKey,
            ConnectionStatusStage.Recovery => UiTextKey.ConnectionStageRecovery,
            _ => UiTextKey.ConnectionStageSession
        };
    }

    /// <summary>
    /// Binds to named elements under root, and the constructor throws if any of them is missing.
    /// Visibility is driven only by the hidden CSS class.
    /// </summary>
    public sealed class FirstRunTutorialDocument : IDisposable
    {
        private const string HiddenClass = "is-hidden";
        private readonly IUiTextResolver resolver;
        private readonly VisualElement details;
        private readonly Label title;
        private readonly Label goal;
        private readonly Label objective;
        private readonly Button dismissButton;
        private readonly Button openButton;
        private FirstRunTutorialStep step;
        private bool expanded;

        public FirstRunTutorialDocument(VisualElement root, IUiTextResolver resolver)
        {
            this.resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            details = Require<VisualElement>(root, "tutorialDetails");
            title = Require<Label>(root, "tutorialTitle");
            goal = Require<Label>(root, "tutorialGoal");
            objective = Require<Label>(root, "tutorialObjective");
            dismissButton = Require<Button>(root, "tutorialDismissButton");
            openButton = Require<Button>(root, "tutorialOpenButton");
            dismissButton.clicked += Dismiss;
            openButton.clicked += Open;
        }

        public event Action Dismissed;
        public event Action OpenRequested;

        /// <summary>
        /// Details show only when the tutorial is not complete and is expanded; the open button
        /// shows only when it is not complete and collapsed. At Complete both are hidden.
        /// </summary>
        public void Apply(FirstRunTutorialStep step, bool expanded)
        {
            this.step = step;
            this.expanded = expanded;
            RefreshLocalizedText();
            var complete = step == FirstRunTutorialStep.Complete;
            SetShown(details, !complete && expanded);
            SetShown(openButton, !complete && !expanded);
        }

        public void RefreshLocalizedText()
        {
            title.text = resolver.Resolve(UiTextKey.TutorialTitle);
            goal.text = resolver.Resolve(UiTextKey.TutorialGoal);
            objective.text = resolver.Resolve(ResolveObjective(step));
            // The dismiss button reads as Done at Complete and as Hide otherwise.
            dismissButton.text = resolver.Resolve(step == FirstRunTutorialStep.Complete
                ? UiTextKey.TutorialDone
                : UiTextKey.TutorialHide);
            openButton.text = resolver.Resolve(UiTextKey.TutorialOpen);
        }

        /// <summary>
        /// Removes the click handlers so the disposed document stops raising events.
        /// </summary>
        public void Dispose()
        {
            dismissButton.clicked -= Dismiss;
            openButton.clicked -= Open;
        }

        /// <summary>
        /// Updates visibility directly and then tells listeners, which only persist the flag.
        /// </summary>
        private void Dismiss()
        {
            expanded = false;
            SetShown(details, false);
            SetShown(openButton, true);
            Dismissed?.Invoke();
        }

        private void Open()
        {
            expanded = true;
            SetShown(details, true);
            SetShown(openButton, false);
            OpenRequested?.Invoke();
        }

        private static UiTextKey ResolveObjective(FirstRunTutorialStep step) => step switch
        {
            FirstRunTutorialStep.HubControls => UiTextKey.TutorialHubControls,
            FirstRunTutorialStep.HubConnect => UiTextKey.TutorialHubConnect,
            FirstRunTutorialStep.ArenaDestroyAsteroid => UiTextKey.TutorialArenaDestroyAsteroid,
            FirstRunTutorialStep.ArenaCollectResource => UiTextKey.TutorialArenaCollectResource,
            FirstRunTutorialStep.ArenaMineForUpgrade => UiTextKey.TutorialArenaMineForUpgrade,
            FirstRunTutorialStep.ArenaApplyUpgrade => UiTextKey.TutorialArenaApplyUpgrade,
            _ => UiTextKey.TutorialComplete
        };

        /// <summary>
        /// Fails early with the element type and name instead of returning null.
        /// </summary>
        private static T Require<T>(VisualElement root, string name) where T : VisualElement
        {
            var element = root.Q<T>(name);
            return element ?? throw new InvalidOperationException(
                $"Tutorial UI requires {typeof(T).Name} '{name}'.");
        }

        /// <summary>
        /// Adds the hidden class when shown is false and removes it when true.
        /// </summary>
        private static void SetShown(VisualElement element, bool shown)
        {
            element.EnableInClassList(HiddenClass, !shown);
        }
    }
    /// <summary>
    /// Outside a session Escape does nothing. Inside one it closes the topmost open layer in this
    /// order: system menu, development drawer, upgrades panel. With none open it opens the system
    /// menu.
    /// </summary>
    public static class GameUiEscapePolicy
    {
        public static GameUiEscapeAction Resolve(
            bool sessionActive,
            bool systemMenuVisible,
            bool developmentDrawerVisible,
            bool upgradesPanelVisible)
        {
            if (!sessionActive)
            {
                return GameUiEscapeAction.None;
            }
            if (systemMenuVisible)
            {
                return GameUiEscapeAction.CloseSystemMenu;
            }
            if (developmentDrawerVisible)
            {
                return GameUiEscapeAction.CloseDevelopmentDrawer;
            }
            if (upgradesPanelVisible)
            {
                return GameUiEscapeAction.CloseUpgradesPanel;
            }
            return GameUiEscapeAction.OpenSystemMenu;
        }
    }
}

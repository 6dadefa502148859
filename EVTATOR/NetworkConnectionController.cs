/*
 * Drives the client side of joining an online game, from the connection screen to an accepted,
 * visible session. When an arena directory file sits next to the client configuration, it loads a
 * signed arena catalog (cached first, then refreshed from the network), probes each team-endless
 * arena's HTTP status, and picks an arena by last success, availability and latency. Otherwise it
 * polls a single public status URL. Every frame, Update reads the client network world and moves
 * one connection attempt through transport, access key, credential offer, admission and session
 * presentation, with per-stage deadlines from the watchdog. A reconnect credential kept on disk
 * lets a lost session be resumed with retry delays, or a team change be rolled back. All state
 * lives in fields on this component, and SyncView pushes a summary of that state to the connection
 * view and game overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EVTATOR.UI;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Networking.Transport;
using Unity.NetCode;
using Unity.Transforms;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace EVTATOR
{
    public sealed class NetworkConnectionController : MonoBehaviour
    {
        /// <summary>
        /// Port used when the endpoint text has no port, both for parsing and for the key that
        /// binds saved credentials to an endpoint.
        /// </summary>
        const ushort DefaultPort = 7979;
        /// <summary>
        /// Used by GetReconnectGraceSeconds when no client world or no GameplayBalanceConfig
        /// singleton exists.
        /// </summary>
        const double FallbackReconnectGraceSeconds = 60d;
        /// <summary>
        /// Status documents older than this, or dated more than the future skew below ahead of the
        /// local UTC clock, are rejected by TryParseFresh and count as a failed poll.
        /// </summary>
        private static readonly TimeSpan PublicStatusMaximumAge = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan PublicStatusMaximumFutureSkew = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Passed to the availability tracker, so the "status unavailable" text appears only once
        /// it reports the threshold reached, not on a single failed poll.
        /// </summary>
        const int PublicStatusFailuresBeforeUnavailable = 3;
        /// <summary>
        /// PlayerPrefs key holding the id of the last arena that accepted this player; written only
        /// after an Accepted admission result.
        /// </summary>
        const string LastArenaPreference = "evtator.connection.last-arena-id";
        [SerializeField] [Tooltip("Prefab-view полноэкранного подключения. Содержит только layout, отображение и пользовательские события.")]
        ConnectionScreenView connectionView;
        [SerializeField] [Tooltip("Координатор игровых overlay, получающий только состояние принятой сессии и системные действия.")]
        GameUiOverlayController gameUiController;
        [SerializeField] [Tooltip("Координатор Hub/Arena, который подтверждает локальную готовность сцены до admission.")]
        ClientSceneFlowController sceneFlow;
        /// <summary>
        /// Stage shown with the status text; kept separate from the watchdog's own stage because
        /// some paths set it without starting a deadline.
        /// </summary>
        ConnectionStatusStage statusStage;
        string endpointText = "127.0.0.1:7979";
        string playerNameText = string.Empty;
        string groupKeyText = string.Empty;
        /// <summary>
        /// Normalized form of the group key that was last prepared for admission, shown to the
        /// player and copied by CopyGroupKey; cleared when preparation fails.
        /// </summary>
        string submittedGroupKeyText = string.Empty;
        UiTextKey statusKey = UiTextKey.StatusDisconnected;
        /// <summary>
        /// Format arguments for statusKey; ResolveStatusText resolves UiTextKey arguments to text
        /// before formatting.
        /// </summary>
        object[] statusArguments = Array.Empty<object>();
        PlayerPrefsConnectionPreferences connectionPreferences;
        PublicServerClientRuntimeConfiguration clientConfiguration;
        /// <summary>
        /// Configuration as loaded from disk; each arena choice derives clientConfiguration from it
        /// through ForArena, so switching arenas never compounds earlier overrides.
        /// </summary>
        PublicServerClientRuntimeConfiguration baseClientConfiguration;
        ArenaCatalogBootstrap catalogBootstrap;
        ArenaCatalogCache catalogCache;
        ArenaCatalogSnapshot arenaCatalog;
        readonly List<ArenaCatalogEntry> arenaChoices = new List<ArenaCatalogEntry>();
        /// <summary>
        /// Round-trip milliseconds of the last successful status probe per arena id; a missing
        /// entry sorts as slowest.
        /// </summary>
        readonly Dictionary<string, int> arenaLatency = new Dictionary<string, int>();
        /// <summary>
        /// Last fresh status per arena id; a missing entry is what IsArenaAvailable receives as
        /// null.
        /// </summary>
        readonly Dictionary<string, PublicServerStatusSnapshot> arenaStatus = new Dictionary<string, PublicServerStatusSnapshot>();
        /// <summary>
        /// Set when an arena directory exists but no cached catalog could be loaded; cleared once a
        /// fetched catalog arrives while configuration is otherwise ready.
        /// </summary>
        bool catalogUnavailable;
        string selectedArenaId;
        /// <summary>
        /// Once the player picks an arena, periodic probe results no longer rebuild or move the
        /// selection.
        /// </summary>
        bool arenaSelectionManual;
        /// <summary>
        /// Number of ProbeArena coroutines still running; PollArenaStatuses caps it at eight and
        /// waits for zero, and OnDisable resets it because stopped probes never decrement it.
        /// </summary>
        int activeArenaProbes;
        Coroutine catalogRoutine;
        Coroutine arenaStatusRoutine;
        readonly ConnectionAttemptWatchdog connectionWatchdog = new ConnectionAttemptWatchdog();
        IReconnectCredentialStore credentialStore;
        ReconnectCredentialRecord credentialRecord;
        /// <summary>
        /// Endpoint key of the endpoint currently targeted; a saved credential is only used when it
        /// is bound to this key.
        /// </summary>
        string currentEndpointKey;
        bool admissionSent;
        bool connectionRequested;
        bool hasAdmissionResult;
        bool isAccepted;
        bool isConnected;
        bool isClientConfigurationReady;
        /// <summary>
        /// Set after the first successful Listen on the local server world and never reset here, so
        /// later hosted attempts skip listening again.
        /// </summary>
        bool serverListening;
        bool reconnecting;
        /// <summary>
        /// Remembered per attempt so an automatic retry reuses the same transport kind; IPC also
        /// skips the access-key check and public configuration requirement.
        /// </summary>
        bool currentConnectionUsesIpc;
        /// <summary>
        /// Sequence numbers of the last admission result and credential offer already handled;
        /// components whose sequence equals these are ignored, and ResetConnectionAttempt sets them
        /// back to zero.
        /// </summary>
        uint observedAdmissionSequence;
        uint observedOfferSequence;
        /// <summary>
        /// Index passed to the retry schedule; grows with each scheduled retry and returns to zero
        /// on acceptance or a new reconnect.
        /// </summary>
        int retryAttempt;
        /// <summary>
        /// Realtime start of the current recovery, used for the overall grace deadline; nextRetryAt
        /// is the realtime at which UpdateDisconnected may try again.
        /// </summary>
        double reconnectStartedAt;
        double nextRetryAt;
        PlayerAdmissionResultCode admissionResult;
        TeamId admittedTeam;
        FixedString64Bytes submittedGroupKey;
        ConnectionScreenState viewState;
        UiTextKey retryReason = UiTextKey.StatusConnectionLostRecovering;
        /// <summary>
        /// Client world the three cached session queries belong to; the queries are rebuilt when
        /// the world changes.
        /// </summary>
        World sessionPresentationWorld;
        EntityQuery sessionPresentationQuery;
        EntityQuery respawningSessionQuery;
        EntityQuery sessionNetworkTimeQuery;
        bool sessionPresentationQueryCreated;
        bool sessionPresentationReady;
        /// <summary>
        /// Connection entity created by the last ConnectInternal, tagged with ConnectionState so
        /// its disconnect reason can be read before the entity goes away.
        /// </summary>
        World trackedConnectionWorld;
        Entity trackedConnection;
        /// <summary>
        /// Disconnect reason read from the tracked connection; chooses the retry message when an
        /// attempt drops without an admission result.
        /// </summary>
        NetworkStreamDisconnectReason? lastDisconnectReason;
        bool requestTeamChange;
        /// <summary>
        /// Host was pressed before the scene could begin admission; Update starts hosting once the
        /// scene flow allows it, or fails if the arena load failed.
        /// </summary>
        bool pendingHostRequest;
        Coroutine publicStatusRoutine;
        readonly PublicServerStatusAvailability publicStatusAvailability = new PublicServerStatusAvailability(PublicStatusFailuresBeforeUnavailable);
        /// <summary>
        /// Remembers the last inputs SyncView applied so the view is rebuilt only when something it
        /// shows has changed.
        /// </summary>
        ConnectionScreenRefreshState connectionScreenRefreshState;

        void Awake()
        {
            // A process started with the arena-load client option does not run the interactive
            // connection flow at all.
            if (ArenaLoadClientOptions.IsRequested(Environment.GetCommandLineArgs()))
            {
                enabled = false;
                return;
            }
            if (sceneFlow == null) sceneFlow = GetComponent<ClientSceneFlowController>();
            connectionPreferences = new PlayerPrefsConnectionPreferences();
            playerNameText = connectionPreferences.LoadPlayerName();
            // Configuration must load and name exactly this build's version before connecting to a
            // public endpoint is enabled; a version mismatch shows both versions as a failure.
            var configurationReady = ClientNetworkConnectionUtility.TryLoadPublicConfiguration(out clientConfiguration, out _);
            if (configurationReady)
            {
                baseClientConfiguration = clientConfiguration;
                endpointText = clientConfiguration.Endpoint;
                // The key may stay unset when the endpoint text cannot be parsed; later credential
                // checks then find no bound record.
                ReconnectEndpointKey.TryCreate(endpointText, DefaultPort, out currentEndpointKey);
                if (!string.Equals(clientConfiguration.ClientVersion, Application.version, StringComparison.Ordinal))
                {
                    configurationReady = false;
                    SetStatus(UiTextKey.StatusIncompatibleVersionFormat, Application.version, clientConfiguration.ClientVersion);
                    viewState = ConnectionScreenState.Failure;
                }
            }
            else
            {
                SetStatus(UiTextKey.StatusClientConfigurationUnavailable);
                viewState = ConnectionScreenState.Failure;
            }
            SetClientConfigurationReady(configurationReady);

            // The arena directory file is looked for in the same folder as the resolved client
            // configuration file; without it the single configured endpoint is used.
            if (configurationReady && PublicServerConfigurationPath.TryResolveClient(
                    Environment.GetCommandLineArgs(),
                    Environment.GetEnvironmentVariable,
                    Path.GetDirectoryName(Application.dataPath),
                    out var configurationPath,
                    out _))
            {
                var arenaDirectoryPath = Path.Combine(
                    Path.GetDirectoryName(configurationPath),
                    "arena-directory.json");
                if (File.Exists(arenaDirectoryPath))
                {
                    // A directory file that exists but cannot be read blocks connecting entirely,
                    // instead of falling back to the configured endpoint.
                    if (!ArenaCatalogBootstrap.TryLoad(arenaDirectoryPath, out catalogBootstrap))
                    {
                        SetClientConfigurationReady(false);
                        SetStatus(UiTextKey.StatusClientConfigurationUnavailable);
                        viewState = ConnectionScreenState.Failure;
                    }
                    else
                    {
                        catalogCache = new ArenaCatalogCache(Application.persistentDataPath);
                        // Only a cached catalog that verifies against the directory's public key
                        // is applied at startup; otherwise connecting stays disabled until
                        // RefreshArenaCatalog fetches one.
                        if (catalogCache.TryLoad(catalogBootstrap.PublicKeyJson, out var cached))
                            ApplyCatalog(cached);
                        else
                        {
                            SetClientConfigurationReady(false);
                            catalogUnavailable = true;
                            SetStatus(UiTextKey.StatusClientConfigurationUnavailable);
                            viewState = ConnectionScreenState.Failure;
                        }
                    }
                }
            }

            credentialStore = new FileReconnectCredentialStore(Application.persistentDataPath, "reconnect-credential.json");
            string credentialLoadError;
            // A failed load with error text means the saved file is unreadable, so it is removed
            // if possible; a failed load without error text just means nothing to restore.
            if (!credentialStore.TryLoad(out credentialRecord, out credentialLoadError))
            {
                if (!string.IsNullOrEmpty(credentialLoadError))
                {
                    SetStatus(credentialStore.TryClear(out _) ? UiTextKey.StatusRecoveryDataCorrupted : UiTextKey.StatusRecoveryDataCorruptedAndNotRemoved);
                    viewState = ConnectionScreenState.Failure;
                }
                InitializeView();
                return;
            }
            // A credential saved for another endpoint is ignored for this session but stays on
            // disk.
            if (!isClientConfigurationReady || !ReconnectCredentialCorrelation.IsBoundToEndpoint(credentialRecord, currentEndpointKey))
            {
                credentialRecord = null;
                InitializeView();
                return;
            }
            currentConnectionUsesIpc = credentialRecord.UseIpc;
            // A credential bound to the current endpoint starts recovery right away, before the
            // player presses anything.
            if (ReconnectStartupPolicy.ShouldBeginReconnect(credentialRecord != null, connectionRequested)) BeginReconnect(UiTextKey.StatusRecoveringSavedSession);
            InitializeView();
        }

        void OnEnable()
        {
            SubscribeView();
            SubscribeGameUi();
            // Catalog mode and single-server mode are exclusive: with a directory both catalog
            // refresh and arena probing run, otherwise the public status URL is polled if one is
            // configured.
            if (catalogBootstrap != null)
            {
                catalogRoutine = StartCoroutine(RefreshArenaCatalog());
                arenaStatusRoutine = StartCoroutine(PollArenaStatuses());
            }
            else if (!string.IsNullOrEmpty(clientConfiguration?.StatusUrl))
            {
                publicStatusRoutine = StartCoroutine(PollPublicStatus());
            }
        }

        void OnDisable()
        {
            // All coroutines stop together, including probes started from PollArenaStatuses, so
            // the probe counter is reset here to keep the next poll from waiting forever.
            StopAllCoroutines();
            publicStatusRoutine = null;
            catalogRoutine = null;
            arenaStatusRoutine = null;
            activeArenaProbes = 0;
            UnsubscribeView();
            UnsubscribeGameUi();
        }

        /// <summary>
        /// Polls the configured status URL every five seconds of real time while the connection
        /// screen is visible and not connected; the response is capped at 8192 bytes with a
        /// three-second timeout.
        /// </summary>
        private IEnumerator PollPublicStatus()
        {
            var delay = new WaitForSecondsRealtime(5f);
            while (true)
            {
                // Polling pauses rather than ends, so it resumes by itself once the player leaves
                // the connected state.
                if (viewState == ConnectionScreenState.Connected || connectionView == null)
                {
                    yield return delay;
                    continue;
                }
                using var request = new UnityWebRequest(clientConfiguration.StatusUrl, UnityWebRequest.kHttpVerbGET);
                var body = new BoundedDownloadHandler(8192);
                request.downloadHandler = body;
                request.timeout = 3;
                request.SetRequestHeader("Accept", "application/json");
                UnityWebRequestAsyncOperation operation = null;
                // A send that throws counts as a failed poll; the loop then waits and tries again
                // instead of ending the coroutine.
                try { operation = request.SendWebRequest(); } catch (InvalidOperationException) { if (publicStatusAvailability.RecordFailure()) ShowPublicStatusUnavailable(); }
                if (operation == null)
                {
                    yield return delay;
                    continue;
                }
                yield return operation;
                // A poll succeeds only with a completed request, a body within the byte cap, and a
                // document that parses as fresh; any other outcome is recorded as a failure.
                if (request.result == UnityWebRequest.Result.Success && !body.Exceeded &&
                    PublicServerStatusJson.TryParseFresh(body.Text, DateTimeOffset.UtcNow, PublicStatusMaximumAge, PublicStatusMaximumFutureSkew, out var snapshot, out _))
                {
                    publicStatusAvailability.RecordSuccess();
                    connectionView.SetServerStatus(FormatPublicStatus(snapshot));
                }
                else if (publicStatusAvailability.RecordFailure()) ShowPublicStatusUnavailable();
                yield return delay;
            }
        }

        private void ShowPublicStatusUnavailable()
        {
            if (connectionView != null) connectionView.SetServerStatus(connectionView.Resolve(UiTextKey.ConnectionServerStatusUnavailable));
        }

        /// <summary>
        /// Fetches the signed catalog about every sixty seconds of real time, or every ten while no
        /// catalog has ever been applied.
        /// </summary>
        private IEnumerator RefreshArenaCatalog()
        {
            IArenaCatalogSource source = new HttpArenaCatalogSource(catalogBootstrap.CatalogUrl, catalogBootstrap.PublicKeyJson);
            var normalDelay = new WaitForSecondsRealtime(60f);
            var retryDelay = new WaitForSecondsRealtime(10f);
            while (true)
            {
                string signedJson = null;
                ArenaCatalogSnapshot fetched = null;
                yield return source.Fetch((catalog, json) =>
                {
                    fetched = catalog;
                    signedJson = json;
                });
                // A fetched catalog with a lower revision than the one in use is discarded, so a
                // stale response cannot roll the arena list back; an equal revision is re-applied.
                if (fetched != null && (arenaCatalog == null || fetched.Revision >= arenaCatalog.Revision))
                {
                    // The signed JSON is cached for the next start, where it is verified again
                    // against the same public key.
                    if (signedJson != null) catalogCache.TrySave(signedJson, catalogBootstrap.PublicKeyJson);
                    ApplyCatalog(fetched);
                    // Clears only the failure caused by the missing catalog; a version or
                    // configuration failure from Awake keeps isClientConfigurationReady false and
                    // stays shown.
                    if (catalogUnavailable && isClientConfigurationReady)
                    {
                        catalogUnavailable = false;
                        SetStatus(UiTextKey.StatusDisconnected);
                        viewState = ConnectionScreenState.NotConnected;
                    }
                }
                else if (arenaCatalog == null)
                {
                    SetClientConfigurationReady(false);
                    SetStatus(UiTextKey.StatusClientConfigurationUnavailable);
                    viewState = ConnectionScreenState.Failure;
                }
                yield return arenaCatalog == null ? retryDelay : normalDelay;
            }
        }

        private void ApplyCatalog(ArenaCatalogSnapshot catalog)
        {
            arenaCatalog = catalog;
            // While an attempt or session is active the new catalog is stored but the choices are
            // not rebuilt, so the arena in use is not swapped underneath it.
            if (!connectionRequested && !reconnecting && !isConnected)
            {
                if (string.IsNullOrEmpty(selectedArenaId))
                    selectedArenaId = PlayerPrefs.GetString(LastArenaPreference, string.Empty);
                RebuildArenaChoices();
            }
        }

        /// <summary>
        /// Lists the team-endless arenas in display order and picks the one to select, then pushes
        /// names and index to the view; connecting is disabled when none can be selected.
        /// </summary>
        private void RebuildArenaChoices()
        {
            arenaChoices.Clear();
            foreach (var entry in arenaCatalog.Arenas)
                if (entry.ModeId == "team-endless") arenaChoices.Add(entry);
            var lastSuccessful = PlayerPrefs.GetString(LastArenaPreference, string.Empty);
            // Order: the last successful arena first if it is currently available, then by
            // measured latency, then by ordinal arena id. For example, with C last successful and
            // available, A at 40 ms and B unprobed, the list becomes C, A, B.
            arenaChoices.Sort((left, right) =>
            {
                var leftLast = left.ArenaId == lastSuccessful && IsArenaAvailable(left);
                var rightLast = right.ArenaId == lastSuccessful && IsArenaAvailable(right);
                if (leftLast != rightLast) return leftLast ? -1 : 1;
                var leftLatency = arenaLatency.TryGetValue(left.ArenaId, out var value) ? value : int.MaxValue;
                var rightLatency = arenaLatency.TryGetValue(right.ArenaId, out var rightValue) ? rightValue : int.MaxValue;
                var byLatency = leftLatency.CompareTo(rightLatency);
                return byLatency == 0 ? string.CompareOrdinal(left.ArenaId, right.ArenaId) : byLatency;
            });
            var selectedIndex = arenaChoices.FindIndex(entry => entry.ArenaId == selectedArenaId);
            // The current selection is kept when it is still listed and either the player chose it
            // or it is available; otherwise the policy's preferred index is used, falling back to
            // the first available arena.
            if (selectedIndex < 0 || !arenaSelectionManual &&
                !IsArenaAvailable(arenaChoices[selectedIndex]))
            {
                selectedIndex = ArenaSelectionPolicy.Preferred(arenaChoices, arenaLatency, lastSuccessful);
                if (selectedIndex >= 0 && !IsArenaAvailable(arenaChoices[selectedIndex]))
                    selectedIndex = arenaChoices.FindIndex(IsArenaAvailable);
                selectedArenaId = selectedIndex >= 0 ? arenaChoices[selectedIndex].ArenaId : null;
            }
            if (selectedIndex >= 0) ApplySelectedArena(arenaChoices[selectedIndex]);
            else SetClientConfigurationReady(false);
            var names = new List<string>(arenaChoices.Count);
            foreach (var choice in arenaChoices) names.Add(choice.DisplayName);
            // The view receives -1 as the selected index when no arena could be chosen.
            connectionView?.SetArenaChoices(names, selectedIndex);
        }

        /// <summary>
        /// An arena with no fresh status is still judged by the policy, which receives null for it
        /// along with this build's version.
        /// </summary>
        private bool IsArenaAvailable(ArenaCatalogEntry entry) =>
            ArenaSelectionPolicy.IsAvailable(arenaStatus.TryGetValue(entry.ArenaId, out var status) ? status : null,
                Application.version);

        private void ApplySelectedArena(ArenaCatalogEntry entry)
        {
            selectedArenaId = entry.ArenaId;
            // Switching arena replaces the endpoint and its key, reloads the saved credential for
            // that endpoint, and enables connecting only if the arena is available.
            clientConfiguration = baseClientConfiguration.ForArena(entry);
            endpointText = entry.Endpoint;
            ReconnectEndpointKey.TryCreate(endpointText, DefaultPort, out currentEndpointKey);
            if (credentialStore != null) RefreshCredentialForEndpoint(currentEndpointKey);
            SetClientConfigurationReady(IsArenaAvailable(entry));
            connectionView?.SetApplicationMetadata(Application.productName, Application.version, entry.DisplayName);
            connectionView?.SetServerStatus(arenaStatus.TryGetValue(entry.ArenaId, out var status)
                ? FormatArenaStatus(status)
                : connectionView.Resolve(UiTextKey.ConnectionServerStatusUnavailable));
        }

        private void SelectArena(int index)
        {
            // Selection is ignored while connecting, reconnecting or connected, because the
            // endpoint and credential must not change under an active attempt.
            if (index < 0 || index >= arenaChoices.Count || connectionRequested || reconnecting || isConnected) return;
            arenaSelectionManual = true;
            ApplySelectedArena(arenaChoices[index]);
        }

        /// <summary>
        /// Every five seconds, probes each team-endless arena, at most eight at a time, then waits
        /// for all probes before re-sorting so the sort sees one complete round of latencies.
        /// </summary>
        private IEnumerator PollArenaStatuses()
        {
            var delay = new WaitForSecondsRealtime(5f);
            while (true)
            {
                if (arenaCatalog == null || viewState == ConnectionScreenState.Connected) { yield return delay; continue; }
                foreach (var entry in arenaCatalog.Arenas)
                {
                    if (entry.ModeId != "team-endless") continue;
                    while (activeArenaProbes >= 8) yield return null;
                    activeArenaProbes++;
                    StartCoroutine(ProbeArena(entry));
                }
                while (activeArenaProbes > 0) yield return null;
                // Re-sorting is skipped after a manual pick or during an attempt, so periodic
                // results never move the player's selection.
                if (!arenaSelectionManual && !connectionRequested && !reconnecting && !isConnected) RebuildArenaChoices();
                yield return delay;
            }
        }

        /// <summary>
        /// Measures latency as the real time from send to completion and records the status only
        /// when it is fresh and its server name matches the catalog entry.
        /// </summary>
        private IEnumerator ProbeArena(ArenaCatalogEntry entry)
        {
            using var request = new UnityWebRequest(entry.StatusUrl, UnityWebRequest.kHttpVerbGET);
            var body = new BoundedDownloadHandler(8192);
            request.downloadHandler = body;
            request.timeout = 3;
            request.SetRequestHeader("Accept", "application/json");
            var start = Time.realtimeSinceStartup;
            UnityWebRequestAsyncOperation operation = null;
            try { operation = request.SendWebRequest(); } catch (InvalidOperationException) { }
            if (operation != null) yield return operation;
            if (operation != null && request.result == UnityWebRequest.Result.Success && !body.Exceeded &&
                PublicServerStatusJson.TryParseFresh(body.Text, DateTimeOffset.UtcNow,
                    PublicStatusMaximumAge, PublicStatusMaximumFutureSkew, out var status, out _) &&
                status.ServerName == entry.ServerName)
            {
                // Latency is rounded to whole milliseconds with a floor of one; for example,
                // 0.0427 seconds gives 43 ms, and 0.0004 seconds rounds to 0 and is stored as 1.
                arenaLatency[entry.ArenaId] = Mathf.Max(1, Mathf.RoundToInt((Time.realtimeSinceStartup - start) * 1000f));
                arenaStatus[entry.ArenaId] = status;
                if (selectedArenaId == entry.ArenaId)
                {
                    SetClientConfigurationReady(IsArenaAvailable(entry));
                    connectionView?.SetServerStatus(FormatArenaStatus(status));
                }
            }
            else
            {
                // A failed probe drops both the latency and the status, so the arena sorts as
                // slowest and IsArenaAvailable receives null for it.
                arenaLatency.Remove(entry.ArenaId);
                arenaStatus.Remove(entry.ArenaId);
                if (selectedArenaId == entry.ArenaId)
                {
                    // When the selected arena cannot be probed, connecting is left enabled and
                    // only the status line shows that the server status is unavailable.
                    SetClientConfigurationReady(true);
                    ShowPublicStatusUnavailable();
                }
            }
            // Decrements on every path once the coroutine runs to its end; PollArenaStatuses
            // depends on this to leave its wait loop.
            activeArenaProbes--;
        }

        /// <summary>
        /// Keeps the flag and the view's Connect button in step; every change to readiness goes
        /// through here.
        /// </summary>
        private void SetClientConfigurationReady(bool ready)
        {
            isClientConfigurationReady = ready;
            connectionView?.SetConnectEnabled(ready);
        }

        /// <summary>
        /// A server running another game version is shown as incompatible, with both versions,
        /// instead of its player counts.
        /// </summary>
        private string FormatArenaStatus(PublicServerStatusSnapshot snapshot)
        {
            if (!string.Equals(snapshot.GameVersion, Application.version, StringComparison.Ordinal))
                return connectionView.Resolve(UiTextKey.StatusIncompatibleVersionFormat, Application.version,
                    snapshot.GameVersion);
            return FormatPublicStatus(snapshot);
        }

        private string FormatPublicStatus(PublicServerStatusSnapshot snapshot)
        {
            // Any state text other than the three listed, including an unknown one, is shown as
            // starting.
            var state = snapshot.State switch
            {
                "READY" => UiTextKey.ConnectionServerStateReady,
                "DEGRADED" => UiTextKey.ConnectionServerStateDegraded,
                "STOPPING" => UiTextKey.ConnectionServerStateStopping,
                _ => UiTextKey.ConnectionServerStateStarting
            };
            var headline = connectionView.Resolve(state);
            // Any access mode other than InviteOnly is shown as closed, whatever the player
            // counts are.
            if (snapshot.AccessMode != PublicServerAccessMode.InviteOnly)
                return connectionView.Resolve(UiTextKey.ConnectionServerStatusClosedFormat, headline);
            // "Full" needs both a non-joinable flag and no free slot; for example, not joinable
            // with 10 of 10 shows full, while not joinable with 8 of 10 falls through to the
            // normal counts format.
            if (!snapshot.IsJoinable && snapshot.OnlinePlayers >= snapshot.MaximumPlayers)
                return connectionView.Resolve(UiTextKey.ConnectionServerStatusFullFormat,
                    headline, snapshot.OnlinePlayers, snapshot.MaximumPlayers);
            return connectionView.Resolve(UiTextKey.ConnectionServerStatusFormat,
                headline, snapshot.OnlinePlayers, snapshot.MaximumPlayers);
        }

        /// <summary>
        /// Removes the tracking component and disposes cached queries while the worlds may still
        /// exist.
        /// </summary>
        void OnDestroy()
        {
            ReleaseTrackedConnection();
            DisposeSessionPresentationQuery();
        }

        /// <summary>
        /// Runs the connection state machine once per frame. After each step that can end the
        /// attempt, it checks the screen state again and stops early, then always finishes by
        /// syncing the view.
        /// </summary>
        void Update()
        {
            // Checked before anything else so an expired manual-reconnect window ends recovery
            // before this frame's protocol work.
            ExpireManualReconnectIfNeeded();
            var clientWorld = ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient);
            isConnected = ClientNetworkConnectionUtility.IsConnected(clientWorld);
            ObserveTrackedConnection();

            // A deferred host request fails when the arena load failed, and starts hosting once
            // the scene flow allows admission or when no scene flow is assigned.
            if (pendingHostRequest)
            {
                if (sceneFlow != null && sceneFlow.ArenaLoadFailed)
                {
                    pendingHostRequest = false;
                    statusStage = ConnectionStatusStage.Configuration;
                    SetStatus(UiTextKey.StatusClientConfigurationUnavailable);
                    viewState = ConnectionScreenState.Failure;
                }
                else if (sceneFlow == null || sceneFlow.CanBeginAdmission())
                {
                    pendingHostRequest = false;
                    ConnectInternal(startServer: true, automaticRetry: false);
                }
            }

            // A failed arena load aborts any requested connection, since admission needs the
            // prepared arena.
            if (sceneFlow != null && sceneFlow.ArenaLoadFailed && connectionRequested)
            {
                FailConnection(clientWorld, ConnectionStatusStage.Configuration,
                    UiTextKey.StatusClientConfigurationUnavailable);
                SyncView(clientWorld);
                return;
            }

            // Once the screen is in a state the resolver treats as editable and terminal, no
            // protocol work runs and the stage deadline is stopped.
            if (!ShouldProcessConnectedProtocol(viewState))
            {
                connectionWatchdog.Stop();
                SyncView(clientWorld);
                return;
            }

            // An access key rejected by the server ends the attempt before credential or admission
            // handling.
            if (clientWorld != null && clientWorld.IsCreated &&
                ShouldProcessConnectedProtocol(viewState) && !ObserveInviteResult(clientWorld))
            { SyncView(clientWorld); return; }

            if (!isConnected)
            {
                UpdateDisconnected(clientWorld);
                CheckConnectionDeadline(clientWorld);
                SyncView(clientWorld);
                return;
            }

            if (!ShouldProcessConnectedProtocol(viewState))
            { SyncView(clientWorld); return; }

            // The credential offer is handled before the admission result so a pending credential
            // is saved and committed first.
            ObserveCredentialOffer(clientWorld);
            if (!ShouldProcessConnectedProtocol(viewState))
            { SyncView(clientWorld); return; }

            ReadAdmissionResult(clientWorld);
            if (!ShouldProcessConnectedProtocol(viewState))
            { SyncView(clientWorld); return; }

            // Admission cannot outrun the Access Key and prepared Arena.
            if (!admissionSent && !isAccepted)
            {
                // Until the server approves the access key, only the access-key deadline runs; the
                // watchdog is restarted only when it is on another stage so the deadline does not
                // slide each frame.
                if (!HasAccessApproval(clientWorld))
                {
                    if (connectionWatchdog.Stage != ConnectionStatusStage.AccessKey)
                        BeginConnectionWait(ConnectionStatusStage.AccessKey, UiTextKey.StatusCheckingAccessKey);
                    CheckConnectionDeadline(clientWorld);
                    SyncView(clientWorld);
                    return;
                }

                // With the access key approved but the scene not ready, no deadline runs while
                // waiting, so slow scene preparation is not reported as a timeout.
                if (sceneFlow != null && !sceneFlow.CanBeginAdmission())
                {
                    connectionWatchdog.Stop();
                    statusStage = ConnectionStatusStage.Session;
                    SetStatus(UiTextKey.StatusWaitingForSession);
                    SyncView(clientWorld);
                    return;
                }

                // A credential saved as pending-commit is committed instead of sending a fresh
                // admission, completing a commit interrupted by an earlier disconnect.
                admissionSent = credentialRecord?.State == ReconnectCredentialState.PendingCommit
                    ? TrySendPendingCommit(clientWorld) : TrySendAdmission(clientWorld);
                if (admissionSent)
                {
                    BeginConnectionWait(ConnectionStatusStage.Session,
                        requestTeamChange ? UiTextKey.StatusTeamChangeWaiting :
                        reconnecting ? UiTextKey.StatusCheckingRecovery : UiTextKey.StatusConfirmingAdmission);
                    viewState = reconnecting ? ConnectionScreenState.Reconnecting : ConnectionScreenState.Connecting;
                }
            }

            // After acceptance the session counts as shown only once the local player's entities
            // exist; until then the session-stage deadline keeps running.
            if (isAccepted && !sessionPresentationReady)
                sessionPresentationReady = HasLocalSessionPresentation(clientWorld);

            if (sessionPresentationReady) connectionWatchdog.Stop();

            CheckConnectionDeadline(clientWorld);
            SyncView(clientWorld);
        }

        /// <summary>
        /// Handles frames with no established connection: a connection still handshaking, a dropped
        /// attempt turning into retry or failure, and the timing of recovery retries.
        /// </summary>
        void UpdateDisconnected(World clientWorld)
        {
            if (ConnectionScreenStateResolver.IsEditableTerminalState(viewState))
                return;

            if (ClientNetworkConnectionUtility.HasConnection(clientWorld))
            {
                viewState = reconnecting ? ConnectionScreenState.Reconnecting : ConnectionScreenState.Handshake;
                return;
            }

            // A requested attempt that lost its connection picks the retry message in this order:
            // credential still in use, the waiting-for-disconnect status set by
            // DisconnectForReconnect, the recorded disconnect reason, or a generic connection
            // loss.
            if (connectionRequested)
            {
                retryReason = hasAdmissionResult && admissionResult == PlayerAdmissionResultCode.CredentialInUse
                    ? UiTextKey.StatusCredentialStillInUse
                    : statusKey == UiTextKey.StatusWaitingForTransportDisconnect
                        ? UiTextKey.StatusConnectionClosedRecovering
                        : lastDisconnectReason.HasValue
                            ? ConnectionFailureMessages.ForDisconnect(lastDisconnectReason.Value)
                            : UiTextKey.StatusConnectionLostRecovering;
                // Read before ResetConnectionAttempt, which clears connectionRequested that the
                // policy takes as input.
                var hasRecoveryRecord = ReconnectStartupPolicy.ShouldBeginReconnect(credentialRecord != null, connectionRequested);
                ResetConnectionAttempt();
                if (hasRecoveryRecord)
                {
                    if (!reconnecting) BeginReconnect(UiTextKey.StatusConnectionLostRecovering);
                    ScheduleRetry();
                }
                else
                {
                    statusStage = ConnectionStatusStage.Transport;
                    SetStatus(retryReason);
                    viewState = ConnectionScreenState.Failure;
                }
            }

            // The rest only applies while recovering; a failed non-recovery attempt stays failed
            // until the player acts.
            if (!reconnecting)
                return;

            var now = Time.realtimeSinceStartupAsDouble;
            var manualExpired = ReconnectCredentialPolicy.HasManualReconnectExpired(
                credentialRecord, DateTime.UtcNow.Ticks);
            // The time-based grace only applies to a record whose manual deadline is not set
            // (ticks zero or less); a null record makes the lifted comparison false.
            var graceExpired = credentialRecord?.ManualReconnectExpiresUtcTicks <= 0L &&
                now - reconnectStartedAt >= GetReconnectGraceSeconds(clientWorld);
            if (manualExpired || graceExpired)
            {
                FailExpiredRecovery(clientWorld);
                return;
            }

            // Because BeginReconnect sets nextRetryAt to the current time, the first retry is made
            // on the next disconnected frame.
            if (now >= nextRetryAt)
                ConnectInternal(startServer: false, automaticRetry: true);
        }

        /// <summary>
        /// Starts one transport connection, optionally hosting a local server first, after
        /// validating configuration, endpoint, worlds, player name and group key; each failure sets
        /// a stage, a status and the failure state and returns.
        /// </summary>
        void ConnectInternal(bool startServer, bool automaticRetry)
        {
            // Hosting or retrying over IPC is allowed even when the public configuration is not
            // ready.
            if (!CanAttemptConnection(startServer, automaticRetry, currentConnectionUsesIpc,
                isClientConfigurationReady))
                return;

            // The endpoint text must parse as an address with port, as a native transport
            // endpoint, and as a credential key; the key built here replaces currentEndpointKey
            // below.
            if (!NetworkEndpointParser.TryParse(endpointText, DefaultPort, out var endpoint) ||
                !NetworkEndpoint.TryParse(endpoint.Address, endpoint.Port, out var nativeEndpoint) ||
                !ReconnectEndpointKey.TryCreate(endpointText, DefaultPort, out var endpointKey))
            {
                statusStage = ConnectionStatusStage.Endpoint;
                SetStatus(UiTextKey.StatusInvalidEndpoint);
                reconnecting = false;
                viewState = ConnectionScreenState.Failure;
                return;
            }

            var serverWorld = ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameServer);
            var clientWorld = ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient);
            if (clientWorld == null || startServer && serverWorld == null)
            {
                statusStage = ConnectionStatusStage.Configuration;
                SetStatus(UiTextKey.StatusNetworkWorldUnavailable);
                viewState = ConnectionScreenState.Failure;
                return;
            }

            // With a connection already present no new one is opened; a rejected admission is
            // re-sent with the current group key instead.
            if (ClientNetworkConnectionUtility.HasConnection(clientWorld))
            {
                if (hasAdmissionResult && !isAccepted)
                    RetryAdmission(clientWorld, useCurrentGroupKey: true);
                return;
            }

            playerNameText = (playerNameText ?? string.Empty).Trim();
            if (!IsValidPlayerName(playerNameText))
            {
                statusStage = ConnectionStatusStage.Admission;
                SetStatus(UiTextKey.StatusInvalidPlayerName);
                viewState = ConnectionScreenState.Failure;
                return;
            }

            // Automatic retries keep the group key prepared by the earlier manual attempt instead
            // of re-reading the text box.
            if (!automaticRetry && !TryPrepareAdmission(groupKeyText))
            {
                statusStage = ConnectionStatusStage.TeamKey;
                SetStatus(UiTextKey.StatusInvalidGroupKey);
                viewState = ConnectionScreenState.Failure;
                return;
            }

            currentEndpointKey = endpointKey;
            // Reloads the credential for the endpoint being connected, dropping a record bound
            // elsewhere or past its manual deadline.
            RefreshCredentialForEndpoint(endpointKey);
            NetworkRuntimePolicy.PrepareForConnection();
            var useIpc = ResolveUseIpc(startServer, automaticRetry, currentConnectionUsesIpc);
            try
            {
                if (!ClientNetworkConnectionUtility.TryConfigureDriver(
                        clientWorld, useIpc, clientConfiguration, out _))
                {
                    statusStage = ConnectionStatusStage.Transport;
                    reconnecting = false;
                    SetStatus(UiTextKey.StatusTransportSetupFailed);
                    viewState = ConnectionScreenState.Failure;
                    return;
                }
            }
            catch (Exception)
            {
                statusStage = ConnectionStatusStage.Transport;
                reconnecting = false;
                SetStatus(UiTextKey.StatusTransportInitializationFailed);
                viewState = ConnectionScreenState.Failure;
                return;
            }
            currentConnectionUsesIpc = useIpc;
            // Old tracking and attempt flags are cleared only after the driver is configured, so a
            // configuration failure leaves the previous attempt's state untouched.
            ReleaseTrackedConnection();
            ResetConnectionAttempt();
            lastDisconnectReason = null;
            try
            {
                if (startServer && !serverListening)
                {
                    // The local server listens on all IPv4 addresses at the endpoint's port and
                    // has its simulation group enabled.
                    if (!ClientNetworkConnectionUtility.Listen(serverWorld, NetworkEndpoint.AnyIpv4.WithPort(endpoint.Port)))
                    {
                        FailConnection(clientWorld, ConnectionStatusStage.Transport, UiTextKey.StatusServerListenFailed);
                        return;
                    }
                    serverListening = true;
                    serverWorld.GetExistingSystemManaged<SimulationSystemGroup>().Enabled = true;
                }

                ClientNetworkConnectionUtility.Connect(clientWorld, nativeEndpoint);
                if (!TryGetConnection(clientWorld, out trackedConnection))
                {
                    FailConnection(clientWorld, ConnectionStatusStage.Transport,
                        UiTextKey.StatusTransportInitializationFailed);
                    return;
                }
                trackedConnectionWorld = clientWorld;
                var entityManager = clientWorld.EntityManager;
                // Adding ConnectionState makes the disconnect reason of this entity observable in
                // ObserveTrackedConnection.
                entityManager.AddComponentData(trackedConnection, new ConnectionState());
            }
            catch (Exception)
            {
                FailConnection(clientWorld, ConnectionStatusStage.Transport,
                    UiTextKey.StatusTransportInitializationFailed);
                return;
            }
            // Marks the attempt requested and starts the transport-stage deadline only after the
            // connection entity exists.
            connectionRequested = true;
            statusStage = ConnectionStatusStage.Transport;
            connectionWatchdog.Begin(statusStage, Time.realtimeSinceStartupAsDouble);
            if (automaticRetry)
                SetStatus(UiTextKey.StatusReconnecting);
            else if (startServer)
                SetStatus(UiTextKey.StatusHostPortFormat, endpoint.Port);
            else
                SetStatus(UiTextKey.StatusConnectingFormat, endpointKey);
            viewState = automaticRetry ? ConnectionScreenState.Reconnecting : ConnectionScreenState.Handshake;
        }

        /// <summary>
        /// Pushes the loaded name, endpoint, group key and connect state into the view; the game
        /// overlay gets app metadata even when there is no connection view.
        /// </summary>
        private void InitializeView()
        {
            var displayName = clientConfiguration?.DisplayName ?? string.Empty;
            gameUiController?.SetApplicationMetadata(Application.productName, Application.version, displayName);
            if (connectionView == null)
                return;

            connectionView.SetApplicationMetadata(Application.productName, Application.version, displayName);
            connectionView.EndpointText = endpointText;
            connectionView.PlayerNameText = playerNameText;
            connectionView.GroupKeyText = groupKeyText;
            connectionView.SetConnectEnabled(isClientConfigurationReady);
            // Arena choices can only be built after the view exists, since the catalog may have
            // been applied in Awake before this call.
            if (catalogBootstrap != null && arenaCatalog != null) RebuildArenaChoices();
            SyncView(ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient));
        }

        /// <summary>
        /// Each handler added here is removed in UnsubscribeView; OnEnable and OnDisable pair the
        /// two so handlers are not added twice.
        /// </summary>
        private void SubscribeView()
        {
            if (connectionView == null)
                return;

            connectionView.ConnectRequested += Connect;
            connectionView.ArenaSelected += SelectArena;
            connectionView.HostRequested += Host;
            connectionView.CancelRequested += Cancel;
            connectionView.CreateGroupKeyRequested += CreateGroupKey;
            connectionView.ClearGroupKeyRequested += ClearGroupKey;
            connectionView.CopyGroupKeyRequested += CopyGroupKey;
            connectionView.JoinAnyTeamRequested += JoinAnyTeam;
            connectionView.RetryAdmissionRequested += RetryAdmission;
            connectionView.ReconnectRequested += Reconnect;
            connectionView.QuitRequested += QuitApplication;
        }

        private void UnsubscribeView()
        {
            if (connectionView == null)
                return;

            connectionView.ConnectRequested -= Connect;
            connectionView.ArenaSelected -= SelectArena;
            connectionView.HostRequested -= Host;
            connectionView.CancelRequested -= Cancel;
            connectionView.CreateGroupKeyRequested -= CreateGroupKey;
            connectionView.ClearGroupKeyRequested -= ClearGroupKey;
            connectionView.CopyGroupKeyRequested -= CopyGroupKey;
            connectionView.JoinAnyTeamRequested -= JoinAnyTeam;
            connectionView.RetryAdmissionRequested -= RetryAdmission;
            connectionView.ReconnectRequested -= Reconnect;
            connectionView.QuitRequested -= QuitApplication;
        }

        private void SubscribeGameUi()
        {
            if (gameUiController == null)
                return;

            // Leaving and major-event exit share one handler, both ending the session with a
            // manual-reconnect window.
            gameUiController.LeaveSessionRequested += LeaveSession;
            gameUiController.MajorEventExitRequested += LeaveSession;
            gameUiController.QuitRequested += QuitApplication;
        }

        private void UnsubscribeGameUi()
        {
            if (gameUiController == null)
                return;

            gameUiController.LeaveSessionRequested -= LeaveSession;
            gameUiController.MajorEventExitRequested -= LeaveSession;
            gameUiController.QuitRequested -= QuitApplication;
        }

        /// <summary>
        /// A team change is requested when the player typed a group key and holds an active
        /// credential for this endpoint; a team change on an IPC credential also starts the local
        /// server.
        /// </summary>
        private void Connect()
        {
            ReadViewInputs();
            requestTeamChange = CanRequestTeamChange(groupKeyText, credentialRecord, currentEndpointKey);
            // A plain connect with no team change and no saved previous session discards a
            // credential that could still be manually reconnected, so the new join starts clean.
            if (!requestTeamChange && credentialRecord?.PreviousSession == null &&
                ReconnectCredentialPolicy.CanStartManualReconnect(
                    false, credentialRecord, currentEndpointKey, DateTime.UtcNow.Ticks))
                TryForgetCredential();
            ConnectInternal(
                requestTeamChange && credentialRecord.UseIpc,
                automaticRetry: false);
        }

        /// <summary>
        /// When the scene flow is not ready, hosting is deferred to Update through
        /// pendingHostRequest instead of failing.
        /// </summary>
        private void Host()
        {
            ReadViewInputs();
            requestTeamChange = CanRequestTeamChange(groupKeyText, credentialRecord, currentEndpointKey);
            if (sceneFlow != null && !sceneFlow.CanBeginAdmission())
            {
                pendingHostRequest = true;
                statusStage = ConnectionStatusStage.Session;
                SetStatus(UiTextKey.StatusWaitingForSession);
                viewState = ConnectionScreenState.Connecting;
                return;
            }
            ConnectInternal(startServer: true, automaticRetry: false);
        }

        private void Cancel()
        {
            // Clearing the deferred host request keeps Update from starting a host after the
            // player cancelled.
            pendingHostRequest = false;
            CancelAndDisconnect(ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient));
        }

        private void CreateGroupKey()
        {
            groupKeyText = PlayerGroupKeyUtility.GenerateDisplayKey();
            if (connectionView != null)
                connectionView.GroupKeyText = groupKeyText;
        }

        private void ClearGroupKey()
        {
            groupKeyText = string.Empty;
            if (connectionView != null)
                connectionView.GroupKeyText = string.Empty;
        }

        /// <summary>
        /// Copies the normalized key last submitted, not the raw text in the input box.
        /// </summary>
        private void CopyGroupKey()
        {
            if (!string.IsNullOrEmpty(submittedGroupKeyText))
                GUIUtility.systemCopyBuffer = submittedGroupKeyText;
        }

        /// <summary>
        /// Clears the group key and re-sends admission without one, letting the server place the
        /// player on any team.
        /// </summary>
        private void JoinAnyTeam()
        {
            groupKeyText = string.Empty;
            if (connectionView != null)
                connectionView.GroupKeyText = string.Empty;
            RetryAdmission(ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient),
                useCurrentGroupKey: false);
        }

        private void RetryAdmission()
        {
            ReadViewInputs();
            RetryAdmission(ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient), useCurrentGroupKey: true);
        }

        /// <summary>
        /// Manual reconnect drops the current connection and starts recovery with the saved
        /// credential; team change is turned off for it.
        /// </summary>
        private void Reconnect()
        {
            if (!ReconnectCredentialPolicy.CanStartManualReconnect(
                    reconnecting, credentialRecord, currentEndpointKey, DateTime.UtcNow.Ticks))
                return;
            requestTeamChange = false;
            DisconnectForReconnect(ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient));
        }

        /// <summary>
        /// Also saves the current endpoint and player name as preferences each time inputs are
        /// read.
        /// </summary>
        private void ReadViewInputs()
        {
            if (connectionView == null)
                return;

            playerNameText = connectionView.PlayerNameText;
            groupKeyText = connectionView.GroupKeyText;
            connectionPreferences.Save(endpointText, playerNameText);
        }

        /// <summary>
        /// Marks the session active only when accepted and the local player is present, reveals the
        /// arena at that point, and rebuilds the connection screen only when one of its inputs has
        /// changed.
        /// </summary>
        private void SyncView(World clientWorld)
        {
            if (isAccepted && !sessionPresentationReady)
                sessionPresentationReady = HasLocalSessionPresentation(clientWorld);

            var sessionActive = isAccepted && sessionPresentationReady;
            gameUiController?.SetSessionActive(sessionActive);
            if (sessionActive)
                sceneFlow?.RevealArena();

            if (connectionView == null)
                return;

            var connectionExists = ClientNetworkConnectionUtility.HasConnection(clientWorld);
            // The resolver combines raw flags with viewState, so a live connection can show as
            // handshaking even when viewState says otherwise.
            var screenState = ConnectionScreenStateResolver.Resolve(
                isAccepted, isConnected, reconnecting, connectionExists, viewState, sessionActive);
            var manual = reconnecting || connectionExists;
            var canReconnect = ReconnectCredentialPolicy.CanStartManualReconnect(
                reconnecting, credentialRecord, currentEndpointKey, DateTime.UtcNow.Ticks);
            // Joining any team is offered only after a TeamUnavailable result outside a team
            // change; a retry is offered after InvalidGroupKey or after a team change rejected as
            // TeamUnavailable.
            var canAdmit = isConnected && hasAdmissionResult && admissionResult == PlayerAdmissionResultCode.TeamUnavailable &&
                           !requestTeamChange;
            var retryableAdmission = isConnected && hasAdmissionResult &&
                (admissionResult == PlayerAdmissionResultCode.InvalidGroupKey ||
                 requestTeamChange && admissionResult == PlayerAdmissionResultCode.TeamUnavailable);
            // Team change availability follows the text currently in the view's group key field,
            // not the last read value.
            var teamChange = CanRequestTeamChange(
                connectionView.GroupKeyText, credentialRecord, currentEndpointKey);
            var admittedTeamValue = isAccepted ? admittedTeam.Value : (byte)0;
            // Observe returns false when all these inputs equal the last applied ones, skipping
            // the text formatting and view update.
            if (!connectionScreenRefreshState.Observe(
                    screenState, statusKey, statusStage, statusArguments, admittedTeamValue, submittedGroupKeyText,
                    manual, canAdmit, retryableAdmission, canReconnect, teamChange,
                    connectionView.PresentationRevision))
                return;

            var presentation = new ConnectionScreenPresentation(
                screenState,
                ConnectionStatusFormatter.Format(
                    connectionView.TextResolver, ResolveStatusKind(screenState), statusStage, ResolveStatusText()),
                isAccepted ? admittedTeamValue.ToString() : string.Empty,
                submittedGroupKeyText,
                manual, canAdmit, retryableAdmission, canReconnect, teamChange);
            connectionView.Apply(in presentation);
        }

        /// <summary>
        /// Leaving keeps the credential but gives it a manual-reconnect deadline of one grace
        /// period from now, so the player can rejoin from the hub.
        /// </summary>
        private void LeaveSession()
        {
            reconnecting = false;
            var clientWorld = ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient);
            var reconnectUntil = DateTime.UtcNow.AddSeconds(GetReconnectGraceSeconds(clientWorld)).Ticks;
            var hadCredential = credentialRecord != null;
            // The && terms bind first: the result is true when the deadline was stored and
            // reloaded, or no credential existed; otherwise it falls back to deleting the
            // credential and reports whether that worked.
            var cleared = hadCredential && credentialStore.TrySetManualReconnectDeadline(reconnectUntil, out _) &&
                          credentialStore.TryLoad(out credentialRecord, out _) ||
                          !hadCredential || TryForgetCredential();
            ClientNetworkConnectionUtility.Disconnect(clientWorld);
            ResetConnectionAttempt();
            isAccepted = false;
            SetStatus(cleared ? UiTextKey.StatusDisconnected : UiTextKey.StatusSessionEndedAndCredentialNotRemoved);
            viewState = ConnectionScreenState.Cancelled;
            gameUiController?.SetSessionActive(false);
            sceneFlow?.ReturnToHub();
        }

        private static void QuitApplication()
        {
            ApplicationExitUtility.Request();
        }

        /// <summary>
        /// An automatic retry reuses the previous transport kind; a manual attempt uses IPC exactly
        /// when it hosts. For example, (startServer false, retry true, previous true) gives true.
        /// </summary>
        public static bool ResolveUseIpc(bool startServer, bool automaticRetry, bool previousConnectionUsedIpc)
        {
            return automaticRetry ? previousConnectionUsedIpc : startServer;
        }

        /// <summary>
        /// Public configuration is only needed when the attempt would not use IPC.
        /// </summary>
        public static bool CanAttemptConnection(
            bool startServer, bool automaticRetry, bool previousConnectionUsedIpc,
            bool isClientConfigurationReady)
        {
            return isClientConfigurationReady || ResolveUseIpc(startServer, automaticRetry, previousConnectionUsedIpc);
        }

        /// <summary>
        /// Any invite result not listed, including Accepted, maps to the generic server-rejected
        /// message.
        /// </summary>
        public static UiTextKey ResolveInviteErrorKey(PublicServerInviteResultCode result)
        {
            return result switch
            {
                PublicServerInviteResultCode.Invalid => UiTextKey.StatusInvalidAccessKey,
                PublicServerInviteResultCode.Revoked => UiTextKey.StatusAccessKeyRevoked,
                PublicServerInviteResultCode.InUse => UiTextKey.StatusAccessKeyInUse,
                PublicServerInviteResultCode.ProtocolRejected => UiTextKey.StatusConnectionProtocolRejected,
                PublicServerInviteResultCode.RateLimited => UiTextKey.StatusConnectionRateLimited,
                PublicServerInviteResultCode.ServerDegraded => UiTextKey.StatusServerDegraded,
                _ => UiTextKey.StatusServerRejectedConnection
            };
        }

        /// <summary>
        /// Protocol work stops in exactly the states the resolver treats as editable and terminal.
        /// </summary>
        public static bool ShouldProcessConnectedProtocol(ConnectionScreenState state)
        {
            return !ConnectionScreenStateResolver.IsEditableTerminalState(state);
        }

        /// <summary>
        /// A record bound to another endpoint is dropped from memory but kept on disk; one whose
        /// manual deadline has passed is deleted.
        /// </summary>
        private void RefreshCredentialForEndpoint(string endpointKey)
        {
            if (!credentialStore.TryLoad(out var record, out _))
            {
                credentialRecord = null;
                return;
            }
            credentialRecord = ReconnectCredentialCorrelation.IsBoundToEndpoint(record, endpointKey)
                ? record
                : null;
            if (ReconnectCredentialPolicy.HasManualReconnectExpired(credentialRecord, DateTime.UtcNow.Ticks))
                TryForgetCredential();
        }

        /// <summary>
        /// Queues a PlayerNameRpc to the single connection; returns false when no connection entity
        /// exists.
        /// </summary>
        private bool TrySendAdmission(World world)
        {
            if (!TryGetConnection(world, out var connection))
                return false;

            // The credential is only sent when it is active and bound to the current endpoint;
            // otherwise an empty credential asks for a fresh admission.
            var credential = credentialRecord is { State: ReconnectCredentialState.Active } &&
                             ReconnectCredentialCorrelation.IsBoundToEndpoint(credentialRecord, currentEndpointKey)
                ? new FixedString64Bytes(credentialRecord.Credential)
                : default;
            var entity = world.EntityManager.CreateEntity(typeof(PlayerNameRpc), typeof(SendRpcCommandRequest));
            world.EntityManager.SetComponentData(entity, new PlayerNameRpc
            {
                Name = new FixedString64Bytes(playerNameText),
                ClientVersion = new FixedString64Bytes(Application.version),
                ArenaId = new FixedString128Bytes(selectedArenaId ?? string.Empty),
                GroupKey = submittedGroupKey,
                Credential = credential,
                RequestTeamChange = credential.Length > 0 && requestTeamChange ? (byte)1 : (byte)0
            });
            world.EntityManager.SetComponentData(entity, new SendRpcCommandRequest { TargetConnection = connection });
            return true;
        }

        /// <summary>
        /// Re-sends the commit for a credential saved as pending, only when it is bound to the
        /// current endpoint and a connection exists.
        /// </summary>
        private bool TrySendPendingCommit(World world)
        {
            if (!ReconnectCredentialCorrelation.IsBoundToEndpoint(credentialRecord, currentEndpointKey) ||
                !TryGetConnection(world, out var connection))
            {
                return false;
            }
            ClientCredentialRpcUtility.SendCommit(world.EntityManager, connection, credentialRecord);
            return true;
        }

        /// <summary>
        /// Returns false after ending the attempt when the server rejected the access key, and true
        /// when there is no invite state yet or it is accepted.
        /// </summary>
        private bool ObserveInviteResult(World world)
        {
            using var query = world.EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NetworkStreamConnection>(),
                ComponentType.ReadOnly<PublicServerInviteClientState>());
            if (query.IsEmpty)
                return true;
            // This takes the invite state from the one client connection entity. Result Accepted (the
            // default) means the access key has not been rejected.
            var result = query.GetSingleton<PublicServerInviteClientState>().Result;
            if (result == PublicServerInviteResultCode.Accepted)
                return true;
            reconnecting = false;
            statusStage = ConnectionStatusStage.AccessKey;
            SetStatus(ResolveInviteErrorKey(result));
            viewState = ConnectionScreenState.Failure;
            ClientNetworkConnectionUtility.Disconnect(world);
            ResetConnectionAttempt();
            return false;
        }

        /// <summary>
        /// Saves a newly offered credential as pending, reloads it, then commits it to the server;
        /// each offer is handled once by its sequence number.
        /// </summary>
        private void ObserveCredentialOffer(World world)
        {
            var entityManager = world.EntityManager;
            using var query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NetworkStreamConnection>(), ComponentType.ReadOnly<ClientCredentialOfferState>());
            if (query.IsEmpty) return;
            var entity = query.GetSingletonEntity();
            var offer = entityManager.GetComponentData<ClientCredentialOfferState>(entity);
            if (offer.Sequence == observedOfferSequence) return;
            observedOfferSequence = offer.Sequence;
            // The saved record is marked to keep a previous session when this is a team change or
            // a previous session already exists, which later allows the team change to be rolled
            // back.
            if (!credentialStore.TrySavePending(
                currentEndpointKey, offer.Credential.ToString(), offer.OfferIdLow, offer.OfferIdHigh,
                currentConnectionUsesIpc, out var saveError,
                requestTeamChange || credentialRecord?.PreviousSession != null) ||
                !credentialStore.TryLoad(out credentialRecord, out saveError))
            {
                FailConnection(world, ConnectionStatusStage.Recovery,
                    UiTextKey.StatusRecoveryDataSaveFailed);
                return;
            }
            // The credential text is wiped from the component once it is on disk, so the world no
            // longer holds it.
            offer.Credential = default;
            entityManager.SetComponentData(entity, offer);
            ClientCredentialRpcUtility.SendCommit(entityManager, entity, credentialRecord);
            admissionSent = true;
            BeginConnectionWait(ConnectionStatusStage.Admission, UiTextKey.StatusConfirmingAdmission);
        }

        /// <summary>
        /// Applies one new admission result per sequence number: acceptance, team-change rollback,
        /// version mismatch, recovery retry, credential clearing with a possible fresh admission,
        /// or plain rejection, checked in that order.
        /// </summary>
        private void ReadAdmissionResult(World world)
        {
            var entityManager = world.EntityManager;
            using var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>(), ComponentType.ReadOnly<ClientAdmissionState>());
            if (query.IsEmpty)
                return;

            var result = entityManager.GetComponentData<ClientAdmissionState>(query.GetSingletonEntity());
            if (result.Sequence == observedAdmissionSequence)
                return;

            observedAdmissionSequence = result.Sequence;
            admissionResult = result.Code;
            // Team and group-key problems are reported at the team-key stage, so the player can
            // fix the key; everything else is an admission failure.
            statusStage = result.Code is PlayerAdmissionResultCode.TeamUnavailable or PlayerAdmissionResultCode.InvalidGroupKey
                ? ConnectionStatusStage.TeamKey
                : ConnectionStatusStage.Admission;
            admittedTeam = result.Team;
            hasAdmissionResult = true;
            connectionWatchdog.Stop();
            if (result.Code == PlayerAdmissionResultCode.Accepted)
            {
                // An acceptance must name the offer this client holds for this endpoint; otherwise
                // the credential is discarded and the connection dropped.
                if (!ReconnectCredentialCorrelation.Matches(
                        credentialRecord, currentEndpointKey, result.OfferIdLow, result.OfferIdHigh))
                {
                    reconnecting = false;
                    SetStatus(TryForgetCredential() ? UiTextKey.StatusCredentialOfferMismatch :
                        UiTextKey.StatusCredentialOfferMismatchAndNotRemoved);
                    viewState = ConnectionScreenState.Failure;
                    ClientNetworkConnectionUtility.Disconnect(world);
                    ResetConnectionAttempt();
                    return;
                }
                // The return value decides both whether the record is reloaded and whether the
                // message reports a team change or a plain join.
                var changedTeam = credentialStore.TryMarkActive(currentEndpointKey, result.OfferIdLow, result.OfferIdHigh,
                    out var commitError);
                if (changedTeam) credentialStore.TryLoad(out credentialRecord, out commitError);
                sceneFlow?.PrepareArenaReveal(reconnecting);
                isAccepted = true;
                if (!string.IsNullOrEmpty(selectedArenaId))
                {
                    // Only an accepted arena becomes the preferred first choice for later catalog
                    // sorting.
                    PlayerPrefs.SetString(LastArenaPreference, selectedArenaId);
                    PlayerPrefs.Save();
                }
                requestTeamChange = false;
                sessionPresentationReady = false;
                reconnecting = false;
                retryAttempt = 0;
                viewState = ConnectionScreenState.Connected;
                SetStatus(changedTeam ? UiTextKey.StatusTeamChangedFormat : UiTextKey.StatusConnectedToTeamFormat,
                    result.Team.Value);
                // Acceptance keeps a session-stage deadline running until the local player's
                // entities appear.
                BeginConnectionWait(ConnectionStatusStage.Session, UiTextKey.StatusWaitingForSession);
            }
            else if (TryHandleRejectedTeamChange(world, result))
            {
                return;
            }
            else if (result.Code == PlayerAdmissionResultCode.VersionMismatch)
            {
                reconnecting = false;
                SetStatus(UiTextKey.StatusIncompatibleVersionFormat, Application.version,
                    result.ServerVersion.ToString());
                viewState = ConnectionScreenState.Failure;
                ClientNetworkConnectionUtility.Disconnect(world);
                ResetConnectionAttempt();
            }
            else if (reconnecting && ReconnectCredentialPolicy.ShouldRetry(result.Code))
            {
                SetStatus(UiTextKey.StatusCredentialStillInUse);
                ClientNetworkConnectionUtility.Disconnect(world);
            }
            else if (ReconnectCredentialPolicy.ShouldClear(result.Code))
            {
                reconnecting = false;
                var reason = ResolveTerminalReason(result.Code);
                var cleared = TryForgetCredential();
                requestTeamChange = false;
                // When the credential was deleted and the policy allows it, a fresh admission is
                // sent on the same connection instead of disconnecting.
                if (cleared && ReconnectCredentialPolicy.ShouldStartFreshAdmission(result.Code) && TrySendAdmission(world))
                {
                    admissionSent = true;
                    hasAdmissionResult = false;
                    retryAttempt = 0;
                    BeginConnectionWait(ConnectionStatusStage.Admission, UiTextKey.StatusFreshAdmissionFormat);
                    SetStatus(UiTextKey.StatusFreshAdmissionFormat, reason);
                    viewState = ConnectionScreenState.AdmissionPending;
                    return;
                }
                if (cleared)
                    SetStatus(reason);
                else
                    SetStatus(UiTextKey.StatusCredentialNotRemovedFormat, reason);
                viewState = ConnectionScreenState.Failure;
                ClientNetworkConnectionUtility.Disconnect(world);
                ResetConnectionAttempt();
            }
            else
            {
                var message = result.Code switch
                {
                    PlayerAdmissionResultCode.TeamUnavailable => UiTextKey.StatusTeamUnavailable,
                    PlayerAdmissionResultCode.ServerFull => UiTextKey.StatusServerFull,
                    PlayerAdmissionResultCode.InvalidGroupKey => UiTextKey.StatusInvalidGroupKey,
                    PlayerAdmissionResultCode.CredentialInUse => UiTextKey.StatusCredentialStillInUse,
                    _ => UiTextKey.StatusServerRejectedConnection
                };
                SetStatus(message);
                // The rejection is reworded as a rejected team change; the argument is the key
                // just set, which ResolveStatusText resolves to its own text inside the format.
                if (requestTeamChange && credentialRecord?.State == ReconnectCredentialState.Active)
                    SetStatus(UiTextKey.StatusTeamChangeRejectedFormat, statusKey);
                reconnecting = false;
                viewState = ConnectionScreenState.Failure;
            }
        }

        /// <summary>
        /// Re-sends admission on the existing connection, with the typed group key or with none,
        /// after checking the connection and player name.
        /// </summary>
        private void RetryAdmission(World world, bool useCurrentGroupKey)
        {
            if (!ClientNetworkConnectionUtility.IsConnected(world))
            {
                FailConnection(world, ConnectionStatusStage.Transport, UiTextKey.StatusServerUnavailable);
                return;
            }

            playerNameText = (playerNameText ?? string.Empty).Trim();
            if (!IsValidPlayerName(playerNameText))
            {
                statusStage = ConnectionStatusStage.Admission;
                SetStatus(UiTextKey.StatusInvalidPlayerName);
                viewState = ConnectionScreenState.Failure;
                return;
            }

            if (!TryPrepareAdmission(useCurrentGroupKey ? groupKeyText : string.Empty))
            {
                SetStatus(UiTextKey.StatusInvalidGroupKey);
                viewState = ConnectionScreenState.Failure;
                return;
            }

            // A team change is requested again only when a group key is used and the credential
            // still allows it.
            requestTeamChange = useCurrentGroupKey && CanRequestTeamChange(groupKeyText, credentialRecord, currentEndpointKey);
            admissionSent = TrySendAdmission(world);
            hasAdmissionResult = false;
            SetStatus(admissionSent ? UiTextKey.StatusRetryAdmissionSent : UiTextKey.StatusRetryAdmissionFailed);
            viewState = admissionSent ? ConnectionScreenState.Connecting : ConnectionScreenState.AdmissionPending;
            if (admissionSent)
                BeginConnectionWait(ConnectionStatusStage.Admission, UiTextKey.StatusRetryAdmissionSent);
        }

        /// <summary>
        /// Trims the key, rejects one longer than a FixedString64Bytes can hold, and normalizes it;
        /// on success the box text becomes the normalized key, on failure both submitted forms are
        /// cleared.
        /// </summary>
        private bool TryPrepareAdmission(string groupKey)
        {
            groupKey = (groupKey ?? string.Empty).Trim();
            // The byte count is checked before building the fixed string, so an over-long key is
            // rejected instead of being passed on.
            if (Encoding.UTF8.GetByteCount(groupKey) > FixedString64Bytes.UTF8MaxLengthInBytes)
            {
                submittedGroupKey = default;
                submittedGroupKeyText = string.Empty;
                return false;
            }
            if (!PlayerGroupKeyUtility.TryPrepareSubmission(new FixedString64Bytes(groupKey), out submittedGroupKey,
                    out submittedGroupKeyText))
            {
                submittedGroupKey = default;
                submittedGroupKeyText = string.Empty;
                return false;
            }
            groupKeyText = submittedGroupKeyText;
            return true;
        }

        /// <summary>
        /// Starts a recovery window from the current real time, with the first retry due
        /// immediately.
        /// </summary>
        private void BeginReconnect(UiTextKey messageKey)
        {
            statusStage = ConnectionStatusStage.Recovery;
            reconnecting = true;
            reconnectStartedAt = Time.realtimeSinceStartupAsDouble;
            nextRetryAt = reconnectStartedAt;
            retryAttempt = 0;
            SetStatus(messageKey);
            viewState = ConnectionScreenState.Reconnecting;
        }

        /// <summary>
        /// Without a view, keys are shown bracketed so status text is never null.
        /// </summary>
        private string Text(UiTextKey key, params object[] arguments)
        {
            return connectionView == null ? $"[{key}]" : connectionView.Resolve(key, arguments);
        }

        private void SetStatus(UiTextKey key, params object[] arguments)
        {
            statusKey = key;
            statusArguments = arguments ?? Array.Empty<object>();
        }

        /// <summary>
        /// UiTextKey arguments are resolved before formatting: a single key argument becomes its
        /// text, and the retry format's first argument becomes the reason text with the delay kept
        /// as a number; other arguments pass through as they are.
        /// </summary>
        private string ResolveStatusText()
        {
            if (statusArguments.Length == 0)
                return Text(statusKey);
            if (statusArguments.Length == 1 && statusArguments[0] is UiTextKey argumentKey)
                return Text(statusKey, Text(argumentKey));
            if (statusKey == UiTextKey.StatusRetryReasonFormat && statusArguments.Length == 2 && statusArguments[0] is UiTextKey reasonKey)
                return Text(statusKey, Text(reasonKey), statusArguments[1]);
            return Text(statusKey, statusArguments);
        }

        private static UiTextKey ResolveTerminalReason(PlayerAdmissionResultCode code)
        {
            return code switch
            {
                PlayerAdmissionResultCode.CredentialInvalid => UiTextKey.StatusCredentialInvalid,
                PlayerAdmissionResultCode.CredentialExpired => UiTextKey.StatusCredentialExpired,
                PlayerAdmissionResultCode.ProtocolRejected => UiTextKey.StatusRecoveryProtocolRejected,
                _ => UiTextKey.StatusRecoveryRejected
            };
        }

        /// <summary>
        /// Computes the delay for the current attempt from the schedule with a random jitter input,
        /// then advances the attempt count; for example, a reason key and a delay give the retry
        /// format with both filled in.
        /// </summary>
        private void ScheduleRetry()
        {
            var delay = ReconnectRetrySchedule.GetDelaySeconds(retryAttempt, UnityEngine.Random.value);
            retryAttempt++;
            nextRetryAt = Time.realtimeSinceStartupAsDouble + delay;
            SetStatus(UiTextKey.StatusRetryReasonFormat, retryReason, delay);
        }

        /// <summary>
        /// Cancelling during a team change keeps the credential so the previous session can still
        /// be recovered; any other cancel deletes it.
        /// </summary>
        private void CancelAndDisconnect(World world)
        {
            reconnecting = false;
            ClientNetworkConnectionUtility.Disconnect(world);
            ResetConnectionAttempt();

            if ((credentialRecord?.PreviousSession != null || requestTeamChange &&
                    credentialRecord?.State == ReconnectCredentialState.Active))
            {
                SetStatus(UiTextKey.StatusTeamChangeCancelled);
                requestTeamChange = false;
                viewState = ConnectionScreenState.Cancelled;
                return;
            }
            SetStatus(TryForgetCredential()
                ? UiTextKey.StatusRecoveryCancelled
                : UiTextKey.StatusRecoveryCancelledAndCredentialNotRemoved);
            viewState = ConnectionScreenState.Cancelled;
        }

        /// <summary>
        /// Recovery starts first, then the disconnect; the waiting-for-disconnect status later
        /// tells UpdateDisconnected to report the connection as closed.
        /// </summary>
        private void DisconnectForReconnect(World world)
        {
            BeginReconnect(UiTextKey.StatusConnectionClosedRecovering);
            ClientNetworkConnectionUtility.Disconnect(world);
            SetStatus(UiTextKey.StatusWaitingForTransportDisconnect);
        }

        /// <summary>
        /// The in-memory record is cleared even when deleting the file fails; the return value only
        /// reports the file deletion.
        /// </summary>
        private bool TryForgetCredential()
        {
            var cleared = credentialStore.TryClear(out _);
            credentialRecord = null;
            return cleared;
        }

        /// <summary>
        /// Ends recovery as cancelled once the record's manual-reconnect deadline has passed,
        /// deleting the credential.
        /// </summary>
        private void ExpireManualReconnectIfNeeded()
        {
            if (!ReconnectCredentialPolicy.HasManualReconnectExpired(credentialRecord, DateTime.UtcNow.Ticks))
                return;
            reconnecting = false;
            var cleared = TryForgetCredential();
            ClientNetworkConnectionUtility.Disconnect(
                ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient));
            ResetConnectionAttempt();
            SetStatus(cleared
                ? UiTextKey.StatusRecoveryExpired
                : UiTextKey.StatusRecoveryExpiredAndNotRemoved);
            viewState = ConnectionScreenState.Cancelled;
        }

        /// <summary>
        /// Clears per-attempt flags and stops the deadline; recovery state (reconnecting,
        /// retryAttempt, nextRetryAt) is left for the caller to decide.
        /// </summary>
        void ResetConnectionAttempt()
        {
            connectionWatchdog.Stop();
            admissionSent = false;
            connectionRequested = false;
            hasAdmissionResult = false;
            isAccepted = false;
            sessionPresentationReady = false;
            observedAdmissionSequence = 0;
            observedOfferSequence = 0;
        }

        /// <summary>
        /// Accepts any name within a FixedString64Bytes's UTF-8 capacity that has no control
        /// characters; an empty string passes this check.
        /// </summary>
        public static bool IsValidPlayerName(string name)
        {
            if (name == null || Encoding.UTF8.GetByteCount(name) > FixedString64Bytes.UTF8MaxLengthInBytes)
                return false;
            for (var i = 0; i < name.Length; i++)
                if (char.IsControl(name[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// Needs a non-blank key and an active credential bound to the given endpoint; a null
        /// record returns false.
        /// </summary>
        public static bool CanRequestTeamChange(
            string groupKey, ReconnectCredentialRecord record, string endpointKey)
        {
            return !string.IsNullOrWhiteSpace(groupKey) && record != null &&
                   record.State == ReconnectCredentialState.Active &&
                   ReconnectCredentialCorrelation.IsBoundToEndpoint(record, endpointKey);
        }

        /// <summary>
        /// Returns false when there is no previous session to fall back to, or the code is
        /// CredentialInUse, so normal handling applies.
        /// </summary>
        private bool TryHandleRejectedTeamChange(World world, ClientAdmissionState result)
        {
            if (credentialRecord?.PreviousSession == null ||
                result.Code == PlayerAdmissionResultCode.CredentialInUse)
            {
                return false;
            }

            // A result that does not match the held offer cannot be trusted as a team-change
            // outcome, so the change is reported unconfirmed.
            if (!ReconnectCredentialCorrelation.Matches(
                    credentialRecord, currentEndpointKey, result.OfferIdLow, result.OfferIdHigh))
            {
                FailConnection(world, ConnectionStatusStage.Recovery,
                    UiTextKey.StatusTeamChangeUnconfirmed);
                return true;
            }

            // Only expiry, an invalid credential, team unavailable and server full are accepted as
            // a definite rejection that allows rollback.
            if (result.Code != PlayerAdmissionResultCode.CredentialExpired &&
                result.Code != PlayerAdmissionResultCode.CredentialInvalid &&
                result.Code != PlayerAdmissionResultCode.TeamUnavailable &&
                result.Code != PlayerAdmissionResultCode.ServerFull)
            {
                FailConnection(world, ConnectionStatusStage.Recovery,
                    UiTextKey.StatusTeamChangeUnconfirmed);
                return true;
            }

            // The previous session is restored with a fresh manual-reconnect deadline of one grace
            // period, then reloaded into memory.
            var previousUntil = DateTime.UtcNow.AddSeconds(GetReconnectGraceSeconds(world)).Ticks;
            if (!credentialStore.TryRestorePreviousSession(previousUntil, out _) ||
                !credentialStore.TryLoad(out credentialRecord, out _))
            {
                FailConnection(world, ConnectionStatusStage.Recovery,
                    UiTextKey.StatusTeamChangeRestoreFailed);
                return true;
            }
            requestTeamChange = false;
            var reason = result.Code switch
            {
                PlayerAdmissionResultCode.TeamUnavailable => UiTextKey.StatusTeamUnavailable,
                PlayerAdmissionResultCode.ServerFull => UiTextKey.StatusServerFull,
                _ => ResolveTerminalReason(result.Code)
            };
            // FailConnection sets the plain format key, then the status is replaced with the same
            // key and the reason as argument.
            FailConnection(world, ConnectionStatusStage.TeamKey, UiTextKey.StatusTeamChangeRejectedFormat);
            SetStatus(UiTextKey.StatusTeamChangeRejectedFormat, reason);
            return true;
        }

        private void FailExpiredRecovery(World world)
        {
            // A team change has its own bounded rollback; the manual-
            // reconnect deadline must not erase that restored credential.
            if (credentialRecord?.PreviousSession != null)
            {
                FailConnection(world, ConnectionStatusStage.Recovery,
                    UiTextKey.StatusTeamChangeUnconfirmed);
                return;
            }
            FailConnection(world, ConnectionStatusStage.Recovery,
                TryForgetCredential()
                    ? UiTextKey.StatusRecoveryExpired
                    : UiTextKey.StatusRecoveryExpiredAndNotRemoved);
        }

        /// <summary>
        /// IPC connections skip the access-key check; otherwise the connection must carry an
        /// Accepted invite state.
        /// </summary>
        private bool HasAccessApproval(World world)
        {
            if (currentConnectionUsesIpc)
                return true;
            return TryGetConnection(world, out var connection) &&
                   world.EntityManager.HasComponent<PublicServerInviteClientState>(connection) &&
                   world.EntityManager.GetComponentData<PublicServerInviteClientState>(connection).Result ==
                   PublicServerInviteResultCode.Accepted;
        }

        /// <summary>
        /// Sets the stage and restarts its deadline from the current real time, with the message
        /// shown while waiting.
        /// </summary>
        private void BeginConnectionWait(ConnectionStatusStage stage, UiTextKey message)
        {
            statusStage = stage;
            connectionWatchdog.Begin(stage, Time.realtimeSinceStartupAsDouble);
            SetStatus(message);
        }

        /// <summary>
        /// Enforces two limits: the overall recovery grace period, and the watchdog's deadline for
        /// the current stage.
        /// </summary>
        private void CheckConnectionDeadline(World world)
        {
            if (!ShouldProcessConnectedProtocol(viewState))
                return;
            var now = Time.realtimeSinceStartupAsDouble;
            if (reconnecting && now - reconnectStartedAt >= GetReconnectGraceSeconds(world))
            {
                FailExpiredRecovery(world);
                return;
            }
            if (!connectionWatchdog.HasExpired(now))
                return;
            var reason = connectionWatchdog.TimeoutKey;
            // A stage timeout during recovery with a credential drops the connection and schedules
            // another retry, instead of failing.
            if (reconnecting && credentialRecord != null)
            {
                ClientNetworkConnectionUtility.Disconnect(world);
                ResetConnectionAttempt();
                retryReason = reason;
                ScheduleRetry();
                return;
            }
            FailConnection(world, connectionWatchdog.Stage,
                credentialRecord?.PreviousSession != null
                    ? UiTextKey.StatusTeamChangeUnconfirmed
                    : reason);
        }

        /// <summary>
        /// Ends the attempt with a failure state; the player is sent back to the hub unless a team
        /// change is in progress or a previous session is kept.
        /// </summary>
        private void FailConnection(World world, ConnectionStatusStage stage, UiTextKey reason)
        {
            // Computed before anything is reset, since the team-change flag and record decide
            // whether the player leaves the arena.
            var returnToHub = !requestTeamChange && credentialRecord?.PreviousSession == null;
            reconnecting = false;
            ClientNetworkConnectionUtility.Disconnect(world);
            ResetConnectionAttempt();
            // Forced false so the rest of this frame does not treat the dropped connection as
            // live.
            isConnected = false;
            statusStage = stage;
            SetStatus(reason);
            viewState = ConnectionScreenState.Failure;
            if (returnToHub)
                sceneFlow?.ReturnToHub();
        }

        /// <summary>
        /// Keeps the tracked entity's disconnect reason once its state becomes Disconnected, then
        /// stops tracking it.
        /// </summary>
        private void ObserveTrackedConnection()
        {
            if (trackedConnectionWorld == null || !trackedConnectionWorld.IsCreated ||
                !trackedConnectionWorld.EntityManager.Exists(trackedConnection) ||
                !trackedConnectionWorld.EntityManager.HasComponent<ConnectionState>(trackedConnection))
                return;
            var entityManager = trackedConnectionWorld.EntityManager;
            var state = entityManager.GetComponentData<ConnectionState>(trackedConnection);
            if (state.CurrentState == ConnectionState.State.Disconnected)
            {
                lastDisconnectReason = state.DisconnectReason;
                ReleaseTrackedConnection();
            }
        }

        /// <summary>
        /// Removes the tracking component only while the world and entity still exist, then forgets
        /// both either way.
        /// </summary>
        void ReleaseTrackedConnection()
        {
            if (trackedConnectionWorld != null && trackedConnectionWorld.IsCreated &&
                trackedConnectionWorld.EntityManager.Exists(trackedConnection) &&
                trackedConnectionWorld.EntityManager.HasComponent<ConnectionState>(trackedConnection))
                trackedConnectionWorld.EntityManager.RemoveComponent<ConnectionState>(trackedConnection);
            trackedConnection = Entity.Null;
            trackedConnectionWorld = null;
        }

        /// <summary>
        /// True when the client world has exactly one NetworkTime and either exactly one fully
        /// built local ship, or exactly one local session that is respawning after a recorded
        /// death.
        /// </summary>
        private bool HasLocalSessionPresentation(World clientWorld)
        {
            if (!NetworkWorldSelection.IsClientWorld(clientWorld))
                return false;

            // Queries are cached per world; a new client world disposes the old ones before
            // building new ones.
            if (sessionPresentationWorld != clientWorld || !sessionPresentationQueryCreated)
            {
                DisposeSessionPresentationQuery();
                sessionPresentationWorld = clientWorld;
                sessionPresentationQuery = clientWorld.EntityManager.CreateEntityQuery(
                    ComponentType.ReadOnly<ShipTag>(),
                    ComponentType.ReadOnly<GhostOwnerIsLocal>(),
                    ComponentType.ReadOnly<GameplayDefinitionId>(),
                    ComponentType.ReadOnly<ShipViewSize>(),
                    ComponentType.ReadOnly<ShipThrustState>(),
                    ComponentType.ReadOnly<LocalTransform>(),
                    ComponentType.ReadOnly<WarpEntryState>());
                respawningSessionQuery = clientWorld.EntityManager.CreateEntityQuery(
                    ComponentType.ReadOnly<PlayerSessionState>(),
                    ComponentType.ReadOnly<PlayerDeathEventState>(),
                    ComponentType.ReadOnly<GhostOwnerIsLocal>());
                sessionNetworkTimeQuery = clientWorld.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkTime>());
                sessionPresentationQueryCreated = true;
            }

            // Zero or several NetworkTime entities mean the session is not running yet.
            if (sessionNetworkTimeQuery.CalculateEntityCount() != 1)
                return false;
            if (sessionPresentationQuery.CalculateEntityCount() == 1)
                return true;
            if (!EntityQuerySelection.TryGetSingleEntity(respawningSessionQuery, out var respawningSession))
                return false;
            var entityManager = clientWorld.EntityManager;
            return entityManager.GetComponentData<PlayerSessionState>(respawningSession).Value ==
                PlayerSessionPresence.Respawning &&
                entityManager.GetComponentData<PlayerDeathEventState>(respawningSession).Sequence != 0u;
        }

        /// <summary>
        /// Queries are disposed only while their world still exists; otherwise they are just
        /// forgotten.
        /// </summary>
        private void DisposeSessionPresentationQuery()
        {
            if (sessionPresentationQueryCreated && sessionPresentationWorld != null &&
                sessionPresentationWorld.IsCreated)
            {
                sessionPresentationQuery.Dispose();
                respawningSessionQuery.Dispose();
                sessionNetworkTimeQuery.Dispose();
            }
            sessionPresentationQueryCreated = false;
            sessionPresentationWorld = null;
        }

        private static ConnectionStatusKind ResolveStatusKind(ConnectionScreenState state)
        {
            return state switch
            {
                ConnectionScreenState.Connected => ConnectionStatusKind.Success,
                ConnectionScreenState.Failure => ConnectionStatusKind.Error,
                ConnectionScreenState.Connecting => ConnectionStatusKind.Progress,
                ConnectionScreenState.AdmissionPending => ConnectionStatusKind.Progress,
                ConnectionScreenState.Reconnecting => ConnectionStatusKind.Progress,
                _ => ConnectionStatusKind.Information
            };
        }

        /// <summary>
        /// Expects at most one connection entity; returns false with Entity.Null when none exists.
        /// </summary>
        private static bool TryGetConnection(World world, out Entity connection)
        {
            using var query = world.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>());
            connection = query.IsEmpty ? Entity.Null : query.GetSingletonEntity();
            return connection != Entity.Null;
        }

        /// <summary>
        /// Uses the balance config's grace seconds with a floor of 0.1, or sixty seconds when there
        /// is no world or config; for example, a configured 0 gives 0.1.
        /// </summary>
        private static double GetReconnectGraceSeconds(World world)
        {
            if (world == null || !world.IsCreated)
                return FallbackReconnectGraceSeconds;

            using var query = world.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<GameplayBalanceConfig>());
            return query.IsEmpty
                ? FallbackReconnectGraceSeconds
                : Math.Max(0.1, query.GetSingleton<GameplayBalanceConfig>().ReconnectGraceSeconds);
        }

    }
}

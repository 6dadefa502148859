/*
 * Takes one UI Toolkit tree, finds a fixed set of named elements in it when constructed, and
 * throws if any of them is missing. Outside code then pushes game state into those elements
 * through the Apply, Set, Bind and Show methods. Button clicks, hover changes and dropdown changes
 * come back out as C# events. The resource-gain popup, the trailing damage segment on the health
 * bar, and the capped notification and kill-feed queues each keep their own timers, and those
 * timers only advance when Tick is called each frame. Upgrade rows and ship options are rebuilt
 * from definition lists, and the per-button state they need for redrawing is kept in dictionaries
 * and sets. Dispose detaches the handlers the constructor and the builders attached.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    /// <summary>Controls the toolkit tree of one player HUD document.</summary>
    public sealed class PlayerHudDocument : IDisposable
    {
        /// <summary>
        /// USS class that marks an element as hidden; SetShown adds or removes it, and the
        /// Is*Visible properties read its absence back as "visible".
        /// </summary>
        private const string HiddenClass = "is-hidden";
        /// <summary>
        /// Resting bottom offset, in pixels, of the "+N" gain label. ShowResourceGain starts the
        /// label resourceRisePixels below this value and Tick eases it back up to it.
        /// </summary>
        private const float ResourceGainRestBottom = 46f;

        /// <summary>
        /// Kept so RefreshLocalizedText can look up the static title labels again on every call.
        /// </summary>
        private readonly VisualElement root;
        private readonly IUiTextResolver textResolver;
        private readonly VisualElement hud;
        private readonly VisualElement gameplayLayer;
        private readonly VisualElement leftDrawer;
        private readonly VisualElement healthState;
        private readonly Image dockShipIcon;
        private readonly Label dockShipName;
        private readonly Label dockExperienceTitle;
        private readonly Label healthValue;
        private readonly ProgressBar healthProgress;
        private readonly VisualElement healthDamageSegment;
        private readonly Label resourcesValue;
        private readonly Label resourceGainValue;
        private readonly Label levelValue;
        private readonly ProgressBar levelProgress;
        private readonly Label levelProgressValue;
        private readonly Button fireControlButton;
        private readonly Button panelFireControlButton;
        private readonly Label pilotName;
        private readonly Label activeShipLevel;
        private readonly Label activeShipName;
        private readonly Label panelHealthCurrentValue;
        private readonly Label panelHealthMaximumValue;
        private readonly Label panelResourcesValue;
        private readonly Label panelPointsValue;
        private readonly ProgressBar panelLevelProgress;
        private readonly Label panelLevelProgressTitle;
        private readonly Label panelLevelProgressValue;
        private readonly Image currentShipIcon;
        private readonly Label currentShipName;
        private readonly Label currentShipDetails;
        /// <summary>
        /// Built in code rather than taken from the tree; the constructor puts it in place of
        /// whatever healthArcHost held.
        /// </summary>
        private readonly SemicircleProgressElement healthArc;
        private readonly Button upgradesButton;
        private readonly Button upgradesCloseButton;
        private readonly Button continueButton;
        private readonly Button leaveSessionButton;
        private readonly Button quitButton;
        private readonly Button developmentCloseButton;
        private readonly Label attributesTitle;
        private readonly VisualElement upgradeRows;
        private readonly Label shipStatus;
        private readonly VisualElement shipOptions;
        private readonly VisualElement teamRows;
        private readonly VisualElement playerRows;
        private readonly Label teamEmpty;
        private readonly Label playerEmpty;
        private readonly VisualElement notifications;
        private readonly VisualElement killFeed;
        private readonly Label networkMetrics;
        private readonly VisualElement systemMenu;
        private readonly VisualElement systemMenuHome;
        private readonly VisualElement matchSettingsPanel;
        private readonly Button systemSettingsOpen;
        /// <summary>
        /// Shares the systemMenu subtree and raises CloseRequested, which sends the menu back to
        /// its home page.
        /// </summary>
        private readonly SettingsPanelDocument settings;
        private readonly DropdownField localeDropdown;
        private readonly VisualElement developmentDrawer;
        private readonly VisualElement majorEvent;
        private readonly Image majorEventIcon;
        private readonly Label systemProductName;
        private readonly Label systemBuildServer;
        private readonly Label majorTitle;
        private readonly Label majorReason;
        private readonly VisualElement majorSourceRow;
        private readonly Label majorSourceValue;
        private readonly VisualElement majorLevelRow;
        private readonly Label majorLevelValue;
        private readonly VisualElement majorScoreRow;
        private readonly Label majorScoreValue;
        private readonly VisualElement majorKillsRow;
        private readonly Label majorKillsValue;
        private readonly Label majorSummary;
        private readonly VisualElement majorCountdownRoot;
        private readonly Label majorCountdown;
        private readonly ProgressBar majorCountdownProgress;
        private readonly Button majorPrimaryButton;
        private readonly Label majorPrimaryButtonLabel;
        private readonly Button majorExitButton;
        private readonly FirstRunTutorialDocument tutorial;
        private readonly Label majorExitButtonLabel;

        /// <summary>
        /// These row views match the children of teamRows and playerRows one to one;
        /// ResizeRankingRows keeps the two counts equal.
        /// </summary>
        private readonly List<LeaderboardRowView> teamRowViews = new List<LeaderboardRowView>();
        private readonly List<LeaderboardRowView> playerRowViews = new List<LeaderboardRowView>();
        /// <summary>
        /// Maps each configured definition to its generated row button. ConfigureUpgrades rebuilds
        /// this map together with upgradeStates, so every button here also has a state entry.
        /// </summary>
        private readonly Dictionary<PlayerUpgradeDefinition, Button> upgradeButtons = new Dictionary<PlayerUpgradeDefinition, Button>();
        /// <summary>
        /// Per-button fill and preview values. They are redrawn on hover and when new values
        /// arrive.
        /// </summary>
        private readonly Dictionary<Button, UpgradeRowState> upgradeStates = new Dictionary<Button, UpgradeRowState>();
        private readonly List<Button> shipButtons = new List<Button>();
        /// <summary>
        /// Only the ship buttons in this set may raise ShipRequested; every ship button still
        /// raises the preview events.
        /// </summary>
        private readonly HashSet<Button> interactableShipButtons = new HashSet<Button>();
        /// <summary>
        /// Kept oldest first. When a cap is reached, index 0 is removed before a new entry is
        /// added.
        /// </summary>
        private readonly List<TimedElement> notificationEntries = new List<TimedElement>();
        private readonly List<TimedElement> killFeedEntries = new List<TimedElement>();

        /// <summary>
        /// Last level string given to SetLevel. RefreshLocalizedText reapplies it so the level
        /// badges are resolved again in the new language.
        /// </summary>
        private string currentLevelText = string.Empty;
        /// <summary>
        /// True while this class writes the dropdown itself, so HandleLocaleChanged does not report
        /// those writes as user choices.
        /// </summary>
        private bool synchronizingLocaleSelection;
        /// <summary>
        /// Index last reported or set. It is -1 when there are no choices and is used to skip a
        /// LocaleSelected for an unchanged index.
        /// </summary>
        private int knownLocaleIndex = -1;
        private readonly float resourceHoldSeconds;
        private readonly float resourceRiseSeconds;
        private readonly float resourceRisePixels;
        private readonly float damageHoldSeconds;
        private readonly float fadeSeconds;
        /// <summary>
        /// Running total shown in the "+N" label. It keeps adding up while the popup timer is still
        /// running.
        /// </summary>
        private int resourceGainAmount;
        /// <summary>
        /// Seconds left before the gain popup disappears, hold time plus fade time; zero means the
        /// popup is inactive.
        /// </summary>
        private float resourceGainRemaining;
        /// <summary>
        /// Time spent in the upward ease. It restarts on each gain and stops once it reaches
        /// resourceRiseSeconds.
        /// </summary>
        private float resourceRiseElapsed;
        /// <summary>
        /// Seconds left for the damage segment; zero means no segment is active.
        /// </summary>
        private float damageRemaining;
        private float previousHealth;
        private float previousMaximumHealth;
        /// <summary>
        /// Highest health seen since the current damage segment started. It is the right edge of
        /// the segment.
        /// </summary>
        private float damagePeakHealth;
        /// <summary>
        /// False until a call with positive current and maximum health has been recorded. Damage is
        /// only tracked against that baseline.
        /// </summary>
        private bool hasHealthBaseline;

        public PlayerHudDocument(VisualElement root, IUiTextResolver resolver, HudFeedbackDefinition feedback = null)
        {
            // root and resolver are required; feedback may be null.
            if (root == null) throw new ArgumentNullException(nameof(root));
            this.root = root;
            textResolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            // Without a feedback definition the fixed defaults apply: a 3.15 s resource hold, a
            // 0.22 s rise over 5 px, a 1.2 s damage hold and a 0.35 s fade.
            resourceHoldSeconds = feedback != null ? feedback.ResourceHoldSeconds : 3.15f;
            resourceRiseSeconds = feedback != null ? feedback.ResourceRiseSeconds : .22f;
            resourceRisePixels = feedback != null ? feedback.ResourceRisePixels : 5f;
            damageHoldSeconds = feedback != null ? feedback.DamageHoldSeconds : 1.2f;
            fadeSeconds = feedback != null ? feedback.FadeSeconds : .35f;

            // Each Require throws InvalidOperationException naming the missing element and its
            // type, so a tree without any of these names fails here instead of on first use.
            hud = Require<VisualElement>(root, "playerHud"); gameplayLayer = Require<VisualElement>(root, "gameplayLayer"); leftDrawer = Require<VisualElement>(root, "leftDrawer"); healthState = Require<VisualElement>(root, "healthState");
            dockShipIcon = Require<Image>(root, "dockShipIcon"); dockShipName = Require<Label>(root, "dockShipName"); dockExperienceTitle = Require<Label>(root, "dockExperienceTitle");
            healthValue = Require<Label>(root, "healthValue"); healthProgress = Require<ProgressBar>(root, "healthProgress");
            healthDamageSegment = Require<VisualElement>(root, "healthDamageSegment");
            resourcesValue = Require<Label>(root, "resourcesValue"); resourceGainValue = Require<Label>(root, "resourceGainValue"); levelValue = Require<Label>(root, "levelValue"); levelProgress = Require<ProgressBar>(root, "levelProgress"); levelProgressValue = Require<Label>(root, "levelProgressValue");
            fireControlButton = Require<Button>(root, "fireControlButton");
            panelFireControlButton = Require<Button>(root, "panelFireControlButton");
            pilotName = Require<Label>(root, "pilotName"); activeShipLevel = Require<Label>(root, "activeShipLevel"); activeShipName = Require<Label>(root, "activeShipName");
            panelHealthCurrentValue = Require<Label>(root, "panelHealthCurrentValue"); panelHealthMaximumValue = Require<Label>(root, "panelHealthMaximumValue");
            panelResourcesValue = Require<Label>(root, "panelResourcesValue"); panelPointsValue = Require<Label>(root, "panelPointsValue");
            panelLevelProgress = Require<ProgressBar>(root, "panelLevelProgress"); panelLevelProgressTitle = Require<Label>(root, "panelLevelProgressTitle"); panelLevelProgressValue = Require<Label>(root, "panelLevelProgressValue");
            currentShipIcon = Require<Image>(root, "currentShipIcon"); currentShipName = Require<Label>(root, "currentShipName"); currentShipDetails = Require<Label>(root, "currentShipDetails");

            healthArc = new SemicircleProgressElement();
            healthArc.AddToClassList("hud-health-arc__drawing");
            // Clearing the host first means the drawn arc is its only child.
            VisualElement arcHost = Require<VisualElement>(root, "healthArcHost");
            arcHost.Clear();
            arcHost.Add(healthArc);
            upgradesButton = Require<Button>(root, "upgradesButton"); upgradesCloseButton = Require<Button>(root, "upgradesCloseButton");
            // These buttons become unfocusable and drop out of the tab order.
            DisableKeyboardNavigation(upgradesCloseButton);
            DisableKeyboardNavigation(panelFireControlButton);
            continueButton = Require<Button>(root, "continueButton"); leaveSessionButton = Require<Button>(root, "leaveSessionButton"); quitButton = Require<Button>(root, "quitButton"); developmentCloseButton = Require<Button>(root, "developmentCloseButton");
            attributesTitle = Require<Label>(root, "attributesTitle"); upgradeRows = Require<VisualElement>(root, "upgradeRows");
            shipStatus = Require<Label>(root, "shipStatus"); shipOptions = Require<VisualElement>(root, "shipOptions");
            teamRows = Require<VisualElement>(root, "teamRows"); playerRows = Require<VisualElement>(root, "playerRows"); teamEmpty = Require<Label>(root, "teamEmpty"); playerEmpty = Require<Label>(root, "playerEmpty");
            notifications = Require<VisualElement>(root, "notifications"); killFeed = Require<VisualElement>(root, "killFeed"); networkMetrics = Require<Label>(root, "networkMetrics");
            // The menu page, the settings page and the settings button are searched only inside
            // systemMenu, or inside its home page, so a same-named element elsewhere in the tree
            // is never picked up.
            systemMenu = Require<VisualElement>(root, "systemMenu"); systemMenuHome = Require<VisualElement>(systemMenu, "systemMenuHome"); matchSettingsPanel = Require<VisualElement>(systemMenu, "matchSettingsPanel"); systemSettingsOpen = Require<Button>(systemMenuHome, "systemSettingsOpen");
            settings = new SettingsPanelDocument(systemMenu, textResolver);
            // When the settings panel asks to close, the system menu goes back to its home page.
            settings.CloseRequested += ShowSystemMenuHome;
            // The language dropdown must sit inside the match settings panel.
            localeDropdown = Require<DropdownField>(matchSettingsPanel, "settingsLocaleDropdown");
            developmentDrawer = Require<VisualElement>(root, "developmentDrawer"); majorEvent = Require<VisualElement>(root, "majorEvent");
            majorEventIcon = Require<Image>(root, "majorEventIcon"); systemProductName = Require<Label>(root, "systemProductName"); systemBuildServer = Require<Label>(root, "systemBuildServer");
            majorTitle = Require<Label>(root, "majorTitle"); majorReason = Require<Label>(root, "majorReason");
            majorSourceRow = Require<VisualElement>(root, "majorSourceRow"); majorSourceValue = Require<Label>(root, "majorSourceValue"); majorLevelRow = Require<VisualElement>(root, "majorLevelRow"); majorLevelValue = Require<Label>(root, "majorLevelValue"); majorScoreRow = Require<VisualElement>(root, "majorScoreRow"); majorScoreValue = Require<Label>(root, "majorScoreValue"); majorKillsRow = Require<VisualElement>(root, "majorKillsRow"); majorKillsValue = Require<Label>(root, "majorKillsValue"); majorSummary = Require<Label>(root, "majorSummary");
            majorCountdownRoot = Require<VisualElement>(root, "majorCountdownRoot"); majorCountdown = Require<Label>(root, "majorCountdown"); majorCountdownProgress = Require<ProgressBar>(root, "majorCountdownProgress"); majorPrimaryButton = Require<Button>(root, "majorPrimaryButton"); majorPrimaryButtonLabel = Require<Label>(root, "majorPrimaryButtonLabel"); majorExitButton = Require<Button>(root, "majorExitButton");
            tutorial = new FirstRunTutorialDocument(root, textResolver);
            // Tutorial events are passed on through this class's own events so callers subscribe
            // in one place.
            tutorial.Dismissed += RaiseTutorialDismissed;
            tutorial.OpenRequested += RaiseTutorialOpenRequested;
            majorExitButtonLabel = Require<Label>(root, "majorExitButtonLabel");

            // Removes any children already placed in the generated containers, so only rows built
            // by this class remain, and shows both empty-ranking labels.
            ClearPreviewCollections();
            // Starts with the gain label hidden and no damage baseline.
            ResetResourceFeedback();
            ResetHealthDamage();

            fireControlButton.clicked += RaiseFireControlToggle;
            // Both fire-control buttons raise the same event.
            panelFireControlButton.clicked += RaiseFireControlToggle;
            upgradesButton.clicked += RaiseToggleUpgrades;
            upgradesCloseButton.clicked += RaiseCloseUpgrades;
            continueButton.clicked += RaiseContinue;
            systemSettingsOpen.clicked += ShowSystemSettings;
            leaveSessionButton.clicked += RaiseLeaveSession;
            quitButton.clicked += RaiseQuit;
            developmentCloseButton.clicked += RaiseDevelopmentClose;
            majorPrimaryButton.clicked += RaiseMajorPrimary;
            majorExitButton.clicked += RaiseMajorExit;
            localeDropdown.RegisterValueChangedCallback(HandleLocaleChanged);
            // Runs last because it touches the tutorial, the settings panel and level text, which
            // must all be assigned by now.
            RefreshLocalizedText();
        }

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
        public event Action TutorialDismissed;
        public event Action TutorialOpenRequested;
        public event Action ShipPreviewEnded;
        public event Action<int> LocaleSelected;

        public bool IsUpgradesVisible => !leftDrawer.ClassListContains(HiddenClass);
        public bool IsSystemMenuVisible => !systemMenu.ClassListContains(HiddenClass);
        public bool IsDevelopmentVisible => !developmentDrawer.ClassListContains(HiddenClass);

        /// <summary>
        /// UpdateRecentDamage runs first and sees the raw values, before they are clamped and
        /// rounded for display.
        /// </summary>
        public void ApplyHealth(float current, float maximum, in HealthHudPresentation presentation)
        {
            UpdateRecentDamage(current, maximum);
            // Negative values show as 0 and both numbers are rounded; for example 73.6 of 150
            // shows as "74 / 150".
            int displayCurrent = Mathf.RoundToInt(Mathf.Max(0f, current)); int displayMaximum = Mathf.RoundToInt(Mathf.Max(0f, maximum));
            healthValue.text = $"{displayCurrent} / {displayMaximum}";
            panelHealthCurrentValue.text = displayCurrent.ToString(); panelHealthMaximumValue.text = $"/ {displayMaximum}";
            // The bar runs from 0 to 100 while FillAmount is a fraction. The bar is only written
            // when the new value is not approximately equal to the current one.
            float percentage = presentation.FillAmount * 100f;
            if (!Mathf.Approximately(healthProgress.value, percentage)) healthProgress.value = percentage;
            healthArc.Value = presentation.FillAmount;
            // Amber for Warning, red for Negative, and cyan for every other token, matching the
            // tone classes SetTone applies.
            healthArc.FillColor = presentation.ColorToken == UiColorToken.Warning ? new Color(1f, .67f, 0f)
                : presentation.ColorToken == UiColorToken.Negative ? new Color(.92f, .25f, .32f) : new Color(0f, .78f, 1f);
            SetTone(healthState, presentation.ColorToken);
        }

        public void ShowResourceGain(int amount)
        {
            // Zero and negative gains are ignored and leave the popup as it is.
            if (amount <= 0) return;
            // If the previous popup has run out, counting starts again from zero; otherwise the
            // new gain is added. For example, +20 and then +15 within the window shows "+35".
            if (resourceGainRemaining <= 0f) resourceGainAmount = 0;
            // The sum is worked out in long and capped at int.MaxValue, so repeated large gains
            // cannot wrap to a negative number.
            resourceGainAmount = (int)Math.Min(int.MaxValue, (long)resourceGainAmount + amount);
            // Every gain restarts the full hold-and-fade time, 3.5 s with the defaults.
            resourceGainRemaining = resourceHoldSeconds + fadeSeconds;
            resourceRiseElapsed = 0f;
            resourceGainValue.text = $"+{resourceGainAmount}";
            // The label starts resourceRisePixels below its rest position (41 px with the
            // defaults) at 60% opacity; Tick moves it up to 46 px and full opacity.
            resourceGainValue.style.bottom = ResourceGainRestBottom - resourceRisePixels;
            resourceGainValue.style.opacity = .6f;
            SetShown(resourceGainValue, true);
        }

        /// <summary>
        /// Hides the gain popup at once and zeroes its timers, so the next gain starts a new total.
        /// </summary>
        public void ResetResourceFeedback()
        {
            resourceGainAmount = 0; resourceGainRemaining = 0f; resourceRiseElapsed = 0f;
            resourceGainValue.text = string.Empty; SetShown(resourceGainValue, false);
        }

        /// <summary>
        /// Drops the baseline, so the next ApplyHealth only records values and cannot draw a
        /// segment from old numbers.
        /// </summary>
        public void ResetHealthDamage()
        {
            hasHealthBaseline = false; damageRemaining = 0f; damagePeakHealth = 0f;
            SetShown(healthDamageSegment, false);
        }

        /// <summary>
        /// Keeps a segment on the health bar that covers health lost recently. The segment runs
        /// from current health up to the highest health seen since the hits began.
        /// </summary>
        private void UpdateRecentDamage(float current, float maximum)
        {
            // No maximum, death, or a changed maximum clears the segment and the baseline. For
            // example, a maximum going from 100 to 120 starts over rather than drawing against the
            // old scale.
            if (maximum <= 0f || current <= 0f || hasHealthBaseline && maximum != previousMaximumHealth) ResetHealthDamage();
            if (!hasHealthBaseline)
            {
                // A baseline only counts when both values are positive; otherwise the next call
                // tries again. This is also why the divisions by maximum further down never see
                // zero.
                previousHealth = current; previousMaximumHealth = maximum; hasHealthBaseline = maximum > 0f && current > 0f; return;
            }
            if (current < previousHealth)
            {
                // A new hit during an active segment keeps the higher peak, so quick hits join
                // into one segment. For example, 100→80 and then 80→60 within the hold time gives
                // peak 100.
                damagePeakHealth = damageRemaining > 0f ? Math.Max(damagePeakHealth, previousHealth) : previousHealth;
                // Each hit restarts the hold-and-fade timer and sets full opacity, cancelling any
                // fade in progress.
                damageRemaining = damageHoldSeconds + fadeSeconds; healthDamageSegment.style.opacity = 1f;
            }
            previousHealth = current;
            if (damageRemaining <= 0f) return;
            // Once health climbs back to the peak there is nothing left to show, so the segment
            // ends early.
            if (current >= damagePeakHealth)
            {
                damageRemaining = 0f; SetShown(healthDamageSegment, false); return;
            }

            // The segment starts at the current fraction and is as wide as the lost fraction. For
            // example, current 60 and peak 100 of 100 gives left 60% and width 40%; both are
            // clamped to 0–100%.
            healthDamageSegment.style.left = Length.Percent(Mathf.Clamp01(current / maximum) * 100f);
            healthDamageSegment.style.width = Length.Percent(Mathf.Clamp01((damagePeakHealth - current) / maximum) * 100f);
            SetShown(healthDamageSegment, true);
        }

        /// <summary>
        /// Ranks shown are list positions plus one, so both arrays must already be sorted best
        /// first.
        /// </summary>
        public void BindLeaderboard(NativeArray<TeamLeaderboardEntry> teams, NativeArray<PlayerLeaderboardEntry> players)
        {
            // Team rows follow the team count exactly, with no cap.
            ResizeRankingRows(teamRowViews, teamRows, teams.Length);
            for (int index = 0; index < teams.Length; index++)
                teamRowViews[index].BindTeam(index + 1, teams[index], textResolver);
            SetShown(teamEmpty, teams.Length == 0);

            // At most seven player rows are shown.
            int playerCount = Math.Min(7, players.Length);
            ResizeRankingRows(playerRowViews, playerRows, playerCount);
            int localPosition = -1;
            // Finds the first entry marked local; -1 if there is none.
            for (int index = 0; index < players.Length; index++)
                if (players[index].IsLocal != 0) { localPosition = index; break; }
            // If the local player ranks below the shown rows, the last row is kept for them. For
            // example, with 10 players and the local player at index 8, rows 1–6 show the top six
            // and row 7 shows rank 9.
            int visibleCount = localPosition >= playerCount ? Math.Max(0, playerCount - 1) : playerCount;
            for (int index = 0; index < visibleCount; index++)
                playerRowViews[index].BindPlayer(index + 1, players[index]);
            if (localPosition >= playerCount)
                playerRowViews[visibleCount].BindPlayer(localPosition + 1, players[localPosition]);
            // The empty label depends on the container's children, which match the player count
            // after the resize.
            SetShown(playerEmpty, playerRows.childCount == 0);
        }

        /// <summary>
        /// Drops every row element and row view and shows both empty labels; the next
        /// BindLeaderboard builds fresh rows.
        /// </summary>
        public void ClearLeaderboard()
        {
            teamRows.Clear(); playerRows.Clear(); teamRowViews.Clear(); playerRowViews.Clear();
            SetShown(teamEmpty, true); SetShown(playerEmpty, true);
        }

        /// <summary>
        /// Rebuilds every upgrade row from the list. Passing null only removes the existing rows,
        /// and Dispose relies on that.
        /// </summary>
        public void ConfigureUpgrades(IReadOnlyList<PlayerUpgradeDefinition> definitions)
        {
            // Callbacks are unregistered from the old buttons before the maps that hold them are
            // cleared.
            foreach (Button button in upgradeButtons.Values)
            {
                button.UnregisterCallback<ClickEvent>(HandleUpgradeClick);
                button.UnregisterCallback<PointerEnterEvent>(HandleUpgradePreviewEnter);
                button.UnregisterCallback<PointerLeaveEvent>(HandleUpgradePreviewLeave);
            }
            upgradeButtons.Clear(); upgradeStates.Clear(); upgradeRows.Clear();
            if (definitions == null) return;
            for (int index = 0; index < definitions.Count; index++)
            {
                PlayerUpgradeDefinition definition = definitions[index];
                // Null entries are skipped. The same definition appearing twice makes
                // Dictionary.Add throw on the second one.
                if (definition == null) continue;
                Button button = new Button { name = "upgrade-" + definition.StableId };
                DisableKeyboardNavigation(button);
                button.AddToClassList("ui-button");
                button.AddToClassList("hud-upgrade-row");
                // Child elements ignore picking, so pointer and click events land on the row
                // button itself, which the handlers read from currentTarget.
                VisualElement iconSlot = new VisualElement { pickingMode = PickingMode.Ignore };
                iconSlot.AddToClassList("hud-upgrade-icon-slot");
                Image icon = new Image { pickingMode = PickingMode.Ignore };
                icon.AddToClassList("hud-upgrade-icon");
                icon.AddToClassList(GetUpgradeIconClass(definition.Effect));
                iconSlot.Add(icon);
                button.Add(iconSlot);

                VisualElement copy = new VisualElement { pickingMode = PickingMode.Ignore };
                copy.AddToClassList("hud-upgrade-copy");
                VisualElement line = new VisualElement { pickingMode = PickingMode.Ignore };
                line.AddToClassList("hud-upgrade-line");
                // The name label shows the raw StableId until ApplyUpgrade or ApplyUpgradeValues
                // sets the resolved name.
                line.Add(CreateLabel(definition.StableId, "hud-upgrade-name"));
                line.Add(CreateUpgradeValues());
                copy.Add(line);

                // Track layering is fill first, then preview on top; RenderUpgradeProgress sizes
                // both by class lookup.
                VisualElement track = new VisualElement { pickingMode = PickingMode.Ignore };
                track.AddToClassList("hud-upgrade-track");
                VisualElement preview = new VisualElement { pickingMode = PickingMode.Ignore };
                preview.AddToClassList("hud-upgrade-preview");
                VisualElement fill = new VisualElement { pickingMode = PickingMode.Ignore };
                fill.AddToClassList("hud-upgrade-fill");
                track.Add(fill);
                track.Add(preview);
                copy.Add(track);
                button.Add(copy);

                // The click handler reads userData to find out which definition was clicked.
                button.userData = definition;
                // The button is added to both maps here, which keeps upgradeButtons and
                // upgradeStates in step.
                button.RegisterCallback<ClickEvent>(HandleUpgradeClick); button.RegisterCallback<PointerEnterEvent>(HandleUpgradePreviewEnter); button.RegisterCallback<PointerLeaveEvent>(HandleUpgradePreviewLeave); upgradeRows.Add(button); upgradeButtons.Add(definition, button); upgradeStates.Add(button, new UpgradeRowState());
            }
        }

        /// <summary>
        /// Sets every progression field in one call, with the same rules as the single setters
        /// below. Null strings become empty, negative points show as 0, "has-points" is only set
        /// for points above zero, and progress is clamped to 0–1 before it is turned into a
        /// percentage.
        /// </summary>
        public void ApplyProgression(string resources, string level, string upgrades, string attributes, string fireMode, float progress, string progressText, int unspentPoints)
        {
            resourcesValue.text = resources ?? string.Empty; panelResourcesValue.text = resourcesValue.text; SetLevel(level); upgradesButton.text = upgrades ?? string.Empty;
            panelPointsValue.text = Mathf.Max(0, unspentPoints).ToString(); upgradesButton.EnableInClassList("has-points", unspentPoints > 0); attributesTitle.text = attributes ?? string.Empty; fireControlButton.text = fireMode ?? string.Empty; panelFireControlButton.text = fireControlButton.text;
            levelProgress.value = Mathf.Clamp01(progress) * 100f; panelLevelProgress.value = levelProgress.value; levelProgressValue.text = progressText ?? string.Empty; panelLevelProgressValue.text = levelProgressValue.text;
        }

        public void SetResources(string value) { resourcesValue.text = value ?? string.Empty; panelResourcesValue.text = resourcesValue.text; }
        public void SetLevel(string value)
        {
            currentLevelText = value ?? string.Empty;
            levelValue.text = currentLevelText;
            // Only strings that parse as non-negative integers produce badges. For example, "7"
            // gives a badge for 7 and an experience title for 8, while "" or text that is not a
            // number hides all three labels.
            bool valid = int.TryParse(currentLevelText, out int level) && level >= 0;
            activeShipLevel.text = valid ? textResolver.Resolve(UiTextKey.HudShipLevelBadgeFormat, level) : string.Empty;
            panelLevelProgressTitle.text = valid ? textResolver.Resolve(UiTextKey.HudExperienceToLevelFormat, level + 1) : string.Empty;
            // The dock title always mirrors the panel title, including when it is hidden.
            dockExperienceTitle.text = panelLevelProgressTitle.text;
            activeShipLevel.EnableInClassList(HiddenClass, !valid);
            panelLevelProgressTitle.EnableInClassList(HiddenClass, !valid);
            dockExperienceTitle.EnableInClassList(HiddenClass, !valid);
        }
        public void SetUpgradesButton(string value, int points) { upgradesButton.text = value ?? string.Empty; upgradesButton.EnableInClassList("has-points", points > 0); panelPointsValue.text = Mathf.Max(0, points).ToString(); }
        public void SetAttributesTitle(string value) { attributesTitle.text = value ?? string.Empty; }
        public void SetFireControlMode(string value) { fireControlButton.text = value ?? string.Empty; panelFireControlButton.text = fireControlButton.text; }
        public void SetLevelProgress(float value, string text) { levelProgress.value = Mathf.Clamp01(value) * 100f; panelLevelProgress.value = levelProgress.value; levelProgressValue.text = text ?? string.Empty; panelLevelProgressValue.text = levelProgressValue.text; }
        /// <summary>
        /// Works out the row's texts and bar fractions from the definition for the given rank.
        /// </summary>
        public void ApplyUpgrade(PlayerUpgradeDefinition definition, int rank, int points)
        {
            // Definitions that were not passed to ConfigureUpgrades are ignored.
            if (definition == null || !upgradeButtons.TryGetValue(definition, out Button button)) return;
            int clampedRank = Mathf.Clamp(rank, 0, definition.MaximumRank);
            // At maximum rank the "next" text becomes the shared Maximum string instead of a
            // percentage.
            string name = textResolver.ResolveContent(definition.StableId + ".name"); string current = $"+{definition.CalculateRoundedBonusPercent(clampedRank)}%"; string next = clampedRank >= definition.MaximumRank ? textResolver.Resolve(UiTextKey.CommonMaximum) : $"+{definition.CalculateRoundedBonusPercent(clampedRank + 1)}%";
            button.Q<Label>(null, "hud-upgrade-name").text = name; SetUpgradeValueLine(button, clampedRank, current, next);
            // Bars are fractions of MaximumBonusPercent. For example, a 12% bonus with a 30%
            // maximum gives 0.4, and the next rank at 18% previews 0.6. At maximum rank the
            // preview equals the current value, and a zero maximum gives 0. Any comparison preview
            // is cleared.
            UpgradeRowState state = upgradeStates[button]; state.Rank = clampedRank; state.CurrentProgress = definition.MaximumBonusPercent > 0f ? definition.CalculateRoundedBonusPercent(clampedRank) / definition.MaximumBonusPercent : 0f; state.PreviewProgress = definition.MaximumBonusPercent > 0f && clampedRank < definition.MaximumRank ? definition.CalculateRoundedBonusPercent(clampedRank + 1) / definition.MaximumBonusPercent : state.CurrentProgress; state.Comparison = false; RenderUpgradeProgress(button, state); button.EnableInClassList("is-comparison", false);
            button.SetEnabled(true);
            // "is-unavailable" is set when there are no points or the rank is maxed.
            // HandleUpgradeClick checks this class, so the click raises nothing.
            button.EnableInClassList("is-unavailable", points <= 0 || clampedRank >= definition.MaximumRank);
        }

        /// <summary>
        /// Same as ApplyUpgrade, but the caller supplies the texts and bar fractions. The fractions
        /// are stored as given and only clamped when drawn.
        /// </summary>
        public void ApplyUpgradeValues(PlayerUpgradeDefinition definition, int rank, int points, string current, string next, float currentProgress, float nextProgress)
        {
            if (definition == null || !upgradeButtons.TryGetValue(definition, out Button button)) return;
            int clampedRank = Mathf.Clamp(rank, 0, definition.MaximumRank);
            button.Q<Label>(null, "hud-upgrade-name").text = textResolver.ResolveContent(definition.StableId + ".name");
            SetUpgradeValueLine(button, clampedRank, current, next);
            UpgradeRowState state = upgradeStates[button]; state.Rank = clampedRank; state.CurrentProgress = currentProgress; state.PreviewProgress = nextProgress; state.Comparison = false;
            RenderUpgradeProgress(button, state); button.EnableInClassList("is-comparison", false); button.SetEnabled(true); button.EnableInClassList("is-unavailable", points <= 0 || clampedRank >= definition.MaximumRank);
        }

        /// <summary>
        /// Shows a candidate value next to the current one while keeping the stored rank. The
        /// Comparison flag keeps the preview drawn without hover until the next ApplyUpgrade or
        /// ApplyUpgradeValues. "is-unavailable" is left as it was.
        /// </summary>
        public void ApplyUpgradeComparison(PlayerUpgradeDefinition definition, string current, string candidate, float currentProgress, float candidateProgress)
        {
            if (definition == null || !upgradeButtons.TryGetValue(definition, out Button button)) return;
            UpgradeRowState state = upgradeStates[button]; SetUpgradeValueLine(button, state.Rank, current, candidate); state.CurrentProgress = currentProgress;
            state.PreviewProgress = candidateProgress;
            state.Comparison = true; RenderUpgradeProgress(button, state); button.EnableInClassList("is-comparison", true); button.SetEnabled(true);
        }

        public void SetPilotAndCurrentShip(string player, ShipDefinition ship, string details)
        {
            pilotName.text = player ?? string.Empty;
            // A null ship shows the shared missing-value text and clears both icons.
            string shipName = ship == null ? textResolver.Resolve(UiTextKey.CommonMissingValue) : textResolver.ResolveContent(ship.StableId + ".name");
            activeShipName.text = shipName; currentShipName.text = shipName;
            currentShipIcon.sprite = ship?.Icon; currentShipDetails.text = details ?? string.Empty;
            dockShipName.text = shipName; dockShipIcon.sprite = ship?.Icon;
        }

        /// <summary>
        /// Rebuilds the ship buttons. When interactable is false or unlocked is false, no button
        /// can raise ShipRequested, but hovering still raises the preview events. unlocked also
        /// adds "is-locked" to every button.
        /// </summary>
        public void BindShipOptions(IReadOnlyList<ShipDefinition> definitions, Func<ShipDefinition, string> summary, ShipDefinition selected, bool interactable, bool unlocked = true)
        {
            // Old buttons lose their callbacks before the collections and the container are
            // cleared.
            for (int index = 0; index < shipButtons.Count; index++)
            {
                Button button = shipButtons[index];
                button.UnregisterCallback<ClickEvent>(HandleShipClick);
                button.UnregisterCallback<PointerEnterEvent>(HandleShipPreviewEnter);
                button.UnregisterCallback<PointerLeaveEvent>(HandleShipPreviewLeave);
            }
            shipButtons.Clear(); interactableShipButtons.Clear(); shipOptions.Clear();
            if (definitions == null) return;
            for (int index = 0; index < definitions.Count; index++)
            {
                ShipDefinition definition = definitions[index];
                if (definition == null) continue;
                Button button = new Button();
                DisableKeyboardNavigation(button);
                button.AddToClassList("ui-button");
                button.AddToClassList("hud-ship-option");
                Image preview = new Image { sprite = definition.Icon, scaleMode = ScaleMode.ScaleToFit, pickingMode = PickingMode.Ignore };
                preview.AddToClassList("hud-ship-option__preview");
                button.Add(preview);
                VisualElement copy = new VisualElement { pickingMode = PickingMode.Ignore };
                copy.AddToClassList("hud-ship-option__copy");
                copy.Add(CreateLabel(textResolver.ResolveContent(definition.StableId + ".name"), "hud-ship-option__name"));
                copy.Add(CreateLabel(summary?.Invoke(definition) ?? string.Empty, "hud-ship-option__details"));
                button.Add(copy);
                // Buttons are compared by reference, so only the entry that is the selected
                // definition gets "is-pending".
                button.EnableInClassList("is-pending", definition == selected);
                button.EnableInClassList("is-locked", !unlocked);
                button.userData = definition;
                button.RegisterCallback<ClickEvent>(HandleShipClick); button.RegisterCallback<PointerEnterEvent>(HandleShipPreviewEnter); button.RegisterCallback<PointerLeaveEvent>(HandleShipPreviewLeave);
                if (interactable && unlocked) interactableShipButtons.Add(button);
                shipOptions.Add(button); shipButtons.Add(button);
            }
        }

        /// <summary>
        /// The status line is hidden whenever its text ends up empty.
        /// </summary>
        public void SetShipStatus(string value) { shipStatus.text = value ?? string.Empty; SetShown(shipStatus, !string.IsNullOrEmpty(shipStatus.text)); }
        public void SetUpgradesVisible(bool visible) { SetShown(leftDrawer, visible); }
        public void SetSessionVisible(bool visible) { SetShown(hud, visible); }
        public void SetTutorial(FirstRunTutorialStep step, bool expanded) { tutorial.Apply(step, expanded); }
        public void SetGameplayVisible(bool visible) { SetShown(gameplayLayer, visible); }
        public void SetNetworkMetrics(string value) { networkMetrics.text = value ?? string.Empty; }

        public void SetSystemMenuVisible(bool visible)
        {
            // Hiding a menu that is already hidden does nothing, so settings are not saved again.
            if (!visible && systemMenu.ClassListContains(HiddenClass)) return;
            // When hiding: any key rebinding in progress is cancelled, settings are saved only if
            // the settings page was open, and the menu goes back to home for the next time it
            // opens. Showing the menu leaves the page as it was.
            if (!visible) { ClientInputActions.CancelRebinding(); if (!matchSettingsPanel.ClassListContains(HiddenClass)) ClientGameSettings.Save(); ShowSystemMenuHome(); }
            SetShown(systemMenu, visible);
        }

        /// <summary>
        /// Returns false when the settings page is not open. Otherwise it saves, goes back to the
        /// home page and returns true.
        /// </summary>
        public bool CloseSystemSettings()
        {
            if (matchSettingsPanel.ClassListContains(HiddenClass)) return false;
            ClientGameSettings.Save(); ShowSystemMenuHome(); return true;
        }

        private void ShowSystemSettings() { SetShown(systemMenuHome, false); SetShown(matchSettingsPanel, true); }
        private void ShowSystemMenuHome() { SetShown(matchSettingsPanel, false); SetShown(systemMenuHome, true); }
        /// <summary>
        /// Outside debug builds the drawer stays hidden whatever is passed.
        /// </summary>
        public void SetDevelopmentVisible(bool visible) { SetShown(developmentDrawer, visible && Debug.isDebugBuild); }
        public void SetApplicationMetadata(string productName, string version, string serverDisplayName)
        {
            systemProductName.text = productName ?? string.Empty; systemBuildServer.text = ApplicationMetadataText.Format(version, serverDisplayName);
        }

        /// <summary>
        /// The flag is set for the whole update and its previous value is restored afterwards, so
        /// nested calls such as SetSelectedLocale leave it as they found it.
        /// </summary>
        public void SetLocaleOptions(IList<string> choices, int selectedIndex)
        {
            bool previousSynchronization = synchronizingLocaleSelection;
            synchronizingLocaleSelection = true;
            // The dropdown's own choices list is changed in place.
            try { SynchronizeChoices(localeDropdown.choices, choices); SetSelectedLocale(selectedIndex); }
            finally { synchronizingLocaleSelection = previousSynchronization; }
        }

        public void SetSelectedLocale(int selectedIndex)
        {
            // An out-of-range index falls back to 0; for example, 5 with three choices selects the
            // first.
            int clampedIndex = selectedIndex >= 0 && selectedIndex < localeDropdown.choices.Count ? selectedIndex : 0;
            knownLocaleIndex = localeDropdown.choices.Count == 0 ? -1 : clampedIndex;
            bool previousSynchronization = synchronizingLocaleSelection;
            synchronizingLocaleSelection = true;
            // SetValueWithoutNotify already avoids a change event; the flag also guards
            // HandleLocaleChanged against any event that does get through.
            try { localeDropdown.SetValueWithoutNotify(localeDropdown.choices.Count == 0 ? string.Empty : localeDropdown.choices[clampedIndex]); }
            finally { synchronizingLocaleSelection = previousSynchronization; }
        }

        /// <summary>
        /// Fills the full-screen event panel from one presentation and shows it.
        /// </summary>
        public void ShowMajorEvent(in MajorEventPresentation presentation)
        {
            // The icon is only shown for the Death icon value.
            SetShown(majorEvent, true); SetShown(majorEventIcon, presentation.Icon == MajorEventIcon.Death);
            majorTitle.text = presentation.Title; majorReason.text = presentation.Reason;
            // Each optional row is hidden when its value is null or empty.
            SetOptional(majorSourceRow, majorSourceValue, presentation.Source);
            SetOptional(majorLevelRow, majorLevelValue, presentation.Level);
            SetOptional(majorScoreRow, majorScoreValue, presentation.Score);
            SetOptional(majorKillsRow, majorKillsValue, presentation.Kills);
            majorSummary.text = presentation.Summary; SetShown(majorSummary, !string.IsNullOrEmpty(presentation.Summary));
            // Countdown progress is a fraction made into 0–100. The whole countdown block is
            // hidden when there is no countdown text.
            majorCountdown.text = presentation.Countdown; majorCountdownProgress.value = presentation.CountdownProgress * 100f; SetShown(majorCountdownRoot, !string.IsNullOrEmpty(presentation.Countdown));
            majorPrimaryButtonLabel.text = presentation.PrimaryAction; majorExitButtonLabel.text = presentation.ExitAction;
            // Each action button is hidden when its label text is empty; the primary one can also
            // be shown but disabled.
            SetShown(majorPrimaryButton, !string.IsNullOrEmpty(presentation.PrimaryAction)); majorPrimaryButton.SetEnabled(presentation.PrimaryEnabled);
            SetShown(majorExitButton, !string.IsNullOrEmpty(presentation.ExitAction));
        }

        public void HideMajorEvent() { SetShown(majorEvent, false); }
        public void ShowNotification(in HudNotificationPresentation presentation)
        {
            // Notifications with a blank title are dropped.
            if (string.IsNullOrWhiteSpace(presentation.Title)) return;
            while (notificationEntries.Count >= 4) RemoveTimed(notificationEntries, 0);
            VisualElement element = HudNotificationElementFactory.Create(in presentation, out ProgressBar progress);
            notifications.Add(element);
            // The progress bar from the factory is counted down by TickTimed as the entry's time
            // runs out.
            notificationEntries.Add(new TimedElement(element, progress, presentation.DurationSeconds));
        }

        public void ShowKillFeed(in KillFeedPresentation presentation)
        {
            if (string.IsNullOrWhiteSpace(presentation.VictimName)) return;
            while (killFeedEntries.Count >= 3) RemoveTimed(killFeedEntries, 0);
            VisualElement row = new VisualElement { pickingMode = PickingMode.Ignore };
            row.AddToClassList("hud-kill-row");
            // The killer name is optional; without it the row shows only the marker and the
            // victim.
            if (!string.IsNullOrWhiteSpace(presentation.KillerName))
            {
                Label killer = CreateLabel(presentation.KillerName, "hud-kill-name");
                AddTeamClass(killer, presentation.KillerTeamId);
                row.Add(killer);
            }
            Image marker = new Image { pickingMode = PickingMode.Ignore };
            marker.AddToClassList("hud-kill-marker");
            row.Add(marker);
            Label victim = CreateLabel(presentation.VictimName, "hud-kill-name");
            AddTeamClass(victim, presentation.VictimTeamId);
            row.Add(victim);
            killFeed.Add(row); killFeedEntries.Add(new TimedElement(row, null, presentation.DurationSeconds));
        }

        /// <summary>
        /// Advances every timer by one frame. Nothing here runs unless the owner calls Tick.
        /// </summary>
        public void Tick(float deltaTime)
        {
            TickTimed(notificationEntries, deltaTime); TickTimed(killFeedEntries, deltaTime);
            if (resourceGainRemaining > 0f)
            {
                resourceGainRemaining = Mathf.Max(0f, resourceGainRemaining - deltaTime);
                // When the timer runs out, the popup is hidden and its total is reset.
                if (resourceGainRemaining <= 0f) ResetResourceFeedback();
                else
                {
                    if (resourceRiseElapsed < resourceRiseSeconds)
                    {
                        resourceRiseElapsed = Mathf.Min(resourceRiseSeconds, resourceRiseElapsed + deltaTime);
                        float normalized = resourceRiseElapsed / resourceRiseSeconds;
                        // Quadratic ease-out, 1 − (1 − t)². With the defaults, 0.11 s in gives t =
                        // 0.5 and eased = 0.75, so bottom = 46 − 5 × 0.25 = 44.75 and opacity =
                        // 0.9.
                        float eased = 1f - (1f - normalized) * (1f - normalized);
                        resourceGainValue.style.bottom = ResourceGainRestBottom - resourceRisePixels * (1f - eased);
                        resourceGainValue.style.opacity = Mathf.Lerp(.6f, 1f, eased);
                    }
                    // This runs after the rise, so during the last fadeSeconds the linear fade
                    // wins. For example, 0.175 s left of a 0.35 s fade gives opacity 0.5.
                    if (resourceGainRemaining < fadeSeconds) resourceGainValue.style.opacity = resourceGainRemaining / fadeSeconds;
                }
            }
            // The damage segment holds at full opacity and then fades over the last fadeSeconds;
            // ApplyHealth only redraws its size.
            if (damageRemaining > 0f)
            {
                damageRemaining = Mathf.Max(0f, damageRemaining - deltaTime);
                if (damageRemaining <= 0f) SetShown(healthDamageSegment, false);
                else if (damageRemaining < fadeSeconds) healthDamageSegment.style.opacity = damageRemaining / fadeSeconds;
            }
        }

        /// <summary>
        /// Applies the current language to every static label. Each title is looked up again, so a
        /// missing one throws here.
        /// </summary>
        public void RefreshLocalizedText()
        {
            tutorial.RefreshLocalizedText();
            Require<Label>(root, "healthTitle").text = textResolver.Resolve(UiTextKey.HudHullTitle);
            Require<Label>(root, "resourcesTitle").text = textResolver.Resolve(UiTextKey.HudResourcesTitle);
            Require<Label>(root, "levelTitle").text = textResolver.Resolve(UiTextKey.HudLevelTitle);
            Require<Label>(root, "panelHealthTitle").text = textResolver.Resolve(UiTextKey.HudHullTitle);
            Require<Label>(root, "panelResourcesTitle").text = textResolver.Resolve(UiTextKey.HudResourcesTitle);
            Require<Label>(root, "panelPointsTitle").text = textResolver.Resolve(UiTextKey.HudUnspentPointsTitle);
            Require<Label>(root, "shipSectionTitle").text = textResolver.Resolve(UiTextKey.ShipSectionTitle);
            // Reapplying the stored level re-resolves the badge and experience-title formats.
            SetLevel(currentLevelText);
            Require<Label>(root, "teamRankingTitle").text = textResolver.Resolve(UiTextKey.LeaderboardTeamsTitle);
            Require<Label>(root, "playerRankingTitle").text = textResolver.Resolve(UiTextKey.LeaderboardPlayersTitle);
            teamEmpty.text = textResolver.Resolve(UiTextKey.LeaderboardNoTeams);
            playerEmpty.text = textResolver.Resolve(UiTextKey.LeaderboardNoPlayers);
            // Only team rows are refreshed here. Upgrade and ship names get resolved text when
            // ApplyUpgrade, ApplyUpgradeValues or BindShipOptions run again.
            foreach (LeaderboardRowView row in teamRowViews) row.RefreshTeamName(textResolver);
            Require<Label>(root, "systemMenuTitle").text = textResolver.Resolve(UiTextKey.SystemMenuTitle);
            systemSettingsOpen.text = textResolver.Resolve(UiTextKey.SettingsTitle);
            settings.RefreshLocalizedText();
            localeDropdown.label = textResolver.Resolve(UiTextKey.LanguageLabel);
            continueButton.text = textResolver.Resolve(UiTextKey.ActionContinue);
            leaveSessionButton.text = textResolver.Resolve(UiTextKey.ActionLeaveSession);
            quitButton.text = textResolver.Resolve(UiTextKey.ActionQuitGame);
            Require<Label>(root, "developmentTitle").text = textResolver.Resolve(UiTextKey.DevelopmentTitle);
            Require<Label>(root, "developmentEmpty").text = textResolver.Resolve(UiTextKey.DevelopmentEmpty);
            Require<Label>(root, "majorSourceLabel").text = textResolver.Resolve(UiTextKey.MajorEventSourceLabel);
            Require<Label>(root, "majorLevelLabel").text = textResolver.Resolve(UiTextKey.MajorEventLevelLabel);
            Require<Label>(root, "majorScoreLabel").text = textResolver.Resolve(UiTextKey.MajorEventScoreLabel);
            Require<Label>(root, "majorKillsLabel").text = textResolver.Resolve(UiTextKey.MajorEventKillsLabel);
        }

        /// <summary>
        /// Unsubscribes from the child documents and disposes them, then removes every button and
        /// dropdown handler added in the constructor.
        /// </summary>
        public void Dispose()
        {
            settings.CloseRequested -= ShowSystemMenuHome; settings.Dispose();
            tutorial.Dismissed -= RaiseTutorialDismissed; tutorial.OpenRequested -= RaiseTutorialOpenRequested; tutorial.Dispose();
            fireControlButton.clicked -= RaiseFireControlToggle;
            panelFireControlButton.clicked -= RaiseFireControlToggle;
            upgradesButton.clicked -= RaiseToggleUpgrades;
            upgradesCloseButton.clicked -= RaiseCloseUpgrades;
            continueButton.clicked -= RaiseContinue;
            systemSettingsOpen.clicked -= ShowSystemSettings;
            leaveSessionButton.clicked -= RaiseLeaveSession;
            quitButton.clicked -= RaiseQuit;
            developmentCloseButton.clicked -= RaiseDevelopmentClose;
            majorPrimaryButton.clicked -= RaiseMajorPrimary;
            majorExitButton.clicked -= RaiseMajorExit;
            localeDropdown.UnregisterValueChangedCallback(HandleLocaleChanged);
            // Passing null to both builders unregisters the callbacks on the generated buttons and
            // empties their containers.
            ConfigureUpgrades(null); BindShipOptions(null, null, null, false);
            notificationEntries.Clear(); killFeedEntries.Clear(); ClearLeaderboard();
        }

        /// <summary>
        /// Empties all generated containers and marks both rankings as empty.
        /// </summary>
        private void ClearPreviewCollections()
        {
            notifications.Clear(); killFeed.Clear(); teamRows.Clear(); playerRows.Clear(); upgradeRows.Clear(); shipOptions.Clear();
            SetShown(teamEmpty, true); SetShown(playerEmpty, true);
        }

        /// <summary>
        /// Trims from the end and adds new views as needed, so existing views are reused. For
        /// example, going from 5 to 3 removes the last two rows.
        /// </summary>
        private static void ResizeRankingRows(List<LeaderboardRowView> rows, VisualElement parent, int count)
        {
            while (rows.Count > count)
            {
                int index = rows.Count - 1;
                rows[index].Root.RemoveFromHierarchy();
                rows.RemoveAt(index);
            }

            while (rows.Count < count)
            {
                LeaderboardRowView row = new LeaderboardRowView();
                rows.Add(row);
                parent.Add(row.Root);
            }
        }

        private static Label CreateLabel(string text, string className)
        {
            // Null text becomes empty. The label ignores picking so pointer events pass to the
            // element underneath.
            Label label = new Label(text ?? string.Empty) { pickingMode = PickingMode.Ignore };
            label.AddToClassList(className);
            return label;
        }

        /// <summary>
        /// Builds the row's value line. The class names are the keys SetUpgradeValueLine queries;
        /// the placeholder texts stay only until the first update.
        /// </summary>
        private static VisualElement CreateUpgradeValues()
        {
            VisualElement values = new VisualElement { pickingMode = PickingMode.Ignore };
            values.AddToClassList("hud-upgrade-values");
            values.Add(CreateLabel("R. 0", "hud-upgrade-rank"));
            values.Add(CreateLabel("+0%", "hud-upgrade-delta"));
            values.Add(CreateLabel("5.6", "hud-upgrade-current"));
            values.Add(CreateLabel("→", "hud-upgrade-arrow"));
            values.Add(CreateLabel("6.3", "hud-upgrade-next"));
            values.Add(CreateLabel("u/s", "hud-upgrade-unit"));
            return values;
        }

        /// <summary>
        /// candidate may have a second line, which becomes the delta. For example, current "5.6
        /// u/s" and candidate "6.3 u/s\n+12%" give 5.6 → 6.3 with unit "u/s" and delta "+12%".
        /// </summary>
        private void SetUpgradeValueLine(Button button, int rank, string current, string candidate)
        {
            string[] lines = (candidate ?? string.Empty).Replace("\r", string.Empty).Split('\n');
            string candidateLong = lines.Length > 0 ? lines[0].Trim() : string.Empty;
            string delta = lines.Length > 1 ? lines[1].Trim() : string.Empty;
            SplitValueAndUnit(current, out string currentValue, out string currentUnit);
            SplitValueAndUnit(candidateLong, out string candidateValue, out string candidateUnit);
            // The unit is shown only when both sides have exactly the same unit. Otherwise the
            // full flattened texts are shown and the unit label is hidden.
            string displayedUnit = string.Equals(currentUnit, candidateUnit, StringComparison.Ordinal) ? candidateUnit : string.Empty;
            if (string.IsNullOrEmpty(displayedUnit))
            {
                currentValue = FlattenLine(current);
                candidateValue = candidateLong;
            }
            // Negative ranks show as 0.
            button.Q<Label>(null, "hud-upgrade-rank").text = textResolver.Resolve(UiTextKey.UpgradeRankCompactFormat, Mathf.Max(0, rank));
            Label deltaLabel = button.Q<Label>(null, "hud-upgrade-delta");
            deltaLabel.text = delta;
            deltaLabel.EnableInClassList(HiddenClass, string.IsNullOrEmpty(delta));
            button.Q<Label>(null, "hud-upgrade-current").text = currentValue;
            button.Q<Label>(null, "hud-upgrade-next").text = candidateValue;
            Label unit = button.Q<Label>(null, "hud-upgrade-unit");
            unit.text = displayedUnit;
            unit.EnableInClassList(HiddenClass, string.IsNullOrEmpty(displayedUnit));
        }

        /// <summary>
        /// Splits off a unit. A single word ending in "/s", like "12/s", becomes "12" and "/s";
        /// otherwise the last space separates them, so "5.6 u/s" becomes "5.6" and "u/s". Text
        /// without a space stays whole with no unit.
        /// </summary>
        private static void SplitValueAndUnit(string source, out string value, out string unit)
        {
            string flattened = FlattenLine(source).Trim();
            if (flattened.IndexOf(' ') < 0 && flattened.EndsWith("/s", StringComparison.Ordinal))
            {
                value = flattened.Substring(0, flattened.Length - 2);
                unit = "/s";
                return;
            }
            int separator = flattened.LastIndexOf(' ');
            if (separator <= 0 || separator >= flattened.Length - 1)
            {
                value = flattened;
                unit = string.Empty;
                return;
            }
            value = flattened.Substring(0, separator);
            unit = flattened.Substring(separator + 1);
        }

        /// <summary>
        /// Removes carriage returns and turns newlines into spaces; null becomes empty.
        /// </summary>
        private static string FlattenLine(string value)
        {
            return (value ?? string.Empty).Replace("\r", string.Empty).Replace("\n", " ");
        }

        /// <summary>
        /// The element cannot take focus and is skipped by tab navigation.
        /// </summary>
        private static void DisableKeyboardNavigation(VisualElement element)
        {
            element.focusable = false;
            element.tabIndex = -1;
        }

        /// <summary>
        /// Maps an effect to its icon class; any other value falls back to the hull icon.
        /// </summary>
        private static string GetUpgradeIconClass(PlayerUpgradeEffect effect)
        {
            switch (effect)
            {
                case PlayerUpgradeEffect.HullDurability: return "hud-upgrade-icon--hull";
                case PlayerUpgradeEffect.EnginePower: return "hud-upgrade-icon--engine";
                case PlayerUpgradeEffect.Maneuverability: return "hud-upgrade-icon--maneuver";
                case PlayerUpgradeEffect.WeaponDamage: return "hud-upgrade-icon--damage";
                case PlayerUpgradeEffect.FireRate: return "hud-upgrade-icon--fire-rate";
                case PlayerUpgradeEffect.ProjectileSpeed: return "hud-upgrade-icon--projectile";
                case PlayerUpgradeEffect.Regeneration: return "hud-upgrade-icon--regeneration";
                default: return "hud-upgrade-icon--hull";
            }
        }

        /// <summary>
        /// Walks backwards so removing an entry does not skip the next one. Negative deltas count
        /// as zero. The bar shows the remaining fraction; for example, 2.5 s left of 5 s gives 50.
        /// </summary>
        private static void TickTimed(List<TimedElement> entries, float deltaTime)
        {
            for (int index = entries.Count - 1; index >= 0; index--)
            {
                TimedElement entry = entries[index];
                entry.Remaining = Mathf.Max(0f, entry.Remaining - Mathf.Max(0f, deltaTime));
                if (entry.Progress != null) entry.Progress.value = entry.Duration > 0f ? entry.Remaining / entry.Duration * 100f : 0f;
                if (entry.Remaining <= 0f) RemoveTimed(entries, index);
            }
        }

        /// <summary>
        /// Takes the element out of the tree and drops it from the list in the same step, keeping
        /// the two in step.
        /// </summary>
        private static void RemoveTimed(List<TimedElement> entries, int index)
        {
            entries[index].Element.RemoveFromHierarchy();
            entries.RemoveAt(index);
        }

        /// <summary>
        /// A null or empty value hides the whole row, label and value together.
        /// </summary>
        private static void SetOptional(VisualElement row, Label label, string value)
        {
            label.text = value ?? string.Empty;
            SetShown(row, !string.IsNullOrEmpty(value));
        }

        /// <summary>
        /// All three tone classes are removed first so exactly one is left; any token other than
        /// Warning or Negative counts as positive.
        /// </summary>
        private static void SetTone(VisualElement element, UiColorToken token)
        {
            element.RemoveFromClassList("status--positive");
            element.RemoveFromClassList("status--warning");
            element.RemoveFromClassList("status--negative");
            element.AddToClassList(token == UiColorToken.Warning ? "status--warning" : token == UiColorToken.Negative ? "status--negative" : "status--positive");
        }

        /// <summary>
        /// Q returns the first element in root's subtree with this name and type.
        /// </summary>
        private static T Require<T>(VisualElement root, string name) where T : VisualElement
        {
            T element = root.Q<T>(name);
            if (element == null) throw new InvalidOperationException("Player HUD UXML misses required " + typeof(T).Name + " '" + name + "'.");
            return element;
        }

        /// <summary>
        /// Visibility is only a class toggle; layout and display come from the style sheet's rule
        /// for that class.
        /// </summary>
        private static void SetShown(VisualElement element, bool shown) { element.EnableInClassList(HiddenClass, !shown); }

        private static void SynchronizeChoices(IList<string> target, IList<string> source)
        {
            // Skipped for the same list, since clearing the target would also empty the source. A
            // null source leaves the target empty.
            if (ReferenceEquals(target, source)) return;
            target.Clear();
            if (source == null) return;
            for (int index = 0; index < source.Count; index++) target.Add(source[index]);
        }

        /// <summary>
        /// Each Raise helper tolerates having no subscribers.
        /// </summary>
        private void RaiseFireControlToggle() { FireControlToggleRequested?.Invoke(); }
        private void RaiseToggleUpgrades() { ToggleUpgradesRequested?.Invoke(); }
        private void RaiseCloseUpgrades() { CloseUpgradesRequested?.Invoke(); }
        private void RaiseContinue() { ContinueRequested?.Invoke(); }
        private void RaiseLeaveSession() { LeaveSessionRequested?.Invoke(); }
        private void RaiseTutorialDismissed() { TutorialDismissed?.Invoke(); }
        private void RaiseTutorialOpenRequested() { TutorialOpenRequested?.Invoke(); }
        private void RaiseQuit() { QuitRequested?.Invoke(); }
        private void RaiseDevelopmentClose() { DevelopmentCloseRequested?.Invoke(); }
        private void RaiseMajorPrimary() { MajorPrimaryRequested?.Invoke(); }
        private void RaiseMajorExit() { MajorExitRequested?.Invoke(); }

        private void HandleLocaleChanged(ChangeEvent<string> _)
        {
            // Ignores changes made by SetLocaleOptions or SetSelectedLocale, changes with no
            // selection, and picking the index already known, so choosing the current language
            // again raises nothing.
            if (synchronizingLocaleSelection) return;
            int selectedIndex = localeDropdown.index;
            if (selectedIndex < 0 || selectedIndex == knownLocaleIndex) return;
            knownLocaleIndex = selectedIndex;
            LocaleSelected?.Invoke(selectedIndex);
        }

        private void HandleUpgradeClick(ClickEvent clickEvent)
        {
            // currentTarget is the row button the callback was registered on, not the child under
            // the pointer.
            if (clickEvent.currentTarget is Button button && button.userData is PlayerUpgradeDefinition definition && !button.ClassListContains("is-unavailable")) UpgradeRequested?.Invoke(definition);
        }

        private void HandleUpgradePreviewEnter(PointerEnterEvent evt)
        {
            SetUpgradeHover(evt.currentTarget, true);
        }

        private void HandleUpgradePreviewLeave(PointerLeaveEvent evt)
        {
            SetUpgradeHover(evt.currentTarget, false);
        }

        /// <summary>
        /// Hover only changes what is drawn; the stored values are left as they are.
        /// </summary>
        private void SetUpgradeHover(IEventHandler target, bool hovered)
        {
            Button button = target as Button;
            if (button == null || !upgradeStates.TryGetValue(button, out UpgradeRowState state)) return;
            state.Hovered = hovered;
            RenderUpgradeProgress(button, state);
        }

        private void HandleShipClick(ClickEvent clickEvent)
        {
            // Clicks on buttons outside the interactable set are ignored.
            if (clickEvent.currentTarget is Button button && button.userData is ShipDefinition definition && interactableShipButtons.Contains(button)) ShipRequested?.Invoke(definition);
        }

        private void HandleShipPreviewEnter(PointerEnterEvent evt)
        {
            RaiseShipPreview(evt.currentTarget);
        }

        /// <summary>
        /// Leaving any ship button ends the preview, whichever button it was.
        /// </summary>
        private void HandleShipPreviewLeave(PointerLeaveEvent _)
        {
            ShipPreviewEnded?.Invoke();
        }

        private void RaiseShipPreview(IEventHandler target)
        {
            if (target is Button button && button.userData is ShipDefinition definition) ShipPreviewRequested?.Invoke(definition);
        }

        /// <summary>
        /// Draws the fill at the current fraction and a preview segment between the current and
        /// candidate fractions. For example, 0.4 and 0.6 give fill 40% and preview at left 40% with
        /// width 20%. A candidate of 0.3 gives left 30% and width 10%, marked "is-negative". With
        /// no hover and no comparison the preview width is 0.
        /// </summary>
        private static void RenderUpgradeProgress(Button button, UpgradeRowState state)
        {
            float current = Mathf.Clamp01(state.CurrentProgress); bool previewing = state.Comparison || state.Hovered; float candidate = previewing ? Mathf.Clamp01(state.PreviewProgress) : current;
            button.Q<VisualElement>(null, "hud-upgrade-fill").style.width = Length.Percent(current * 100f);
            VisualElement preview = button.Q<VisualElement>(null, "hud-upgrade-preview"); preview.style.left = Length.Percent(Mathf.Min(current, candidate) * 100f);
            preview.style.width = Length.Percent(Mathf.Abs(candidate - current) * 100f); preview.EnableInClassList("is-negative", candidate < current); button.EnableInClassList("is-previewing", previewing);
        }

        private static void AddTeamClass(VisualElement element, byte teamId)
        {
            // Team 0 gets no class; for example, team 2 gets "team--2".
            if (teamId > 0) element.AddToClassList("team--" + teamId);
        }

        /// <summary>
        /// A class, not a struct, so changes made through a dictionary lookup stay in the stored
        /// entry.
        /// </summary>
        private sealed class UpgradeRowState
        {
            public int Rank;
            public float CurrentProgress;
            public float PreviewProgress;
            public bool Comparison;
            public bool Hovered;
        }

        private sealed class TimedElement
        {
            public TimedElement(VisualElement element, ProgressBar progress, float duration)
            {
                // Durations are floored at 0.1 s, so a zero or negative duration still shows the
                // entry briefly.
                Element = element; Progress = progress; Duration = Mathf.Max(.1f, duration); Remaining = Duration;
            }
            public VisualElement Element { get; }
            public ProgressBar Progress { get; }
            public float Duration { get; }
            public float Remaining { get; set; }
        }
    }
}

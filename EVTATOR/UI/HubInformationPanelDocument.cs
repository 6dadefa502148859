/*
 * Drives the hub information panel from a UXML tree: it looks up its labels and buttons once and
 * shows a leaderboard as loading, unavailable or data, switching between a three-row preview and a
 * scrolling list of all entries. Callers change state with SetLoading, SetUnavailable and SetData,
 * and each of these ends in RefreshState, which derives every element's visibility and the status
 * text from the loading flag, the snapshot and the expanded flag. Text comes from the injected
 * resolver, and numbers are formatted with the culture chosen by SetLocale. Button clicks are
 * forwarded as the two events, and Dispose detaches the click handlers.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    public sealed class HubInformationPanelDocument : IDisposable
    {
        const string HiddenClass = "is-hidden";

        readonly IUiTextResolver resolver;
        readonly VisualElement preview;
        readonly VisualElement expandedRows;
        readonly Label title;
        readonly Label heading;
        readonly Label status;
        readonly Label leaderboardTab;
        readonly Label eventsTab;
        readonly Label[] ranks = new Label[3];
        readonly Label[] names = new Label[3];
        readonly Label[] scores = new Label[3];
        readonly Button expandButton;
        readonly Button retryButton;
        readonly Button websiteButton;
        readonly ScrollView expandedList;

        /// <summary>
        /// Null while loading and when the leaderboard is unavailable; RefreshState tells these two
        /// apart by the loading flag.
        /// </summary>
        HubLeaderboardSnapshot snapshot;
        CultureInfo numberCulture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Starts true, so a freshly built panel shows the loading text until SetData or
        /// SetUnavailable is called.
        /// </summary>
        bool loading = true;
        bool expanded;

        public HubInformationPanelDocument(VisualElement root, IUiTextResolver resolver)
        {
            this.resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            // Every lookup goes through Require, so a UXML tree missing any named element makes
            // the constructor throw before any click handler is attached.
            var panel = Require<VisualElement>(root, "hubInfoPanel");
            title = Require<Label>(panel, "hubInfoTitle");
            heading = Require<Label>(panel, "hubLeaderboardHeading");
            status = Require<Label>(panel, "hubLeaderboardStatus");
            leaderboardTab = Require<Label>(panel, "hubLeaderboardTab");
            eventsTab = Require<Label>(panel, "hubEventsTab");
            expandButton = Require<Button>(panel, "hubLeaderboardExpand");
            retryButton = Require<Button>(panel, "hubLeaderboardRetry");
            websiteButton = Require<Button>(panel, "hubWebsiteButton");
            preview = Require<VisualElement>(panel, "hubLeaderboardPreview");
            expandedList = Require<ScrollView>(panel, "hubLeaderboardExpanded");
            expandedRows = Require<VisualElement>(panel, "hubLeaderboardRows");
            for (var index = 0; index < 3; index++)
            {
                ranks[index] = Require<Label>(panel, "hubRank" + (index + 1));
                names[index] = Require<Label>(panel, "hubName" + (index + 1));
                scores[index] = Require<Label>(panel, "hubScore" + (index + 1));
            }

            expandButton.clicked += ToggleExpanded;
            retryButton.clicked += RaiseRefreshRequested;
            websiteButton.clicked += RaiseWebsiteRequested;
            RefreshLocalizedText();
            RefreshState();
        }

        public event Action RefreshRequested;
        public event Action WebsiteRequested;
        public bool IsExpanded => expanded;

        /// <summary>
        /// A null code is treated as empty, which selects the invariant culture; an unknown code
        /// also falls back to invariant. Rows are rebound so numbers already on screen pick up the
        /// new formatting.
        /// </summary>
        public void SetLocale(string localeCode)
        {
            try
            {
                numberCulture = CultureInfo.GetCultureInfo(localeCode ?? string.Empty);
            }
            catch (CultureNotFoundException)
            {
                numberCulture = CultureInfo.InvariantCulture;
            }

            BindRows();
        }

        public void SetLoading()
        {
            loading = true;
            snapshot = null;
            RefreshState();
        }

        public void SetUnavailable()
        {
            loading = false;
            snapshot = null;
            RefreshState();
        }

        public void SetData(HubLeaderboardSnapshot value)
        {
            snapshot = value ?? throw new ArgumentNullException(nameof(value));
            loading = false;
            // With three entries or fewer the expand button is hidden, so the panel is forced back
            // to the preview, where the user can still see every entry.
            if (snapshot.Entries.Count <= 3)
            {
                expanded = false;
            }

            BindRows();
            RefreshState();
        }

        public void SetExpanded(bool value)
        {
            expanded = value;
            RefreshState();
        }

        /// <summary>
        /// Ends with RefreshState because the status and expand texts also come from the resolver.
        /// </summary>
        public void RefreshLocalizedText()
        {
            title.text = Resolve(UiTextKey.HubInfoTitle);
            heading.text = Resolve(UiTextKey.LeaderboardPlayersTitle);
            leaderboardTab.text = Resolve(UiTextKey.HubLeaderboardTab);
            eventsTab.text = Resolve(UiTextKey.HubEventsLater);
            websiteButton.text = Resolve(UiTextKey.HubWebsiteLink);
            expandButton.text = Resolve(expanded
                ? UiTextKey.HubLeaderboardCollapse
                : UiTextKey.HubLeaderboardExpand);
            retryButton.text = Resolve(UiTextKey.HubLeaderboardRetry);
            RefreshState();
        }

        public void Dispose()
        {
            expandButton.clicked -= ToggleExpanded;
            retryButton.clicked -= RaiseRefreshRequested;
            websiteButton.clicked -= RaiseWebsiteRequested;
        }

        void ToggleExpanded()
        {
            SetExpanded(!expanded);
        }

        void RaiseRefreshRequested()
        {
            RefreshRequested?.Invoke();
        }

        void RaiseWebsiteRequested()
        {
            WebsiteRequested?.Invoke();
        }

        void RefreshState()
        {
            // Status precedence: loading wins, then a missing snapshot means unavailable, then an
            // empty snapshot shows the no-players text; with rows the status is blanked and
            // hidden.
            var hasRows = snapshot != null && snapshot.Entries.Count > 0;
            status.text = loading
                ? Resolve(UiTextKey.HubLeaderboardLoading)
                : snapshot == null
                    ? Resolve(UiTextKey.HubLeaderboardUnavailable)
                    : hasRows
                        ? string.Empty
                        : Resolve(UiTextKey.LeaderboardNoPlayers);
            SetShown(status, !hasRows);
            // Preview and full list are mutually exclusive, and both stay hidden when there are no
            // rows.
            SetShown(preview, hasRows && !expanded);
            SetShown(expandedList, hasRows && expanded);
            // Example: five entries show the expand button; three entries hide it, because the
            // preview already shows them all.
            SetShown(expandButton, hasRows && snapshot.Entries.Count > 3);
            // Retry appears only after a failed load, not while loading and not when data is
            // present.
            SetShown(retryButton, !loading && snapshot == null);
            expandButton.text = Resolve(expanded
                ? UiTextKey.HubLeaderboardCollapse
                : UiTextKey.HubLeaderboardExpand);
        }

        void BindRows()
        {
            if (snapshot == null)
            {
                return;
            }

            for (var index = 0; index < 3; index++)
            {
                var shown = index < snapshot.Entries.Count;
                // Hides the row container, the rank label's parent, for places the snapshot does
                // not fill; with two entries only places 1 and 2 stay visible.
                SetShown(ranks[index].parent, shown);
                if (!shown)
                {
                    continue;
                }
                var entry = snapshot.Entries[index];
                ranks[index].text = entry.Rank.ToString(numberCulture);
                names[index].text = entry.Nickname;
                // N0 adds group separators and no decimals, so 12345 shows as 12,345 with an
                // English culture.
                scores[index].text = entry.BestResources.ToString("N0", numberCulture);
            }

            // The full list is rebuilt from scratch on every bind, one row per entry, so its
            // length always matches the snapshot.
            expandedRows.Clear();
            foreach (var entry in snapshot.Entries)
            {
                var row = new VisualElement();
                row.AddToClassList("hub-info__row");
                var rank = new Label(entry.Rank.ToString(numberCulture));
                rank.AddToClassList("hub-info__rank");
                if (entry.Rank == 1)
                {
                    rank.AddToClassList("hub-info__rank--first");
                }
                var name = new Label(entry.Nickname);
                name.AddToClassList("hub-info__name");
                var score = new Label(entry.BestResources.ToString("N0", numberCulture));
                score.AddToClassList("hub-info__score");
                row.Add(rank);
                row.Add(name);
                row.Add(score);
                expandedRows.Add(row);
            }
        }

        string Resolve(UiTextKey key)
        {
            return resolver.Resolve(key);
        }

        static T Require<T>(VisualElement root, string name)
            where T : VisualElement
        {
            // A null root yields a null element, so it is reported as missing like any other
            // failed lookup.
            var element = root?.Q<T>(name);
            if (element == null)
            {
                throw new InvalidOperationException(
                    $"Hub information UXML misses required {typeof(T).Name} '{name}'.");
            }

            return element;
        }

        static void SetShown(VisualElement element, bool shown)
        {
            // Adds the hidden class when shown is false and removes it when true.
            element.EnableInClassList(HiddenClass, !shown);
        }
    }
}

/*
 * Builds the death screen content. The builder converts death state and respawn timing into a
 * major event presentation with localized title, cause, stats, countdown and action labels. The
 * presentation constructor turns null strings into empty ones and clamps progress to 0..1. The
 * respawn action is enabled only once the countdown reaches zero.
 */
namespace EVTATOR.UI
{
    using UnityEngine;

    public readonly struct MajorEventPresentation
    {
        public MajorEventPresentation(
            string title,
            string reason,
            string source,
            string level,
            string score,
            string summary,
            string countdown,
            float countdownProgress,
            string primaryAction,
            string exitAction,
            MajorEventIcon icon = MajorEventIcon.None,
            string kills = "",
            bool primaryEnabled = true)
        {
            Title = title ?? string.Empty;
            Reason = reason ?? string.Empty;
            Source = source ?? string.Empty;
            Level = level ?? string.Empty;
            Score = score ?? string.Empty;
            Summary = summary ?? string.Empty;
            Countdown = countdown ?? string.Empty;
            CountdownProgress = Mathf.Clamp01(countdownProgress);
            PrimaryAction = primaryAction ?? string.Empty;
            ExitAction = exitAction ?? string.Empty;
            Icon = icon;
            Kills = kills ?? string.Empty;
            PrimaryEnabled = primaryEnabled;
        }

        public string Title { get; }
        public string Reason { get; }
        public string Source { get; }
        public string Level { get; }
        public string Score { get; }
        public string Summary { get; }
        public string Countdown { get; }
        public float CountdownProgress { get; }
        public string PrimaryAction { get; }
        public string ExitAction { get; }
        public MajorEventIcon Icon { get; }
        public string Kills { get; }
        public bool PrimaryEnabled { get; }
    }

    public static class PlayerDeathPresentationBuilder
    {
        public static MajorEventPresentation Build(
            in PlayerDeathEventState death,
            in PlayerMajorEventTiming timing,
            IUiTextResolver resolver)
        {
            // Remaining seconds round up, so 2.1 seconds shows 3 and only 0 or less shows the
            // waiting text; negative values clamp to 0.
            int countdown = Mathf.Max(0, Mathf.CeilToInt((float)timing.RemainingSeconds));
            // Arguments follow constructor order: peak resources fill the score slot, the summary
            // stays empty, destroyed enemy ships fill the kills slot, and negative counts display
            // as 0.
            return new MajorEventPresentation(
                Resolve(resolver, UiTextKey.MajorEventDeathTitle),
                Resolve(resolver, UiTextKey.MajorEventDeathReason, ResolveCause(resolver, death.WeaponDefinitionId.ToString())),
                death.HasSource != 0 ? death.SourceName.ToString() : string.Empty,
                Mathf.Max(0, death.Level).ToString(),
                Mathf.Max(0, death.PeakResources).ToString(),
                string.Empty,
                countdown > 0
                    ? Resolve(resolver, UiTextKey.MajorEventRespawnCountdownFormat, countdown)
                    : Resolve(resolver, UiTextKey.MajorEventRespawnWaiting),
                timing.Progress,
                Resolve(resolver, UiTextKey.ActionRespawn),
                Resolve(resolver, UiTextKey.ActionLeaveSession),
                MajorEventIcon.ShipDestroyed,
                Mathf.Max(0, death.DestroyedEnemyShips).ToString(),
                countdown == 0);
        }

        static string ResolveCause(IUiTextResolver resolver, string weaponId)
        {
            if (!string.IsNullOrEmpty(weaponId) && resolver != null)
            {
                // The weapon name comes from a content key built from the weapon id. A result
                // starting with a bracket, like the bracketed keys produced without a resolver, is
                // rejected in favor of the unknown-cause text.
                string weaponName = resolver.ResolveContent(weaponId + ".name");
                if (!string.IsNullOrEmpty(weaponName) && !weaponName.StartsWith("[", System.StringComparison.Ordinal))
                {
                    return weaponName;
                }
            }

            return Resolve(resolver, UiTextKey.MajorEventUnknownCause);
        }

        static string Resolve(IUiTextResolver resolver, UiTextKey key, params object[] arguments)
        {
            // Without a resolver, the key name in brackets is shown, so the screen never receives
            // an empty label from a missing resolver.
            return resolver == null ? "[" + key + "]" : resolver.Resolve(key, arguments);
        }
    }
}

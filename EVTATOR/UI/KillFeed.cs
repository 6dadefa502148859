/*
 * Prepares kill feed entries. A builder turns a network destruction notification into a
 * presentation with display names and ship icons looked up in the balance catalog. A mutable
 * lifetime value counts down an entry's remaining time with unscaled frame time and derives its
 * fade alpha.
 */
namespace EVTATOR.UI
{
    using UnityEngine;
    using UnityEngine.UIElements;

    public struct KillFeedEntryLifetime
    {
        /// <summary>
        /// The fade window is limited to the total duration, so a 2 second entry with a 5 second
        /// fade fades over its whole 2 seconds.
        /// </summary>
        public KillFeedEntryLifetime(float durationSeconds, float fadeSeconds)
        {
            RemainingSeconds = Mathf.Max(0f, durationSeconds);
            FadeSeconds = Mathf.Clamp(fadeSeconds, 0f, Mathf.Max(0f, durationSeconds));
        }

        public float RemainingSeconds { get; private set; }
        public float FadeSeconds { get; }
        public bool IsAlive => RemainingSeconds > 0f;
        /// <summary>
        /// Alpha stays 1 until the remaining time drops below the fade window, then falls linearly;
        /// with a 0.5 second fade and 0.25 seconds left it is 0.5. With no fade it switches
        /// straight from 1 to 0.
        /// </summary>
        public float Alpha => FadeSeconds <= 0f ? (IsAlive ? 1f : 0f) : Mathf.Clamp01(RemainingSeconds / FadeSeconds);

        public void Tick(float unscaledDeltaTime)
        {
            // Negative deltas are ignored, and the remaining time stops at zero rather than going
            // negative.
            RemainingSeconds = Mathf.Max(0f, RemainingSeconds - Mathf.Max(0f, unscaledDeltaTime));
        }
    }

    public readonly struct KillFeedPresentation
    {
        public KillFeedPresentation(
            string victimName,
            Sprite victimShipIcon,
            byte victimTeamId,
            string killerName,
            Sprite killerShipIcon,
            byte killerTeamId,
            float durationSeconds)
        {
            VictimName = victimName;
            VictimShipIcon = victimShipIcon;
            VictimTeamId = victimTeamId;
            KillerName = killerName;
            KillerShipIcon = killerShipIcon;
            KillerTeamId = killerTeamId;
            DurationSeconds = Mathf.Max(0f, durationSeconds);
        }

        public string VictimName { get; }
        public Sprite VictimShipIcon { get; }
        public byte VictimTeamId { get; }
        public string KillerName { get; }
        public Sprite KillerShipIcon { get; }
        public byte KillerTeamId { get; }
        public float DurationSeconds { get; }
    }

    public static class KillFeedPresentationBuilder
    {
        public static KillFeedPresentation Build(
            in ClientShipDestructionNotification notification,
            GameBalanceCatalog catalog,
            float durationSeconds)
        {
            ShipDefinition victimShip = ResolveShip(catalog, notification.VictimShipDefinitionId);
            ShipDefinition killerShip = ResolveShip(catalog, notification.KillerShipDefinitionId);
            return new KillFeedPresentation(
                notification.VictimName.ToString(),
                victimShip != null ? victimShip.Icon : null,
                notification.VictimTeamId,
                notification.HasKiller != 0 ? notification.KillerName.ToString() : string.Empty,
                killerShip != null ? killerShip.Icon : null,
                notification.KillerTeamId,
                durationSeconds);
        }

        static ShipDefinition ResolveShip(GameBalanceCatalog catalog, Unity.Collections.FixedString64Bytes definitionId)
        {
            // A missing catalog, an empty id or an unknown ship all give null, which becomes a
            // null icon above.
            return catalog != null && !definitionId.IsEmpty && catalog.TryGetShip(definitionId.ToString(), out ShipDefinition ship)
                ? ship
                : null;
        }
    }
}

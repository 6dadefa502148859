
namespace EVTATOR.UI
{
    /// <summary>
    /// Produces player-facing destruction notices from the server's authored ship labels.
    /// No entity identifier or destruction cause is interpreted here; the server has already
    /// resolved what display name each label represents.
    /// </summary>
    public static class ShipDestructionNotificationPresentationBuilder
    {
        /// <summary>
        /// A notice names the killer only when the notification carries one. The message is tinted
        /// Warning when the local session was the victim and the secondary text color for anyone
        /// else.
        /// </summary>
        public static HudNotificationPresentation Build(in ClientShipDestructionNotification notification,
            uint localSessionId, IUiTextResolver resolver, float durationSeconds)
        {
            string message = notification.HasKiller != 0
                ? Resolve(resolver, UiTextKey.NotificationShipDestroyedByFormat, notification.KillerName, notification.VictimName)
                : Resolve(resolver, UiTextKey.NotificationShipDestroyedFormat, notification.VictimName);
            UiColorToken color = notification.VictimSessionId == localSessionId
                ? UiColorToken.Warning
                : UiColorToken.TextSecondary;
            return Create(message, color, durationSeconds);
        }

        /// <summary>
        /// Announces a kill confirmed for the local player, highlighted with the accent color.
        /// </summary>
        public static HudNotificationPresentation BuildPersonalKill(in ClientShipDestructionNotification notification,
            IUiTextResolver resolver, float durationSeconds)
        {
            string message = Resolve(resolver, UiTextKey.NotificationShipDestroyedFormat, notification.VictimName);
            return Create(message, UiColorToken.Accent, durationSeconds);
        }

        private static HudNotificationPresentation Create(string message, UiColorToken color, float durationSeconds)
        {
            return new HudNotificationPresentation(message, durationSeconds, color, HudNotificationIcon.ShipDestroyed);
        }

        private static string Resolve(IUiTextResolver resolver, UiTextKey key, params object[] arguments)
        {
            // When no resolver is given, the key name is returned in brackets, so a missing
            // resolver shows up on screen instead of throwing.
            return resolver != null ? resolver.Resolve(key, arguments) : $"[{key}]";
        }
    }
}

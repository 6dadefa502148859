/*
 * Builds HUD notification cards. An immutable presentation value carries normalized text and a
 * minimum duration. A factory turns it into a non-interactive UI Toolkit element tree styled only
 * through USS classes, and a policy composes the level-up message text. The factory returns the
 * card's progress bar separately so the caller can drive it; the bar starts full, at 100 of 100.
 */
namespace EVTATOR.UI
{
    using UnityEngine;
    using UnityEngine.UIElements;

    internal static class HudNotificationElementFactory
    {
        // Склеивает независимые стили иконки, текста и шкалы в одну карточку уведомления.
        public static VisualElement Create(in HudNotificationPresentation presentation, out ProgressBar progress)
        {
            // Every element built here ignores picking, so a notification does not take pointer
            // input from elements beneath it.
            VisualElement card = new VisualElement { pickingMode = PickingMode.Ignore };
            card.AddToClassList("hud-notification");
            ApplyTone(card, presentation.ColorToken);

            VisualElement content = new VisualElement { pickingMode = PickingMode.Ignore };
            content.AddToClassList("hud-notification__content");

            // No image element is created for None, so the content holds only the text column.
            if (presentation.Icon != HudNotificationIcon.None)
            {
                Image icon = new Image { pickingMode = PickingMode.Ignore };
                icon.AddToClassList("hud-notification__icon");
                icon.AddToClassList(GetIconClass(presentation.Icon));
                content.Add(icon);
            }

            VisualElement copy = new VisualElement { pickingMode = PickingMode.Ignore };
            copy.AddToClassList("hud-notification__copy");
            copy.Add(CreateLabel(presentation.Title, "hud-notification__title"));
            // Whitespace-only details count as missing. The card then has just the title label
            // plus a single-line modifier class for the stylesheet.
            if (!string.IsNullOrWhiteSpace(presentation.Details))
            {
                copy.Add(CreateLabel(presentation.Details, "hud-notification__details"));
            }
            else
            {
                card.AddToClassList("hud-notification--single-line");
            }

            content.Add(copy);
            card.Add(content);

            progress = new ProgressBar { lowValue = 0f, highValue = 100f, value = 100f, pickingMode = PickingMode.Ignore };
            progress.AddToClassList("hud-notification__progress");
            card.Add(progress);

            return card;
        }

        static Label CreateLabel(string text, string className)
        {
            Label label = new Label(text ?? string.Empty) { pickingMode = PickingMode.Ignore };
            label.AddToClassList(className);
            return label;
        }

        static string GetIconClass(HudNotificationIcon icon)
        {
            // Any icon value not listed, apart from None which is filtered out before this call,
            // falls back to the level-up class.
            return icon switch
            {
                HudNotificationIcon.UpgradesReset => "hud-notification__icon--upgrades-reset",
                HudNotificationIcon.ShipDestroyed => "hud-notification__icon--ship-destroyed",
                HudNotificationIcon.WarpArrival => "hud-notification__icon--warp-arrival",
                _ => "hud-notification__icon--level-up"
            };
        }

        static void ApplyTone(VisualElement element, UiColorToken token)
        {
            // Tokens without a case, such as a neutral one, get the neutral status class.
            element.AddToClassList(token switch
            {
                UiColorToken.Accent => "status--accent",
                UiColorToken.Positive => "status--positive",
                UiColorToken.Warning => "status--warning",
                UiColorToken.Negative => "status--negative",
                _ => "status--neutral"
            });
        }
    }

    public readonly struct HudNotificationPresentation
    {
        /// <summary>
        /// Single-text form; details become empty, so the factory renders the card as single-line.
        /// </summary>
        public HudNotificationPresentation(string message, float durationSeconds, UiColorToken colorToken, HudNotificationIcon icon = HudNotificationIcon.None)
            : this(message, string.Empty, durationSeconds, colorToken, icon)
        {
        }

        public HudNotificationPresentation(string title, string details, float durationSeconds, UiColorToken colorToken, HudNotificationIcon icon = HudNotificationIcon.None)
        {
            Title = title ?? string.Empty;
            Details = details ?? string.Empty;
            // Durations under 0.1 seconds are raised to 0.1, so zero or negative input still shows
            // briefly; for example, 0 becomes 0.1 and 2.5 stays 2.5.
            DurationSeconds = durationSeconds < 0.1f ? 0.1f : durationSeconds;
            ColorToken = colorToken;
            Icon = icon;
        }

        public string Title { get; }
        public string Details { get; }
        // Совместимое имя заголовка.
        public string Message => Title;
        public float DurationSeconds { get; }
        public UiColorToken ColorToken { get; }
        public HudNotificationIcon Icon { get; }
    }

    public static class LevelUpNotificationPolicy
    {
        /// <summary>
        /// Returns false with an empty message when the level did not rise. Example: going from 3
        /// to 5 gains 2 levels, so the multiple-level format is resolved with 5 and 2, while 3 to 4
        /// uses the single format. Without a resolver, the key name in brackets is returned.
        /// </summary>
        public static bool TryCreate(int previousLevel, int currentLevel, IUiTextResolver resolver, out string message)
        {
            if (currentLevel <= previousLevel)
            {
                message = string.Empty;
                return false;
            }

            int gainedLevels = currentLevel - previousLevel;
            UiTextKey key = gainedLevels == 1
                ? UiTextKey.LevelUpSingleFormat
                : UiTextKey.LevelUpMultipleFormat;
            message = resolver == null ? "[" + key + "]" : resolver.Resolve(key, currentLevel, gainedLevels);
            return true;
        }
    }
}

/*
 * Adapts UnityEngine.Localization to IUiTextResolver through one shared instance. Interface keys
 * are looked up by enum name in the Interface table with format arguments, and content keys as
 * strings in the Content table, both using the selected locale or else the project locale.
 */
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace EVTATOR.UI
{
    /// <summary>Использует существующую локализацию UnityEngine.Localization как адаптер UI-контракта.</summary>
    public sealed class UnityUiTextResolver : IUiTextResolver
    {
        public static UnityUiTextResolver Instance { get; } = new UnityUiTextResolver();

        private const string InterfaceTable = "Interface";
        private const string ContentTable = "Content";

        private UnityUiTextResolver()
        {
        }

        public string Resolve(UiTextKey key, params object[] arguments)
        {
            var locale = ResolveLocale();
            string result = LocalizationSettings.StringDatabase.GetLocalizedString(InterfaceTable, key.ToString(), locale, UnityEngine.Localization.Settings.FallbackBehavior.UseProjectSettings, arguments);
            // An empty result or a "No translation found" message becomes the bracketed key, so a
            // missing WarpArrival entry shows as [WarpArrival].
            return string.IsNullOrEmpty(result) || result.StartsWith("No translation found") ? string.Format("[{0}]", key) : result;
        }
        public string ResolveContent(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                // A blank key returns [Content] without querying the table.
                return "[Content]";
            }
            string value = LocalizationSettings.StringDatabase.GetLocalizedString(ContentTable, key, ResolveLocale());
            return string.IsNullOrEmpty(value) || value.StartsWith("No translation found") ? "[" + key + "]" : value;
        }

        private static UnityEngine.Localization.Locale ResolveLocale()
        {
            return LocalizationSettings.SelectedLocale ?? LocalizationSettings.ProjectLocale;
        }
    }
}

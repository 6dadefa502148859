// Part of the Unity stand-in: Localization locales, settings and string tables as plain objects (no tables ship) (see README, stubs/).
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        public LocaleIdentifier(string code) { Code = code ?? string.Empty; }

        public string Code { get; }

        public bool Equals(LocaleIdentifier other) => string.Equals(Code ?? string.Empty, other.Code ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => (Code ?? string.Empty).ToLowerInvariant().GetHashCode();
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; private set; }
        public string LocaleName { get; set; }

        /// <summary>Makes a locale for a code; its name is the culture's native name where .NET knows it.</summary>
        public static Locale CreateLocale(string code)
        {
            string localeName = code;
            try { localeName = System.Globalization.CultureInfo.GetCultureInfo(code).NativeName; }
            catch (System.Globalization.CultureNotFoundException) { }
            return new Locale { Identifier = new LocaleIdentifier(code), LocaleName = localeName, name = localeName };
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    /// <summary>Strings of one table collection for one locale.</summary>
    public class StringTable : ScriptableObject
    {
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        public string TableCollectionName { get; set; }
        public LocaleIdentifier LocaleIdentifier { get; set; }

        public void AddEntry(string key, string localized) => entries[key] = localized;

        internal bool TryGet(string key, out string localized) => entries.TryGetValue(key, out localized);
    }
}

namespace UnityEngine.Localization.Settings
{
    public enum FallbackBehavior { UseProjectSettings, DontUseFallback }

    public class LocalesProvider
    {
        private readonly List<Locale> locales = new List<Locale>();

        public List<Locale> Locales => locales;

        public void AddLocale(Locale locale)
        {
            if (locale != null && !locales.Contains(locale))
                locales.Add(locale);
        }

        public Locale GetLocale(LocaleIdentifier id)
        {
            foreach (var locale in locales)
                if (locale != null && locale.Identifier.Equals(id))
                    return locale;
            return null;
        }
    }

    /// <summary>
    /// String lookup over the tables added to it (none ship). A missing entry gives an empty string;
    /// a found one is formatted with the arguments, as String.Format does.
    /// </summary>
    public class LocalizedStringDatabase
    {
        private readonly List<StringTable> tables = new List<StringTable>();

        /// <summary>Stand-in: adds a table a test or a host supplies.</summary>
        public void AddTable(StringTable table)
        {
            if (table != null && !tables.Contains(table))
                tables.Add(table);
        }

        public string GetLocalizedString(string tableReference, string tableEntryReference, Locale locale = null,
            FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, params object[] arguments)
        {
            locale ??= LocalizationSettings.SelectedLocale;
            if (TryFind(tableReference, tableEntryReference, locale, out var text)
                || (fallbackBehavior != FallbackBehavior.DontUseFallback && locale != LocalizationSettings.ProjectLocale
                    && TryFind(tableReference, tableEntryReference, LocalizationSettings.ProjectLocale, out text)))
                return arguments != null && arguments.Length > 0 ? string.Format(text, arguments) : text;
            return string.Empty;
        }

        private bool TryFind(string table, string key, Locale locale, out string text)
        {
            foreach (var candidate in tables)
                if (locale != null && candidate.TableCollectionName == table && candidate.LocaleIdentifier.Equals(locale.Identifier)
                    && candidate.TryGet(key, out text))
                    return true;
            text = null;
            return false;
        }
    }

    public static class LocalizationSettings
    {
        private static Locale selected;

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        /// <summary>The project's default locale (set by the host or a test; null when none is given).</summary>
        public static Locale ProjectLocale { get; set; }

        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => selected;
            set
            {
                if (selected == value)
                    return;
                selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}

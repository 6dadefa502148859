/*
 * Fixed, ordered list of locale codes, with index and code lookups that fall back to the first
 * entry instead of failing.
 */
using System;

namespace EVTATOR.UI
{
    /// <summary>
    /// Единый список пользовательских языков прототипа.
    /// </summary>
    public static class UiLocaleCatalog
    {
        static readonly string[] LocaleCodes =
        {
            "en",
            "ru",
            "de",
            "es",
            "pt-BR",
        };

        public static int Count => LocaleCodes.Length;

        public static string GetCode(int index)
        {
            // An out-of-range index such as -1 or 5 returns "en", the entry at index 0.
            return index < 0 || index >= LocaleCodes.Length ? LocaleCodes[0] : LocaleCodes[index];
        }

        public static int FindIndex(string localeCode)
        {
            int index = Array.IndexOf(LocaleCodes, localeCode);
            // The match is exact and case-sensitive, so "pt-br" or null yields 0.
            return index < 0 ? 0 : index;
        }
    }
}

/*
 * ScriptableObject holding one language's key–value strings. Resolve finds a key's text by linear
 * search and formats it only when arguments are given. When no entry matches, it shows the key in
 * brackets.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace EVTATOR.UI
{
    /// <summary>
    /// Каталог UI-строк одного языка. Отсутствующий ключ отображается ясно вместо пустой панели.
    /// </summary>
    [CreateAssetMenu(menuName = "SE DOTS3/UI/Text Catalog", fileName = "UiTextCatalog")]
    public sealed class UiTextCatalog : ScriptableObject
    {
        [SerializeField, Tooltip("Полный набор пользовательских строк выбранного языка.")]
        UiTextEntry[] entries = Array.Empty<UiTextEntry>();

        public string Resolve(UiTextKey key, params object[] arguments)
        {
            string format = FindValue(key);
            // With no arguments the stored text is returned unchanged, so literal braces survive;
            // with arguments, string.Format uses the current culture and throws on a malformed
            // format string.
            return arguments == null || arguments.Length == 0
                ? format
                : string.Format(CultureInfo.CurrentCulture, format, arguments);
        }

        string FindValue(UiTextKey key)
        {
            // Null entries are skipped, and if a key appears twice the first matching entry wins.
            for (int i = 0; i < entries.Length; i++)
            {
                UiTextEntry entry = entries[i];
                if (entry != null && entry.Key == key)
                {
                    return entry.Value;
                }
            }

            return $"[{key}]";
        }
    }

    /// <summary>
    /// Пара ключ-значение каталога. Наследование от UnityEngine.Object не требуется, потому что
    /// entries сериализуются внутри одного ScriptableObject.
    /// </summary>
    [Serializable]
    public sealed class UiTextEntry
    {
        [SerializeField, Tooltip("Семантический ключ пользовательской строки.")]
        UiTextKey key;
        [SerializeField, TextArea, Tooltip("Текст текущего языка; допускает аргументы формата {0}, {1} и далее.")]
        string value;

        public UiTextKey Key => key;
        /// <summary>
        /// A missing value reads as an empty string, not null.
        /// </summary>
        public string Value => value ?? string.Empty;
    }
}

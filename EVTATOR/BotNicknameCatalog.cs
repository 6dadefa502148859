/*
 * Holds the nicknames given to AI agents and checks that the list is usable: it must be non-empty,
 * and every entry must be non-blank after trimming, at most 24 UTF-8 bytes long and unique
 * ignoring case. Validation does not change the stored strings, so Nicknames returns entries
 * exactly as authored, including any surrounding whitespace.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Complete wire-valid list of human-looking nicknames which every AI agent must use uniquely.</summary>
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Bot Nickname Catalog", fileName = "BotNicknameCatalog")]
    public sealed class BotNicknameCatalog : ScriptableObject
    {
        private const int MaximumNicknameBytes = 24;

        [SerializeField, Tooltip("Уникальные ники AI-агентов. Каждый ник должен занимать не более 24 байт UTF-8.")] private string[] nicknames = Array.Empty<string>();

        /// <summary>
        /// Falls back to an empty list so callers never receive null.
        /// </summary>
        public IReadOnlyList<string> Nicknames => nicknames ?? Array.Empty<string>();

        public bool TryValidate(out string error)
        {
            if (nicknames == null || nicknames.Length == 0)
            {
                error = $"{name} requires at least one bot nickname.";
                return false;
            }

            // OrdinalIgnoreCase is applied to the trimmed entries, so "Nova" and " nova " count as
            // duplicates.
            var uniqueNicknames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int index = 0; index < nicknames.Length; index++)
            {
                string nickname = nicknames[index]?.Trim();
                if (string.IsNullOrEmpty(nickname))
                {
                    error = $"{name} contains an empty bot nickname at index {index}.";
                    return false;
                }
                // The limit counts bytes, not characters: 24 ASCII letters fit, but only 12
                // Cyrillic letters, which take two bytes each in UTF-8.
                if (Encoding.UTF8.GetByteCount(nickname) > MaximumNicknameBytes)
                {
                    error = $"{name} nickname '{nickname}' exceeds the {MaximumNicknameBytes}-byte player name limit.";
                    return false;
                }
                if (!uniqueNicknames.Add(nickname))
                {
                    error = $"{name} contains duplicate bot nickname '{nickname}'.";
                    return false;
                }
            }

            error = null;
            return true;
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;
using Unity.Collections;

namespace EVTATOR
{
    /// <summary>
    /// Group keys let friends join the same team. The display form groups the characters in fours
    /// with hyphens; the normalized form, which is sent and stored, drops separators and upper-cases
    /// letters. An empty key means no group.
    /// </summary>
    public static class PlayerGroupKeyUtility
    {
        /// <summary>
        /// 32 characters without 0, 1, I and O, which are easy to misread when a key is passed on.
        /// </summary>
        public const string Alphabet = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
        public const int GeneratedLength = 12;
        public const int DisplayGroupLength = 4;
        public const int MinimumLength = 6;
        /// <summary>
        /// Fits PlayerGroupKey's 32-byte string, since every allowed character is one byte.
        /// </summary>
        public const int MaximumLength = 24;

        public static string GenerateDisplayKey()
        {
            var bytes = new byte[GeneratedLength];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            var builder = new StringBuilder(GeneratedLength + GeneratedLength / DisplayGroupLength);
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i > 0 && i % DisplayGroupLength == 0)
                    builder.Append('-');
                // 256 is a multiple of 32, so every character is equally likely.
                builder.Append(Alphabet[bytes[i] % Alphabet.Length]);
            }
            return builder.ToString();
        }

        public static bool TryNormalize(FixedString64Bytes key, ref FixedString32Bytes normalized)
        {
            if (!TryNormalize(key.ToString(), out string text))
                return false;
            normalized = new FixedString32Bytes(text);
            return true;
        }

        /// <summary>
        /// Gives the normalized key both as the string sent in the admission request and as the
        /// text shown in the key field.
        /// </summary>
        public static bool TryPrepareSubmission(
            FixedString64Bytes key,
            out FixedString64Bytes submitted,
            out string submittedText)
        {
            submitted = default;
            submittedText = string.Empty;
            if (!TryNormalize(key.ToString(), out string text))
                return false;
            submitted = new FixedString64Bytes(text);
            submittedText = text;
            return true;
        }

        private static bool TryNormalize(string key, out string normalized)
        {
            normalized = string.Empty;
            var builder = new StringBuilder(MaximumLength);
            foreach (char character in key ?? string.Empty)
            {
                if (character == '-' || char.IsWhiteSpace(character))
                    continue;
                char upper = char.ToUpperInvariant(character);
                if (Alphabet.IndexOf(upper) < 0 || builder.Length == MaximumLength)
                    return false;
                builder.Append(upper);
            }

            if (builder.Length != 0 && builder.Length < MinimumLength)
                return false;
            normalized = builder.ToString();
            return true;
        }
    }
}

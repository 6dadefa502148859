/*
 * Creates random server credentials as 43-character base64url text, and creates random nonzero
 * 128-bit offer ids split into two ulongs. It also checks a credential's form and reduces a
 * credential to a SHA-256 digest packed into four ulongs. Two such digests can then be compared
 * with FixedTimeEquals, without keeping the credential text itself.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Unity.Collections;

namespace EVTATOR
{
    public static class ServerCredentialUtility
    {
        public const int CredentialLength = 43; // 256 bits encoded as unpadded base64url.

        public static FixedString64Bytes GenerateCredential()
        {
            byte[] material = new byte[32];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(material);
            }

            // Encoding 32 bytes gives 44 base64 characters ending in one '=' pad. Trimming the pad
            // and swapping '+' and '/' for '-' and '_' gives the 43-character URL-safe form that
            // IsValidCredential accepts.
            string credential = Convert.ToBase64String(material)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');

            return new FixedString64Bytes(credential);
        }

        public static void GenerateOfferId(out ulong low, out ulong high)
        {
            byte[] material = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(material);
            }
            low = BitConverter.ToUInt64(material, 0);
            high = BitConverter.ToUInt64(material, 8);
            // An all-zero pair is replaced by setting high to 1, so callers never receive zero in
            // both halves.
            if ((low | high) == 0)
            {
                high = 1;
            }
        }

        public static bool IsValidCredential(FixedString64Bytes credential)
        {
            // Only the exact length produced by GenerateCredential passes. After that, every byte
            // must be in the base64url alphabet.
            if (credential.Length != CredentialLength)
            {
                return false;
            }
            for (int index = 0; index < credential.Length; index++)
            {
                byte value = credential[index];
                bool uppercase = value >= (byte)'A' && value <= (byte)'Z';
                bool lowercase = value >= (byte)'a' && value <= (byte)'z';
                bool number = value >= (byte)'0' && value <= (byte)'9';
                bool symbol = value == (byte)'-' || value == (byte)'_';
                if (!uppercase && !lowercase && !number && !symbol)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Computes a one-way SHA-256 digest of the credential.
        /// </summary>
        public static CredentialDigest ComputeDigest(FixedString64Bytes credential)
        {
            // A valid credential is all ASCII, so each character maps to exactly one hashed byte.
            byte[] bytes = Encoding.ASCII.GetBytes(credential.ToString());
            byte[] digest;
            using (SHA256 sha = SHA256.Create())
            {
                digest = sha.ComputeHash(bytes);
            }
            // The 32-byte digest is split into four 8-byte words in the machine's byte order. This
            // is consistent as long as both digests being compared are packed by this method.
            return new CredentialDigest
            {
                Value0 = BitConverter.ToUInt64(digest, 0),
                Value1 = BitConverter.ToUInt64(digest, 8),
                Value2 = BitConverter.ToUInt64(digest, 16),
                Value3 = BitConverter.ToUInt64(digest, 24)
            };
        }

        /// <summary>
        /// Constant high-level comparison for equally-shaped 32-byte digests.
        /// </summary>
        public static bool FixedTimeEquals(in CredentialDigest left, in CredentialDigest right)
        {
            // Each XOR is zero only where two words match. OR-ing all four results without an
            // early exit leaves zero only if all 256 bits agree.
            ulong difference =
                left.Value0 ^ right.Value0 |
                left.Value1 ^ right.Value1 |
                left.Value2 ^ right.Value2 |
                left.Value3 ^ right.Value3;
            return difference == 0;
        }
    }
}

/*
 * Turns a source address into a stable pseudonym. It runs HMAC-SHA256, keyed with a 32-byte
 * secret, over one address-family byte followed by the raw IPv4 or IPv6 bytes. The result is
 * written as unpadded URL-safe Base64. TryParseSecret reads the secret in that same encoding, so
 * both use Encode. The same secret and address always give the same string, and temporary byte
 * buffers are zeroed after use.
 */
using System;
using System.Security.Cryptography;

namespace EVTATOR
{
    /// <summary>Deterministic keyed-hash source pseudonyms.</summary>
    public static class PublicServerSourceFingerprint
    {
        public const int SecretByteLength = 32;

        public static bool TryParseSecret(string encoded, out byte[] secret)
        {
            secret = null;
            // 32 bytes take 44 Base64 characters with one '=' of padding, or 43 without it, so any
            // other length is rejected before decoding.
            if (encoded == null || encoded.Length != 43) return false;
            for (int index = 0; index < encoded.Length; index += 1)
            {
                char value = encoded[index];
                if ((value < 'A' || value > 'Z') && (value < 'a' || value > 'z') &&
                    (value < '0' || value > '9') && value != '-' && value != '_') return false;
            }
            try
            {
                // Maps the URL-safe characters back to the standard alphabet and puts back the
                // single pad so Convert accepts the string.
                byte[] decoded = Convert.FromBase64String(encoded.Replace('-', '+').Replace('_', '/') + "=");
                // Re-encoding and comparing rejects strings whose last character has unused bits
                // that are not zero, so each secret has exactly one accepted spelling.
                if (decoded.Length != SecretByteLength ||
                    !string.Equals(Encode(decoded), encoded, StringComparison.Ordinal))
                {
                    Array.Clear(decoded, 0, decoded.Length);
                    return false;
                }
                secret = decoded;
                return true;
            }
            catch (FormatException) { return false; }
        }

        public static string Compute(byte[] secret, byte addressFamily, byte[] rawAddress)
        {
            if (secret == null || secret.Length != SecretByteLength)
                throw new ArgumentException("Fingerprint secret must contain exactly 32 bytes.", "secret");
            if (rawAddress == null || (rawAddress.Length != 4 && rawAddress.Length != 16))
                throw new ArgumentException("Source address must be IPv4 or IPv6 bytes.", "rawAddress");
            var material = new byte[rawAddress.Length + 1];
            // The family byte comes first, so it is part of the hashed input.
            material[0] = addressFamily;
            Buffer.BlockCopy(rawAddress, 0, material, 1, rawAddress.Length);
            try
            {
                using (var hmac = new HMACSHA256(secret))
                {
                    byte[] mac = hmac.ComputeHash(material);
                    try { return Encode(mac); }
                    finally { Array.Clear(mac, 0, mac.Length); }
                }
            }
            finally { Array.Clear(material, 0, material.Length); }
        }

        private static string Encode(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}

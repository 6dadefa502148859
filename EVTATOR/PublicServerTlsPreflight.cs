/*
 * Checks that the loaded PEM texts and the server name match a TLS attestation, and that the given
 * time falls inside its validity window. Each PEM string is hashed with SHA-256 over its UTF-8
 * bytes and compared as lowercase hex to the attested value. A failure yields one of two error
 * codes, without saying which field differed.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EVTATOR
{
    public static class PublicServerTlsPreflight
    {
        public static bool TryValidate(
            string certificatePem,
            string privateKeyPem,
            string caCertificatePem,
            string serverName,
            PublicServerTlsAttestation attestation,
            DateTimeOffset nowUtc,
            out string error)
        {
            error = null;
            if (attestation == null ||
                !string.Equals(attestation.Profile, "evtator-tls-v1", StringComparison.Ordinal) ||
                !string.Equals(attestation.ServerName, serverName, StringComparison.Ordinal) ||
                !MatchesHash(certificatePem, attestation.CertificateSha256) ||
                !MatchesHash(privateKeyPem, attestation.PrivateKeySha256) ||
                !MatchesHash(caCertificatePem, attestation.CaCertificateSha256))
            {
                error = "tls_attestation_mismatch";
                return false;
            }

            // The window is half-open: a time equal to ValidFromUtc passes, and a time equal to
            // ValidUntilUtc fails.
            if (nowUtc < attestation.ValidFromUtc || nowUtc >= attestation.ValidUntilUtc)
            {
                error = "tls_certificate_outside_validity_window";
                return false;
            }

            return true;
        }

        public static string ComputeSha256(string material)
        {
            // Null is hashed as the empty string. The whole text is hashed, so changing line
            // endings from LF to CRLF changes the digest.
            byte[] bytes = Encoding.UTF8.GetBytes(material ?? string.Empty);
            try
            {
                using (SHA256 sha256 = SHA256.Create())
                {
                    byte[] hash = sha256.ComputeHash(bytes);
                    try
                    {
                        StringBuilder builder = new StringBuilder(hash.Length * 2);
                        for (int i = 0; i < hash.Length; i++)
                        {
                            // "x2" gives two lowercase digits per byte, so 0xAB becomes "ab", and
                            // an attested hash written in uppercase never matches the ordinal
                            // comparison.
                            builder.Append(hash[i].ToString("x2"));
                        }

                        return builder.ToString();
                    }
                    finally
                    {
                        // Both the digest and the input buffer are zeroed in finally blocks once
                        // the hex string is built.
                        Array.Clear(hash, 0, hash.Length);
                    }
                }
            }
            finally
            {
                Array.Clear(bytes, 0, bytes.Length);
            }
        }

        private static bool MatchesHash(string material, string expected)
        {
            return string.Equals(ComputeSha256(material), expected, StringComparison.Ordinal);
        }
    }
}

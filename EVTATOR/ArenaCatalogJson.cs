/*
 * Verifies and reads the signed arena catalog, and imports the EC key it is checked against.
 * TryParseSigned loads the document with TryLoadObject, rebuilds the catalog's canonical text with
 * Canonicalize, and verifies the signature over that text with the key from TryImportPublicKey.
 * Only after that check passes does TryReadCatalog turn the arenas into a snapshot. The bootstrap
 * file reuses the same object loading, key import and URL check, so a key or URL it accepts meets
 * the same rules as here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTATOR
{
    /// <summary>
    /// Reader of the signed arena catalog. The document is
    /// <c>{"catalog": {"schemaVersion": 1, "revision": n, "arenas": [...]}, "signature": "..."}</c>;
    /// the signature is ECDSA P-256 with SHA-256 (r and s, 64 bytes, base64) over the UTF-8 bytes
    /// of the catalog's canonical JSON: properties sorted by ordinal name, no whitespace. The
    /// public key is an EC JSON Web Key (<c>{"kty":"EC","crv":"P-256","x":"...","y":"..."}</c>).
    /// </summary>
    public static class ArenaCatalogJson
    {
        /// <summary>
        /// A larger arena array rejects the whole catalog, even when its signature verifies.
        /// </summary>
        const int MaximumArenas = 256;

        /// <summary>
        /// True only when the document is well formed, its signature verifies against the key and
        /// every arena is complete; canonical is then the signed catalog text.
        /// </summary>
        public static bool TryParseSigned(string json, string publicKeyJson, out ArenaCatalogSnapshot snapshot,
            out string canonical)
        {
            snapshot = null;
            canonical = null;
            // root.Count != 2 means the root holds exactly catalog and signature; any extra
            // property, which would sit outside the signed text, fails the document.
            if (!TryLoadObject(json, out JObject root) ||
                !(root["catalog"] is JObject catalog) ||
                !(root["signature"] is JValue signatureValue) || signatureValue.Type != JTokenType.String ||
                root.Count != 2)
                return false;

            byte[] signature;
            // Standard base64 here, unlike the base64url of the key coordinates; text that does
            // not decode gives false.
            try { signature = Convert.FromBase64String((string)signatureValue); }
            catch (FormatException) { return false; }

            // The signed text is rebuilt from the parsed catalog rather than taken from the input,
            // so layout does not matter: {"revision":2,"arenas":[]} and { "arenas": [],
            // "revision": 2 } both give {"arenas":[],"revision":2}.
            string signedText = Canonicalize(catalog);
            using (ECDsa key = TryImportPublicKey(publicKeyJson))
            {
                // A P-256 signature as r and s is 32 bytes each, so any other length fails before
                // verifying; a key that does not import also gives false, and the using block
                // disposes the key on every path.
                if (key == null || signature.Length != 64 ||
                    !key.VerifyData(Encoding.UTF8.GetBytes(signedText), signature, HashAlgorithmName.SHA256))
                    return false;
            }

            // Arenas are read only after the signature holds; canonical stays null unless every
            // step succeeds.
            if (!TryReadCatalog(catalog, out snapshot))
                return false;
            canonical = signedText;
            return true;
        }

        /// <summary>
        /// The EC P-256 key of a JSON Web Key, or null when the text is not one.
        /// </summary>
        internal static ECDsa TryImportPublicKey(string publicKeyJson)
        {
            // A missing member casts to null and fails its comparison; x and y must each decode to
            // 32 bytes, the coordinate size of P-256, which is 43 unpadded base64url characters.
            if (!TryLoadObject(publicKeyJson, out JObject jwk) ||
                (string)jwk["kty"] != "EC" || (string)jwk["crv"] != "P-256" ||
                !TryDecodeBase64Url((string)jwk["x"], out byte[] x) || x.Length != 32 ||
                !TryDecodeBase64Url((string)jwk["y"], out byte[] y) || y.Length != 32)
                return null;
            try
            {
                // A point the platform rejects throws CryptographicException and gives null; the
                // caller owns and disposes the returned key.
                return ECDsa.Create(new ECParameters
                {
                    Curve = ECCurve.NamedCurves.nistP256,
                    Q = new ECPoint { X = x, Y = y }
                });
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        internal static bool TryLoadObject(string json, out JObject root)
        {
            root = null;
            // Null or empty text fails without parsing.
            if (string.IsNullOrEmpty(json))
                return false;
            try
            {
                // DateParseHandling.None keeps date-like strings as plain strings, so canonical
                // text writes them back unchanged; nesting deeper than 16 throws a JsonException
                // and gives false.
                using (var text = new StringReader(json))
                using (var reader = new JsonTextReader(text) { DateParseHandling = DateParseHandling.None, MaxDepth = 16 })
                {
                    // Duplicate property names throw instead of letting the last one win, so one
                    // document cannot be read two ways; a root that is not an object, such as an
                    // array, becomes null through the as cast.
                    root = JToken.ReadFrom(reader, new JsonLoadSettings
                    {
                        DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Error
                    }) as JObject;
                    // Trailing content after the object makes the document invalid.
                    if (reader.Read())
                        root = null;
                }
            }
            catch (JsonException)
            {
                root = null;
            }
            return root != null;
        }

        static bool TryReadCatalog(JObject catalog, out ArenaCatalogSnapshot snapshot)
        {
            snapshot = null;
            // JSON integers load as long, so a schemaVersion of 1.0 or "1" fails the pattern;
            // revision must be a non-negative integer.
            if (!(catalog["schemaVersion"] is JValue schema) || !(schema.Value is long schemaNumber) || schemaNumber != 1 ||
                !(catalog["revision"] is JValue revision) || !(revision.Value is long revisionNumber) || revisionNumber < 0 ||
                !(catalog["arenas"] is JArray arenas) || arenas.Count > MaximumArenas)
                return false;

            var entries = new List<ArenaCatalogEntry>(arenas.Count);
            // Ordinal comparison makes arena ids case-sensitive: "A" and "a" are different ids.
            var ids = new HashSet<string>(StringComparer.Ordinal);
            foreach (JToken token in arenas)
            {
                // One incomplete arena or a repeated id rejects the whole catalog rather than
                // skipping that arena; only statusUrl must be an http(s) URL, while endpoint and
                // serverName only need to be non-blank.
                if (!(token is JObject arena) ||
                    !TryString(arena, "arenaId", out string arenaId) || !ids.Add(arenaId) ||
                    !TryString(arena, "displayName", out string displayName) ||
                    !TryString(arena, "modeId", out string modeId) ||
                    !TryString(arena, "endpoint", out string endpoint) ||
                    !TryString(arena, "serverName", out string serverName) ||
                    !TryString(arena, "statusUrl", out string statusUrl) || !IsHttpUrl(statusUrl))
                    return false;
                entries.Add(new ArenaCatalogEntry(arenaId, displayName, modeId, endpoint, serverName, statusUrl));
            }

            snapshot = new ArenaCatalogSnapshot((long)revision, entries);
            return true;
        }

        /// <summary>
        /// The URL must be absolute and its scheme http or https; relative paths and other schemes
        /// give false.
        /// </summary>
        internal static bool IsHttpUrl(string text) =>
            Uri.TryCreate(text, UriKind.Absolute, out Uri uri) &&
            (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);

        static bool TryString(JObject owner, string name, out string value)
        {
            // Numbers, null and objects become null here, and whitespace-only strings fail as
            // well.
            value = owner[name] is JValue token && token.Type == JTokenType.String ? (string)token : null;
            return !string.IsNullOrWhiteSpace(value);
        }

        static bool TryDecodeBase64Url(string text, out byte[] bytes)
        {
            bytes = null;
            if (string.IsNullOrEmpty(text))
                return false;
            // The URL-safe characters are mapped back, then padding fills the length to a multiple
            // of four: 43 characters give 43 % 4 = 3, so one '=' is added, and 44 characters get
            // none. A length that leaves 1 still fails to decode.
            string padded = text.Replace('-', '+').Replace('_', '/');
            padded += new string('=', (4 - padded.Length % 4) % 4);
            try { bytes = Convert.FromBase64String(padded); }
            catch (FormatException) { return false; }
            return true;
        }

        static string Canonicalize(JToken token)
        {
            var builder = new StringBuilder();
            // Formatting.None writes no whitespace between tokens.
            using (var writer = new JsonTextWriter(new StringWriter(builder)) { Formatting = Formatting.None })
                WriteCanonical(writer, token);
            return builder.ToString();
        }

        static void WriteCanonical(JsonWriter writer, JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    writer.WriteStartObject();
                    var properties = new List<JProperty>(obj.Properties());
                    // Ordinal order by character code: "arenas" < "revision" < "schemaVersion",
                    // and any uppercase name sorts before lowercase ones.
                    properties.Sort((left, right) => string.CompareOrdinal(left.Name, right.Name));
                    foreach (JProperty property in properties)
                    {
                        writer.WritePropertyName(property.Name);
                        WriteCanonical(writer, property.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case JArray array:
                    // Array elements keep their order, which is part of the signed content.
                    writer.WriteStartArray();
                    foreach (JToken item in array)
                        WriteCanonical(writer, item);
                    writer.WriteEndArray();
                    break;
                default:
                    // Primitives use the writer's own formatting of numbers and string escapes,
                    // which the signer's canonical text has to match.
                    token.WriteTo(writer);
                    break;
            }
        }
    }
}

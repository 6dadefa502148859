using System;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTATOR
{
    /// <summary>
    /// The arena directory file shipped beside the client configuration
    /// (<c>{"catalogUrl": "https://...", "publicKey": {EC JSON Web Key}}</c>): where the signed
    /// arena catalog is fetched and the key its signature is checked against.
    /// </summary>
    public sealed class ArenaCatalogBootstrap
    {
        const int MaximumFileBytes = 16 * 1024;

        ArenaCatalogBootstrap(string catalogUrl, string publicKeyJson)
        {
            CatalogUrl = catalogUrl;
            PublicKeyJson = publicKeyJson;
        }

        public string CatalogUrl { get; }

        /// <summary>The public key as compact JWK text.</summary>
        public string PublicKeyJson { get; }

        /// <summary>
        /// False when the file is missing, too large or malformed, the URL is not http(s), or the
        /// key is not a usable P-256 key.
        /// </summary>
        public static bool TryLoad(string path, out ArenaCatalogBootstrap bootstrap)
        {
            bootstrap = null;
            string json;
            try
            {
                var file = new FileInfo(path);
                if (!file.Exists || file.Length > MaximumFileBytes)
                    return false;
                json = File.ReadAllText(path);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException ||
                                              exception is ArgumentException || exception is NotSupportedException)
            {
                return false;
            }

            if (!ArenaCatalogJson.TryLoadObject(json, out JObject root) ||
                !(root["catalogUrl"] is JValue url) || url.Type != JTokenType.String ||
                !ArenaCatalogJson.IsHttpUrl((string)url) ||
                !(root["publicKey"] is JObject key))
                return false;

            string publicKeyJson = key.ToString(Formatting.None);
            using (ECDsa imported = ArenaCatalogJson.TryImportPublicKey(publicKeyJson))
            {
                if (imported == null)
                    return false;
            }

            bootstrap = new ArenaCatalogBootstrap((string)url, publicKeyJson);
            return true;
        }
    }
}

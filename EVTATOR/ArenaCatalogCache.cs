using System;
using System.IO;

namespace EVTATOR
{
    /// <summary>
    /// Last signed arena catalog kept on disk, so the client can offer arenas before the first
    /// fetch succeeds. Loading checks the signature again, so a changed file is never trusted.
    /// </summary>
    public sealed class ArenaCatalogCache
    {
        const string FileName = "arena-catalog.json";
        const int MaximumFileBytes = 16 * 1024 * 1024;

        readonly string path;

        public ArenaCatalogCache(string directory)
        {
            path = Path.Combine(directory, FileName);
        }

        public bool TryLoad(string publicKeyJson, out ArenaCatalogSnapshot snapshot)
        {
            snapshot = null;
            string json;
            try
            {
                var file = new FileInfo(path);
                if (!file.Exists || file.Length > MaximumFileBytes)
                    return false;
                json = File.ReadAllText(path);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return false;
            }

            return ArenaCatalogJson.TryParseSigned(json, publicKeyJson, out snapshot, out _);
        }

        /// <summary>
        /// Stores the signed JSON only when it verifies; written to a temporary file first and
        /// then moved over the old copy, so a failed write leaves the previous catalog intact.
        /// </summary>
        public bool TrySave(string signedJson, string publicKeyJson)
        {
            if (!ArenaCatalogJson.TryParseSigned(signedJson, publicKeyJson, out _, out _))
                return false;
            string temporary = path + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(temporary, signedJson);
                if (File.Exists(path))
                    File.Replace(temporary, path, null);
                else
                    File.Move(temporary, path);
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                try { File.Delete(temporary); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                return false;
            }
        }
    }
}

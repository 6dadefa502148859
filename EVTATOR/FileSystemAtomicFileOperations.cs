/*
 * Thin wrappers over System.IO that flush written bytes to disk and move or replace files, the
 * steps a write-then-swap needs; no method catches exceptions.
 */
using System.IO;
using System.Text;

namespace EVTATOR
{
    /// <summary>
    /// IAtomicFileOperations on the local file system.
    /// </summary>
    public sealed class FileSystemAtomicFileOperations : IAtomicFileOperations
    {
        /// <summary>
        /// UTF-8 with no byte-order mark that throws on invalid characters instead of replacing
        /// them.
        /// </summary>
        private static readonly UTF8Encoding Utf8WithoutBom = new UTF8Encoding(false, true);

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public void DeleteIfExists(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        public void WriteAllTextAndFlush(string path, string contents)
        {
            // FileMode.Create truncates an existing file, so earlier contents are overwritten.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                byte[] bytes = Utf8WithoutBom.GetBytes(contents);
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush(true);
            }
        }

        public void Move(string sourcePath, string destinationPath)
        {
            File.Move(sourcePath, destinationPath);
        }

        public void Replace(string sourcePath, string destinationPath)
        {
            // A null backup path keeps no copy of the replaced file; the destination must already
            // exist.
            File.Replace(sourcePath, destinationPath, null);
        }
    }
}

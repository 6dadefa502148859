/*
 * Writes text to a file by first writing a sibling ".tmp" file through the injected operations,
 * then replacing or moving that file onto the destination. Input is checked before any file call.
 * Expected file-system exceptions become a false result with an error code and a best-effort
 * delete of the temporary file, while other exceptions propagate to the caller.
 */
using System;
using System.IO;

namespace EVTATOR
{
    public sealed class AtomicTextFileWriter
    {
        public const int MaximumPathCharacters = 4096;
        private readonly IAtomicFileOperations operations;
        private readonly int maximumCharacters;
        public AtomicTextFileWriter(IAtomicFileOperations operations, int maximumCharacters)
        {
            this.operations = operations ?? throw new ArgumentNullException(nameof(operations));
            if (maximumCharacters <= 0) throw new ArgumentOutOfRangeException(nameof(maximumCharacters));
            this.maximumCharacters = maximumCharacters;
        }
        public bool TryWrite(string destinationPath, string contents, out string error)
        {
            // Rejects blank, overlong or NUL-containing paths and null or oversized contents. For
            // example, with a limit of 10, an 11-character string fails here without touching the
            // disk.
            if (string.IsNullOrWhiteSpace(destinationPath) || destinationPath.Length > MaximumPathCharacters || destinationPath.IndexOf('\0') >= 0 || contents == null || contents.Length > maximumCharacters) { error = "atomic_write_invalid_input"; return false; }
            string temporaryPath = destinationPath + ".tmp";
            try
            {
                // Removes any leftover temporary file before writing fresh contents.
                operations.DeleteIfExists(temporaryPath);
                operations.WriteAllTextAndFlush(temporaryPath, contents);
                // Replace is called only when the destination already exists; otherwise Move
                // creates it.
                if (operations.Exists(destinationPath)) operations.Replace(temporaryPath, destinationPath);
                else operations.Move(temporaryPath, destinationPath);
                error = null;
                return true;
            }
            catch (Exception exception) when (IsFileOperationFailure(exception))
            {
                TryCleanup(temporaryPath);
                error = "atomic_write_failed";
                return false;
            }
        }
        private void TryCleanup(string temporaryPath)
        {
            try { operations.DeleteIfExists(temporaryPath); }
            catch (Exception exception) when (IsFileOperationFailure(exception)) { }
        }
        private static bool IsFileOperationFailure(Exception exception) => exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is InvalidOperationException || exception is NotSupportedException || exception is PlatformNotSupportedException;
    }
}

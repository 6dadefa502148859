namespace EVTATOR
{
    /// <summary>
    /// File-system calls behind AtomicTextFileWriter, so the write-then-swap sequence can run
    /// against another file system.
    /// </summary>
    public interface IAtomicFileOperations
    {
        bool Exists(string path);
        void DeleteIfExists(string path);
        /// <summary>
        /// Writes the text and flushes it to the storage device before returning.
        /// </summary>
        void WriteAllTextAndFlush(string path, string contents);
        /// <summary>
        /// Moves a file to a destination that does not exist yet.
        /// </summary>
        void Move(string sourcePath, string destinationPath);
        /// <summary>
        /// Replaces an existing destination with the source file in one step.
        /// </summary>
        void Replace(string sourcePath, string destinationPath);
    }
}

/*
 * Locates replay files: a fixed folder resolved from Application.dataPath, timestamped names for
 * new recordings, and lookup of either a named file or the most recently written one.
 * TryResolveInDirectory holds the lookup rules and takes the directory as a parameter, so it can
 * be used with any folder.
 */
using System;
using System.IO;

namespace EVTATOR
{
    public static class PresentationReplayPaths
    {
        public const string Extension = ".serp";

        /// <summary>
        /// Resolves to Recordings/Replays one level above Application.dataPath, normalized to an
        /// absolute path.
        /// </summary>
        public static string DirectoryPath =>
            Path.GetFullPath(Path.Combine(UnityEngine.Application.dataPath, "..", "Recordings", "Replays"));

        public static string CreateTimestampedPath()
        {
            // Creates the folder if needed so the returned path can be written to directly.
            Directory.CreateDirectory(DirectoryPath);
            string fileName =
                $"presentation_replay_{DateTime.Now:yyyy-MM-dd_HH-mm-ss-fff}{Extension}";
            return Path.Combine(DirectoryPath, fileName);
        }

        public static bool TryGetLatest(out string path) =>
            TryResolveInDirectory(DirectoryPath, null, out path);

        public static bool TryResolve(string replayFileName, out string path) =>
            TryResolveInDirectory(DirectoryPath, replayFileName, out path);

        internal static bool TryResolveInDirectory(
            string directoryPath,
            string replayFileName,
            out string path)
        {
            path = null;
            if (!Directory.Exists(directoryPath))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(replayFileName))
            {
                // Accepts only a bare file name with the replay extension, compared
                // case-insensitively; a name containing directory parts such as sub/x.serp is
                // rejected.
                if (!string.Equals(Path.GetFileName(replayFileName), replayFileName, StringComparison.Ordinal) ||
                    !string.Equals(Path.GetExtension(replayFileName), Extension, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                string candidate = Path.Combine(directoryPath, replayFileName);
                if (!File.Exists(candidate))
                {
                    return false;
                }

                path = candidate;
                return true;
            }

            // With no name given, picks the file with the latest UTC write time; ties keep the
            // first one listed, and an empty folder returns false.
            string[] files = Directory.GetFiles(directoryPath, "*" + Extension);
            DateTime latestWrite = DateTime.MinValue;
            for (int index = 0; index < files.Length; index++)
            {
                DateTime writtenAt = File.GetLastWriteTimeUtc(files[index]);
                if (writtenAt <= latestWrite)
                {
                    continue;
                }

                latestWrite = writtenAt;
                path = files[index];
            }
            return path != null;
        }
    }
}

/*
 * Scans the process arguments for the exact, case-sensitive flag that switches on arena load
 * process mode. A null array, an empty array, or any list without that exact entry yields false,
 * and a variant such as the flag with a value joined to it does not match.
 */
using System;

namespace EVTATOR
{
    /// <summary>
    /// Detects the command-line argument that requests arena load process mode.
    /// </summary>
    public static class ArenaLoadProcessMode
    {
        public const string ConfigFlag = "-arenaLoadConfig";

        public static bool IsRequested(string[] args)
        {
            if (args == null)
            {
                return false;
            }

            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], ConfigFlag, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

using System;
using System.Collections.Generic;

namespace EVTATOR
{
    /// <summary>
    /// Statistics of the load test summaries.
    /// </summary>
    public static class ArenaLoadTestMath
    {
        /// <summary>
        /// Nearest-rank percentile (fraction 0..1) of the values; 0 for an empty list. For
        /// example the 0.99 percentile of 200 values is the 198th smallest.
        /// </summary>
        public static double CalculatePercentile(IReadOnlyList<double> values, double fraction)
        {
            if (values == null || values.Count == 0)
                return 0;
            var sorted = new double[values.Count];
            for (int i = 0; i < sorted.Length; i++)
                sorted[i] = values[i];
            Array.Sort(sorted);
            int rank = (int)Math.Ceiling(Math.Clamp(fraction, 0, 1) * sorted.Length);
            return sorted[Math.Clamp(rank - 1, 0, sorted.Length - 1)];
        }
    }
}

/*
 * Turns the raw text of the cgroup CPU and memory files and of /proc/net/dev into small immutable
 * structs, and turns two processor-time readings into a percentage of a CPU quota.
 * TryReadCgroupSnapshot reads four files through a caller-supplied function, then chains three
 * parsers and stops at the first failure, prefixing its message. Every Try method reports failure
 * through the shared Fail helper, which resets the output to default, sets the error text and
 * returns false.
 */
#nullable enable
using System;
using System.Globalization;

namespace EVTATOR
{
    /// <summary>
    /// Parses Linux cgroup-v2 and /proc/net/dev telemetry and computes process
    /// CPU samples. Parsing and aggregation are pure; file access goes through
    /// the supplied reader.
    /// </summary>
    internal static class LinuxServerResourceSampler
    {
        /// <summary>
        /// TryReadCgroupSnapshot reads these four paths in order; an exception from any one fails
        /// the whole snapshot.
        /// </summary>
        internal const string CpuMaxPath = "/sys/fs/cgroup/cpu.max";
        internal const string CpuStatPath = "/sys/fs/cgroup/cpu.stat";
        internal const string MemoryCurrentPath = "/sys/fs/cgroup/memory.current";
        internal const string MemoryMaxPath = "/sys/fs/cgroup/memory.max";
        internal const string NetworkDevicesPath = "/proc/net/dev";

        /// <summary>
        /// IsLimited false means cpu.max said "max" and Cores is 0; otherwise Cores is quota
        /// divided by period.
        /// </summary>
        internal readonly struct CpuQuota
        {
            public CpuQuota(bool isLimited, double cores)
            {
                IsLimited = isLimited;
                Cores = cores;
            }

            public bool IsLimited { get; }
            public double Cores { get; }
        }

        /// <summary>
        /// Each Has flag tells whether that throttling counter appeared; its value is 0 when
        /// absent. In a successfully parsed value at least one of the two flags is true.
        /// </summary>
        internal readonly struct CgroupCpuStat
        {
            public CgroupCpuStat(
                ulong usageUsec,
                bool hasThrottledUsec,
                ulong throttledUsec,
                bool hasThrottledCount,
                ulong throttledCount)
            {
                UsageUsec = usageUsec;
                HasThrottledUsec = hasThrottledUsec;
                ThrottledUsec = throttledUsec;
                HasThrottledCount = hasThrottledCount;
                ThrottledCount = throttledCount;
            }

            public ulong UsageUsec { get; }
            public bool HasThrottledUsec { get; }
            public ulong ThrottledUsec { get; }
            public bool HasThrottledCount { get; }
            public ulong ThrottledCount { get; }
        }

        /// <summary>
        /// When memory.max is "max", IsLimited is false and MaximumBytes is 0.
        /// </summary>
        internal readonly struct CgroupMemory
        {
            public CgroupMemory(ulong currentBytes, bool isLimited, ulong maximumBytes)
            {
                CurrentBytes = currentBytes;
                IsLimited = isLimited;
                MaximumBytes = maximumBytes;
            }

            public ulong CurrentBytes { get; }
            public bool IsLimited { get; }
            public ulong MaximumBytes { get; }
        }

        internal readonly struct NetworkTotals
        {
            public NetworkTotals(ulong receiveBytes, ulong transmitBytes)
            {
                ReceiveBytes = receiveBytes;
                TransmitBytes = transmitBytes;
            }

            public ulong ReceiveBytes { get; }
            public ulong TransmitBytes { get; }
        }

        /// <summary>
        /// CpuPercentOfQuota is not capped and can exceed 100 when the process uses more than the
        /// quota.
        /// </summary>
        internal readonly struct ProcessSample
        {
            public ProcessSample(
                double cpuPercentOfQuota,
                double cpuQuotaCores,
                long workingSetBytes)
            {
                CpuPercentOfQuota = cpuPercentOfQuota;
                CpuQuotaCores = cpuQuotaCores;
                WorkingSetBytes = workingSetBytes;
            }

            public double CpuPercentOfQuota { get; }
            public double CpuQuotaCores { get; }
            public long WorkingSetBytes { get; }
        }

        internal readonly struct CgroupSnapshot
        {
            public CgroupSnapshot(
                CpuQuota cpuQuota,
                CgroupCpuStat cpuStat,
                CgroupMemory memory)
            {
                CpuQuota = cpuQuota;
                CpuStat = cpuStat;
                Memory = memory;
            }

            public CpuQuota CpuQuota { get; }
            public CgroupCpuStat CpuStat { get; }
            public CgroupMemory Memory { get; }
        }

        /// <summary>
        /// Expects exactly two whitespace-separated fields, quota then period. "150000 100000"
        /// gives a limit of 1.5 cores; "max 100000" gives no limit. The period is checked first, so
        /// "max 0" fails.
        /// </summary>
        internal static bool TryParseCpuMax(string text, out CpuQuota quota, out string? error)
        {
            var fields = SplitFields(text);
            if (fields.Length != 2 ||
                !ulong.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out var period) ||
                period == 0)
                return Fail(out quota, out error, "cpu.max must contain quota and a positive period");

            if (string.Equals(fields[0], "max", StringComparison.Ordinal))
            {
                quota = new CpuQuota(false, 0);
                error = null;
                return true;
            }

            // NumberStyles.None rejects signs, decimal points and surrounding text, so "-1" or
            // "1.5" fails, and a zero quota is rejected too.
            if (!ulong.TryParse(fields[0], NumberStyles.None, CultureInfo.InvariantCulture, out var value) ||
                value == 0)
                return Fail(out quota, out error, "cpu.max quota must be a positive integer or max");

            quota = new CpuQuota(true, (double)value / period);
            error = null;
            return true;
        }

        /// <summary>
        /// Every non-blank line must be exactly a name and a value; unknown names are skipped but
        /// still need two fields. If a counter repeats, the last value wins.
        /// </summary>
        internal static bool TryParseCpuStat(string text, out CgroupCpuStat stat, out string? error)
        {
            var foundUsage = false;
            ulong usage = 0;
            var foundThrottledUsec = false;
            ulong throttledUsec = 0;
            var foundThrottledCount = false;
            ulong throttledCount = 0;

            foreach (var line in SplitLines(text))
            {
                var fields = SplitFields(line);
                if (fields.Length == 0)
                    continue;
                // For example, a line holding only "usage_usec", or three fields, fails the whole
                // parse.
                if (fields.Length != 2)
                    return Fail(out stat, out error, "cpu.stat contains a malformed counter");

                if (string.Equals(fields[0], "usage_usec", StringComparison.Ordinal) ||
                    string.Equals(fields[0], "throttled_usec", StringComparison.Ordinal) ||
                    string.Equals(fields[0], "nr_throttled", StringComparison.Ordinal))
                {
                    if (!ulong.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out var value))
                        return Fail(out stat, out error, $"cpu.stat {fields[0]} must be an unsigned integer");

                    if (string.Equals(fields[0], "usage_usec", StringComparison.Ordinal))
                    {
                        usage = value;
                        foundUsage = true;
                    }
                    else if (string.Equals(fields[0], "throttled_usec", StringComparison.Ordinal))
                    {
                        throttledUsec = value;
                        foundThrottledUsec = true;
                    }
                    else
                    {
                        throttledCount = value;
                        foundThrottledCount = true;
                    }
                }
            }

            // usage_usec is mandatory, plus at least one of the two throttling counters.
            if (!foundUsage || (!foundThrottledUsec && !foundThrottledCount))
                return Fail(out stat, out error, "cpu.stat requires usage_usec and throttled_usec or nr_throttled");

            stat = new CgroupCpuStat(
                usage,
                foundThrottledUsec,
                throttledUsec,
                foundThrottledCount,
                throttledCount);
            error = null;
            return true;
        }

        /// <summary>
        /// A memory.max of 0 parses as limited with a maximum of 0; only the exact word "max" means
        /// unlimited.
        /// </summary>
        internal static bool TryParseMemory(
            string currentText,
            string maximumText,
            out CgroupMemory memory,
            out string? error)
        {
            if (!TryParseSingleUnsigned(currentText, out var current))
                return Fail(out memory, out error, "memory.current must contain one unsigned integer");

            var maximumFields = SplitFields(maximumText);
            if (maximumFields.Length != 1)
                return Fail(out memory, out error, "memory.max must contain one value");

            if (string.Equals(maximumFields[0], "max", StringComparison.Ordinal))
            {
                memory = new CgroupMemory(current, false, 0);
                error = null;
                return true;
            }

            if (!ulong.TryParse(maximumFields[0], NumberStyles.None, CultureInfo.InvariantCulture, out var maximum))
                return Fail(out memory, out error, "memory.max must contain an unsigned integer or max");

            memory = new CgroupMemory(current, true, maximum);
            error = null;
            return true;
        }

        /// <summary>
        /// Lines without a colon, such as the two header lines, are skipped. After the colon, field
        /// 0 is received bytes and field 8 is transmitted bytes, the first of the eight transmit
        /// columns.
        /// </summary>
        internal static bool TryParseNetworkDeviceTotals(
            string text,
            out NetworkTotals totals,
            out string? error)
        {
            ulong receive = 0;
            ulong transmit = 0;
            var found = false;
            foreach (var line in SplitLines(text))
            {
                var separator = line.IndexOf(':');
                if (separator < 0)
                    continue;
                var name = line.Substring(0, separator).Trim();
                if (string.Equals(name, "lo", StringComparison.Ordinal))
                    continue;
                var numbers = SplitFields(line.Substring(separator + 1));
                // A row with an empty name or fewer than nine numbers fails the whole parse, not
                // just that row.
                if (string.IsNullOrEmpty(name) ||
                    numbers.Length < 9 ||
                    !ulong.TryParse(numbers[0], NumberStyles.None, CultureInfo.InvariantCulture, out var rx) ||
                    !ulong.TryParse(numbers[8], NumberStyles.None, CultureInfo.InvariantCulture, out var tx))
                    return Fail(out totals, out error, "/proc/net/dev contains a malformed interface row");

                // Checked addition makes a total beyond ulong.MaxValue fail instead of wrapping
                // around.
                try
                {
                    receive = checked(receive + rx);
                    transmit = checked(transmit + tx);
                }
                catch (OverflowException)
                {
                    return Fail(out totals, out error, "/proc/net/dev byte totals overflowed");
                }
                found = true;
            }

            // Text with only the loopback row, or no interface rows at all, is a failure.
            if (!found)
                return Fail(out totals, out error, "/proc/net/dev has no non-loopback interface data");

            totals = new NetworkTotals(receive, transmit);
            error = null;
            return true;
        }

        /// <summary>
        /// The percentage is CPU seconds used divided by elapsed seconds and by the quota, times
        /// 100. For example, processor time going from 0.5 s to 1.7 s over 2 s with a 2-core quota
        /// gives 1.2 / 2 = 0.6 cores, then 0.6 / 2 × 100 = 30%.
        /// </summary>
        internal static bool TryCalculateProcessSample(
            TimeSpan previousProcessorTime,
            TimeSpan currentProcessorTime,
            double elapsedSeconds,
            double configuredQuotaCores,
            int detectedProcessorCount,
            long workingSetBytes,
            out ProcessSample sample,
            out string? error)
        {
            var previousSeconds = previousProcessorTime.TotalSeconds;
            var currentSeconds = currentProcessorTime.TotalSeconds;
            if (!IsFiniteNonNegative(previousSeconds) ||
                !IsFiniteNonNegative(currentSeconds) ||
                currentSeconds < previousSeconds)
                return Fail(out sample, out error, "process CPU time must be monotonic and non-negative");
            if (!IsFinitePositive(elapsedSeconds))
                return Fail(out sample, out error, "sample elapsed time must be positive");
            if (double.IsNaN(configuredQuotaCores) ||
                double.IsInfinity(configuredQuotaCores) ||
                configuredQuotaCores < 0)
                return Fail(out sample, out error, "configured CPU quota must be finite and non-negative");

            // A configured quota of 0 falls back to the detected processor count; if that count is
            // 0 or negative the sample fails.
            var quota = configuredQuotaCores > 0 ? configuredQuotaCores : detectedProcessorCount;
            if (!IsFinitePositive(quota))
                return Fail(out sample, out error, "a configured or detected CPU quota is required");
            if (workingSetBytes < 0)
                return Fail(out sample, out error, "process working set must be non-negative");

            var percent = ((currentSeconds - previousSeconds) / elapsedSeconds) / quota * 100.0;
            sample = new ProcessSample(percent, quota, workingSetBytes);
            error = null;
            return true;
        }

        internal static bool TryReadCgroupSnapshot(
            Func<string, string> readAllText,
            out CgroupSnapshot snapshot,
            out string? error)
        {
            // All four files are read before any is parsed, so a read exception is reported with
            // its message and no parser runs.
            if (readAllText == null)
                return Fail(out snapshot, out error, "cgroup reader is unavailable");

            string cpuMax;
            string cpuStat;
            string memoryCurrent;
            string memoryMax;
            try
            {
                cpuMax = readAllText(CpuMaxPath);
                cpuStat = readAllText(CpuStatPath);
                memoryCurrent = readAllText(MemoryCurrentPath);
                memoryMax = readAllText(MemoryMaxPath);
            }
            catch (Exception exception)
            {
                return Fail(out snapshot, out error,
                    "cgroup-v2 telemetry is unavailable: " + exception.Message);
            }

            CpuQuota quota;
            CgroupCpuStat stat;
            CgroupMemory memory;
            // parseError is shared, so the message of the first failing parser is reported and the
            // later parsers do not run.
            if (!TryParseCpuMax(cpuMax, out quota, out var parseError) ||
                !TryParseCpuStat(cpuStat, out stat, out parseError) ||
                !TryParseMemory(memoryCurrent, memoryMax, out memory, out parseError))
            {
                snapshot = default;
                error = "cgroup-v2 telemetry is unavailable: " + parseError;
                return false;
            }

            snapshot = new CgroupSnapshot(quota, stat, memory);
            error = null;
            return true;
        }

        private static bool TryParseSingleUnsigned(string text, out ulong value)
        {
            var fields = SplitFields(text);
            if (fields.Length == 1 &&
                ulong.TryParse(fields[0], NumberStyles.None, CultureInfo.InvariantCulture, out value))
                return true;
            value = 0;
            return false;
        }

        /// <summary>
        /// A null separator splits on any whitespace and empty entries are dropped; null or
        /// all-whitespace text gives an empty array.
        /// </summary>
        private static string[] SplitFields(string? text)
        {
            return string.IsNullOrWhiteSpace(text)
                ? Array.Empty<string>()
                : text!.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Splitting on both '\r' and '\n' handles either line ending, and blank lines disappear
        /// through RemoveEmptyEntries.
        /// </summary>
        private static string[] SplitLines(string? text)
        {
            return string.IsNullOrEmpty(text)
                ? Array.Empty<string>()
                : text!.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool IsFiniteNonNegative(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0;
        }

        private static bool IsFinitePositive(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value > 0;
        }

        private static bool Fail<T>(out T value, out string? error, string message)
        {
            value = default!;
            error = message;
            return false;
        }
    }
}

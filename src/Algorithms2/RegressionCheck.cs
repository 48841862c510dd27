/*
 * Compares current counts against a baseline of previous counts per key and lists each key whose
 * count went up, with the change available as Delta. Keys missing from the current counts are
 * skipped, and keys present only in the current counts are not looked at.
 */
using System.Collections.Generic;

namespace Algorithms2
{
    internal struct BaselineEntry
    {
        public string Key;

        public int PreviousCount;

        public BaselineEntry(string key, int previousCount)
        {
            this.Key = key;
            this.PreviousCount = previousCount;
        }
    }

    internal struct CountChange
    {
        public BaselineEntry Entry;

        public int CurrentCount;

        /// <summary>
        /// For example, a baseline of 3 and a current count of 5 give 2.
        /// </summary>
        public int Delta => this.CurrentCount - this.Entry.PreviousCount;

        public CountChange(BaselineEntry entry, int currentCount)
        {
            this.Entry = entry;
            this.CurrentCount = currentCount;
        }
    }

    internal static class RegressionCheck
    {
        public static List<CountChange> FindIncreases(IReadOnlyList<BaselineEntry> baseline, IReadOnlyDictionary<string, int> current)
        {
            List<CountChange> increases = new List<CountChange>();
            foreach (BaselineEntry entry in baseline)
            {
                int count;
                // Strictly greater, so an equal or lower count is not an increase.
                if (current.TryGetValue(entry.Key, out count) && count > entry.PreviousCount)
                {
                    increases.Add(new CountChange(entry, count));
                }
            }

            return increases;
        }

        public static bool NoIncreases(IReadOnlyList<BaselineEntry> baseline, IReadOnlyDictionary<string, int> current)
        {
            // Builds the full list only to check that it is empty.
            return FindIncreases(baseline, current).Count == 0;
        }
    }
}

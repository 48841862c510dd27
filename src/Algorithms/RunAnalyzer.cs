/*
 * Splits a list into maximal runs in which each value is one more than the one before, returning
 * each run as a start value and a length. TotalLength sums the lengths, which equals the input
 * count.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Finds runs of consecutive increasing integers.
    /// </summary>
    internal static class RunAnalyzer
    {
        public static List<Run> FindRuns(IReadOnlyList<int> values)
        {
            var runs = new List<Run>();
            int i = 0;
            while (i < values.Count)
            {
                int start = values[i];
                int length = 1;
                // e.g. [3,4,5,9,10] gives Run(3,3) and Run(9,2); a repeated or falling value
                // starts a new run.
                while (i + length < values.Count && values[i + length] == start + length)
                    length++;
                runs.Add(new Run(start, length));
                i += length;
            }
            return runs;
        }

        public static int TotalLength(IReadOnlyList<Run> runs)
        {
            int total = 0;
            foreach (var run in runs)
                total += run.Length;
            return total;
        }
    }
}

/*
 * Merges two lists already in descending score order into one descending list in a single linear
 * pass.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Merges two lists sorted by descending score into one.
    /// </summary>
    internal static class SortedMerge
    {
        public static List<T> MergeSorted<T>(
            IReadOnlyList<T> a, IReadOnlyList<T> b,
            System.Func<T, double> scoreFn)
        {
            var merged = new List<T>(a.Count + b.Count);
            int i = 0;
            int j = 0;
            while (i < a.Count && j < b.Count)
            {
                // On equal scores the element from a goes first; if either input is not
                // descending, the output is just an interleaving.
                if (scoreFn(a[i]) >= scoreFn(b[j]))
                    merged.Add(a[i++]);
                else
                    merged.Add(b[j++]);
            }
            while (i < a.Count) merged.Add(a[i++]);
            while (j < b.Count) merged.Add(b[j++]);
            return merged;
        }
    }
}

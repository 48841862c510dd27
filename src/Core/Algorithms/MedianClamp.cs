/*
 * Caps each size at a threshold derived from the median size, keeping the input order.
 */
using System;
using System.Collections.Generic;

namespace Core.Algorithms
{
    /// <summary>
    /// Clamps each size to a threshold derived from the median size.
    /// </summary>
    internal static class MedianClamp
    {

        public static List<int> ClampToMedian(
            IReadOnlyList<int> astSizes, double astScale)
        {
            if (astSizes.Count == 0) return new List<int>();
            var sorted = new List<int>(astSizes);
            sorted.Sort();
            // Index Count/2 picks the upper middle value for even counts; e.g. [1,4,6,10] gives 6.
            int median = sorted[sorted.Count / 2];
            // Scales below 1 are raised to 1, so the threshold is never under the median; e.g.
            // median 6 and scale 1.5 give 9.
            int threshold = Math.Max(median, (int)(median * Math.Max(1.0, astScale)));

            var result = new List<int>(astSizes.Count);
            foreach (int size in astSizes)
                result.Add(Math.Min(size, threshold));
            return result;
        }
    }
}

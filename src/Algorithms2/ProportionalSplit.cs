/*
 * Divides an integer total among keys in proportion to their weights, with negative weights
 * counting as zero. Keys are taken in ordinal order and each share is rounded down. The last key
 * receives the remainder so the shares add up to total: 10 split by a:1, b:1, c:1 gives 3, 3 and
 * 4.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal static class ProportionalSplit
    {
        public static Dictionary<string, int> Split(int total, IReadOnlyDictionary<string, int> weights)
        {
            Dictionary<string, int> shares = new Dictionary<string, int>(StringComparer.Ordinal);
            int weightSum = 0;
            foreach (int weight in weights.Values)
            {
                weightSum += Math.Max(0, weight);
            }

            // All-zero or empty weights give an empty result.
            if (weightSum <= 0)
            {
                return shares;
            }

            int assigned = 0;
            List<string> keys = new List<string>(weights.Keys);
            keys.Sort(StringComparer.Ordinal);
            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                int share = i == keys.Count - 1
                    ? total - assigned
                    : (int)((long)total * Math.Max(0, weights[key]) / weightSum);
                shares[key] = Math.Max(0, share);
                assigned += share;
            }

            return shares;
        }
    }
}

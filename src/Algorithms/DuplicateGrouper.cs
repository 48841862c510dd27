/*
 * Finds sequences that share a signature hash. GroupBySignature buckets sequence indices by the
 * hash from SignatureCalculator, and FindDuplicateGroups keeps only the buckets that hold more
 * than one index.
 */
using System.Collections.Generic;
using Algorithms2;

namespace Algorithms
{
    /// <summary>
    /// Groups sequences by signature hash and reports groups with duplicates.
    /// </summary>
    internal static class DuplicateGrouper
    {
        public static Dictionary<int, List<int>> GroupBySignature(
            IReadOnlyList<IReadOnlyList<int>> sequences)
        {
            var buckets = new Dictionary<int, List<int>>();
            for (int i = 0; i < sequences.Count; i++)
            {
                Signature signature = SignatureCalculator.Compute(sequences[i]);
                // Only the hash is compared, not the Count or the elements, so sequences whose
                // hashes collide land in the same bucket.
                if (!buckets.TryGetValue(signature.Hash, out var list))
                {
                    list = new List<int>();
                    buckets[signature.Hash] = list;
                }
                // Indices are added in ascending order, so each bucket lists them sorted.
                list.Add(i);
            }
            return buckets;
        }

        public static List<List<int>> FindDuplicateGroups(
            IReadOnlyList<IReadOnlyList<int>> sequences)
        {
            var result = new List<List<int>>();
            // Group order follows Dictionary enumeration, which is not guaranteed.
            foreach (var group in GroupBySignature(sequences).Values)
                if (group.Count > 1)
                    result.Add(group);

            return result;
        }
    }
}

/*
 * Keeps, per integer key, the offered Variant with the highest rank, where Rank orders Value3
 * above Value2 above Value1 above everything else.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Keeps the highest-ranked variant offered per key.
    /// </summary>
    internal sealed class BestPriorityTable
    {
        private readonly Dictionary<int, Variant> _best = new Dictionary<int, Variant>();

        public void Offer(int key, Variant variant)
        {
            // A later offer replaces the stored one only on a strictly higher rank, so equal-rank
            // offers keep the first.
            if (!_best.TryGetValue(key, out Variant current) || Rank(variant) > Rank(current))
                _best[key] = variant;
        }

        public Variant Get(int key)
        {
            // Keys never offered read as Variant.Value0.
            return _best.TryGetValue(key, out Variant variant) ? variant : Variant.Value0;
        }

        public bool HasPriority(int key)
        {
            return Get(key) != default(Variant);
        }

        /// <summary>
        /// Any variant other than the three listed ranks 0, so it can never displace a stored
        /// entry.
        /// </summary>
        private static int Rank(Variant variant)
        {
            switch (variant)
            {
                case Variant.Value3:
                    return 3;
                case Variant.Value2:
                    return 2;
                case Variant.Value1:
                    return 1;
                default:
                    return 0;
            }
        }
    }
}

/*
 * Sums Offset plus Padding over all placements and pairs that total with the placement count in a
 * Summary.
 */
using System.Collections.Generic;
using App.Core;

namespace Algorithms
{
    internal static class Summarizer
    {
        public static Summary Summarize(IReadOnlyList<Placement> placements)
        {
            int total = 0;
            foreach (var placement in placements)
                total += placement.Offset + placement.Padding;
            return new Summary(total, placements.Count);
        }
    }
}

/*
 * Builds an ordering by chaining. It takes the first remaining item, then keeps appending
 * whichever remaining item has the highest positive affinity to the current one. When no affinity
 * is positive, it starts a new chain from the next item in input order. Each item in the result is
 * paired with its final position.
 */
using System;
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Orders items greedily, always following the remaining item with the highest affinity.
    /// </summary>
    internal static class GreedyOrdering
    {
        public static List<Indexed> OrderByAffinity(IReadOnlyList<int> items, Func<int, int, double> affinity)
        {
            var remaining = new List<int>(items);
            var order = new List<int>();
            while (remaining.Count > 0)
            {
                int current = remaining[0];
                remaining.RemoveAt(0);
                order.Add(current);
                while (true)
                {
                    int best = -1;
                    // Starting at 0 means only strictly positive affinities extend a chain, and
                    // ties keep the earliest candidate in remaining.
                    double bestAffinity = 0;
                    foreach (int candidate in remaining)
                    {
                        double value = affinity(current, candidate);
                        if (value > bestAffinity)
                        {
                            bestAffinity = value;
                            best = candidate;
                        }
                    }
                    if (bestAffinity <= 0)
                        break;
                    // Moving the winner from remaining to order places each entry once and lets
                    // the outer loop end.
                    remaining.Remove(best);
                    order.Add(best);
                    current = best;
                }
            }

            // e.g. order [5, 2, 9] becomes (5,0), (2,1), (9,2).
            var result = new List<Indexed>();
            for (int i = 0; i < order.Count; i++)
                result.Add(new Indexed(order[i], i));
            return result;
        }
    }
}

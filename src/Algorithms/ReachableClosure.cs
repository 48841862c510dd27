/*
 * Returns the seeds plus everything reachable from them by repeatedly calling the neighbour
 * function, breadth-first.
 */
using System;
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Expands a set of seeds to everything reachable through a neighbour function.
    /// </summary>
    internal static class ReachableClosure
    {
        public static HashSet<int> ExpandClosure(IReadOnlyCollection<int> seeds, Func<int, IReadOnlyList<int>> neighbours)
        {
            var closure = new HashSet<int>(seeds);
            var queue = new Queue<int>(seeds);
            while (queue.Count > 0)
            {
                int current = queue.Dequeue();
                foreach (int next in neighbours(current))
                {
                    // Add succeeds only for ids not yet in the closure, so each new node is queued
                    // once and cycles terminate.
                    if (closure.Add(next))
                        queue.Enqueue(next);
                }
            }
            return closure;
        }
    }
}

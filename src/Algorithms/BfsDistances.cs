/*
 * Computes the shortest number of edges from a start block to each block reachable from it,
 * visiting blocks breadth-first through their Successors. Unreachable blocks are absent from the
 * result.
 */
using System.Collections.Generic;
using App.Core;

namespace Algorithms
{
    /// <summary>
    /// Breadth-first distances from a start block in a control flow graph.
    /// </summary>
    internal static class BfsDistances
    {
        public static Dictionary<int, int> ComputeDistances(ControlFlowGraph graph, int start)
        {
            var distances = new Dictionary<int, int> { [start] = 0 };
            var queue = new Queue<int>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                int current = queue.Dequeue();
                int distance = distances[current];
                foreach (int next in graph.Blocks()[current].Successors())
                {
                    // A block's distance is fixed when it is first discovered, and breadth-first
                    // order makes that the shortest path; the check also stops revisits on cycles.
                    if (!distances.ContainsKey(next))
                    {
                        distances[next] = distance + 1;
                        queue.Enqueue(next);
                    }
                }
            }
            return distances;
        }
    }
}

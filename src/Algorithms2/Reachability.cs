/*
 * Runs a worklist pass over nodes 0 to nodeCount - 1, seeded with every node, and returns how many
 * dequeues it made. A node is expanded only when shouldExpand allows it. Its in-range neighbours
 * are queued if not already waiting, so a node can be queued again after it has been dequeued.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal static class Reachability
    {
        public static int CountReachable(int nodeCount, Func<int, IReadOnlyList<int>> neighbors, Func<int, bool> shouldExpand, int rounds)
        {
            Queue<int> pending = new Queue<int>();
            bool[] queued = new bool[nodeCount];
            for (int node = 0; node < nodeCount; node++)
            {
                pending.Enqueue(node);
                queued[node] = true;
            }

            int visits = 0;
            // Caps the work: with 4 nodes and 2 rounds the loop runs at most 2 * 4 + 4 = 12 times,
            // and rounds below 1 count as 1.
            int steps = Math.Max(1, rounds) * Math.Max(1, nodeCount) + nodeCount;
            while (pending.Count > 0 && steps-- > 0)
            {
                int node = pending.Dequeue();
                queued[node] = false;
                visits++;
                if (!shouldExpand(node))
                {
                    continue;
                }

                foreach (int next in neighbors(node))
                {
                    if (next >= 0 && next < nodeCount && !queued[next])
                    {
                        pending.Enqueue(next);
                        queued[next] = true;
                    }
                }
            }

            return visits;
        }
    }
}

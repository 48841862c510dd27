/*
 * Finds every block reachable from a start block, including the start, by depth-first search over
 * Successors. CanReach answers one query by running the full search and checking membership.
 */
using System.Collections.Generic;
using App.Core;

namespace Algorithms
{
    /// <summary>
    /// Depth-first reachability over control flow graph blocks.
    /// </summary>
    internal static class Reachability
    {
        public static HashSet<int> CollectReachable(ControlFlowGraph graph, int start)
        {
            var visited = new HashSet<int>();
            var stack = new Stack<int>();
            stack.Push(start);
            while (stack.Count > 0)
            {
                int current = stack.Pop();
                // A block can be pushed more than once before it is popped; Add returning false
                // skips the repeats, so each block's successors are expanded only once.
                if (visited.Add(current))
                {
                    foreach (int next in graph.Blocks()[current].Successors())
                    {
                        if (!visited.Contains(next))
                            stack.Push(next);
                    }
                }
            }
            return visited;
        }

        public static bool CanReach(ControlFlowGraph graph, int from, int to)
        {
            return CollectReachable(graph, from).Contains(to);
        }
    }
}

/*
 * Maps each start node to the end of its chain of From-to-To links, building the lookup once and
 * resolving each start separately.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Follows chains of links to their final target, stopping on cycles.
    /// </summary>
    internal static class ChainResolver
    {
        public static List<int> ResolveAll(IReadOnlyList<int> starts, IReadOnlyList<Link> links)
        {
            var next = new Dictionary<int, int>();
            foreach (var link in links)
                next[link.From] = link.To;

            var result = new List<int>(starts.Count);
            foreach (int start in starts)
                result.Add(Resolve(start, next));
            return result;
        }

        private static int Resolve(int node, Dictionary<int, int> next)
        {
            var visited = new HashSet<int>();
            // visited ends the walk on a cycle: with 1→2 and 2→1, starting at 1 moves to 2, then
            // back to 1, where Add fails and 1 is returned.
            while (next.TryGetValue(node, out int target) && visited.Add(node))
                node = target;
            return node;
        }
    }
}

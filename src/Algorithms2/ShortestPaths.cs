/*
 * Computes single-source shortest-path distances with Dijkstra's algorithm, choosing the nearest
 * unsettled node by a linear scan each round. Nodes that cannot be reached keep int.MaxValue as
 * their distance, and so does every node when the source is out of range.
 */
namespace Algorithms2
{
    internal static class ShortestPaths
    {
        public static int[] Distances(Graph graph, int source)
        {
            int[] distances = new int[graph.NodeCount];
            bool[] settled = new bool[graph.NodeCount];
            for (int i = 0; i < distances.Length; i++)
            {
                distances[i] = int.MaxValue;
            }

            if (source < 0 || source >= graph.NodeCount)
            {
                return distances;
            }

            distances[source] = 0;
            // Each round settles one node, so at most NodeCount rounds are needed.
            for (int round = 0; round < graph.NodeCount; round++)
            {
                int node = SelectNearest(distances, settled);
                // -1 means every remaining node is unreachable.
                if (node < 0)
                {
                    break;
                }

                settled[node] = true;
                foreach (Edge edge in graph.Neighbors(node))
                {
                    if (distances[node] == int.MaxValue)
                    {
                        continue;
                    }

                    int candidate = distances[node] + edge.Weight;
                    // A shorter path found later replaces an earlier one: from source 0 with edges
                    // 0→1 (4), 0→2 (1) and 2→1 (2), node 1 first gets 4, then 3 once node 2 is
                    // settled.
                    if (candidate < distances[edge.To])
                    {
                        distances[edge.To] = candidate;
                    }
                }
            }

            return distances;
        }

        private static int SelectNearest(int[] distances, bool[] settled)
        {
            int nearest = -1;
            int best = int.MaxValue;
            for (int i = 0; i < distances.Length; i++)
            {
                // Strict less-than, so ties go to the lowest index and nodes still at int.MaxValue
                // are never chosen.
                if (!settled[i] && distances[i] < best)
                {
                    nearest = i;
                    best = distances[i];
                }
            }

            return nearest;
        }
    }
}

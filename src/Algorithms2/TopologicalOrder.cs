/*
 * Orders nodes so that each prerequisite comes before its dependents, using Kahn's algorithm. The
 * ready list is kept sorted so the smallest ready index is always taken first, which makes the
 * order the same for the same input.
 */
using System.Collections.Generic;

namespace Algorithms2
{
    internal static class TopologicalOrder
    {
        public static bool Sort(int nodeCount, IReadOnlyList<Dependency> edges, out List<int> order)
        {
            order = new List<int>(nodeCount);
            List<int>[] outgoing = new List<int>[nodeCount];
            int[] incomingCount = new int[nodeCount];
            for (int i = 0; i < nodeCount; i++)
            {
                outgoing[i] = new List<int>();
            }

            foreach (Dependency edge in edges)
            {
                // Edges naming an out-of-range node are skipped.
                if (edge.Dependent < 0 || edge.Dependent >= nodeCount || edge.Prerequisite < 0 || edge.Prerequisite >= nodeCount)
                {
                    continue;
                }

                outgoing[edge.Prerequisite].Add(edge.Dependent);
                // Duplicate edges are counted, and later undone, once per copy, so they balance
                // out.
                incomingCount[edge.Dependent]++;
            }

            List<int> ready = new List<int>();
            for (int i = 0; i < nodeCount; i++)
            {
                if (incomingCount[i] == 0)
                {
                    ready.Add(i);
                }
            }

            ready.Sort();
            while (ready.Count > 0)
            {
                // For example, with three nodes and edges "0 before 2" and "1 before 2", ready
                // starts as [0, 1]. Taking 1 drops node 2's count to 0, so the order is 0, 1, 2.
                int node = ready[0];
                ready.RemoveAt(0);
                order.Add(node);
                foreach (int next in outgoing[node])
                {
                    incomingCount[next]--;
                    if (incomingCount[next] == 0)
                    {
                        TopologicalOrder.InsertSorted(ready, next);
                    }
                }
            }

            // Nodes on a cycle never reach zero and are left out; false means order holds only the
            // nodes that could be placed.
            return order.Count == nodeCount;
        }

        private static void InsertSorted(List<int> values, int value)
        {
            int index = 0;
            // Scans linearly for the first larger value, keeping ready in ascending order.
            while (index < values.Count && values[index] < value)
            {
                index++;
            }

            values.Insert(index, value);
        }
    }
}

/*
 * Finds the strongly connected components of a Graph with Tarjan's algorithm, run iteratively with
 * an explicit frame stack instead of recursion. FindComponents starts a Visit from every node not
 * yet reached. All Visit calls share the order, lowLink, onStack and visited arrays, the node
 * stack and the nextOrder counter. Each finished component is a list of node indices, and
 * components are added in the order their roots finish.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal static class Components
    {
        public static List<List<int>> FindComponents(Graph graph)
        {
            int nodeCount = graph.NodeCount;
            int[] order = new int[nodeCount];
            int[] lowLink = new int[nodeCount];
            bool[] onStack = new bool[nodeCount];
            bool[] visited = new bool[nodeCount];
            Stack<int> stack = new Stack<int>();
            List<List<int>> components = new List<List<int>>();
            int nextOrder = 0;
            for (int node = 0; node < nodeCount; node++)
            {
                if (!visited[node])
                {
                    Visit(graph, node, order, lowLink, onStack, visited, stack, components, ref nextOrder);
                }
            }

            return components;
        }

        private static void Visit(
            Graph graph,
            int root,
            int[] order,
            int[] lowLink,
            bool[] onStack,
            bool[] visited,
            Stack<int> stack,
            List<List<int>> components,
            ref int nextOrder)
        {
            // Each frame pairs a node with the index of the next edge to scan, so a node can
            // resume where it left off after a child finishes.
            Stack<KeyValuePair<int, int>> work = new Stack<KeyValuePair<int, int>>();
            work.Push(new KeyValuePair<int, int>(root, 0));
            while (work.Count > 0)
            {
                KeyValuePair<int, int> frame = work.Pop();
                int node = frame.Key;
                int firstEdge = frame.Value;
                // Only a node's first frame has edge index 0, because resumed frames carry i + 1,
                // which is at least 1; so discovery numbering happens once per node.
                if (firstEdge == 0)
                {
                    order[node] = nextOrder;
                    lowLink[node] = nextOrder;
                    nextOrder++;
                    visited[node] = true;
                    stack.Push(node);
                    onStack[node] = true;
                }

                IReadOnlyList<Edge> edges = graph.Neighbors(node);
                bool descended = false;
                for (int i = firstEdge; i < edges.Count; i++)
                {
                    int target = edges[i].To;
                    if (!visited[target])
                    {
                        // The parent is pushed to resume after edge i, then the child goes on top.
                        // The child runs next, and once it is done the parent is again on top of
                        // the work stack.
                        work.Push(new KeyValuePair<int, int>(node, i + 1));
                        work.Push(new KeyValuePair<int, int>(target, 0));
                        descended = true;
                        break;
                    }

                    // A visited target still on the stack belongs to the component being built;
                    // targets already popped into a finished component are ignored.
                    if (onStack[target])
                    {
                        lowLink[node] = Math.Min(lowLink[node], order[target]);
                    }
                }

                if (descended)
                {
                    continue;
                }

                // When a node finishes, the frame below it is its parent's resume frame. The
                // child's lowLink flows up here rather than when the parent rescans the edge,
                // which it skips by starting at i + 1.
                if (work.Count > 0)
                {
                    int parent = work.Peek().Key;
                    lowLink[parent] = Math.Min(lowLink[parent], lowLink[node]);
                }

                // A node whose lowLink still equals its own number is the root of a component:
                // everything above it on the node stack, down to and including it, forms that
                // component.
                if (lowLink[node] == order[node])
                {
                    List<int> component = new List<int>();
                    int member;
                    do
                    {
                        member = stack.Pop();
                        onStack[member] = false;
                        component.Add(member);
                    }
                    while (member != node);

                    components.Add(component);
                }
            }
        }
    }
}

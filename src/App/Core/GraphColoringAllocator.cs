/*
 * Colors an interference graph in simplify-and-select style. Nodes are removed one at a time onto
 * a stack, preferring any node whose remaining degree is below the register limit and otherwise
 * taking a spill candidate. The stack is then popped in reverse, and each node gets the lowest
 * register that no colored neighbor holds. Nodes with no free register are recorded as spilled,
 * and LinearScanAllocator.BuildResult assembles the result. CoalesceCopies is a separate
 * union-find pass over copy pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Core
{
    internal static class GraphColoringAllocator
    {
        public static AllocationResult Allocate(InterferenceGraph graph, IReadOnlyList<LiveInterval> intervals, int registerLimit, LoopInfo loops, Func<int, int> extraCost)
        {
            Dictionary<int, LiveInterval> byId = new Dictionary<int, LiveInterval>();
            foreach (LiveInterval o in intervals) byId[o.Id()] = o;
            List<int> all = new List<int>(byId.Keys);
            // Sorting the ids makes the removal order, and so the coloring, independent of
            // interval order. A repeated id keeps its last interval.
            all.Sort();
            Stack<KeyValuePair<int, bool>> reverse = BuildSelectStack(graph, all, byId, registerLimit, loops, extraCost);
            Dictionary<int, int> assigned = new Dictionary<int, int>();
            Dictionary<int, RegisterAssignment> pending = new Dictionary<int, RegisterAssignment>();
            int maxReg = -1;
            // Popping reverses the removal order, so each node is colored after every node that
            // was still in the graph when it was removed.
            while (reverse.Count > 0)
            {
                KeyValuePair<int, bool> item = reverse.Pop();
                int node = item.Key;
                // The spill weight here never credits rematerialization.
                int spillWeight = SpillCostModel.SpillWeight(byId[node], loops, extraCost(node), false);
                int reg = PickColor(graph, node, assigned, registerLimit);
                if (reg < 0)
                {
                    // A node pushed as a forced candidate that still finds no color gets
                    // Scope2.Value5. Any other uncolored node gets Scope2.Value1.
                    pending[node] = new RegisterAssignment(node, -1, item.Value ? Scope2.Value5 : Scope2.Value1, spillWeight);
                }
                else
                {
                    assigned[node] = reg;
                    pending[node] = new RegisterAssignment(node, reg, Scope2.Value0, spillWeight);
                    maxReg = Math.Max(maxReg, reg);
                }
            }
            // The register count is one past the highest register handed out, or 0 if none was.
            return LinearScanAllocator.BuildResult(intervals, pending, maxReg + 1);
        }

        private static Stack<KeyValuePair<int, bool>> BuildSelectStack(InterferenceGraph graph, List<int> nodes, Dictionary<int, LiveInterval> byId, int registerLimit, LoopInfo loops, Func<int, int> extraCost)
        {
            Stack<KeyValuePair<int, bool>> stack = new Stack<KeyValuePair<int, bool>>();
            List<int> ready = new List<int>(nodes); InterferenceGraph current = graph;
            int guard = nodes.Count + 1;
            while (ready.Count > 0 && guard-- > 0)
            {
                int next = -1;
                // The first ready node under the limit is taken. Because ready keeps ascending id
                // order, that is the lowest such id.
                foreach (int node in ready) if (current.Degree(node) < registerLimit) { next = node; break; }
                // When no node is under the limit, one is removed anyway and flagged as forced. It
                // may still receive a color at select time.
                bool forced = next < 0;
                if (forced) next = ChooseSpillCandidate(ready, current, byId, loops, extraCost);
                stack.Push(new KeyValuePair<int, bool>(next, forced));
                ready.Remove(next); current = current.RemoveNode(next);
            }
            return stack;
        }

        private static int ChooseSpillCandidate(List<int> candidates, InterferenceGraph graph, Dictionary<int, LiveInterval> byId, LoopInfo loops, Func<int, int> extraCost)
        {
            int best = candidates[0]; long bestCost = long.MaxValue;
            foreach (int candidate in candidates)
            {
                // Scores weight per unit of degree, scaled by 256 in long arithmetic because a
                // weight near the 1 << 24 cap would overflow int when shifted. Weight 20 at degree
                // 4 scores 1280 and weight 30 at degree 10 scores 768, so the second wins. Ties
                // keep the earlier candidate.
                long value = ((long)SpillCostModel.SpillWeight(byId[candidate], loops, extraCost(candidate), false) << 8) / Math.Max(1, graph.Degree(candidate));
                if (value < bestCost) { best = candidate; bestCost = value; }
            }
            return best;
        }

        private static int PickColor(InterferenceGraph graph, int node, Dictionary<int, int> assigned, int registerLimit)
        {
            bool[] blocked = new bool[registerLimit];
            // Only neighbors that already hold a color block a register. Neighbors not yet popped,
            // or spilled, block nothing.
            foreach (int neighbor in graph.Neighbors(node)) if (assigned.TryGetValue(neighbor, out int color) && color < registerLimit) blocked[color] = true;
            for (int reg = 0; reg < registerLimit; reg++) if (!blocked[reg]) return reg;
            return -1;
        }

        /// <summary>
        /// Returns a parent map in which a node absent from the map is its own root, so callers
        /// must read roots back through FindRoot.
        /// </summary>
        public static Dictionary<int, int> CoalesceCopies(InterferenceGraph graph, IReadOnlyList<KeyValuePair<int, int>> copies, int registerLimit)
        {
            Dictionary<int, int> parent = new Dictionary<int, int>();
            bool changed = true; int guard = copies.Count + 1;
            while (changed && guard-- > 0)
            {
                changed = false;
                foreach (KeyValuePair<int, int> edge in copies)
                {
                    int rootA = FindRoot(parent, edge.Key), rootB = FindRoot(parent, edge.Value);
                    // The smaller root becomes the parent. Passes repeat until nothing merges, at
                    // most copies.Count + 1 times. No member of one class may interfere with a
                    // member of the other, not only the roots.
                    if (rootA != rootB && graph.CanCoalesce(rootA, rootB, registerLimit) && !Members(parent, rootA).Any(member => graph.Neighbors(member).Any(neighbor => FindRoot(parent, neighbor) == rootB))) { parent[Math.Max(rootA, rootB)] = Math.Min(rootA, rootB); changed = true; }
                }
            }
            return parent;
        }

        /// <summary>
        /// Scans every key in the map, plus the root itself, which is never a key.
        /// </summary>
        private static IEnumerable<int> Members(Dictionary<int, int> parent, int root) => parent.Keys.Where(node => FindRoot(parent, node) == root).Append(root);

        /// <summary>
        /// Follows parent links until a node has none. Each link points to a smaller id, so chains
        /// end, and the guard caps the walk at the map size plus one.
        /// </summary>
        public static int FindRoot(Dictionary<int, int> parent, int node)
        {
            int guard = parent.Count + 1;
            while (guard-- > 0 && parent.TryGetValue(node, out int next)) node = next;
            return node;
        }
    }
}

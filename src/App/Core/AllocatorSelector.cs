/*
 * Chooses between graph coloring and linear scan for one function. It builds live intervals and an
 * interference graph, then sends small, crowded and densely connected graphs to the coloring
 * allocator and everything else to linear scan.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Core
{
    internal static class AllocatorSelector
    {
        public const int MaxDenseNodes = 96;

        /// <summary>
        /// Coloring is chosen only for at most 96 nodes whose peak overlap exceeds the limit. When
        /// every overlap fits, linear scan is used.
        /// </summary>
        public static bool IsDenseEnough(InterferenceGraph graph, int maxOverlap, int registerLimit)
        {
            if (graph.Count > MaxDenseNodes) return false;
            if (maxOverlap <= registerLimit) return false;
            // Density is the edge count as a whole percentage of the n(n-1)/2 possible pairs: 10
            // nodes allow 45 pairs, so 8 edges give 800/45 = 17 (dense) and 7 give 15 (not dense,
            // since the test is strictly above 15).
            int density = graph.Count == 0 ? 0 : graph.EdgeCount * 100 / System.Math.Max(1, graph.Count * (graph.Count - 1) / 2);
            return density > 15;
        }

        public static AllocationResult SelectAndAllocate(ControlFlowGraph graph, LivenessResult liveness, LoopInfo loops, int registerLimit, System.Func<int, int> extraCost, System.Func<int, bool> rematerializable)
        {
            List<LiveInterval> intervals = IntervalBuilder.Build(graph, liveness, loops);
            int maxOverlap = IntervalBuilder.MaxOverlap(intervals);
            InterferenceGraph interference = InterferenceGraph.Build(graph.RegisterCount(), intervals);
            return IsDenseEnough(interference, maxOverlap, registerLimit) ? GraphColoringAllocator.Allocate(interference, intervals, registerLimit, loops, extraCost) : LinearScanAllocator.Allocate(intervals, registerLimit, loops, extraCost, rematerializable);
        }
    }
}

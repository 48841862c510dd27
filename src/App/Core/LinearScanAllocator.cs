/*
 * Allocates registers in one pass over the intervals in list order. It keeps an active list sorted
 * by end position and a stack of free registers. When no register is free, the active interval
 * with the lowest spill density is evicted if it is strictly cheaper than the current one;
 * otherwise the current interval spills. BuildResult turns the per-id decisions into an
 * AllocationResult and is shared with the coloring allocator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Core
{
    internal static class LinearScanAllocator
    {
        public static AllocationResult Allocate(IReadOnlyList<LiveInterval> intervals, int registerLimit, LoopInfo loops, Func<int, int> extraCost, Func<int, bool> rematerializable)
        {
            List<LiveInterval> active = new List<LiveInterval>();
            Dictionary<int, int> assigned = new Dictionary<int, int>();
            Dictionary<int, RegisterAssignment> pending = new Dictionary<int, RegisterAssignment>();
            Stack<int> free = new Stack<int>();
            // A limit below 1 is raised to 1, so at least one register exists.
            int limit = Math.Max(1, registerLimit);
            int maxUsed = -1;
            // Pushing in descending order makes register 0 pop first. Freed registers are pushed
            // back and reused last-freed-first.
            for (int i = limit - 1; i >= 0; i--) free.Push(i);

            foreach (LiveInterval current in intervals)
            {
                // A register returns to the pool only when its interval ends strictly before this
                // start. One ending exactly here still holds it.
                ExpireBefore(active, current.Start, assigned, free);
                int currentCost = SpillCostModel.SpillWeight(current, loops, extraCost(current.Id()), rematerializable(current.Id()));
                if (free.Count > 0)
                {
                    int reg = free.Pop();
                    assigned[current.Id()] = reg;
                    pending[current.Id()] = new RegisterAssignment(current.Id(), reg, Scope2.Value0, currentCost);
                    InsertSorted(active, current);
                    maxUsed = Math.Max(maxUsed, reg);
                }
                else
                {
                    int victimCost;
                    LiveInterval victim = ChooseVictim(active, current, loops, extraCost, rematerializable, out victimCost);
                    // Density is cost * 256 / length, so cost 30 over length 12 gives 640. On
                    // equal densities the current interval spills, not the victim.
                    if (victim != null && SpillCostModel.Density(victim, victimCost) < SpillCostModel.Density(current, currentCost))
                    {
                        // The victim's register moves straight to the current interval, so maxUsed
                        // needs no update. The victim's earlier entry in pending is overwritten
                        // with a spill.
                        int reg = assigned[victim.Id()];
                        assigned.Remove(victim.Id());
                        active.Remove(victim);
                        pending[victim.Id()] = new RegisterAssignment(victim.Id(), -1, SpillCostModel.ChooseKind(victim, current, false), victimCost);
                        assigned[current.Id()] = reg;
                        pending[current.Id()] = new RegisterAssignment(current.Id(), reg, Scope2.Value0, currentCost);
                        InsertSorted(active, current);
                    }
                    else
                    {
                        // When no eviction happens, the current interval is recorded as spilled
                        // with Scope2.Value1.
                        pending[current.Id()] = new RegisterAssignment(current.Id(), -1, Scope2.Value1, currentCost);
                    }
                }
            }
            return BuildResult(intervals, pending, maxUsed + 1);
        }

        private static void ExpireBefore(List<LiveInterval> active, int position, Dictionary<int, int> assigned, Stack<int> free)
        {
            // Active is sorted by end, so expiry stops at the first interval that is still live.
            while (active.Count > 0 && active[0].End < position)
            {
                LiveInterval popped = active[0];
                active.RemoveAt(0);
                if (assigned.TryGetValue(popped.Id(), out int reg)) free.Push(reg);
            }
        }

        /// <summary>
        /// Inserts after every interval whose end is not later than the new one, so equal ends keep
        /// insertion order.
        /// </summary>
        private static void InsertSorted(List<LiveInterval> active, LiveInterval interval)
        {
            int i = 0;
            while (i < active.Count && IntervalBuilder.CompareByEnd(active[i], interval) <= 0) i++;
            active.Insert(i, interval);
        }

        /// <summary>
        /// Returns null only when active is empty. victimCost is the chosen interval's spill
        /// weight, not its density.
        /// </summary>
        private static LiveInterval ChooseVictim(List<LiveInterval> active, LiveInterval current, LoopInfo loops, Func<int, int> extraCost, Func<int, bool> rematerializable, out int victimCost)
        {
            LiveInterval victim = null;
            int bestCost = int.MaxValue;
            victimCost = 0;
            foreach (LiveInterval o in active)
            {
                int spillWeight = SpillCostModel.SpillWeight(o, loops, extraCost(o.Id()), rematerializable(o.Id()));
                int cost = SpillCostModel.Density(o, spillWeight);
                // Among equal densities, the interval that ends later is chosen.
                if (cost < bestCost || (cost == bestCost && victim != null && o.End > victim.End)) { victim = o; bestCost = cost; victimCost = spillWeight; }
            }
            return victim;
        }

        /// <summary>
        /// Emits one entry per interval in list order. An interval with no decision counts as
        /// spilled with cost 0, and spillCost sums the Cost of every spilled entry.
        /// </summary>
        internal static AllocationResult BuildResult(IReadOnlyList<LiveInterval> intervals, Dictionary<int, RegisterAssignment> pending, int registerCount)
        {
            List<RegisterAssignment> list = new List<RegisterAssignment>(intervals.Count);
            int spills = 0, spillCost = 0;
            foreach (LiveInterval o in intervals)
            {
                if (!pending.TryGetValue(o.Id(), out RegisterAssignment state)) state = new RegisterAssignment(o.Id(), -1, Scope2.Value1, 0);
                list.Add(state);
                if (state.IsSpilled()) { spills++; spillCost += state.Cost; }
            }
            return new AllocationResult(list, registerCount, spills, spillCost);
        }
    }
}

/*
 * Scores how costly an interval is to spill and labels evictions. Both allocators rank spill
 * candidates with these scores.
 */
using System;
using System.Linq;

namespace App.Core
{
    internal static class SpillCostModel
    {
        public const int PinnedBonus = 4;
        public const int EvictionPenalty = 3;

        public static int SpillWeight(LiveInterval interval, LoopInfo loops, int extraCost, bool rematerializable)
        {
            int weight = 1;
            // The multiplier is 10 raised to the interval's Weight, stopping at 10^6. Weight 2
            // with 3 uses and extra cost 12 gives 312, 712 if pinned, and 412 if also
            // rematerializable. The result is capped at 1 << 24.
            for (int i = 0; i < interval.Weight && i < 6; i++) weight *= 10;
            int cost = Math.Max(1, interval.UsePositions.Count) * weight + extraCost;
            if (interval.IsPinned) cost += (PinnedBonus * weight);
            if (rematerializable) cost = Math.Max(1, cost - (3 * weight));
            return Math.Min(cost, 1 << 24);
        }

        public static int Density(LiveInterval interval, int cost)
        {
            // Cost per unit of length, scaled by 256. Length 0 counts as 1.
            return (cost << 8) / Math.Max(1, interval.Length);
        }

        /// <summary>
        /// A forced eviction takes priority. Otherwise a pinned victim displaced by an unpinned
        /// interval gets Scope2.Value2, and the rest split on whether the victim outlives the
        /// current interval.
        /// </summary>
        public static Scope2 ChooseKind(LiveInterval victim, LiveInterval current, bool forced)
        {
            if (forced) return Scope2.Value4;
            if (victim.IsPinned && !current.IsPinned) return Scope2.Value2;
            return victim.End > current.End ? Scope2.Value3 : Scope2.Value1;
        }
    }
}

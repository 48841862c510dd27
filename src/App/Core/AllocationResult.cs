/*
 * Holds the outcome of one register allocation: one assignment per interval in interval order, the
 * number of registers used, and the spill count and summed spill cost. Both allocators build it
 * through LinearScanAllocator.BuildResult, and the pipeline mixes its fingerprint into the report
 * fingerprint.
 */
using System.Collections.Generic;

namespace App.Core
{
    internal sealed class AllocationResult
    {
        private readonly IReadOnlyList<RegisterAssignment> assignments;
        private readonly int registerCount;
        private readonly int spillCount;
        private readonly int spillCost;

        public IReadOnlyList<RegisterAssignment> Assignments() { return assignments; }
        public int RegisterCount() { return registerCount; }
        public int SpillCount() { return spillCount; }
        public int SpillCost() { return spillCost; }

        public AllocationResult(IReadOnlyList<RegisterAssignment> assignments, int registerCount, int spillCount, int spillCost) { this.assignments = assignments; this.registerCount = registerCount; this.spillCount = spillCount; this.spillCost = spillCost; }

        /// <summary>
        /// Maps each key that got a register to that register. Spilled keys are absent, and a
        /// repeated key keeps its last entry.
        /// </summary>
        public Dictionary<int, int> RegisterMap()
        {
            Dictionary<int, int> dict = new Dictionary<int, int>();
            foreach (RegisterAssignment o in Assignments()) if (!o.IsSpilled()) dict[o.Key] = o.Register;
            return dict;
        }

        /// <summary>
        /// Spilled keys come back in ascending order, whatever the assignment order.
        /// </summary>
        public List<int> SpilledKeys()
        {
            List<int> list = new List<int>();
            foreach (RegisterAssignment o in Assignments()) if (o.IsSpilled()) list.Add(o.Key);
            list.Sort();
            return list;
        }

        public int Fingerprint()
        {
            int h = RegisterCount();
            // Mixes each assignment in list order as (Key << 8) ^ (Register & 0xFF) ^ (Kind <<
            // 20), so reordering changes the hash. A spilled register of -1 contributes 0xFF.
            foreach (RegisterAssignment o in Assignments()) h = HashMixer.Combine(h, o.Key << 8 ^ (o.Register & 0xFF) ^ ((int)o.Kind << 20));
            return h;
        }
    }
}

/*
 * Runs the whole compile for one instruction list. It builds the control-flow graph, numbers and
 * simplifies it, expands small constants and resolves parallel copies, then recomputes loops and
 * liveness on the rewritten graph and hands off to AllocatorSelector. A private CompilationContext
 * holds lookup tables that constant expansion and allocation read through delegates bound to its
 * methods, so each table must be filled before its delegate is called. The result is an
 * AllocationReport with counts from several passes and a fingerprint of the final graph,
 * numbering, allocation, signature cache and opcode counts.
 */
using System;
using System.Collections.Generic;
using Activation;

namespace App.Core
{
    internal static class CompilerPipeline
    {
        public const int DefaultLimit = 32;

        /// <summary>
        /// The order is fixed because each pass takes the graph returned by the one before. The
        /// variable graph is reassigned at each rewrite, so later analyses see only the rewritten
        /// form.
        /// </summary>
        public static AllocationReport Compile(IReadOnlyList<Instruction> instructions, int registerLimit)
        {
            CompilationContext context = new CompilationContext();
            context.SignatureCache = new SignatureCache(64);
            ControlFlowGraph graph = ControlFlowBuilder.Build(instructions);
            Dominators dominators = Dominators.Compute(graph);
            LoopInfo.Analyze(dominators);
            NumberingResult numbering = NumberingPass.Number(graph, dominators);
            graph = NumberingPass.Rewrite(graph, numbering);
            LatticeValue[] values = ValueFlow.ComputeValues(graph);
            Dictionary<Opcode, int> opcodeCounts;
            graph = Simplifier.RewriteToFixpoint(graph, values, out opcodeCounts);
            // IntegerConstants is indexed from the graph as it stands after simplification, before
            // constant expansion and copy resolution rewrite it further.
            context.IntegerConstants = Simplifier.IndexNodesById(graph);
            // The delegate is bound to this context instance and reads IntegerConstants when
            // invoked, not when created.
            Func<int, long?> constantLookup = context.GetIntegerConstant;
            int expanded;
            graph = SignedDigitEncoder.ExpandSmallConstants(graph, constantLookup, out expanded);
            int rounds;
            graph = PermutationPlanner.ResolveParallelCopies(graph, out rounds);
            // Dominators and loops are computed again because the graph has been replaced since
            // the first analysis. Allocation uses these loops.
            LoopInfo loops = LoopInfo.Analyze(Dominators.Compute(graph));
            LivenessResult liveness = Liveness.Analyze(graph);
            context.Names = CollectLabels(graph);
            // BooleanConstants is indexed from the final graph, so IsBooleanConstant sees ids as
            // they exist at allocation time.
            context.BooleanConstants = Simplifier.IndexNodesById(graph);
            Func<int, int> signatureCost = context.GetSignatureCost;
            Func<int, bool> rematerializable = context.IsBooleanConstant;
            // Pressure is the peak overlap of the final graph, reported on its own.
            // SelectAndAllocate builds the intervals again itself.
            int pressure = IntervalBuilder.MaxOverlap(IntervalBuilder.Build(graph, liveness, loops));
            // A zero or negative limit falls back to DefaultLimit.
            AllocationResult allocation = AllocatorSelector.SelectAndAllocate(graph, liveness, loops, registerLimit > 0 ? registerLimit : DefaultLimit, signatureCost, rematerializable);
            // The fingerprint is taken after allocation, so it includes any signatures that the
            // cost callback added to the cache.
            int fingerprint = ComputeFingerprint(graph, numbering, allocation, context.SignatureCache, opcodeCounts);
            return new AllocationReport(graph.BlockCount(), graph.RegisterCount(), numbering.SlotCount, expanded, rounds, liveness.Iterations, pressure, allocation, opcodeCounts, fingerprint);
        }

        /// <summary>
        /// Maps targets to labels for Stage.Value13 instructions that have a non-negative target
        /// and a label. When several share a target, the last one visited wins.
        /// </summary>
        private static Dictionary<int, string> CollectLabels(ControlFlowGraph graph)
        {
            Dictionary<int, string> dictionary = new Dictionary<int, string>();
            foreach (BasicBlock block in graph.Blocks())
            {
                foreach (Instruction item in block.Steps())
                {
                    if (item.Kind() == Stage.Value13 && item.Target() >= 0 && item.Label() != null)
                    {
                        dictionary[item.Target()] = item.Label();
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// The hash depends on order. Blocks are mixed in graph order, each adding its step count
        /// before its instructions. Numbering constants follow in array order, then the allocation
        /// and cache fingerprints.
        /// </summary>
        private static int ComputeFingerprint(ControlFlowGraph graph, NumberingResult numbering, AllocationResult allocation, SignatureCache cache, Dictionary<Opcode, int> opcodeCounts)
        {
            int hash = Fingerprinter.Compute(graph.RegisterCount(), graph.BlockCount());
            foreach (BasicBlock block in graph.Blocks())
            {
                hash = HashMixer.Combine(hash, block.Steps().Count);
                foreach (Instruction item in block.Steps())
                {
                    hash = HashMixer.Combine(hash, (int)item.Kind() << 24 ^ (item.Target() & 0xFFFF) ^ (item.Flags() << 16));
                }
            }
            for (int i = 0; i < numbering.Constants.Length; i++)
            {
                hash = HashMixer.Combine(hash, numbering.Constants[i].HashValue());
            }
            hash = HashMixer.Combine(hash, allocation.Fingerprint());
            hash = HashMixer.Combine(hash, cache.Fingerprint());
            // Opcodes are sorted first so that the hash does not depend on dictionary enumeration
            // order.
            List<Opcode> opcodes = new List<Opcode>(opcodeCounts.Keys);
            opcodes.Sort();
            foreach (Opcode opcode in opcodes)
            {
                hash = HashMixer.Combine(hash, (int)opcode << 8 ^ opcodeCounts[opcode]);
            }
            return hash;
        }

        /// <summary>
        /// Maps each listed Tier value to a short pass name. Any other value yields "pass".
        /// </summary>
        public static string PassName(Tier tier)
        {
            switch (tier)
            {
                case Tier.Value0: return "graph";
                case Tier.Value1: return "dom";
                case Tier.Value2: return "loops";
                case Tier.Value3: return "gvn";
                case Tier.Value4: return "sccp";
                case Tier.Value5: return "simplify";
                case Tier.Value6: return "strength";
                case Tier.Value7: return "phi";
                case Tier.Value8: return "live";
                case Tier.Value9: return "alloc";
                default: return "pass";
            }
        }

        /// <summary>
        /// Holds the per-compile tables that the delegates read. Fields start null and Compile
        /// fills them in step order, so a lookup made before its table is set would throw on the
        /// null dictionary.
        /// </summary>
        private sealed class CompilationContext
        {
            public Dictionary<int, Instruction> IntegerConstants;
            public Dictionary<int, string> Names;
            public SignatureCache SignatureCache;
            public Dictionary<int, Instruction> BooleanConstants;

            /// <summary>
            /// Returns the instruction's Immediate only when the id is indexed and its Kind is
            /// Stage.Value2. Otherwise it returns null.
            /// </summary>
            internal long? GetIntegerConstant(int id)
            {
                Instruction instruction;
                if (!IntegerConstants.TryGetValue(id, out instruction) || instruction.Kind() != Stage.Value2)
                {
                    return null;
                }
                return instruction.Immediate();
            }

            /// <summary>
            /// An id without a collected label costs 0. A labelled id goes through
            /// SignatureCost.LookupCost, which parses via the shared cache and costs 12 when the
            /// label cannot be parsed.
            /// </summary>
            internal int GetSignatureCost(int id)
            {
                string name;
                if (!Names.TryGetValue(id, out name))
                {
                    return 0;
                }
                return SignatureCost.LookupCost(name, SignatureCache);
            }

            /// <summary>
            /// True when the id maps to an indexed instruction of Kind Stage.Value2. Linear scan
            /// passes this to SpillWeight, which lowers the interval's weight.
            /// </summary>
            internal bool IsBooleanConstant(int id)
            {
                Instruction instruction;
                return BooleanConstants.TryGetValue(id, out instruction) && instruction.Kind() == Stage.Value2;
            }
        }
    }
}

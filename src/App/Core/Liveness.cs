/*
 * Computes which registers are live entering and leaving each block by backward data flow over the
 * control-flow graph. Scan first records, per block, the registers read before any write in the
 * block (gen), the registers written (kill) and the registers its phis read (phiReads). The main
 * loop then grows live-out and live-in sets until nothing changes, and LiveAfterInstructions uses
 * the final live-out of one block to get per-instruction sets.
 */
using System.Collections.Generic;

namespace App.Core;

internal static class Liveness
{
    public static LivenessResult Analyze(ControlFlowGraph graph)
    {
        int blocks = graph.BlockCount();
        int bits = graph.RegisterCount();
        BitSet[] gen = new BitSet[blocks];
        BitSet[] kill = new BitSet[blocks];
        BitSet[] live = new BitSet[blocks];
        BitSet[] liveOut = new BitSet[blocks];
        BitSet[] phiReads = new BitSet[blocks];
        for (int i = 0; i < blocks; i++)
        {
            gen[i] = new BitSet(bits);
            kill[i] = new BitSet(bits);
            live[i] = new BitSet(bits);
            liveOut[i] = new BitSet(bits);
            phiReads[i] = new BitSet(bits);
        }

        for (int block = 0; block < blocks; block++)
        {
            Scan(graph, block, gen[block], kill[block], phiReads);
        }

        IReadOnlyList<int> order = graph.ReversePostOrder();
        bool changed = true;
        int passes = 0;
        // Sets only grow through UnionWith, so the loop converges; the pass cap of block count
        // plus eight also bounds it if convergence takes longer.
        while (changed && passes < blocks + 8)
        {
            changed = false;
            passes++;
            // Visiting reverse post order backwards handles successors before predecessors in most
            // cases, so fewer passes are needed; blocks unreachable from the entry are not in
            // order and keep empty live sets.
            for (int i = order.Count - 1; i >= 0; i--)
            {
                int block = order[i];
                BitSet union = new BitSet(bits);
                foreach (int next in graph.Blocks()[block].Successors())
                {
                    if (next < 0)
                    {
                        continue;
                    }

                    union.UnionWith(live[next]);
                    // A successor's phi reads are added to the live-out of every predecessor, not
                    // just the one whose edge a given phi source belongs to.
                    union.UnionWith(phiReads[next]);
                }

                changed |= liveOut[block].UnionWith(union);
                BitSet inward = liveOut[block].Clone();
                inward.ExceptWith(kill[block]);
                inward.UnionWith(gen[block]);
                // Live-in is gen plus whatever is live out and not written in the block; a
                // register written and then read again is not in gen, so it enters only through
                // live-out.
                changed |= live[block].UnionWith(inward);
            }
        }

        return new LivenessResult(gen, kill, live, liveOut, passes);
    }

    private static void Scan(ControlFlowGraph graph, int block, BitSet gen, BitSet kill, BitSet[] phiReads)
    {
        List<int> operands = new List<int>();
        BasicBlock body = graph.Blocks()[block];
        foreach (Instruction stmt in body.Steps())
        {
            if (stmt.Kind() == Stage.Value12)
            {
                // Phi reads go to this block's phiReads instead of gen, and only as many are
                // taken as the block has predecessors.
                for (int i = 0; i < stmt.Extras().Count && i < body.Predecessors().Count; i++)
                {
                    if (stmt.Extras()[i] >= 0)
                    {
                        phiReads[block].Set(stmt.Extras()[i]);
                    }
                }

                if (stmt.Target() >= 0)
                {
                    kill.Set(stmt.Target());
                }
            }
            else
            {
                operands.Clear();
                stmt.CollectOperands(operands);
                // Reads are checked against kill before the write below is recorded, so an
                // instruction that reads and writes the same register, such as r1 = r1 + r2, puts
                // r1 in gen.
                foreach (int target in operands)
                {
                    if (!kill.Contains(target))
                    {
                        gen.Set(target);
                    }
                }

                if (stmt.Target() >= 0)
                {
                    kill.Set(stmt.Target());
                }
            }
        }
    }

    /// <summary>
    /// Walks the block backwards from its live-out; entry i holds the registers live just before
    /// instruction i runs, after its destination is removed and its sources, including phi Extras,
    /// are added.
    /// </summary>
    public static System.Collections.Generic.List<BitSet> LiveAfterInstructions(ControlFlowGraph graph, LivenessResult liveness, int block)
    {
        BasicBlock body = graph.Blocks()[block];
        List<BitSet> result = new List<BitSet>(body.Steps().Count);
        // Cloned so the backward walk does not change the stored live-out, which shares its array
        // with any copy.
        BitSet live = liveness.LiveOut[block].Clone();
        List<int> operands = new List<int>();
        for (int i = 0; i < body.Steps().Count; i++)
        {
            result.Add(default);
        }

        for (int i = body.Steps().Count - 1; i >= 0; i--)
        {
            Instruction statement = body.Steps()[i];
            if (statement.Target() >= 0)
            {
                live.Clear(statement.Target());
            }

            operands.Clear();
            statement.CollectOperands(operands);
            foreach (int target in operands)
            {
                live.Set(target);
            }

            // Each entry must be its own snapshot, because the struct shares its array with live.
            result[i] = live.Clone();
        }

        return result;
    }
}

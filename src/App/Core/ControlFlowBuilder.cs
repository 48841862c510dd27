/*
 * Turns a flat instruction list, whose branch operands are instruction indices, into a
 * control-flow graph. Leaders found first decide where blocks start, blockFor maps each
 * instruction to its block, and terminator targets are then rewritten from instruction indices to
 * block indices. Successor and predecessor edges come from each block's last instruction or from
 * fall-through, and the register count is one more than the highest register any instruction
 * writes or reads.
 */
using System;
using System.Collections.Generic;

namespace App.Core;

internal static class ControlFlowBuilder
{
    public static ControlFlowGraph Build(IReadOnlyList<Instruction> statements)
    {
        if (statements.Count == 0)
        {
            return new ControlFlowGraph(Array.Empty<BasicBlock>(), 0);
        }

        // Example: [jump to 2, constant, return] marks 0 as first, 1 as following a terminator and
        // 2 as a target, giving three one-instruction blocks with edges 0 to 2, and 1 to 2 by
        // fall-through.
        bool[] leaders = DetectLeaders(statements);
        int[] blockFor = new int[statements.Count];
        List<int> starts = new List<int>();
        for (int i = 0; i < statements.Count; i++)
        {
            if (leaders[i])
            {
                starts.Add(i);
            }

            // Since index 0 is always a leader, starts is never empty here and every instruction
            // gets a block index of at least 0.
            blockFor[i] = starts.Count - 1;
        }

        List<List<Instruction>> steps = new List<List<Instruction>>(starts.Count);
        List<List<int>> successors = new List<List<int>>(starts.Count);
        List<List<int>> predecessors = new List<List<int>>(starts.Count);
        for (int b = 0; b < starts.Count; b++)
        {
            steps.Add(new List<Instruction>());
            successors.Add(new List<int>());
            predecessors.Add(new List<int>());
        }

        for (int i = 0; i < statements.Count; i++)
        {
            int b = blockFor[i];
            Instruction statement = statements[i];
            // Only Value11 terminators, the kind CreateReturn makes, keep their original operands;
            // every other terminator is rebuilt with each field copied except the operand list.
            if (statement.IsTerminator() && statement.Kind() != Stage.Value11)
            {
                List<int> remapped = new List<int>(statement.Operands().Count);
                foreach (int t in statement.Operands())
                {
                    // A target outside the instruction list becomes -1, which the edge pass below
                    // and the graph's traversal then skip.
                    remapped.Add(t >= 0 && t < statements.Count ? blockFor[t] : -1);
                }

                steps[b].Add(
                    new Instruction(
                        statement.Kind(),
                        statement.Target(),
                        statement.Left(),
                        statement.Right(),
                        statement.Immediate(),
                        statement.Flags(),
                        remapped,
                        statement.Extras(),
                        statement.Label()));
            }
            else
            {
                steps[b].Add(statement);
            }
        }

        // A block that ends in a terminator gets edges only to its targets and has no
        // fall-through. Any other block falls through to the next block. The last block gets no
        // edge in that case. A Value11 terminator kept its Operands as they were, so none of them
        // is read as a block.
        for (int b = 0; b < starts.Count; b++)
        {
            List<Instruction> block = steps[b];
            Instruction? tail = block.Count > 0 ? block[block.Count - 1] : null;
            if (tail != null && tail.IsTerminator())
            {
                foreach (int target in tail.Operands())
                {
                    if (target >= 0 && tail.Kind() != Stage.Value11)
                    {
                        AddEdge(successors, predecessors, b, target);
                    }
                }
            }
            else if (b + 1 < starts.Count)
            {
                AddEdge(successors, predecessors, b, b + 1);
            }
        }

        List<BasicBlock> blocks = new List<BasicBlock>(starts.Count);
        for (int b = 0; b < starts.Count; b++)
        {
            blocks.Add(new BasicBlock(b, steps[b], successors[b], predecessors[b]));
        }

        return new ControlFlowGraph(blocks, MaxIndex(statements));
    }

    private static bool[] DetectLeaders(IReadOnlyList<Instruction> statements)
    {
        bool[] leaders = new bool[statements.Count];
        leaders[0] = true;
        for (int i = 0; i < statements.Count; i++)
        {
            Instruction statement = statements[i];
            if (!statement.IsTerminator())
            {
                continue;
            }

            if (i + 1 < statements.Count)
            {
                leaders[i + 1] = true;
            }

            foreach (int target in statement.Operands())
            {
                if (target >= 0 && target < statements.Count)
                {
                    leaders[target] = true;
                }
            }
        }

        return leaders;
    }

    /// <summary>
    /// Duplicates are dropped, so a branch whose true and false targets land in the same block
    /// produces one edge in each direction, not two.
    /// </summary>
    private static void AddEdge(List<List<int>> successors, List<List<int>> predecessors, int from, int to)
    {
        if (!successors[from].Contains(to))
        {
            successors[from].Add(to);
        }

        if (!predecessors[to].Contains(from))
        {
            predecessors[to].Add(from);
        }
    }

    /// <summary>
    /// Branch targets in Operands are not counted, only Target, Left, Right and Extras; with no
    /// register anywhere max stays -1 and the count is 0.
    /// </summary>
    private static int MaxIndex(IReadOnlyList<Instruction> statements)
    {
        int max = -1;
        List<int> operands = new List<int>();
        foreach (Instruction statement in statements)
        {
            if (statement.Target() > max)
            {
                max = statement.Target();
            }

            operands.Clear();
            statement.CollectOperands(operands);
            foreach (int operand in operands)
            {
                if (operand > max)
                {
                    max = operand;
                }
            }
        }

        return max + 1;
    }
}

/*
 * Turns liveness and loop data into one live interval per register, numbering positions along the
 * graph's reverse postorder. An interval spans every position where its register is defined, used
 * or live out. Its weight is the deepest loop depth met, and it is pinned when live into a block
 * holding a Value10 or Value13 instruction, other than that instruction's target. MaxOverlap
 * measures how many intervals are live at once.
 */
using System;
using System.Collections.Generic;

namespace App.Core;

internal static class IntervalBuilder
{
    /// <summary>
    /// Each instruction takes Stride positions, so instructions sit on even offsets from their
    /// block's start.
    /// </summary>
    public const int Stride = 2;

    public static List<LiveInterval> Build(
        ControlFlowGraph graph,
        LivenessResult liveness,
        LoopInfo loops)
    {
        IReadOnlyList<int> order = graph.ReversePostOrder();
        int[] startByBlock = new int[graph.BlockCount()];
        int[] endByBlock = new int[graph.BlockCount()];
        int position = 0;
        // Blocks get consecutive ranges with room for at least one instruction. A 3-step block
        // starting at 0 covers 0 to 5 with instructions at 0, 2 and 4, and an empty block still
        // covers two positions.
        foreach (int blockIndex in order)
        {
            startByBlock[blockIndex] = position;
            position += Math.Max(1, graph.Blocks()[blockIndex].Steps().Count) * Stride;
            endByBlock[blockIndex] = position - 1;
        }

        int registerCount = graph.RegisterCount();
        int[] start = new int[registerCount];
        int[] end = new int[registerCount];
        int[] weight = new int[registerCount];
        bool[] pinned = new bool[registerCount];
        List<int>[] usePositions = new List<int>[registerCount];
        for (int i = 0; i < registerCount; i++)
        {
            start[i] = int.MaxValue;
            end[i] = int.MinValue;
            usePositions[i] = new List<int>();
        }

        List<int> operands = new();
        foreach (int blockIndex in order)
        {
            BasicBlock block = graph.Blocks()[blockIndex];
            int depth = loops.LoopDepthOf(blockIndex);
            // A register live out of a block is stretched to the block's first and last positions,
            // so it covers the whole block.
            foreach (int liveOut in liveness.LiveOut[blockIndex].Values)
            {
                Extend(start, end, weight, liveOut, startByBlock[blockIndex], depth);
                Extend(start, end, weight, liveOut, endByBlock[blockIndex], depth);
            }

            for (int stepIndex = 0; stepIndex < block.Steps().Count; stepIndex++)
            {
                Instruction instruction = block.Steps()[stepIndex];
                int at = startByBlock[blockIndex] + stepIndex * Stride;
                int target = instruction.Target();
                if (target >= 0 && target < registerCount)
                {
                    Extend(start, end, weight, target, at, depth);
                }

                operands.Clear();
                instruction.CollectOperands(operands);
                // Only operands record use positions; a definition widens the range but does not
                // count as a use.
                foreach (int operand in operands)
                {
                    if (operand < registerCount)
                    {
                        Extend(start, end, weight, operand, at, depth);
                        usePositions[operand].Add(at);
                    }
                }

                if (instruction.Kind() == Stage.Value10 || instruction.Kind() == Stage.Value13)
                {
                    foreach (int liveIn in liveness.LiveIn[blockIndex].Values)
                    {
                        if (liveIn < registerCount && liveIn != target)
                        {
                            pinned[liveIn] = true;
                        }
                    }
                }
            }
        }

        List<LiveInterval> intervals = new();
        // A register that was never touched keeps start int.MaxValue and gets no interval. Use
        // positions are sorted for NextUseAfter, and intervals are ordered by start and then id.
        for (int register = 0; register < registerCount; register++)
        {
            if (start[register] == int.MaxValue)
            {
                continue;
            }

            usePositions[register].Sort();
            intervals.Add(new LiveInterval(
                register,
                start[register],
                end[register],
                usePositions[register],
                weight[register],
                pinned[register]));
        }

        intervals.Sort(CompareByStart);
        return intervals;
    }

    public static int CompareByStart(LiveInterval left, LiveInterval right)
    {
        int byStart = left.Start.CompareTo(right.Start);
        return byStart != 0 ? byStart : left.Id().CompareTo(right.Id());
    }

    public static int CompareByEnd(LiveInterval left, LiveInterval right)
    {
        int byEnd = left.End.CompareTo(right.End);
        return byEnd != 0 ? byEnd : left.Id().CompareTo(right.Id());
    }

    /// <summary>
    /// Adds +1 at each start and -1 just past each end, with -1 sorted first on ties. For [0,5] and
    /// [6,9] the events fall at 0, 6, 6 and 10, and the peak is 1 rather than 2.
    /// </summary>
    public static int MaxOverlap(IReadOnlyList<LiveInterval> intervals)
    {
        List<KeyValuePair<int, int>> events = new(intervals.Count * 2);
        foreach (LiveInterval interval in intervals)
        {
            events.Add(new KeyValuePair<int, int>(interval.Start, 1));
            events.Add(new KeyValuePair<int, int>(interval.End + 1, -1));
        }

        events.Sort((left, right) => left.Key == right.Key
            ? left.Value.CompareTo(right.Value)
            : left.Key.CompareTo(right.Key));
        int current = 0;
        int maximum = 0;
        foreach (KeyValuePair<int, int> entry in events)
        {
            current += entry.Value;
            if (current > maximum)
            {
                maximum = current;
            }
        }

        return maximum;
    }

    /// <summary>
    /// Widens the range to include the position and keeps the largest loop depth as the weight.
    /// </summary>
    private static void Extend(int[] start, int[] end, int[] weight, int register, int position, int depth)
    {
        start[register] = Math.Min(start[register], position);
        end[register] = Math.Max(end[register], position);
        weight[register] = Math.Max(weight[register], depth);
    }
}

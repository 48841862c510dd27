/*
 * Holds one basic block of a control-flow graph: its id, its instructions in order, and the ids of
 * the blocks it passes control to and receives it from. A block is not changed after construction;
 * WithSteps and WithEdges return a new block that keeps the id and reuses whichever lists they
 * were not given.
 */
using System.Collections.Generic;

namespace App.Core;

internal sealed class BasicBlock
{
    private readonly int _id;
    private readonly IReadOnlyList<Instruction> _steps;
    private readonly IReadOnlyList<int> _successors;
    private readonly IReadOnlyList<int> _predecessors;

    public int Id => _id;
    public IReadOnlyList<Instruction> Steps() => _steps;
    public IReadOnlyList<int> Successors() => _successors;
    public IReadOnlyList<int> Predecessors() => _predecessors;

    public BasicBlock(int id, IReadOnlyList<Instruction> steps, IReadOnlyList<int> successors, IReadOnlyList<int> predecessors)
    {
        _id = id;
        _steps = steps;
        _successors = successors;
        _predecessors = predecessors;
    }

    /// <summary>
    /// Yields the last instruction only when it is a terminator; an empty block, or one whose last
    /// instruction is ordinary and falls through, yields null.
    /// </summary>
    public Instruction? Terminator
    {
        get
        {
            if (Steps().Count == 0)
            {
                return null;
            }

            Instruction last = Steps()[Steps().Count - 1];
            return last.IsTerminator() ? last : null;
        }
    }

    public BasicBlock WithSteps(IReadOnlyList<Instruction> steps)
        => new BasicBlock(Id, steps, Successors(), Predecessors());

    public BasicBlock WithEdges(IReadOnlyList<int> successors, IReadOnlyList<int> predecessors)
        => new BasicBlock(Id, Steps(), successors, predecessors);
}

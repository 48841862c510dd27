using System.Collections.Generic;

namespace App.Core;

/// <summary>
/// Immutable node of the graph. Successors lists the block ids this block flows to; Predecessors
/// lists the ids that flow into it.
/// </summary>
internal sealed class BasicBlock
{
    private readonly int _index;
    private readonly IReadOnlyList<Instruction> _statements;
    private readonly IReadOnlyList<int> _unconditional;
    private readonly IReadOnlyList<int> _conditional;

    public int Id => _index;
    public IReadOnlyList<Instruction> Steps() => _statements;
    public IReadOnlyList<int> Successors() => _unconditional;
    public IReadOnlyList<int> Predecessors() => _conditional;

    public BasicBlock(int index, IReadOnlyList<Instruction> statements, IReadOnlyList<int> unconditional, IReadOnlyList<int> conditional)
    {
        _index = index;
        _statements = statements;
        _unconditional = unconditional;
        _conditional = conditional;
    }

    /// <summary>
    /// Null when the block is empty or its last step is not a terminator. In that case the builder
    /// has already given it a fall-through edge to the next block, if one exists.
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

    /// <summary>
    /// The edge lists are passed on as the same references, not copied.
    /// </summary>
    public BasicBlock WithSteps(IReadOnlyList<Instruction> statements)
        => new BasicBlock(Id, statements, Successors(), Predecessors());

    public BasicBlock WithEdges(IReadOnlyList<int> unconditional, IReadOnlyList<int> conditional)
        => new BasicBlock(Id, Steps(), unconditional, conditional);
}

using System;
using System.Collections.Generic;

namespace App.Core;

/// <summary>
/// Immutable instruction record. The With* methods return new instances and leave this one
/// unchanged. Factories pass -1 for register fields they do not use.
/// </summary>
internal sealed class Instruction
{
    private readonly Stage _kind;
    private readonly int _successor;
    private readonly int _frontierDest;
    private readonly int _visitCount;
    private readonly long _cost;
    private readonly int _gateMask;
    private readonly IReadOnlyList<int> _switchTargets;
    private readonly IReadOnlyList<int> _bitIndices;
    private readonly string? _ident;

    public Instruction(
        Stage kind,
        int successor,
        int frontierDest,
        int visitCount,
        long cost,
        int gateMask,
        IReadOnlyList<int>? switchTargets,
        IReadOnlyList<int>? bitIndices,
        string? ident)
    {
        _kind = kind;
        _successor = successor;
        _frontierDest = frontierDest;
        _visitCount = visitCount;
        _cost = cost;
        _gateMask = gateMask;
        // Null lists become empty arrays, so Operands and Extras are never null and callers can
        // loop over them without checks.
        _switchTargets = switchTargets ?? Array.Empty<int>();
        _bitIndices = bitIndices ?? Array.Empty<int>();
        _ident = ident;
    }

    public Stage Kind() => _kind;
    public int Target() => _successor;
    public int Left() => _frontierDest;
    public int Right() => _visitCount;
    public long Immediate() => _cost;
    public int Flags() => _gateMask;
    public IReadOnlyList<int> Operands() => _switchTargets;
    public IReadOnlyList<int> Extras() => _bitIndices;
    public string? Label() => _ident;

    public static Instruction CreateRegister(int dest, int visitCount)
        => new(Stage.Value1, dest, visitCount, -1, 0, 0, null, null, null);

    public static Instruction CreateConstant(int dest, long cost)
        => new(Stage.Value2, dest, -1, -1, cost, 0, null, null, null);

    public static Instruction CreateBranch(int dest, Role role, int loopStart, int exitTarget)
        => new(Stage.Value5, dest, loopStart, exitTarget, 0, (int)role, null, null, null);

    public static Instruction CreateCompare(int dest, Level level, int loopStart, int exitTarget)
        => new(Stage.Value7, dest, loopStart, exitTarget, 0, (int)level, null, null, null);

    public static Instruction CreateBinary(int dest, int bitIndex, int visitCount)
        => new(Stage.Value8, -1, dest, -1, 0, 0, new[] { bitIndex, visitCount }, null, null);

    public static Instruction CreateReturn(int dest)
        => new(Stage.Value9, -1, -1, -1, 0, 0, new[] { dest }, null, null);

    public static Instruction CreateJump(int ident)
        => new(Stage.Value11, -1, ident, -1, 0, 0, null, null, null);

    public static Instruction CreatePhi(int loopStart, IReadOnlyList<int> bitIndices)
        => new(Stage.Value12, loopStart, -1, -1, 0, 0, null, bitIndices, null);

    public static Instruction CreateLabel(int dest, string? ident, int loopStart, int exitTarget)
        => new(Stage.Value13, dest, loopStart, exitTarget, 0, 0, null, null, ident);

    /// <summary>
    /// A negative Target means the instruction writes no register.
    /// </summary>
    public bool HasTarget()
        => Target() >= 0;

    /// <summary>
    /// Only these three kinds end a block. The builder reads their Operands as jump targets, first
    /// as instruction indices and later as block indices.
    /// </summary>
    public bool IsTerminator()
        => Kind() is Stage.Value8 or Stage.Value9 or Stage.Value11;

    public bool IsCall
        => Kind() is Stage.Value4 or Stage.Value10 or Stage.Value13;

    /// <summary>
    /// Appends the non-negative Left, Right and Extras values without clearing the list, so callers
    /// clear it between instructions. Operands is left out because it holds targets, not registers.
    /// Duplicates are kept.
    /// </summary>
    public void CollectOperands(List<int> into)
    {
        if (Left() >= 0)
        {
            into.Add(Left());
        }

        if (Right() >= 0)
        {
            into.Add(Right());
        }

        for (int i = 0; i < Extras().Count; i++)
        {
            if (Extras()[i] >= 0)
            {
                into.Add(Extras()[i]);
            }
        }
    }

    /// <summary>
    /// Every field except Left and Right is carried over unchanged, including the Operands and
    /// Extras list references.
    /// </summary>
    public Instruction WithOperands(int left, int right)
        => new(Kind(), Target(), left, right, Immediate(), Flags(), Operands(), Extras(), Label());

    public Instruction WithTarget(int successor)
        => new(Kind(), successor, Left(), Right(), Immediate(), Flags(), Operands(), Extras(), Label());
}

/*
 * An immutable instruction: a kind, an optional destination register, up to two source registers,
 * an immediate, flags, branch targets in Operands, extra source registers in Extras, and an
 * optional label. Negative register numbers mean the slot is unused. The factory methods fix which
 * fields each kind fills, and the graph builder, liveness and loop code read them through the
 * accessors and CollectOperands.
 */
using System;
using System.Collections.Generic;

namespace App.Core;

internal sealed class Instruction
{
    private readonly Stage _kind;
    private readonly int _target;
    private readonly int _left;
    private readonly int _right;
    private readonly long _immediate;
    private readonly int _flags;
    private readonly IReadOnlyList<int> _operands;
    private readonly IReadOnlyList<int> _extras;
    private readonly string? _label;

    public Instruction(
        Stage kind,
        int target,
        int left,
        int right,
        long immediate,
        int flags,
        IReadOnlyList<int>? operands,
        IReadOnlyList<int>? extras,
        string? label)
    {
        _kind = kind;
        _target = target;
        _left = left;
        _right = right;
        _immediate = immediate;
        _flags = flags;
        // Null lists become empty arrays, so Operands and Extras are never null and callers can
        // iterate them without checks.
        _operands = operands ?? Array.Empty<int>();
        _extras = extras ?? Array.Empty<int>();
        _label = label;
    }

    public Stage Kind() => _kind;
    public int Target() => _target;
    public int Left() => _left;
    public int Right() => _right;
    public long Immediate() => _immediate;
    public int Flags() => _flags;
    public IReadOnlyList<int> Operands() => _operands;
    public IReadOnlyList<int> Extras() => _extras;
    public string? Label() => _label;

    public static Instruction CreateRegister(int dest, int source)
        => new(Stage.Value1, dest, source, -1, 0, 0, null, null, null);

    public static Instruction CreateConstant(int dest, long value)
        => new(Stage.Value2, dest, -1, -1, value, 0, null, null, null);

    /// <summary>
    /// The Role value is kept in Flags as an int; CreateCompare does the same with its Level.
    /// </summary>
    public static Instruction CreateBinary(int dest, Role role, int left, int right)
        => new(Stage.Value5, dest, left, right, 0, (int)role, null, null, null);

    public static Instruction CreateCompare(int dest, Level level, int left, int right)
        => new(Stage.Value7, dest, left, right, 0, (int)level, null, null, null);

    /// <summary>
    /// The condition register goes in Left, not Operands; Operands holds the two targets in
    /// true-then-false order, as instruction indices before the graph is built and block indices
    /// after.
    /// </summary>
    public static Instruction CreateBranch(int condition, int whenTrue, int whenFalse)
        => new(Stage.Value8, -1, condition, -1, 0, 0, new[] { whenTrue, whenFalse }, null, null);

    public static Instruction CreateJump(int target)
        => new(Stage.Value9, -1, -1, -1, 0, 0, new[] { target }, null, null);

    public static Instruction CreateReturn(int value)
        => new(Stage.Value11, -1, value, -1, 0, 0, null, null, null);

    /// <summary>
    /// Phi sources sit in Extras, where liveness matches them by position to the block's
    /// predecessors.
    /// </summary>
    public static Instruction CreatePhi(int dest, IReadOnlyList<int> sources)
        => new(Stage.Value12, dest, -1, -1, 0, 0, null, sources, null);

    public static Instruction CreateExtern(int dest, string? name, int left, int right)
        => new(Stage.Value13, dest, left, right, 0, 0, null, null, name);

    public bool HasTarget()
        => Target() >= 0;

    public bool IsTerminator()
        => Kind() is Stage.Value8 or Stage.Value9 or Stage.Value11;

    public bool IsCall
        => Kind() is Stage.Value4 or Stage.Value10 or Stage.Value13;

    /// <summary>
    /// Appends every non-negative register read from Left, Right and Extras to into without
    /// clearing it first; branch targets in Operands are never included, and a register read twice
    /// appears twice.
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
    /// Everything except the changed fields is passed through, so the new instruction shares the
    /// same Operands and Extras list instances.
    /// </summary>
    public Instruction WithOperands(int left, int right)
        => new(Kind(), Target(), left, right, Immediate(), Flags(), Operands(), Extras(), Label());

    public Instruction WithTarget(int target)
        => new(Kind(), target, Left(), Right(), Immediate(), Flags(), Operands(), Extras(), Label());
}

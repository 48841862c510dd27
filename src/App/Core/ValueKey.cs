/*
 * Identifies a computed value by its instruction kind, flags, operand value numbers and immediate,
 * for lookups in the scoped numbering table.
 */
using System;

namespace App.Core;

internal struct ValueKey : IEquatable<ValueKey>
{
    public int Kind;

    public int Operation;

    public int Left;

    public int Right;

    public long Payload;

    /// <summary>
    /// Commutative Value5 operations, and Value7 comparisons with Level.Value0 or Level.Value1, put
    /// the smaller operand number first. Operands 5 and 2 are stored as 2 and 5, so both orders
    /// share one key.
    /// </summary>
    public static ValueKey Create(Instruction instruction, int left, int right)
    {
        ValueKey key = new ValueKey
        {
            Kind = (int)instruction.Kind(),
            Operation = instruction.Flags(),
            Left = left,
            Right = right,
            Payload = instruction.Immediate()
        };

        if (instruction.Kind() == Stage.Value5 &&
            IsCommutative((Role)instruction.Flags()) &&
            key.Left > key.Right)
        {
            (key.Left, key.Right) = (key.Right, key.Left);
        }

        if (instruction.Kind() == Stage.Value7 &&
            (instruction.Flags() == (int)Level.Value0 || instruction.Flags() == (int)Level.Value1) &&
            key.Left > key.Right)
        {
            (key.Left, key.Right) = (key.Right, key.Left);
        }

        return key;
    }

    public static bool IsCommutative(Role operation)
    {
        switch (operation)
        {
            case Role.Value0:
            case Role.Value2:
            case Role.Value5:
            case Role.Value6:
            case Role.Value7:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// All five fields take part, so equal operands with a different flag or immediate stay
    /// distinct.
    /// </summary>
    public bool Equals(ValueKey other)
    {
        return Kind == other.Kind &&
               Operation == other.Operation &&
               Left == other.Left &&
               Right == other.Right &&
               Payload == other.Payload;
    }

    public override bool Equals(object obj)
    {
        return obj is ValueKey other && Equals(other);
    }

    /// <summary>
    /// Chains HashMixer over the fields in declaration order, folding the payload's high half into
    /// its low half first.
    /// </summary>
    public override int GetHashCode()
    {
        return HashMixer.Combine(
            HashMixer.Combine(
                HashMixer.Combine(
                    HashMixer.Combine(Kind, Operation),
                    Left),
                Right),
            (int)(Payload ^ (Payload >> 32)));
    }
}

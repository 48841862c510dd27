/*
 * Represents a constant-propagation lattice element: undefined, a single known constant, or
 * overdefined.
 */
namespace App.Core;

internal struct LatticeValue
{
    public const int KindUndefined = 0;

    public const int KindConstant = 1;

    public const int KindOverdefined = 2;

    public int kind;

    public long constant;

    public static LatticeValue Undefined => new LatticeValue { kind = KindUndefined };

    public static LatticeValue Overdefined => new LatticeValue { kind = KindOverdefined };

    public static LatticeValue OfConstant(long value)
    {
        return new LatticeValue { kind = KindConstant, constant = value };
    }

    public bool IsUndefined => kind == KindUndefined;

    public bool IsConstant => kind == KindConstant;

    public bool IsOverdefined => kind == KindOverdefined;

    /// <summary>
    /// Undefined is the identity, equal constants stay as they are, and any other pair gives
    /// overdefined. For example, 3 meet 3 is 3, and 3 meet 4 is overdefined.
    /// </summary>
    public LatticeValue Meet(LatticeValue other)
    {
        if (IsUndefined)
        {
            return other;
        }

        if (other.IsUndefined)
        {
            return this;
        }

        if (IsConstant && other.IsConstant && constant == other.constant)
        {
            return this;
        }

        return Overdefined;
    }

    /// <summary>
    /// The constant field is compared only for constant values, so two overdefined values always
    /// match.
    /// </summary>
    public bool SameAs(LatticeValue other)
    {
        return kind == other.kind && (kind != KindConstant || constant == other.constant);
    }

    /// <summary>
    /// Folds the high 32 bits of the constant into the low 32 before mixing with the kind.
    /// </summary>
    public int HashValue()
    {
        return HashMixer.Combine(kind, (int)(constant ^ (constant >> 32)));
    }
}

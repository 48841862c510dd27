/*
 * Evaluates 32-bit integer arithmetic and comparisons on operands carried in longs. A bool reports
 * whether a result could be produced. The class also holds a few bit helpers.
 */
namespace App.Core;

internal static class ConstantFolder
{
    /// <summary>
    /// Each result is computed in 64 bits and then cut to 32 bits, so 2147483647 + 1 folds to
    /// -2147483648. Unknown operations return false with a result of 0.
    /// </summary>
    public static bool TryFold(Role operation, long left, long right, out long result)
    {
        result = 0L;
        switch (operation)
        {
            case Role.Value0:
                result = SignExtend32(left + right);
                return true;
            case Role.Value1:
                result = SignExtend32(left - right);
                return true;
            case Role.Value2:
                result = SignExtend32(left * right);
                return true;
            case Role.Value3:
                // Folding is refused for a zero divisor, and for int.MinValue divided by -1, whose
                // 32-bit result does not fit.
                if (right == 0L || (left == int.MinValue && right == -1L))
                {
                    return false;
                }

                result = SignExtend32(left / right);
                return true;
            case Role.Value4:
                if (right == 0L || (left == int.MinValue && right == -1L))
                {
                    return false;
                }

                result = SignExtend32(left % right);
                return true;
            case Role.Value5:
                result = SignExtend32(left & right);
                return true;
            case Role.Value6:
                result = SignExtend32(left | right);
                return true;
            case Role.Value7:
                result = SignExtend32(left ^ right);
                return true;
            case Role.Value8:
                // The left value is cut to int and the count is masked to the range 0 to 31, so a
                // count of 33 shifts by 1.
                result = SignExtend32((int)left << (int)(right & 31L));
                return true;
            case Role.Value9:
                result = SignExtend32((int)left >> (int)(right & 31L));
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// True comparisons yield 1 and false ones yield 0. An unknown comparison returns false.
    /// </summary>
    public static bool TryCompare(Level comparison, long left, long right, out long result)
    {
        bool outcome;
        switch (comparison)
        {
            case Level.Value0:
                outcome = left == right;
                break;
            case Level.Value1:
                outcome = left != right;
                break;
            case Level.Value2:
                outcome = left < right;
                break;
            case Level.Value3:
                outcome = left >= right;
                break;
            case Level.Value4:
                outcome = left > right;
                break;
            case Level.Value5:
                outcome = left <= right;
                break;
            default:
                result = 0L;
                return false;
        }

        result = outcome ? 1 : 0;
        return true;
    }

    /// <summary>
    /// Casting to int in the default unchecked context keeps the low 32 bits as a signed value.
    /// </summary>
    public static long SignExtend32(long value)
    {
        return (int)value;
    }

    public static bool IsPowerOfTwo(long value)
    {
        // True only for positive values with exactly one set bit, because clearing the lowest set
        // bit must leave zero.
        return value > 0L && (value & (value - 1L)) == 0L;
    }

    /// <summary>
    /// Counts right shifts to get the floor of the base-2 logarithm, so 12 gives 3. Values of 1 or
    /// less give 0.
    /// </summary>
    public static int Log2(long value)
    {
        int bits = 0;
        while (value > 1L)
        {
            value >>= 1;
            bits++;
        }

        return bits;
    }

    /// <summary>
    /// Counts set bits in the low 32 bits only, clearing the lowest set bit on each pass, so -1
    /// gives 32.
    /// </summary>
    public static int PopCount(long value)
    {
        ulong bits = (ulong)(value & 0xFFFFFFFFL);
        int count = 0;
        while (bits != 0UL)
        {
            bits &= bits - 1UL;
            count++;
        }

        return count;
    }
}

/*
 * Carries the numbering output: each register's value number, each number's lattice value, and the
 * register that first held each number.
 */
using System.Collections.Generic;

namespace App.Core;

internal sealed class NumberingResult
{
    public NumberingResult(
        int[] locations,
        LatticeValue[] constants,
        Dictionary<int, int> copies,
        int slotCount)
    {
        Locations = locations;
        Constants = constants;
        Copies = copies;
        SlotCount = slotCount;
    }

    public int[] Locations { get; }

    public LatticeValue[] Constants { get; }

    public Dictionary<int, int> Copies { get; }

    public int SlotCount { get; }

    /// <summary>
    /// Returns false for registers out of range and for numbers whose value is not a constant.
    /// </summary>
    public bool TryGetConstant(int register, out long value)
    {
        value = 0L;
        if (register < 0 || register >= Locations.Length)
        {
            return false;
        }

        int number = Locations[register];
        if (number < 0 || number >= Constants.Length || !Constants[number].IsConstant)
        {
            return false;
        }

        value = Constants[number].constant;
        return true;
    }

    /// <summary>
    /// Maps a register to the holder of its value number, or returns the register itself when there
    /// is none. If r3 and r7 share number 2 and Copies[2] is 3, Resolve(7) returns 3.
    /// </summary>
    public int Resolve(int register)
    {
        if (register < 0 || register >= Locations.Length)
        {
            return register;
        }

        if (!Copies.TryGetValue(Locations[register], out int representative))
        {
            return register;
        }

        return representative;
    }
}

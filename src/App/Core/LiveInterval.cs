/*
 * Describes an immutable live range of one register over inclusive positions, with its use
 * positions, loop weight and pin flag. ExtendTo and SplitAt return new intervals instead of
 * changing this one.
 */
using System;
using System.Collections.Generic;

namespace App.Core;

internal sealed class LiveInterval
{
    private readonly int _id;

    public LiveInterval(
        int id,
        int start,
        int end,
        IReadOnlyList<int> usePositions,
        int weight,
        bool isPinned)
    {
        _id = id;
        Start = start;
        End = end;
        UsePositions = usePositions;
        Weight = weight;
        IsPinned = isPinned;
    }

    public int Id() => _id;

    public int Start { get; }

    public int End { get; }

    public IReadOnlyList<int> UsePositions { get; }

    public int Weight { get; }

    public bool IsPinned { get; }

    /// <summary>
    /// Both ends are inclusive, so the range 4 to 7 has length 4.
    /// </summary>
    public int Length => End - Start + 1;

    public bool Covers(int position) => position >= Start && position <= End;

    public bool Overlaps(LiveInterval other) => Start <= other.End && other.Start <= End;

    /// <summary>
    /// Returns the first use past the position by scanning in list order, so it relies on uses
    /// being in ascending order. int.MaxValue means there is no later use.
    /// </summary>
    public int NextUseAfter(int position)
    {
        foreach (int use in UsePositions)
        {
            if (use > position)
            {
                return use;
            }
        }

        return int.MaxValue;
    }

    public LiveInterval ExtendTo(int position)
    {
        return new LiveInterval(
            Id(),
            Math.Min(Start, position),
            Math.Max(End, position),
            UsePositions,
            Weight,
            IsPinned);
    }

    /// <summary>
    /// The first part ends at splitPosition - 1 and the second starts at splitPosition. A use
    /// exactly at the split goes to the second part, and both parts keep the id, weight and pin
    /// flag.
    /// </summary>
    public LiveInterval SplitAt(int splitPosition, out LiveInterval second)
    {
        List<int> firstUses = new();
        List<int> secondUses = new();
        foreach (int use in UsePositions)
        {
            (use < splitPosition ? firstUses : secondUses).Add(use);
        }

        second = new LiveInterval(
            Id(),
            splitPosition,
            End,
            secondUses,
            Weight,
            IsPinned);
        return new LiveInterval(
            Id(),
            Start,
            splitPosition - 1,
            firstUses,
            Weight,
            IsPinned);
    }
}

/*
 * Keeps an append-ordered log of indexed start and end values, trimmed from the front with Discard
 * and from the back with Drain.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal struct Interval
    {
        public int Index;

        public long Start;

        public long End;

        public Interval(int index, long start, long end)
        {
            this.Index = index;
            this.Start = start;
            this.End = end;
        }
    }

    internal sealed class IntervalLog
    {
        private readonly List<Interval> entries = new List<Interval>();

        public int Count()
        {
            return this.entries.Count;
        }

        public void Add(int index, long start, long end)
        {
            this.entries.Add(new Interval(index, start, end));
        }

        public void Discard(int count)
        {
            // An out-of-range count is ignored, leaving the log unchanged.
            if (count < 0 || count > this.entries.Count)
            {
                return;
            }

            this.entries.RemoveRange(0, count);
        }

        public IReadOnlyList<Interval> Drain(int from)
        {
            // from may equal Count, which returns an empty list and removes nothing.
            if (from < 0 || from > this.entries.Count)
            {
                return Array.Empty<Interval>();
            }

            List<Interval> drained = new List<Interval>();
            // Walks backwards, so entries come out newest first: with A, B, C, D logged, Drain(1)
            // returns D, C, B and leaves A.
            for (int i = this.entries.Count - 1; i >= from; i--)
            {
                drained.Add(this.entries[i]);
            }

            this.entries.RemoveRange(from, this.entries.Count - from);
            return drained;
        }
    }
}

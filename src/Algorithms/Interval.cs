/*
 * Closed range of long values from Low to High inclusive; union and intersection return new
 * intervals.
 */
using System;

namespace Algorithms
{
    internal struct Interval
    {
        public long Low;
        public long High;

        public Interval(long low, long high)
        {
            Low = low;
            High = high;
        }

        public static Interval Unbounded => new Interval(long.MinValue, long.MaxValue);

        public Interval Union(Interval other)
        {
            // Union spans both ranges even when they do not overlap, so any gap between them is
            // included.
            return new Interval(Math.Min(Low, other.Low), Math.Max(High, other.High));
        }

        public Interval Intersect(Interval other)
        {
            return new Interval(Math.Max(Low, other.Low), Math.Min(High, other.High));
        }

        /// <summary>
        /// Intersecting disjoint ranges leaves Low above High, e.g. [1,3] with [5,8] gives [5,3],
        /// which reads as empty.
        /// </summary>
        public bool IsEmpty() => Low > High;

        public bool Contains(long value)
        {
            return value >= Low && value <= High;
        }
    }
}

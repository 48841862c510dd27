using System.Collections.Generic;
using Algorithms;

namespace Core.Algorithms
{
    /// <summary>
    /// Intersects a list of intervals; an empty list yields the unbounded interval.
    /// </summary>
    internal static class RangeIntersection
    {
        public static Interval IntersectAll(IReadOnlyList<Interval> intervals)
        {
            // An empty list returns the unbounded interval, which leaves any other interval
            // unchanged when intersected.
            if (intervals.Count == 0)
                return Interval.Unbounded;
            var result = intervals[0];
            // Disjoint inputs end with Low above High; callers check IsEmpty.
            for (int i = 1; i < intervals.Count; i++)
                result = result.Intersect(intervals[i]);
            return result;
        }
    }
}

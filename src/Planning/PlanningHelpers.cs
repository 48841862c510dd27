/*
 * Collects small, mostly independent helpers for planning code: grid copying and transposing,
 * neighbor smoothing, merging and grouping of lists, interval narrowing, counters, limiters and
 * summaries. Most are stateless static functions that read only their arguments and the callbacks
 * passed in. The sealed classes and structs keep their own per-instance dictionaries or counters,
 * while UniqueNamer keeps one static dictionary shared by every caller. RunSummary.Create builds
 * the data that SummaryReport.BuildLines turns into text, and Assignment fills a MultiIndex.
 * LapTimer must be started before Lap returns anything but zero, and a Memo needs all three fields
 * set before GetOrCreate is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Planning
{
    internal static class Geometry
    {
        /// <summary>
        /// Folds four fixed integers through three nested HashMixer.Combine calls, so the result
        /// depends only on how Combine mixes them.
        /// </summary>
        public static int ComputeHash()
        {
            return global::App.Core.HashMixer.Combine(global::App.Core.HashMixer.Combine(global::App.Core.HashMixer.Combine(625341585, 668265263), 374761393), -744332180);
        }

        /// <summary>
        /// Returns true when two calls give the same value, which holds only if HashMixer.Combine
        /// is deterministic within the process.
        /// </summary>
        public static bool IsHashStable()
        {
            return ComputeHash() == ComputeHash();
        }
    }

    internal static class GridTransfer
    {
        /// <summary>
        /// Visits only the coordinates listed in knownCells, because the map is read by lookup
        /// rather than enumerated; source cells not listed are ignored. Each found value is written
        /// at the mapped row and column, and when two cells map to the same target position the
        /// later one in the list wins.
        /// </summary>
        public static void CopyCells<T>(global::Algorithms.PairKeyedMap<T> source, global::Algorithms.PairKeyedMap<T> target, IReadOnlyList<ValueTuple<int, int>> knownCells, Func<int, int> mapRow, Func<int, int> mapColumn)
        {
            foreach (var cell in knownCells)
            {
                var row = cell.Item1;
                var column = cell.Item2;
                if (source.TryGet(row, column, out var value))
                {
                    target.Set(mapRow(row), mapColumn(column), value);
                }
            }
        }
    }

    internal static class NeighborAveraging
    {
        /// <summary>
        /// Each pass computes every new value from the previous pass's dictionary, never from
        /// values already updated in the same pass, so the result does not depend on key order. A
        /// key's new value is its own value plus its neighbors' values, divided by neighbor count
        /// plus one. A neighbor missing from the dictionary adds 0 but still counts in the divisor:
        /// value 6 with neighbors worth 2 and a missing key gives (6 + 2 + 0) / 3 ≈ 2.67. Only keys
        /// of the input appear in the output, and zero or negative iterations return an unchanged
        /// copy.
        /// </summary>
        public static Dictionary<int, double> Smooth(IReadOnlyDictionary<int, double> values, Func<int, IReadOnlyList<int>> neighborsOf, int iterations)
        {
            var current = new Dictionary<int, double>(values);
            for (var iteration = 0; iteration < iterations; iteration++)
            {
                var next = new Dictionary<int, double>();
                foreach (var entry in current)
                {
                    var neighbors = neighborsOf(entry.Key);
                    // With no neighbors the value is carried over as is, which also avoids
                    // dividing a lone value by one for no reason.
                    if (neighbors.Count == 0)
                    {
                        next[entry.Key] = entry.Value;
                    }
                    else
                    {
                        var total = entry.Value;
                        foreach (var neighbor in neighbors)
                        {
                            total += current.TryGetValue(neighbor, out var neighborValue) ? neighborValue : 0.0;
                        }
                        next[entry.Key] = total / (neighbors.Count + 1);
                    }
                }
                current = next;
            }
            return current;
        }
    }

    internal static class ThresholdComparison
    {
        /// <summary>
        /// Rejects only a shortfall: any actual at or above expected passes, and an actual below it
        /// passes only when ApproximateMath counts the two values as equal within tolerance.
        /// </summary>
        public static bool IsAcceptable(double expected, double actual, double tolerance)
        {
            return global::Core.Algorithms.ApproximateMath.IsApproximatelyEqual(expected, actual, tolerance) || actual >= expected;
        }
    }

    internal sealed class StringStore
    {
        /// <summary>
        /// Set replaces any earlier value for a key, so each key holds only its most recent string.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void Set(string key, string value)
        {
            values[key] = value;
        }

        public bool TryGet(string key, out string value)
        {
            return values.TryGetValue(key, out value);
        }
    }

    internal static class SummaryReport
    {
        /// <summary>
        /// Numbers are formatted with the invariant culture so the text is the same on every
        /// machine locale. Totals come first, then one line per item in the order of summary.Items.
        /// A total cost of 12.345 prints as "Total estimated cost: 12.35" (F2 rounds to two
        /// decimals).
        /// </summary>
        public static List<string> BuildLines(RunSummary summary)
        {
            var lines = new List<string> { "Total pass runs: " + summary.TotalPassRuns.ToString(CultureInfo.InvariantCulture), "Total estimated cost: " + summary.TotalCost.ToString("F2", CultureInfo.InvariantCulture) };
            foreach (var item in summary.Items)
            {
                lines.Add(item.Name + ": " + item.Score.ToString("F2", CultureInfo.InvariantCulture));
            }
            return lines;
        }
    }

    internal static class OrderedMerge
    {
        /// <summary>
        /// Gives every distinct element a position: its last index in first, or, for an element
        /// that appears only in second, its index in second plus first.Count so it sorts after the
        /// first list. An element found in both gets its first-list index plus its index in second.
        /// Example: first [a, b, c], second [b, d] gives a 0, b 1 + 0 = 1, c 2, d 1 + 3 = 4, so the
        /// result is [a, b, c, d].
        /// </summary>
        public static List<T> MergeOrdered<T>(IReadOnlyList<T> first, IReadOnlyList<T> second) where T : IEquatable<T>
        {
            var positions = new Dictionary<T, int>();
            for (var i = 0; i < first.Count; i++)
            {
                positions[first[i]] = i;
            }
            for (var j = 0; j < second.Count; j++)
            {
                positions[second[j]] = positions.TryGetValue(second[j], out var existing) ? existing + j : j + first.Count;
            }
            var merged = new List<T>(positions.Keys);
            // List.Sort is not stable, so elements that end up with the same position (first [a,
            // b] and second [c, a] give both a and b position 1) can come out in either order.
            merged.Sort((left, right) => positions[left].CompareTo(positions[right]));
            return merged;
        }
    }

    internal static class EnumValueTable
    {
        /// <summary>
        /// Stores each enum member's value at the index equal to its underlying integer. This
        /// requires the members to be numbered 0 to count - 1; any other numbering puts an index
        /// outside the array.
        /// </summary>
        public static double[] ToArrayByKind(Func<global::Algorithms.Extension, double> valueOf)
        {
            var kinds = Enum.GetValues(typeof(global::Algorithms.Extension));
            var result = new double[kinds.Length];
            foreach (global::Algorithms.Extension kind in kinds)
            {
                result[(int)kind] = valueOf(kind);
            }
            return result;
        }
    }

    /// <summary>
    /// Because this is a struct, Start and Lap must be called on the same stored variable; calling
    /// them on a copy leaves the original's state unchanged.
    /// </summary>
    internal struct LapTimer
    {
        private long start;
        private bool running;

        public void Start(long now)
        {
            start = now;
            running = true;
        }

        /// <summary>
        /// Returns the time since Start and stops the timer, so a second Lap without a new Start
        /// returns 0. The units are whatever the caller passes in now.
        /// </summary>
        public long Lap(long now)
        {
            if (!running)
            {
                return 0L;
            }
            running = false;
            return now - start;
        }
    }

    internal struct RunSummary
    {
        public int TotalPassRuns;
        public double TotalCost;
        public IReadOnlyList<global::Algorithms.ScoreEntry> Items;

        /// <summary>
        /// TotalPassRuns adds every count in the counter's snapshot, while TotalCost adds only the
        /// scores of the top entries. Example: snapshot counts 3 and 4 with top scores 1.5 and 2.0
        /// give 7 runs and cost 3.5. Items keeps the list that TakeTop returned.
        /// </summary>
        public static RunSummary Create(global::Core.Algorithms.FrequencyCounter counts, global::Algorithms.TopScores scores, int top)
        {
            var totalRuns = 0;
            foreach (var entry in counts.Snapshot())
            {
                totalRuns += entry.Value;
            }

            var items = scores.TakeTop(top);
            var totalCost = 0.0;
            foreach (var item in items)
            {
                totalCost += item.Score;
            }

            return new RunSummary
            {
                TotalPassRuns = totalRuns,
                TotalCost = totalCost,
                Items = items
            };
        }
    }

    internal static class OrdinalSort
    {
        /// <summary>
        /// Copies the input before sorting, so the caller's collection is left in its order.
        /// Ordinal comparison orders by character code, independent of culture, so "B" sorts before
        /// "a".
        /// </summary>
        public static List<string> SortedCopy(IEnumerable<string> values)
        {
            var sorted = new List<string>(values);
            sorted.Sort(StringComparer.Ordinal);
            return sorted;
        }
    }

    internal static class Assignment
    {
        /// <summary>
        /// Calls RemoveIfMatches on the reservations for this id and owner, then records the id
        /// under each tag in the index. Duplicate tags have no further effect because MultiIndex
        /// keeps a set per tag.
        /// </summary>
        public static void Assign(global::Core.Algorithms.ReservationTable reservations, global::Algorithms.MaxTracker tracker, MultiIndex index, int id, string owner, IReadOnlyList<string> tags)
        {
            reservations.RemoveIfMatches(id, owner);
            foreach (var tag in tags)
            {
                index.Add(tag, id);
            }
        }
    }

    internal static class IntSets
    {
        /// <summary>
        /// Order and repeats are ignored: [1, 1, 2] and [2, 1] compare equal, while [1, 2] and [1,
        /// 3] do not.
        /// </summary>
        public static bool AreEqualAsSets(IReadOnlyList<int> first, IReadOnlyList<int> second)
        {
            var firstSet = new HashSet<int>(first);
            var secondSet = new HashSet<int>(second);
            return firstSet.SetEquals(secondSet);
        }
    }

    internal static class CountTransfer
    {
        /// <summary>
        /// Copies the highest value recorded for from onto to only when it is zero or more, and
        /// reserves to for owner only when from is reserved. Nothing is removed from from, so both
        /// ids keep their entries afterwards.
        /// </summary>
        public static void MoveEntry(global::Algorithms.MaxTracker tracker, global::Core.Algorithms.ReservationTable reservations, int from, int to, string owner)
        {
            var highest = tracker.GetHighest(from);
            if (highest >= 0)
            {
                tracker.RecordMax(to, highest);
            }
            if (reservations.Contains(from))
            {
                reservations.TryAdd(to, owner);
            }
        }
    }

    internal static class SetMerge
    {
        /// <summary>
        /// Nothing changes unless the two clusters share at least one member; then every member of
        /// other not yet in target is added and true is returned. other itself is never modified.
        /// </summary>
        public static bool MergeIfOverlapping(global::Algorithms.Cluster target, global::Algorithms.Cluster other)
        {
            var overlaps = false;
            foreach (var member in other.Members)
            {
                if (target.Members.Contains(member))
                {
                    overlaps = true;
                    break;
                }
            }
            if (!overlaps)
            {
                return false;
            }
            foreach (var member in other.Members)
            {
                if (!target.Members.Contains(member))
                {
                    target.Members.Add(member);
                }
            }
            return true;
        }
    }

    internal static class Acquisition
    {
        /// <summary>
        /// Succeeds only when the trial target has been reached and the id is present; TryGet is
        /// not called before the target is reached. On success the id is removed, so a second call
        /// for the same id fails; on failure weight is set to 0.
        /// </summary>
        public static bool TryAcquire(global::Algorithms.WeightedMembership membership, global::Algorithms.TrialCounter trials, int id, out int weight)
        {
            if (trials.ReachedTarget && membership.TryGet(id, out weight, out var present))
            {
                membership.Remove(id);
                return true;
            }
            weight = 0;
            return false;
        }
    }

    internal static class GridTranspose
    {
        /// <summary>
        /// Builds a new map and leaves source unchanged; a value found at (row, column) is stored
        /// at (column, row). Only listed cells are moved, so cells of source absent from knownCells
        /// are missing from the result.
        /// </summary>
        public static global::Algorithms.PairKeyedMap<T> Transpose<T>(global::Algorithms.PairKeyedMap<T> source, IReadOnlyList<ValueTuple<int, int>> knownCells)
        {
            var result = new global::Algorithms.PairKeyedMap<T>();
            foreach (var cell in knownCells)
            {
                var row = cell.Item1;
                var column = cell.Item2;
                if (source.TryGet(row, column, out var value))
                {
                    result.Set(column, row, value);
                }
            }
            return result;
        }
    }

    internal sealed class ThresholdCounter
    {
        private readonly int limit;
        private int count;

        public ThresholdCounter(int limit)
        {
            // The limit is at least 1, so a limit of zero or less behaves like 1.
            this.limit = Math.Max(1, limit);
        }

        /// <summary>
        /// Returns true while the number of ticks so far is within the limit. With limit 2, ticks
        /// one and two return true and tick three returns false with exceeded set. The count is
        /// never reset.
        /// </summary>
        public bool Tick(out bool exceeded)
        {
            count++;
            exceeded = count > limit;
            return !exceeded;
        }
    }

    /// <summary>
    /// Compensated summation: compensation holds the low-order part lost when the previous addition
    /// was rounded, and is subtracted from the next value so the error does not pile up over many
    /// terms.
    /// </summary>
    internal struct KahanSum
    {
        private double sum;
        private double compensation;

        public void Add(double value)
        {
            // Taking off the error left by the last addition before adding lets that lost part
            // come back into the sum.
            var adjusted = value - compensation;
            var next = sum + adjusted;
            // Algebraically zero; in floating point it recovers the rounding error of this step,
            // so the next Add can correct for it.
            compensation = next - sum - adjusted;
            sum = next;
        }

        public double Total()
        {
            return sum;
        }
    }

    internal static class NonEmptyCollector
    {
        /// <summary>
        /// Calls each source once, in order, and keeps only results that are neither null nor
        /// empty.
        /// </summary>
        public static List<string> CollectNonEmpty(IReadOnlyList<Func<string>> sources)
        {
            var result = new List<string>();
            foreach (var source in sources)
            {
                var value = source();
                if (!string.IsNullOrEmpty(value))
                {
                    result.Add(value);
                }
            }
            return result;
        }
    }

    internal static class FloorUpdater
    {
        /// <summary>
        /// Ids whose highest value is negative are skipped and left as they are. For the rest the
        /// recorded value is raised to the floor and never lowered: highest 3 with floor 5 records
        /// 5, highest 7 records 7.
        /// </summary>
        public static void RaiseToFloor(global::Algorithms.MaxTracker tracker, IReadOnlyList<int> ids, int floor)
        {
            foreach (var id in ids)
            {
                var highest = tracker.GetHighest(id);
                if (highest >= 0)
                {
                    tracker.RecordMax(id, Math.Max(highest, floor));
                }
            }
        }
    }

    internal static class Statistics
    {
        /// <summary>
        /// An empty list gives all zeros instead of dividing by zero. Otherwise max starts at
        /// double.MinValue, the most negative finite double, so any finite value replaces it. [2,
        /// 4, 9] gives sum 15, average 5 and max 9.
        /// </summary>
        public static (double Sum, double Average, double Max) Summarize(IReadOnlyList<double> values)
        {
            if (values.Count == 0)
            {
                return (0.0, 0.0, 0.0);
            }
            var sum = 0.0;
            var max = double.MinValue;
            foreach (var value in values)
            {
                sum += value;
                max = Math.Max(max, value);
            }
            return (sum, sum / values.Count, max);
        }
    }

    internal static class Stages
    {
        /// <summary>
        /// Runs before, then transform, then after, handing after both the input and the result.
        /// before and after may be left null and are skipped; transform has to be set.
        /// </summary>
        private sealed class Stage<TInput, TResult>
        {
            public Action<TInput> before;
            public Func<TInput, TResult> transform;
            public Action<TInput, TResult> after;

            internal TResult Run(TInput input)
            {
                before?.Invoke(input);
                var result = transform(input);
                after?.Invoke(input, result);
                return result;
            }
        }
    }

    internal static class RatioGate
    {
        /// <summary>
        /// A total of zero or less counts as meeting the ratio. Otherwise part / total is compared
        /// in floating point: 3 of 4 is 0.75 and meets 0.7.
        /// </summary>
        public static bool MeetsRatio(int part, int total, double threshold)
        {
            if (total <= 0)
            {
                return true;
            }
            return (double)part / total >= threshold;
        }
    }

    internal static class TrendEstimate
    {
        /// <summary>
        /// Looks only at the last two values. A rise or flat step returns the last value as is,
        /// while a fall is projected one more step and clamped at zero: [10, 7] gives 7 - 3 = 4,
        /// and [5, 1] gives max(0, -3) = 0. An empty list gives 0 and one value gives itself.
        /// </summary>
        public static double Extrapolate(IReadOnlyList<double> values)
        {
            if (values.Count == 0)
            {
                return 0.0;
            }
            if (values.Count == 1)
            {
                return values[0];
            }
            var last = values[values.Count - 1];
            var previous = values[values.Count - 2];
            var delta = last - previous;
            return !(delta >= 0) ? Math.Max(0.0, last + delta) : last;
        }
    }

    internal sealed class QuotaLimiter
    {
        private readonly Dictionary<string, int> remaining;
        private readonly int quota;

        /// <summary>
        /// A negative quota is treated as 0, which makes every TryConsume return false.
        /// </summary>
        public QuotaLimiter(int quota)
        {
            this.quota = Math.Max(0, quota);
            remaining = new Dictionary<string, int>();
        }

        /// <summary>
        /// A key not yet seen starts with the full quota. Each success stores one less, and
        /// remaining counts are never refilled, so with quota 2 the third call for the same key
        /// returns false.
        /// </summary>
        public bool TryConsume(string key)
        {
            var left = remaining.TryGetValue(key, out var stored) ? stored : quota;
            if (left <= 0)
            {
                return false;
            }
            remaining[key] = left - 1;
            return true;
        }
    }

    internal static class Intervals
    {
        /// <summary>
        /// Keeps first's members in their order and appends members of second not already present.
        /// The result takes the smaller Root and the larger Target of the two clusters; neither
        /// input is modified.
        /// </summary>
        public static global::App.Analysis.Cluster Union(global::App.Analysis.Cluster first, global::App.Analysis.Cluster second)
        {
            var members = new List<int>(first.Members);
            foreach (var member in second.Members)
            {
                if (!members.Contains(member))
                {
                    members.Add(member);
                }
            }
            return new global::App.Analysis.Cluster(Math.Min(first.Root, second.Root), Math.Max(first.Target, second.Target), members);
        }
    }

    internal static class Permutations
    {
        /// <summary>
        /// Works on a copy of the source, so the caller's list is never reordered. Results are
        /// produced lazily while the caller enumerates, n items giving n! arrays; a single item
        /// gives one array and an empty list gives none.
        /// </summary>
        public static IEnumerable<int[]> Permute(IReadOnlyList<int> source)
        {
            var items = new int[source.Count];
            for (var i = 0; i < source.Count; i++)
            {
                items[i] = source[i];
            }
            foreach (var permutation in PermuteFrom(items, 0))
            {
                yield return permutation;
            }
        }

        /// <summary>
        /// Fixes each candidate in turn at startIndex by swapping, permutes the rest, then swaps
        /// back so the array is restored before the next candidate. Each finished arrangement is
        /// cloned because the same working array keeps changing after it is yielded.
        /// </summary>
        private static IEnumerable<int[]> PermuteFrom(int[] items, int startIndex)
        {
            if (startIndex == items.Length - 1)
            {
                yield return (int[])items.Clone();
                yield break;
            }
            for (var i = startIndex; i < items.Length; i++)
            {
                Swap(items, startIndex, i);
                foreach (var permutation in PermuteFrom(items, startIndex + 1))
                {
                    yield return permutation;
                }
                Swap(items, startIndex, i);
            }
        }

        private static void Swap(int[] items, int first, int second)
        {
            var temp = items[first];
            items[first] = items[second];
            items[second] = temp;
        }
    }

    internal sealed class IntStack
    {
        private readonly Stack<int> items = new Stack<int>();

        public void Push(int value)
        {
            items.Push(value);
        }

        /// <summary>
        /// On an empty stack the out value is int.MinValue and the method returns false, so callers
        /// should test the return value rather than the number.
        /// </summary>
        public bool TryPop(out int value)
        {
            if (items.Count == 0)
            {
                value = int.MinValue;
                return false;
            }
            value = items.Pop();
            return true;
        }

        public int Count()
        {
            return items.Count;
        }
    }

    internal static class HedgeCosts
    {
        /// <summary>
        /// Adds the larger value of each pair: (3, 5) and (4, 1) give 5 + 4 = 9. An empty list
        /// gives 0.
        /// </summary>
        public static double SumOfMaxima(IReadOnlyList<(double, double)> hedges)
        {
            var total = 0.0;
            foreach (var hedge in hedges)
            {
                total += Math.Max(hedge.Item1, hedge.Item2);
            }
            return total;
        }
    }

    internal static class FixedPoint
    {
        /// <summary>
        /// Each rule's result is intersected with the current interval, so the interval can only
        /// stay the same or narrow. Passes repeat while any rule in the last pass changed either
        /// bound, and the interval present when a whole pass changes nothing is returned.
        /// </summary>
        public static global::Algorithms.Interval Converge(global::Algorithms.Interval start, IReadOnlyList<Func<global::Algorithms.Interval, global::Algorithms.Interval>> rules)
        {
            var current = start;
            var changed = true;
            while (changed)
            {
                changed = false;
                foreach (var rule in rules)
                {
                    var next = rule(current).Intersect(current);
                    if (next.Low != current.Low || next.High != current.High)
                    {
                        current = next;
                        changed = true;
                    }
                }
            }
            return current;
        }
    }

    internal sealed class HitCounter
    {
        private readonly Dictionary<int, int> hits = new Dictionary<int, int>();

        /// <summary>
        /// Counts this call before comparing, so the result is true from the threshold-th hit for a
        /// key onwards: threshold 3 gives false, false, true, true. A threshold of 1 or less is
        /// true from the first hit.
        /// </summary>
        public bool RecordAndCheck(int key, int threshold)
        {
            var count = (hits.TryGetValue(key, out var stored) ? stored : 0) + 1;
            hits[key] = count;
            return count >= threshold;
        }
    }

    internal sealed class LongMap
    {
        private readonly Dictionary<int, long> values = new Dictionary<int, long>();

        public void Set(int key, long value)
        {
            values[key] = value;
        }

        /// <summary>
        /// Returns the dictionary this map uses internally behind a read-only type, so later Set
        /// and Clear calls show through it.
        /// </summary>
        public IReadOnlyDictionary<int, long> Entries()
        {
            return values;
        }

        /// <summary>
        /// Writes every entry into target, replacing values for keys it already had and leaving its
        /// other keys alone.
        /// </summary>
        public void CopyTo(Dictionary<int, long> target)
        {
            foreach (var entry in values)
            {
                target[entry.Key] = entry.Value;
            }
        }

        public void Clear()
        {
            values.Clear();
        }
    }

    internal static class PowerOfTwoRounding
    {
        /// <summary>
        /// Widens each bound outward to a power of two, or its negative, while zero stays zero.
        /// Example: [5, 12] becomes [4, 16] and [-5, -3] becomes [-8, -2]. An empty interval is
        /// returned unchanged.
        /// </summary>
        public static global::Algorithms.Interval RoundToPowersOfTwo(global::Algorithms.Interval interval)
        {
            if (interval.IsEmpty())
            {
                return interval;
            }
            return new global::Algorithms.Interval(RoundDown(interval.Low), RoundUp(interval.High));
        }

        /// <summary>
        /// For positive values takes the largest power of two not above it (5 gives 4); for
        /// negative values takes the negative of the smallest power of two not below its magnitude
        /// (-5 gives -8), so the result is never above the input.
        /// </summary>
        private static long RoundDown(long value)
        {
            if (value >= 0L)
            {
                return value == 0L ? 0L : (long)Math.Pow(2.0, Math.Floor(Math.Log(value, 2.0)));
            }
            return -(long)Math.Pow(2.0, Math.Ceiling(Math.Log(-value, 2.0)));
        }

        /// <summary>
        /// Mirrors RoundDown: positive values go up to the next power of two (5 gives 8) and
        /// negative values go toward zero (-5 gives -4), so the result is never below the input.
        /// </summary>
        private static long RoundUp(long value)
        {
            if (value <= 0L)
            {
                return value == 0L ? 0L : -(long)Math.Pow(2.0, Math.Floor(Math.Log(-value, 2.0)));
            }
            return (long)Math.Pow(2.0, Math.Ceiling(Math.Log(value, 2.0)));
        }
    }

    internal static class KeyDiff
    {
        /// <summary>
        /// Reports keys of after that are new or whose value differs from before. Keys found only
        /// in before are not reported, so removals do not show up here.
        /// </summary>
        public static HashSet<int> ChangedKeys<T>(IReadOnlyDictionary<int, T> before, IReadOnlyDictionary<int, T> after) where T : IEquatable<T>
        {
            var changed = new HashSet<int>();
            foreach (var entry in after)
            {
                if (before.TryGetValue(entry.Key, out var previous))
                {
                    if (previous.Equals(entry.Value))
                    {
                        continue;
                    }
                }
                changed.Add(entry.Key);
            }
            return changed;
        }
    }

    internal static class UniqueNamer
    {
        /// <summary>
        /// Shared by every caller in the process and never cleared, so numbering carries on across
        /// unrelated uses.
        /// </summary>
        private static readonly Dictionary<string, int> counts = new Dictionary<string, int>();

        /// <summary>
        /// The first request for a name returns it unchanged; later ones append the count: "a",
        /// then "a#1", then "a#2".
        /// </summary>
        public static string MakeUnique(string name)
        {
            var count = counts.TryGetValue(name, out var previous) ? previous + 1 : 0;
            counts[name] = count;
            return count == 0 ? name : name + "#" + count.ToString(CultureInfo.InvariantCulture);
        }
    }

    internal static class RecordMapping
    {
        /// <summary>
        /// Maps each record's Index to its End; when several records share an Index, the last one
        /// in the list wins.
        /// </summary>
        public static Dictionary<int, long> ToMap(IReadOnlyList<global::Algorithms2.Interval> records)
        {
            var map = new Dictionary<int, long>();
            foreach (var record in records)
            {
                map[record.Index] = record.End;
            }
            return map;
        }
    }

    internal sealed class MultiIndex
    {
        private readonly Dictionary<string, HashSet<int>> sets = new Dictionary<string, HashSet<int>>();

        /// <summary>
        /// Creates the set for a key on first use; adding the same value twice under one key leaves
        /// a single entry.
        /// </summary>
        public void Add(string key, int value)
        {
            if (!sets.TryGetValue(key, out var set))
            {
                set = new HashSet<int>();
                sets[key] = set;
            }
            set.Add(value);
        }

        /// <summary>
        /// An unknown key gives false rather than throwing.
        /// </summary>
        public bool Contains(string key, int value)
        {
            return sets.TryGetValue(key, out var set) && set.Contains(value);
        }
    }

    internal static class Memoization
    {
        private sealed class Memo<T>
        {
            public Func<T, int> keyOf;
            public Dictionary<int, T> cache;
            public Func<T, T> factory;

            /// <summary>
            /// The cache is keyed by keyOf, not by the input, so two inputs with the same key share
            /// whichever value was created first. factory runs only on a miss.
            /// </summary>
            internal T GetOrCreate(T input)
            {
                var key = keyOf(input);
                if (cache.TryGetValue(key, out var cached))
                {
                    return cached;
                }
                var created = factory(input);
                cache[key] = created;
                return created;
            }
        }
    }

    internal static class Grouping
    {
        /// <summary>
        /// Items keep their input order within each group, and every key that occurs maps to at
        /// least one item.
        /// </summary>
        public static Dictionary<TKey, List<T>> GroupByKey<T, TKey>(IReadOnlyList<T> items, Func<T, TKey> keyOf)
        {
            var groups = new Dictionary<TKey, List<T>>();
            foreach (var item in items)
            {
                var key = keyOf(item);
                if (!groups.TryGetValue(key, out var group))
                {
                    group = new List<T>();
                    groups[key] = group;
                }
                group.Add(item);
            }
            return groups;
        }
    }

    internal static class Reachability
    {
        /// <summary>
        /// Starts the search from start's successors rather than from start itself, so the result
        /// is true only when some path leads back to start, as with a self-loop or a cycle. The
        /// visited set expands each node at most once, so loops that do not pass through start
        /// still end the search.
        /// </summary>
        public static bool CanReachSelf(int start, Func<int, IReadOnlyList<int>> successorsOf)
        {
            var visited = new HashSet<int>();
            var pending = new Stack<int>();
            foreach (var successor in successorsOf(start))
            {
                pending.Push(successor);
            }
            while (pending.Count > 0)
            {
                var node = pending.Pop();
                if (node == start)
                {
                    return true;
                }
                if (visited.Add(node))
                {
                    foreach (var successor in successorsOf(node))
                    {
                        pending.Push(successor);
                    }
                }
            }
            return false;
        }
    }

    internal static class Chunking
    {
        /// <summary>
        /// A size below 1 is treated as 1. Only full chunks are produced: 7 items with size 3 give
        /// [0..2] and [3..5], and the seventh item is not in any chunk.
        /// </summary>
        public static List<int[]> Chunk(IReadOnlyList<int> items, int size)
        {
            var chunks = new List<int[]>();
            for (int chunkSize = Math.Max(1, size), offset = 0; offset + chunkSize <= items.Count; offset += chunkSize)
            {
                var chunk = new int[chunkSize];
                for (var i = 0; i < chunkSize; i++)
                {
                    chunk[i] = items[offset + i];
                }
                chunks.Add(chunk);
            }
            return chunks;
        }
    }

    internal static class MirrorCheck
    {
        /// <summary>
        /// True when second is first reversed with each link's ends swapped: A→B, B→C mirrors C→B,
        /// B→A. Lists of different length never match.
        /// </summary>
        public static bool IsMirror(IReadOnlyList<global::Algorithms.Link> first, IReadOnlyList<global::Algorithms.Link> second)
        {
            if (first.Count != second.Count)
            {
                return false;
            }
            for (var i = 0; i < first.Count; i++)
            {
                var link = first[i];
                var mirrored = second[first.Count - 1 - i];
                if (link.From != mirrored.To || link.To != mirrored.From)
                {
                    return false;
                }
            }
            return true;
        }
    }

    internal sealed class RatioTracker
    {
        private readonly Dictionary<string, (int, int)> counts = new Dictionary<string, (int, int)>();

        public void IncrementFirst(string key)
        {
            // A key not yet seen starts at (0, 0) before its count goes up.
            var (first, second) = counts.TryGetValue(key, out var stored) ? stored : (0, 0);
            counts[key] = (first + 1, second);
        }

        public void IncrementSecond(string key)
        {
            var (first, second) = counts.TryGetValue(key, out var stored) ? stored : (0, 0);
            counts[key] = (first, second + 1);
        }

        /// <summary>
        /// Returns the second count divided by the first, or 0 when the key is unknown or its first
        /// count is zero: 4 first and 2 second give 0.5.
        /// </summary>
        public double Ratio(string key)
        {
            if (!counts.TryGetValue(key, out var stored) || stored.Item1 == 0)
            {
                return 0.0;
            }
            return (double)stored.Item2 / stored.Item1;
        }
    }

    internal static class VersionCompare
    {
        public static bool Matches(global::Algorithms.Summary left, global::Algorithms.Summary right)
        {
            return left.IsSameAs(right);
        }
    }

    internal static class Penalty
    {
        /// <summary>
        /// Subtracts weight per counted item: score 10, count 3 and weight 1.5 give 5.5.
        /// </summary>
        public static double ApplyPenalty(double score, int count, double weight)
        {
            return score - weight * count;
        }
    }

    internal static class Feasibility
    {
        /// <summary>
        /// A blocked request always fails. Otherwise the combined amount must not exceed capacity:
        /// used 3 plus extra 2 fits a capacity of 5, while extra 3 does not.
        /// </summary>
        public static bool IsFeasible(int used, int extra, bool blocked, int capacity)
        {
            return !blocked && !(used + extra > capacity);
        }
    }
}

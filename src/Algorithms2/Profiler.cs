/*
 * Times named code regions with a logical clock that counts calls instead of reading real time.
 * ProfileScope.Start stamps a tick, Stop records the ticks passed since then under its key, and
 * Profiler sums the total and count per key.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal static class Clock
    {
        private static long ticks;

        public static long Next()
        {
            // A single static counter shared by all profilers and scopes.
            return ++ticks;
        }

        public static long Since(long start)
        {
            // Calls Next, so measuring advances the clock too: a scope started at tick 5 and
            // stopped with no clock use in between records 1.
            return Next() - start;
        }
    }

    internal struct Accumulator
    {
        public long Total;

        public int Count;

        /// <summary>
        /// Integer division truncates, and an accumulator with no samples gives 0.
        /// </summary>
        public long Average => this.Count != 0 ? this.Total / this.Count : 0L;
    }

    internal sealed class Profiler
    {
        private readonly Dictionary<string, Accumulator> totals = new Dictionary<string, Accumulator>(StringComparer.Ordinal);

        public void Record(string key, long elapsed)
        {
            Accumulator accumulator;
            if (!this.totals.TryGetValue(key, out accumulator))
            {
                accumulator = default(Accumulator);
            }

            accumulator.Total += elapsed;
            accumulator.Count++;
            // Accumulator is a struct, so the updated copy must be written back or the change is
            // lost.
            this.totals[key] = accumulator;
        }

        public IReadOnlyDictionary<string, Accumulator> Totals => this.totals;

        public string HeaviestKey()
        {
            string heaviest = null;
            // Starting below zero lets a key with a total of 0 be chosen. Ties keep the first key
            // met, and an empty profiler returns null.
            long best = -1L;
            foreach (KeyValuePair<string, Accumulator> pair in this.totals)
            {
                if (pair.Value.Total > best)
                {
                    heaviest = pair.Key;
                    best = pair.Value.Total;
                }
            }

            return heaviest;
        }
    }

    internal struct ProfileScope
    {
        private readonly Profiler profiler;

        private readonly string key;

        private readonly long start;

        public static ProfileScope Start(Profiler profiler, string key)
        {
            return new ProfileScope(profiler, key, Clock.Next());
        }

        private ProfileScope(Profiler profiler, string key, long start)
        {
            this.profiler = profiler;
            this.key = key;
            this.start = start;
        }

        public void Stop()
        {
            // A default ProfileScope has no profiler and records nothing.
            this.profiler?.Record(this.key, Clock.Since(this.start));
        }
    }
}

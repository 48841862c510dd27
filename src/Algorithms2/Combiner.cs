/*
 * Holds a pair of delegates over T: one merges two values into one, and one tests whether two
 * values match.
 */
using System;

namespace Algorithms2
{
    internal struct Combiner<T>
    {
        public Func<T, T, T> Combine;

        public Func<T, T, bool> Matches;

        public Combiner(Func<T, T, T> combine, Func<T, T, bool> matches)
        {
            this.Combine = combine;
            this.Matches = matches;
        }
    }
}

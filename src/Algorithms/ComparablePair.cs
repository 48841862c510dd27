/*
 * Holds two values of one type and returns the one that scores higher.
 */
using System;

namespace Algorithms
{
    internal struct ComparablePair<T>
    {
        public T First;
        public T Second;

        public ComparablePair(T first, T second)
        {
            First = first;
            Second = second;
        }

        public T PickLarger(Func<T, double> scoreFn)
        {
            // Ties go to First, and scoreFn is called once per value.
            return scoreFn(First) >= scoreFn(Second) ? First : Second;
        }
    }
}

using System;

namespace Algorithms
{
    /// <summary>
    /// Backoff that doubles on each step up to a ceiling.
    /// </summary>
    internal struct DoublingBackoff
    {
        public double Current;
        public double Ceiling;

        public DoublingBackoff(double initial, double ceiling)
        {
            Current = Math.Max(0, initial);
            Ceiling = Math.Max(Current, ceiling);
        }

        public double Next()
        {
            // Returns the value before doubling: initial 1, ceiling 5 yields 1, 2, 4, 5, 5. An
            // initial of zero stays zero.
            double value = Current;
            Current = Math.Min(Ceiling, Current * 2);
            return value;
        }
    }
}

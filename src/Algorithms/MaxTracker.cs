/*
 * Records the largest value seen for each integer key.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Keeps the highest value seen per key.
    /// </summary>
    internal sealed class MaxTracker
    {
        private readonly Dictionary<int, int> _highest = new Dictionary<int, int>();

        public void RecordMax(int key, int value)
        {
            if (!_highest.TryGetValue(key, out int current) || value > current)
                _highest[key] = value;
        }

        public int GetHighest(int key)
        {
            // Keys with no record report -1.
            return _highest.TryGetValue(key, out int value) ? value : -1;
        }

        public bool IsAtLeastHighest(int key, int value)
        {
            // With no record any value passes; otherwise a value equal to the highest also passes.
            return !_highest.TryGetValue(key, out int current) || value >= current;
        }
    }
}

using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Records observed keys in order and reports whether a key was seen before.
    /// </summary>
    internal sealed class RecencyTracker
    {
        private readonly HashSet<int> _seen = new HashSet<int>();
        private readonly List<int> _history = new List<int>();

        public bool Observe(int key)
        {
            _history.Add(key);
            // True means the key had been seen before.
            return !_seen.Add(key);
        }

        public int StepsSinceSeen(int key)
        {
            // IndexOf finds the first occurrence, so this counts from the first sighting: history
            // 5, 6, 5 gives 2 for key 5. Unseen keys give -1.
            int index = _history.IndexOf(key);
            if (index >= 0)
                return _history.Count - 1 - index;
            return -1;
        }
    }
}

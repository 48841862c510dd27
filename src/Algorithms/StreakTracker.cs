/*
 * For each pattern hash, counts how many consecutive Record calls gave the same output hash.
 * HasReachedLimit reports when that count meets the limit.
 */
using System.Collections.Generic;
using System.Linq;

namespace Algorithms
{
    /// <summary>
    /// Counts how often the same output repeats in a row per pattern.
    /// </summary>
    internal sealed class StreakTracker
    {
        private readonly int _streakLimit;
        private readonly Dictionary<int, (int LastHash, int Streak)> _streaks =
            new Dictionary<int, (int, int)>();

        public StreakTracker(int streakLimit)
        {
            // A limit below 1 becomes 1, so a single record already reaches it.
            _streakLimit = System.Math.Max(1, streakLimit);
        }

        public void Record(int patternHash, int outputHash)
        {
            // A different output restarts the streak at 1; e.g. outputs A, A, B, B, B leave a
            // streak of 3 for B.
            if (_streaks.TryGetValue(patternHash, out var existing) && existing.LastHash == outputHash)
                _streaks[patternHash] = (outputHash, existing.Streak + 1);
            else
                _streaks[patternHash] = (outputHash, 1);
        }

        public bool HasReachedLimit(int patternHash)
        {
            return _streaks.TryGetValue(patternHash, out var entry) && entry.Streak >= _streakLimit;
        }
    }
}

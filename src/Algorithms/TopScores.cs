/*
 * Adds up scores per name across Add calls and returns the names with the largest totals.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Accumulates scores by name and returns the highest totals.
    /// </summary>
    internal sealed class TopScores
    {
        private readonly Dictionary<string, double> _totals = new Dictionary<string, double>();

        public void Add(string name, double score)
        {
            // A new name starts from 0, so repeated adds accumulate.
            _totals[name] = (_totals.TryGetValue(name, out double current) ? current : 0) + score;
        }

        public List<ScoreEntry> TakeTop(int count)
        {
            var entries = new List<ScoreEntry>();
            foreach (var kv in _totals)
                entries.Add(new ScoreEntry(kv.Key, kv.Value));
            // Sorts by descending total; List.Sort is unstable, so names with equal totals can
            // come out in any order.
            entries.Sort((x, y) => y.Score.CompareTo(x.Score));
            // A count at or above the number of names returns all of them.
            if (entries.Count > count)
                entries.RemoveRange(count, entries.Count - count);
            return entries;
        }
    }
}

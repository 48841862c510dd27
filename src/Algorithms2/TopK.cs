/*
 * Keeps the highest-scoring items offered so far, up to a fixed count of at least 1, and returns
 * them sorted by descending score.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal struct ScoredItem<Payload>
    {
        public Payload Value;

        public double Score;

        public ScoredItem(Payload value, double score)
        {
            this.Value = value;
            this.Score = score;
        }
    }

    internal sealed class TopK<Payload>
    {
        private readonly List<ScoredItem<Payload>> values;

        private readonly int capacity;

        public TopK(int maxCount)
        {
            this.values = new List<ScoredItem<Payload>>();
            this.capacity = Math.Max(1, maxCount);
        }

        public void Offer(Payload value, double score)
        {
            if (this.values.Count < this.capacity)
            {
                this.values.Add(new ScoredItem<Payload>(value, score));
                return;
            }

            // Once full, finds the lowest score by a linear scan, taking the first one on ties.
            int worst = 0;
            for (int i = 1; i < this.values.Count; i++)
            {
                if (this.values[i].Score < this.values[worst].Score)
                {
                    worst = i;
                }
            }

            // Strictly greater, so an item scoring the same as the current lowest does not
            // displace it: with capacity 2 holding scores 5 and 3, offering 3 keeps both, while
            // offering 4 replaces the 3.
            if (score > this.values[worst].Score)
            {
                this.values[worst] = new ScoredItem<Payload>(value, score);
            }
        }

        public IReadOnlyList<ScoredItem<Payload>> ToSortedList()
        {
            List<ScoredItem<Payload>> copy = new List<ScoredItem<Payload>>(this.values);
            // Compares right with left to sort high to low; sorting the copy leaves the stored
            // list untouched.
            copy.Sort((left, right) => right.Score.CompareTo(left.Score));
            return copy;
        }
    }
}

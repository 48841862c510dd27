/*
 * Keeps a uniform random sample of up to capacity items from a stream of any length using
 * reservoir sampling. It uses a seeded XorShift, so the same seed and input give the same sample.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal sealed class ReservoirSampler<T>
    {
        private readonly T[] reservoir;

        private readonly int capacity;

        private int seen;

        /// <summary>
        /// Not readonly, so calls on it advance this stored generator rather than a copy.
        /// </summary>
        private XorShift random;

        public ReservoirSampler(int capacity, uint seed)
        {
            this.capacity = Math.Max(1, capacity);
            this.reservoir = new T[this.capacity];
            this.random = XorShift.Create(seed);
        }

        public void Add(T item)
        {
            if (this.seen < this.capacity)
            {
                this.reservoir[this.seen] = item;
            }
            else
            {
                // Once the reservoir is full, item n (counting from 0) replaces a random slot with
                // probability capacity / (n + 1): with capacity 2, the fifth item (n = 4) is kept
                // if the draw from 0..4 lands on 0 or 1.
                int slot = this.random.NextBelow(this.seen + 1);
                if (slot < this.capacity)
                {
                    this.reservoir[slot] = item;
                }
            }

            this.seen++;
        }

        public IReadOnlyList<T> Sample()
        {
            // If fewer items than capacity have been seen, the sample holds just those items.
            int length = Math.Min(this.seen, this.capacity);
            T[] sample = new T[length];
            Array.Copy(this.reservoir, sample, length);
            return sample;
        }

        public int Seen => this.seen;
    }
}

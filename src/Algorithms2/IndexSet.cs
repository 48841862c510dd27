/*
 * Keeps a set of integers in the range 0 to capacity - 1 using a sparse-set layout. items holds
 * the members densely in its first count slots, and positions maps each value to its slot. Values
 * outside the range are never members.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal sealed class IndexSet
    {
        private readonly int[] positions;

        private readonly int[] items;

        private int count;

        public IndexSet(int capacity)
        {
            this.positions = new int[Math.Max(0, capacity)];
            this.items = new int[Math.Max(0, capacity)];
        }

        public int Count => this.count;

        public bool Contains(int value)
        {
            if (value < 0 || value >= this.positions.Length)
            {
                return false;
            }

            // positions may hold a leftover slot from an earlier member or a Clear, so membership
            // also requires that slot to be live and to hold this very value.
            int position = this.positions[value];
            return position < this.count && this.items[position] == value;
        }

        public bool Add(int value)
        {
            if (value < 0 || value >= this.positions.Length || this.Contains(value))
            {
                return false;
            }

            this.positions[value] = this.count;
            this.items[this.count] = value;
            this.count++;
            return true;
        }

        public bool Remove(int value)
        {
            if (!this.Contains(value))
            {
                return false;
            }

            int position = this.positions[value];
            // Removal moves the last member into the freed slot: from [4, 7, 9], removing 4 gives
            // [9, 7], so member order is not kept.
            int last = this.items[this.count - 1];
            this.items[position] = last;
            this.positions[last] = position;
            this.count--;
            return true;
        }

        public void Clear()
        {
            // Old entries stay in the arrays; Contains rejects them because their slots are no
            // longer below count.
            this.count = 0;
        }

        public IReadOnlyList<int> Items()
        {
            // Returns a copy of the live members, so later changes do not show in it.
            int[] copy = new int[this.count];
            Array.Copy(this.items, copy, this.count);
            return copy;
        }
    }
}

/*
 * Moves a fixed-size window one instruction at a time over an instruction list. WindowSearch uses
 * it to find every start position in a block where a full window satisfies a predicate.
 * Consecutive windows overlap, since Advance steps by a single item rather than a whole page.
 */
using System;
using System.Collections.Generic;
using App.Core;

namespace Algorithms2
{
    internal sealed class PagedCursor
    {
        private readonly IReadOnlyList<Instruction> items;

        private readonly int pageSize;

        private int position;

        public PagedCursor(IReadOnlyList<Instruction> items, int pageSize)
        {
            this.items = items;
            // A page size below 1 becomes 1.
            this.pageSize = Math.Max(1, pageSize);
        }

        public int Position => this.position;

        /// <summary>
        /// Shorter near the end, and 0 once the position reaches the item count.
        /// </summary>
        public int CurrentPageLength => Math.Min(this.pageSize, this.items.Count - this.position);

        public bool AtEnd => this.position >= this.items.Count;

        public Instruction Get(int offset)
        {
            if (offset < 0 || offset >= this.CurrentPageLength)
            {
                // Offsets outside the current window yield null rather than an exception.
                return null;
            }

            return this.items[this.position + offset];
        }

        public bool Advance()
        {
            // Position can reach Count but never go past it; the return value tells whether a
            // window still starts inside the list.
            if (this.position + 1 > this.items.Count)
            {
                return false;
            }

            this.position++;
            return this.position < this.items.Count;
        }

        public IReadOnlyList<Instruction> CurrentPage()
        {
            List<Instruction> page = new List<Instruction>(this.CurrentPageLength);
            for (int i = 0; i < this.CurrentPageLength; i++)
            {
                page.Add(this.items[this.position + i]);
            }

            return page;
        }
    }

    internal static class WindowSearch
    {
        public static List<int> FindWindows(BasicBlock block, int windowSize, Func<IReadOnlyList<Instruction>, bool> predicate)
        {
            List<int> positions = new List<int>();
            PagedCursor cursor = new PagedCursor(block.Steps(), windowSize);
            while (!cursor.AtEnd)
            {
                // Only full windows are tested: with 5 steps and size 3, windows start at 0, 1 and
                // 2, and the 2-item window at 3 is skipped. A size of 0 or less never matches, so
                // the result is empty.
                if (cursor.CurrentPageLength == windowSize && predicate(cursor.CurrentPage()))
                {
                    positions.Add(cursor.Position);
                }

                if (!cursor.Advance())
                {
                    break;
                }
            }

            return positions;
        }
    }
}

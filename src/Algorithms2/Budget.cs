/*
 * Tracks a non-negative integer allowance that can be drawn down partly with Take, all-or-nothing
 * with TrySpend, and topped up with Refund.
 */
using System;

namespace Algorithms2
{
    internal sealed class Budget
    {
        private int remaining;

        public Budget(int amount)
        {
            this.remaining = Math.Max(0, amount);
        }

        public int Remaining => this.remaining;

        public int Take(int amount)
        {
            // Clamps to what is left: with 5 remaining, Take(8) returns 5 and leaves 0, and a
            // negative request takes nothing.
            int taken = Math.Min(Math.Max(0, amount), this.remaining);
            this.remaining -= taken;
            return taken;
        }

        public void Refund(int amount)
        {
            if (amount > 0)
            {
                this.remaining += amount;
            }
        }

        public bool TrySpend(int amount)
        {
            // Unlike Take, this either spends the whole amount or leaves the balance untouched.
            if (amount < 0 || amount > this.remaining)
            {
                return false;
            }

            this.remaining -= amount;
            return true;
        }
    }
}

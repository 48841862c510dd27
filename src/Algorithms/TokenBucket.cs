using System;

namespace Algorithms
{
    /// <summary>
    /// Token bucket — the level drains over elapsed time and a cost is
    /// accepted only while it fits under the capacity.
    /// </summary>
    internal sealed class TokenBucket
    {
        private readonly double _capacity;
        private readonly double _drainRate;
        private double _claimed;

        public TokenBucket(double capacity, double drainRate)
        {
            _capacity = Math.Max(0, capacity);
            _drainRate = Math.Max(0, drainRate);
        }

        public bool TryConsume(double cost, long elapsed)
        {
            // Drain before checking: rate 2 over elapsed 3 frees 6, never going below zero.
            _claimed = Math.Max(0, _claimed - _drainRate * elapsed);
            // A rejected cost claims nothing; a cost that exactly fills the budget is accepted.
            if ((_claimed + cost) > _capacity) return false;
            _claimed += cost;
            return true;
        }
    }
}

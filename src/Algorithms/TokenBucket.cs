using System;

namespace Algorithms
{
    /// <summary>
    /// Token bucket — the level drains over elapsed time and a cost is
    /// accepted only while it fits under the capacity.
    /// </summary>
    internal sealed class TokenBucket
    {
        private readonly double _budgetMs;
        private readonly double _costPerCallMs;
        private double _claimed;

        public TokenBucket(double budgetMs, double costPerCallMs)
        {
            _budgetMs = Math.Max(0, budgetMs);
            _costPerCallMs = Math.Max(0, costPerCallMs);
        }

        public bool TryConsume(double costs, long elapsed)
        {
            // Drain before checking: rate 2 over elapsed 3 frees 6, never going below zero.
            _claimed = Math.Max(0, _claimed - _costPerCallMs * elapsed);
            // A rejected cost claims nothing; a cost that exactly fills the budget is accepted.
            if ((_claimed + costs) > _budgetMs) return false;
            _claimed += costs;
            return true;
        }
    }
}

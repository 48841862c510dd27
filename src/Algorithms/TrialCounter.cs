/*
 * Tallies trials and successes against a success target of at least 1.
 */
using System;

namespace Algorithms
{
    /// <summary>
    /// Counts trials and successes against a success target.
    /// </summary>
    internal sealed class TrialCounter
    {
        private readonly int _target;
        private int _successes;
        private int _trials;

        public TrialCounter(int target)
        {
            _target = Math.Max(1, target);
        }

        public void Record(bool success)
        {
            _trials++;
            if (success)
                _successes++;
        }

        public bool ReachedTarget => _successes >= _target;

        /// <summary>
        /// Stays true while failures number fewer than the target or the target is met; e.g. a
        /// target of 3 after 3 failures and no successes gives false.
        /// </summary>
        public bool CanStillReachTarget => _trials - _successes < _target || ReachedTarget;
    }
}

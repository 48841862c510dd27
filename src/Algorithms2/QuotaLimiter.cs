/*
 * Counts down a per-key allowance. A key with no entry starts from the default quota, and each
 * successful TryConsume stores one less than it had.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    /// <summary>
    /// Per-key quota with a default allowance.
    /// </summary>
    internal sealed class QuotaLimiter
    {
        private readonly int _defaultQuota;
        private readonly Dictionary<string, int> _remaining = new Dictionary<string, int>();

        public QuotaLimiter(int defaultQuota)
        {
            _defaultQuota = Math.Max(0, defaultQuota);
        }

        public void SetRemaining(string key, int remaining)
        {
            // Negative values are stored as 0.
            _remaining[key] = Math.Max(0, remaining);
        }

        public bool TryConsume(string key)
        {
            if (!_remaining.TryGetValue(key, out int left))
                left = _defaultQuota;
            // An exhausted key fails without changing its stored count; e.g. with a default of 2
            // the first two calls succeed and the third fails.
            if (left <= 0)
                return false;
            _remaining[key] = left - 1;
            return true;
        }

        public int GetRemaining(string key)
        {
            return _remaining.TryGetValue(key, out int left) ? left : _defaultQuota;
        }
    }
}

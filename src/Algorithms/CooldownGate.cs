using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Allows a key again only after a number of ticks have passed.
    /// </summary>
    internal sealed class CooldownGate
    {
        private int _tick;
        private readonly Dictionary<string, int> _lastAcquired = new Dictionary<string, int>();

        public void Tick()
        {
            _tick++;
        }

        public bool TryAcquire(string key, int cooldown)
        {
            // An unseen key acts as if it was acquired at -cooldown, so a first call at tick 0
            // succeeds.
            int last = _lastAcquired.TryGetValue(key, out int value) ? value : -cooldown;
            // Cooldown 3 acquired at tick 5 is allowed again from tick 8.
            if (_tick - last < cooldown)
                return false;
            _lastAcquired[key] = _tick;
            return true;
        }
    }
}

/*
 * Keeps a weight per key and a separate set of member keys; a key can have a weight without being
 * a member, or the reverse.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Tracks a weight per key and, separately, membership of keys.
    /// </summary>
    internal sealed class WeightedMembership
    {
        private readonly Dictionary<int, int> _weights = new Dictionary<int, int>();
        private readonly HashSet<int> _members = new HashSet<int>();

        public void SetWeight(int key, int weight)
        {
            _weights[key] = weight;
        }

        public void Add(int key)
        {
            _members.Add(key);
        }

        public void Remove(int key)
        {
            // Remove clears the key from both structures.
            _weights.Remove(key);
            _members.Remove(key);
        }

        public bool TryGet(int key, out int weight, out bool isMember)
        {
            isMember = _members.Contains(key);
            // The return value says whether a weight exists; isMember is set from the set either
            // way.
            return _weights.TryGetValue(key, out weight);
        }
    }
}

/*
 * Gives each distinct key a dense integer id in first-seen order, starting at 0; a repeated key
 * gets its existing id back.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Assigns sequential IDs to distinct keys.
    /// </summary>
    internal sealed class IdAssigner<T>
    {
        private readonly Dictionary<T, int> _ids = new Dictionary<T, int>();
        public int GetOrAssignId(T key)
        {
            if (_ids.TryGetValue(key, out int id)) return id;
            // The current count works as the next id because entries are never removed.
            int newId = _ids.Count;
            _ids[key] = newId;
            return newId;
        }
        public int Count => _ids.Count;
    }
}

/*
 * Maps string keys to lists of ints, keeping values in the order added, duplicates included.
 */
using System;
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Maps strings to the list of integers added under them.
    /// </summary>
    internal sealed class StringIndex
    {
        private readonly Dictionary<string, List<int>> _entries = new Dictionary<string, List<int>>();

        public void Add(string key, int value)
        {
            if (!_entries.TryGetValue(key, out var list))
            {
                list = new List<int>();
                _entries[key] = list;
            }
            list.Add(value);
        }

        public IReadOnlyList<int> Get(string key)
        {
            // A missing key gets an empty array rather than null; a present key returns the live
            // list, so later Adds show up in it.
            if (!_entries.TryGetValue(key, out var list))
                return Array.Empty<int>();
            return list;
        }

        /// <summary>
        /// Count is the number of distinct keys, not of values.
        /// </summary>
        public int Count => _entries.Count;
    }
}

/*
 * Wraps a HashSet of integers, exposing add, membership test and count; adding an existing key
 * changes nothing.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Simple set of integers.
    /// </summary>
    internal sealed class IntegerSet
    {
        private readonly HashSet<int> _reserved = new HashSet<int>();
        public void Add(int key) { _reserved.Add(key); }
        public bool Contains(int key) { return _reserved.Contains(key); }
        public int Count => _reserved.Count;
    }
}

/*
 * Dictionary keyed by two ints, which MakeKey combines into one long.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Map keyed by a pair of integers packed into one 64-bit key.
    /// </summary>
    internal sealed class PairKeyedMap<T>
    {
        private readonly Dictionary<long, T> _values = new Dictionary<long, T>();

        public void Set(int first, int second, T value)
        {
            _values[MakeKey(first, second)] = value;
        }

        public bool TryGet(int first, int second, out T value)
        {
            return _values.TryGetValue(MakeKey(first, second), out value);
        }

        public bool ContainsPair(int first, int second)
        {
            return _values.ContainsKey(MakeKey(first, second));
        }

        public int Count => _values.Count;

        private static long MakeKey(int first, int second)
        {
            // first fills the upper 32 bits and second the lower 32; the uint cast stops a
            // negative second from sign-extending over first, e.g. (1, -1) packs to 0x1FFFFFFFF,
            // so every distinct pair gets a distinct key.
            return (long)first << 32 | (uint)second;
        }
    }
}

/*
 * Returns one shared int array per distinct sequence of values, keyed by the comma-joined text of
 * the values.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Shares one array instance per distinct integer sequence.
    /// </summary>
    internal sealed class SequenceCache
    {
        private readonly Dictionary<string, int[]> _arrays = new Dictionary<string, int[]>();

        public int[] GetOrCreateArray(IReadOnlyList<int> values)
        {
            // The separator keeps sequences apart, e.g. [1,23] keys to "1,23" and [12,3] to
            // "12,3".
            string key = string.Join(",", values);
            if (_arrays.TryGetValue(key, out int[] cached))
                return cached;
            var array = new int[values.Count];
            for (int i = 0; i < values.Count; i++)
                array[i] = values[i];
            _arrays[key] = array;
            return array;
        }

        public int Count => _arrays.Count;
    }
}

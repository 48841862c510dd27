/*
 * Stores named double values. Set overwrites any earlier value for the name, and GetOrDefault
 * returns the caller's fallback for names never set.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Named numeric settings with a fallback value.
    /// </summary>
    internal sealed class NumericSettings
    {
        private readonly Dictionary<string, double> _values = new Dictionary<string, double>();
        public void Set(string name, double value)
        {
            _values[name] = value;
        }
        public double GetOrDefault(string name, double fallback)
        {
            return _values.TryGetValue(name, out double value) ? value : fallback;
        }
    }
}

/*
 * Keeps a sliding window of the most recent size values. It reports stable once the window is full
 * and the spread between its largest and smallest value is within the tolerance.
 */
using System;
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Reports stability once a full window of values varies by no more than a tolerance.
    /// </summary>
    internal sealed class StableWindow
    {
        private readonly int _size;
        private readonly double _tolerance;
        private readonly Queue<double> _values = new Queue<double>();

        public StableWindow(int size, double tolerance)
        {
            // The size is at least 1, and the tolerance is taken as an absolute value.
            _size = Math.Max(1, size);
            _tolerance = Math.Abs(tolerance);
        }

        public bool IsStable(double value)
        {
            _values.Enqueue(value);
            while (_values.Count > _size)
                _values.Dequeue();
            // Until size values have arrived the answer is false, however close they are.
            if (_values.Count < _size)
                return false;

            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (double v in _values)
            {
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }
            // e.g. size 3 and tolerance 0.5 with values 1.0, 1.2, 1.4 give a spread of 0.4, so the
            // third call returns true.
            return max - min <= _tolerance;
        }
    }
}

/*
 * Computes a value on first request and returns the stored result afterwards.
 */
using System;

namespace Algorithms
{
    internal struct LazyValue<T>
    {
        private T _value;
        private bool _created;

        public bool IsCreated => _created;

        public T GetOrCreate(Func<T> factory)
        {
            // As a struct, each copy tracks its own flag, so a copy taken before the first call
            // computes again.
            if (!_created)
            {
                _value = factory();
                _created = true;
            }
            return _value;
        }

        public void Reset()
        {
            // Reset makes the next call run the factory again.
            _created = false;
            _value = default(T);
        }
    }
}

/*
 * Memoizes values by key using the supplied key comparer, and builds each value with its factory
 * only on the first request for that key.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal sealed class KeyedCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> entries;

        public KeyedCache(IEqualityComparer<TKey> comparer)
        {
            this.entries = new Dictionary<TKey, TValue>(comparer);
        }

        public TValue GetOrAdd(TKey key, Func<TValue> factory)
        {
            TValue existing;
            if (this.entries.TryGetValue(key, out existing))
            {
                return existing;
            }

            // If the factory throws, nothing is stored and the next call tries again; whatever it
            // returns, including null, is cached.
            TValue created = factory();
            this.entries[key] = created;
            return created;
        }

        public int Count => this.entries.Count;

        public bool TryGet(TKey key, out TValue value)
        {
            return this.entries.TryGetValue(key, out value);
        }
    }
}

/*
 * Caches computed values per key alongside the version of an associated key in a shared
 * VersionCounter. A value is recomputed once that version has moved past the one it was stored
 * under.
 */
using System;
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Cache whose entries are recomputed when their version key has been bumped.
    /// </summary>
    internal sealed class VersionedCache<T>
    {
        private readonly Dictionary<string, Stamped<T>> _entries;
        private readonly VersionCounter _versions;

        public VersionedCache(VersionCounter versions)
        {
            _entries = new Dictionary<string, Stamped<T>>();
            _versions = versions;
        }

        public T GetOrCompute(string key, string versionKey, Func<T> compute)
        {
            long version = _versions.Current(versionKey);
            // A cached value is reused while its stamped version is at least the current one, so
            // bumping versionKey makes it stale on the next call.
            if (_entries.TryGetValue(key, out var cached) && cached.Version >= version)
                return cached.Value;
            T value = compute();
            // The version read before compute is stored, so a bump made during compute leaves the
            // entry stale and it is recomputed next time.
            _entries[key] = new Stamped<T>(value, version);
            return value;
        }
    }
}

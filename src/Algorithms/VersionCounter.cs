/*
 * Keeps a version number per string key. Unseen keys read 0, and each Bump raises the key's
 * version by one and returns it.
 */
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Per-key version numbers starting at zero.
    /// </summary>
    internal sealed class VersionCounter
    {
        private readonly Dictionary<string, long> _versions = new Dictionary<string, long>();

        public long Bump(string key)
        {
            long next = _versions.TryGetValue(key, out long current) ? current + 1 : 1;
            _versions[key] = next;
            return next;
        }

        public long Current(string key)
        {
            return _versions.TryGetValue(key, out long version) ? version : 0;
        }

        public bool IsNewerThan(string key, long version)
        {
            // True once the key has been bumped past the given version, e.g. after two bumps
            // IsNewerThan(key, 1) is true.
            return Current(key) > version;
        }
    }
}

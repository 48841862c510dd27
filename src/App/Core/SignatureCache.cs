/*
 * Caches parsed signatures by exact ordinal name up to a fixed capacity, evicting first-in
 * first-out, and counts hits and misses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Core
{
    internal sealed class SignatureCache
    {
        private readonly Dictionary<string, MethodSignature> entries = new Dictionary<string, MethodSignature>(StringComparer.Ordinal);
        private readonly Queue<string> order = new Queue<string>();
        private readonly int capacity;
        private int hits;
        private int misses;

        /// <summary>
        /// Capacity is never below 4.
        /// </summary>
        public SignatureCache(int capacity) { this.capacity = Math.Max(4, capacity); }
        public int Hits() { return hits; }
        public int Misses() { return misses; }
        public int Count() { return entries.Count; }

        public bool TryGetOrAdd(string name, out MethodSignature signature)
        {
            if (name != null && entries.TryGetValue(name, out signature)) { hits++; return true; }
            misses++;
            // A name that fails to parse, null included, counts as a miss and is not stored, so
            // each later lookup of it parses again.
            if (!SignatureParser.TryParse(name, out signature)) return false;
            while (entries.Count >= capacity && order.Count > 0) entries.Remove(order.Dequeue());
            entries[name] = signature;
            order.Enqueue(name);
            return true;
        }

        /// <summary>
        /// Depends on the capacity and on the names held in insertion order, not on the hit or miss
        /// counts.
        /// </summary>
        public int Fingerprint()
        {
            int h = capacity;
            foreach (string key in order) h = HashMixer.Combine(h, SignatureParser.HashString(key));
            return h;
        }
    }
}

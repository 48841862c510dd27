/*
 * Keeps a bounded map from int keys to a value and a cost, and evicts the entry with the smallest
 * use stamp when a new key arrives at capacity. Reads and writes both advance one shared clock and
 * restamp the entry they touch, and the hit and miss counts feed HitRate.
 */
using System.Collections.Generic;
namespace App.Analysis
{
	internal struct CacheEntry
	{
		public int Key;
		public int Value;
		public int Cost;
		public int LastUse;    // LRU stamp
		public CacheEntry(int key, int value, int cost, int lastUse) { this.Key = key; this.Value = value; this.Cost = cost; this.LastUse = lastUse; }
	}
	internal sealed class LruCache
	{
		private readonly Dictionary<int, CacheEntry> entries = new Dictionary<int, CacheEntry>();
		private readonly int capacity;
		private int clock, hits, misses;
		/// <summary>
		/// A capacity below 1 is raised to 1, so Put always has room for the new entry after one
		/// eviction.
		/// </summary>
		public LruCache(int capacity) { this.capacity = System.Math.Max(1, capacity); }
		public int Hits() { return this.hits; }
		public int Misses() { return this.misses; }
		public int Count() { return this.entries.Count; }
		// lookup updates LRU order
		public bool TryGet(int key, out CacheEntry entry)
		{
			if(entries.TryGetValue(key, out entry))
			{
				// CacheEntry is a struct, so the restamped copy must be written back or the LRU
				// order would not change.
				entry.LastUse = ++clock;
				entries[key] = entry;
				hits++;
				return true;
			}
			misses++;
			return false;
		}
		public void Put(int key, int value, int cost)
		{
			// Overwriting a key that is already present never evicts.
			if(entries.Count >= capacity && !entries.ContainsKey(key))
			{
				EvictOldest();
			}
			entries[key] = new CacheEntry(key, value, cost, ++clock);
		}
		// drops the least recently used entry to make room. Linear scan per
		// eviction.
		private void EvictOldest()
		{
			int oldestKey = 0; int oldestUse = int.MaxValue; bool found = false;
			foreach(System.Collections.Generic.KeyValuePair<int, CacheEntry> pair in entries)
			{
				if(!found || pair.Value.LastUse < oldestUse)
				{
					oldestKey = pair.Key; oldestUse = pair.Value.LastUse; found = true;
				}
			}
			if(found)
			{
				entries.Remove(oldestKey);
			}
		}
		public double HitRate()
		{
			return (hits + misses == 0) ? 0.0 : (double)(hits) / (double)(hits + misses);
		}
	}
}

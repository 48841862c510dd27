/*
 * Orders items by recency, most recent first, with a map to each item's list node so Touch can
 * move an item in constant time.
 */
using System.Collections.Generic;
using System.Linq;
namespace Core.Algorithms
{
internal sealed class LruCache<T>
{
private readonly LinkedList<T>order;
private readonly Dictionary<T,LinkedListNode<T>>nodes;
private readonly int capacity;
public LruCache(int capacity){order=new();nodes=new();this.capacity=System.Math.Max(1,capacity);}
/// <summary>
/// Evicts the oldest item only once the count has reached capacity; a capacity below 1 acts as 1.
/// </summary>
public bool TryEvictOldest(out T evicted){if(order.Count<capacity||order.Last==null){evicted=default;return false;}evicted=order.Last.Value;nodes.Remove(evicted);order.RemoveLast();return true;}
public void Touch(T item){if(nodes.TryGetValue(item,out LinkedListNode<T>existing)){order.Remove(existing);}nodes[item]=order.AddFirst(item);}}
}

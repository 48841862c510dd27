/*
 * Int-keyed map: Put overwrites, TryGet reports absence, and removing a missing key does nothing.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class KeyedStore<T>
{
private readonly Dictionary<int,T>items=new();
public void Put(int key,T value){items[key]=value;}
public bool TryGet(int key,out T value){return items.TryGetValue(key,out value);}
public void Remove(int key){items.Remove(key);}}
}

/*
 * Returns an explicitly set value when one is present, otherwise calls compute each time without
 * storing the result; Forget brings back computed lookups for a key.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class MemoizedMap<TKey,TValue>
{
private readonly Dictionary<TKey,TValue>overrides=new();
private readonly Func<TKey,TValue>compute;
public MemoizedMap(Func<TKey,TValue>compute){this.compute=compute;}
public void Set(TKey key,TValue value){overrides[key]=value;}
public void Forget(TKey key){overrides.Remove(key);}
public TValue Get(TKey key){return overrides.TryGetValue(key,out TValue value)?value:compute(key);}}
}

/*
 * Counts per key and reports when a key's count has reached the threshold, which is at least 1;
 * Reset sets a key back to zero.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class ThresholdCounter
{
private readonly int threshold;
private readonly Dictionary<string,int>counts=new();
public ThresholdCounter(int threshold){this.threshold=Math.Max(1,threshold);}
public void Increment(string key){counts[key]=counts.TryGetValue(key,out int count)?count+1:1;}
public void Reset(string key){counts.Remove(key);}
public bool ReachedThreshold(string key){return counts.TryGetValue(key,out int count)&&!(count<threshold);}}
}

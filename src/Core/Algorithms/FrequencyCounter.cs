/*
 * Counts occurrences of string keys; unseen keys report zero, and Snapshot returns a separate copy
 * that later increments do not change.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class FrequencyCounter
{
private readonly Dictionary<string,int>counts=new();
public void Increment(string key){counts[key]=counts.TryGetValue(key,out int count)?count+1:1;}
public int GetCount(string key){return counts.TryGetValue(key,out int count)?count:0;}
public IReadOnlyDictionary<string,int>Snapshot(){return new Dictionary<string,int>(counts);}}
}

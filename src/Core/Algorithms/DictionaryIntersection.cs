/*
 * Keeps the entries of the last snapshot whose key maps to an equal value in every earlier
 * snapshot.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class DictionaryIntersection
{
/// <summary>
/// E.g. {1:a,2:b} then {1:a,2:c} gives {1:a}; no snapshots give an empty map.
/// </summary>
public static Dictionary<int,T>IntersectLatest<T>(IReadOnlyList<Dictionary<int,T>>snapshots)where T:IEquatable<T>{Dictionary<int,T>common=new();if(snapshots.Count==0){return common;}foreach(KeyValuePair<int,T>entry in snapshots[snapshots.Count-1]){bool agrees=true;for(int index=snapshots.Count-2;index>=0&&agrees;index--){if(!(snapshots[index].TryGetValue(entry.Key,out T earlier)&&earlier.Equals(entry.Value))){agrees=false;}}if(agrees){common[entry.Key]=entry.Value;}}return common;}}
}

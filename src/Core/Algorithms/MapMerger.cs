/*
 * Copies the base map and lets override entries replace or add keys; neither input is modified.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class MapMerger
{
public static Dictionary<int,T>MergeMaps<T>(IReadOnlyDictionary<int,T>baseMap,IReadOnlyDictionary<int,T>overrides){Dictionary<int,T>merged=new(baseMap);foreach(KeyValuePair<int,T>entry in overrides){merged[entry.Key]=entry.Value;}return merged;}}
}

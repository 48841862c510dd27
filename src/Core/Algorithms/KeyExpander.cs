/*
 * Turns a per-cluster map into a per-member map; a member in several clusters takes the value of
 * the cluster enumerated last.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class KeyExpander
{
public static Dictionary<int,T>ExpandKeys<T>(IReadOnlyDictionary<global::Algorithms.Cluster,T>byCluster){Dictionary<int,T>expanded=new();foreach(KeyValuePair<global::Algorithms.Cluster,T>entry in byCluster){foreach(int member in entry.Key.Members){expanded[member]=entry.Value;}}return expanded;}}
}

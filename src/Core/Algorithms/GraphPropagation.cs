/*
 * Spreads seed labels breadth-first to unlabeled neighbors, so each node takes the label of the
 * first labeled node that reaches it; unreached nodes get the first seed label enumerated, and
 * stay unlabeled when there are no seeds.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class GraphPropagation
{
public static Dictionary<int,T>PropagateLabels<T>(IReadOnlyDictionary<int,T>seeds,IReadOnlyList<int>allNodes,System.Func<int,IReadOnlyList<int>>getNeighbors){Dictionary<int,T>labels=new(seeds);Queue<int>pending=new(seeds.Keys);while(pending.Count>0){int node=pending.Dequeue();T label=labels[node];foreach(int neighbor in getNeighbors(node)){if(!labels.ContainsKey(neighbor)){labels[neighbor]=label;pending.Enqueue(neighbor);}}}foreach(int remaining in allNodes){if(!labels.ContainsKey(remaining)&&seeds.Count>0){foreach(T fallback in seeds.Values){labels[remaining]=fallback;break;}}}return labels;}}
}

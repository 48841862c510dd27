/*
 * Stores directed edges between names and answers reachability with a breadth-first search.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class DependencyGraph
{
private readonly Dictionary<string,HashSet<string>>edges=new();
public void AddDependency(string from,string to){if(!edges.TryGetValue(from,out HashSet<string>targets)){targets=new();edges[from]=targets;}targets.Add(to);}
/// <summary>
/// Visited marks keep cycles from looping; a name counts as depending on itself, and a name with no
/// edges reaches only itself.
/// </summary>
public bool DependsOn(string from,string to){HashSet<string>visited=new();Queue<string>pending=new();pending.Enqueue(from);while(pending.Count>0){string current=pending.Dequeue();if(current==to){return true;}if(visited.Add(current)&&edges.TryGetValue(current,out HashSet<string>targets)){foreach(string target in targets){pending.Enqueue(target);}}}return false;}}
}

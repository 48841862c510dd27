/*
 * Applies named predicates in sequence, each stage seeing only the items that passed earlier
 * stages, and records how many each stage rejected.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class FilterPipeline<T>
{
private readonly List<(string Name,Func<T,bool>Predicate)>stages=new();
public void AddStage(string name,Func<T,bool>predicate){stages.Add((name,predicate));}
/// <summary>
/// Reusing a stage name overwrites its earlier count.
/// </summary>
public List<T>Run(IReadOnlyList<T>items,out Dictionary<string,int>rejectedCounts){rejectedCounts=new();List<T>current=new(items);foreach((string Name,Func<T,bool>Predicate)stage in stages){List<T>passed=new();int rejected=0;foreach(T item in current){if(stage.Predicate(item)){passed.Add(item);}else{rejected++;}}rejectedCounts[stage.Name]=rejected;current=passed;}return current;}}
}

using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class FilterPipeline<T>
{
private readonly List<(string Name,Func<T,bool>Predicate)>stages=new();
public void AddStage(string name,Func<T,bool>predicate){stages.Add((name,predicate));}
/// <summary>
/// Stages run in add order on survivors only, so counts exclude earlier rejections. A duplicate
/// stage name keeps the last count.
/// </summary>
public List<T>Run(IReadOnlyList<T>items,out Dictionary<string,int>rejectedCounts){rejectedCounts=new();List<T>current=new(items);foreach((string Name,Func<T,bool>Predicate)stage in stages){string name=stage.Name;Func<T,bool>predicate=stage.Predicate;List<T>passed=new();int rejected=0;foreach(T item in current){if(predicate(item)){passed.Add(item);}else{rejected++;}}rejectedCounts[name]=rejected;current=passed;}return current;}}
}

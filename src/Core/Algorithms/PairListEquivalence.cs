/*
 * Requires equal length and matching Type at each position, and maps each first-list State to the
 * second-list State seen with it, failing on any conflict.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class PairListEquivalence
{
/// <summary>
/// The map only checks one direction: [(1,5),(1,6)] against [(1,7),(1,7)] passes.
/// </summary>
public static bool AreEquivalent(IReadOnlyList<(int Type,int State)>first,IReadOnlyList<(int Type,int State)>second){if(first.Count!=second.Count){return false;}Dictionary<int,int>stateMap=new();for(int index=0;index<first.Count;index++){if(first[index].Type!=second[index].Type){return false;}if(stateMap.TryGetValue(first[index].State,out int mapped)){if(mapped!=second[index].State){return false;}}else{stateMap[first[index].State]=second[index].State;}}return true;}}
}

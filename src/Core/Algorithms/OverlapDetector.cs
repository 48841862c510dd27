/*
 * Tests whether two int lists share an element by checking the second against a hash set of the
 * first, and lists every index pair i<j of sets that share one.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class OverlapDetector
{
public static bool HasCommonElement(IReadOnlyList<int>first,IReadOnlyList<int>second){HashSet<int>seen=new(first);foreach(int element in second){if(seen.Contains(element)){return true;}}return false;}
public static List<(int First,int Second)>FindOverlappingPairs(IReadOnlyList<IReadOnlyList<int>>sets){List<(int First,int Second)>pairs=new();for(int firstIndex=0;firstIndex<sets.Count;firstIndex++){for(int secondIndex=firstIndex+1;secondIndex<sets.Count;secondIndex++){if(HasCommonElement(sets[firstIndex],sets[secondIndex])){pairs.Add((firstIndex,secondIndex));}}}return pairs;}}
}

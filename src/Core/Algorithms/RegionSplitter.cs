/*
 * Sorts the regions by start, returns them in that order, and reports the uncovered gaps between
 * them and up to totalLength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Core.Algorithms
{
internal static class RegionSplitter
{
/// <summary>
/// E.g. length 10 with (2,3) and (4,2) gives gaps (0,2) and (6,4); covered tracks the furthest end
/// reached, so overlapping regions leave no gap.
/// </summary>
public static(List<(int Start,int Length)>Regions,List<(int Start,int Length)>Gaps)SplitRegions(int totalLength,IReadOnlyList<(int Start,int Length)>regionRanges){List<(int Start,int Length)>sorted=new(regionRanges);sorted.Sort((left,right)=>left.Start.CompareTo(right.Start));List<(int Start,int Length)>regions=new();List<(int Start,int Length)>gaps=new();int covered=0;foreach((int Start,int Length)range in sorted){int start=range.Start;int length=range.Length;if(start>covered){gaps.Add((covered,start-covered));}regions.Add((start,length));covered=Math.Max(covered,start+length);}if(covered<totalLength){gaps.Add((covered,totalLength-covered));}return(regions,gaps);}}
}

/*
 * Merges an interval into the last result when it starts at or before one past that result's high
 * end, so [1,3] and [4,6] become [1,6]; only the last result is checked, so input order matters.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class RangeMerger
{
public static List<global::Algorithms.Interval>MergeAdjacent(IReadOnlyList<global::Algorithms.Interval>intervals){List<global::Algorithms.Interval>merged=new();foreach(global::Algorithms.Interval interval in intervals){if(merged.Count>0&&interval.Low<=merged[merged.Count-1].High+1){global::Algorithms.Interval last=merged[merged.Count-1];merged[merged.Count-1]=new global::Algorithms.Interval(last.Low,Math.Max(last.High,interval.High));}else{merged.Add(interval);}}return merged;}}
}

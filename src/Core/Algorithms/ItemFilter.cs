/*
 * Keeps the items whose interval does not overlap the excluded one, preserving order; an empty
 * intersection counts as no overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Core.Algorithms
{
internal static class ItemFilter
{
public static List<T>FilterOut<T>(IReadOnlyList<T>items,Func<T,global::Algorithms.Interval>getInterval,global::Algorithms.Interval excluded){List<T>kept=new();foreach(T item in items){global::Algorithms.Interval overlap=getInterval(item).Intersect(excluded);if(overlap.IsEmpty()){kept.Add(item);}}return kept;}}
}

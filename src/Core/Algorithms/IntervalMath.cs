/*
 * Adds intervals bound by bound, returning Unbounded when either is empty or a bound overflows;
 * negation swaps and negates the bounds, so [2,5] becomes [-5,-2], and an empty interval negates
 * to itself.
 */
using System;
namespace Core.Algorithms
{
internal static class IntervalMath
{
public static global::Algorithms.Interval AddIntervals(global::Algorithms.Interval left,global::Algorithms.Interval right){if(left.IsEmpty()||right.IsEmpty()){return global::Algorithms.Interval.Unbounded;}try{return checked(new global::Algorithms.Interval(left.Low+right.Low,left.High+right.High));}catch(OverflowException){return global::Algorithms.Interval.Unbounded;}}
public static global::Algorithms.Interval NegateInterval(global::Algorithms.Interval interval){return interval.IsEmpty()?interval:new global::Algorithms.Interval(-interval.High,-interval.Low);}}
}

/*
 * Picks the smallest signed width (8, 16, 32 or 64) that holds the interval's largest absolute
 * bound; an empty interval gives 0.
 */
using System;
namespace Core.Algorithms
{
internal static class BitWidth
{
public static int RequiredBits(global::Algorithms.Interval interval){if(interval.IsEmpty()){return 0;}long magnitude=Math.Max(Math.Abs(interval.Low),Math.Abs(interval.High));if(magnitude<=sbyte.MaxValue){return 8;}return magnitude<=short.MaxValue?16:(magnitude<=int.MaxValue?32:64);}}
}

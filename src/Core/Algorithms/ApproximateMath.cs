/*
 * Compares doubles with a tolerance scaled by the larger magnitude, e.g. 100 and 101 at 0.01 are
 * equal since 1 <= 1.01.
 */
using System;
namespace Core.Algorithms
{
internal static class ApproximateMath
{
public static bool IsApproximatelyEqual(double left,double right,double tolerance){double scale=Math.Max(Math.Abs(left),Math.Abs(right));if(scale==0d){return true;}return Math.Abs(left-right)<=scale*Math.Abs(tolerance);}
public static int CompareApproximately(double left,double right,double tolerance){return IsApproximatelyEqual(left,right,tolerance)?0:left.CompareTo(right);}}
}

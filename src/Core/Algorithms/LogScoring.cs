/*
 * Adds log(1+count) times weight, treating a negative count or weight as zero.
 */
using System;
namespace Core.Algorithms
{
internal static class LogScoring
{
public static double ApplyLogBonus(double score,int count,double weight){return score+Math.Log(1+Math.Max(0,count))*Math.Max(0d,weight);}}
}

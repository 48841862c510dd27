/*
 * Moves items from heavy to light one at a time while heavy's total weight exceeds light's, each
 * time choosing the move that leaves the totals closest.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class Rebalancer
{
/// <summary>
/// Stops when no single move narrows the gap: heavy {5} against an empty light list stays as it is,
/// since moving the 5 leaves a gap of 5 again.
/// </summary>
public static void Rebalance(List<int>heavy,List<int>light,Func<int,double>weight){while(true){double heavyTotal=Sum(heavy,weight);double lightTotal=Sum(light,weight);if(heavyTotal<=lightTotal){break;}int bestIndex=-1;double bestDifference=heavyTotal-lightTotal;for(int index=0;index<heavy.Count;index++){double itemWeight=weight(heavy[index]);double difference=Math.Abs(heavyTotal-itemWeight-(lightTotal+itemWeight));if(difference<bestDifference){bestDifference=difference;bestIndex=index;}}if(bestIndex<0){break;}int moved=heavy[bestIndex];heavy.RemoveAt(bestIndex);light.Add(moved);}}
private static double Sum(List<int>items,Func<int,double>weight){double total=0;foreach(int item in items){total+=weight(item);}return total;}}
}

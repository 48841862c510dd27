/*
 * Splits total into integer shares, with the first shares taking the remainder, e.g. 10 over 3
 * gives 4,3,3.
 */
using System;
namespace Core.Algorithms
{
internal static class EvenSplitter
{
public static int[]SplitEvenly(int total,int parts){int partCount=Math.Max(1,parts);int[]shares=new int[partCount];int baseShare=total/partCount;int remainder=total-(baseShare*partCount);for(int index=0;index<partCount;index++){shares[index]=baseShare+(index<remainder?1:0);}return shares;}}
}

/*
 * Average returns the total unchanged when count is zero or negative, instead of dividing.
 */
namespace Core.Algorithms
{
internal static class Averages
{
public static double Average(double total,int count){return count>0?total/count:total;}
public static bool FitsWithin(double total,int count,double extra,double limit){return Average(total,count)+extra<=limit;}}
}

/*
 * True for extension Value1 regardless of the values, else only when value exceeds limit.
 */
namespace Core.Algorithms
{
internal static class ComparisonRules
{
public static bool IsLimitReached(int value,int limit,global::Algorithms.Extension extension){return extension==global::Algorithms.Extension.Value1||value>limit;}}
}

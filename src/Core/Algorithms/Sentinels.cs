/*
 * int.MinValue marks an unset value; IsValid is true for anything else.
 */
namespace Core.Algorithms
{
internal static class Sentinels
{
public const int Sentinel=int.MinValue;
public static bool IsValid(int value){return value!=Sentinel;}}
}

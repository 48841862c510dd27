/*
 * Returns Value2 if either side is null, Value1 if the values differ and Value0 if they are equal.
 */
using System;
namespace Core.Algorithms
{
internal static class NullableComparer
{
public static Mode Compare<T>(T?left,T?right)where T:struct,IEquatable<T>{if(!left.HasValue||!right.HasValue){return Mode.Value2;}return!left.Value.Equals(right.Value)?Mode.Value1:Mode.Value0;}}
}

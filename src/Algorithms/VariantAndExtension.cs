/*
 * Declares two positionally named internal enumerations: Variant with four values and Extension
 * with three.
 */
namespace Algorithms;

internal enum Variant
{
    Value0,
    Value1,
    Value2,
    Value3
}
internal enum Extension
{
    Value0,
    Value1,
    Value2
}

/*
 * Declares two positionally named internal enumerations: Step with three values and Code with
 * four.
 */
using Microsoft.CodeAnalysis;

namespace App.Analysis;

internal enum Step
{
    Value0,
    Value1,
    Value2
}
internal enum Code
{
    Value0,
    Value1,
    Value2,
    Value3
}

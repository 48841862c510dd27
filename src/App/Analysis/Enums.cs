/*
 * Declares three internal enumerations with positional member names, each starting at zero: Grade
 * with five values, and Source and Target with three each.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Alvadex.Compiler.Udon;

namespace App.Analysis;

internal enum Grade
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4
}
internal enum Source
{
    Value0,
    Value1,
    Value2
}
internal enum Target
{
    Value0,
    Value1,
    Value2
}

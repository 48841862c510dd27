/*
 * Declares nine internal enumerations whose members are named only by position, so each value
 * equals its index from zero. Kind has three members, Phase five, Stage fourteen, Level six, Flag
 * two, Scope2 six, Role ten, Channel five and Tier ten.
 */
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Alvadex.Compiler.Udon;

namespace App.Core;

internal enum Kind
{
    Value0,
    Value1,
    Value2
}
internal enum Phase
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4
}
internal enum Stage
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4,
    Value5,
    Value6,
    Value7,
    Value8,
    Value9,
    Value10,
    Value11,
    Value12,
    Value13
}
internal enum Level
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4,
    Value5
}
internal enum Flag
{
    Value0,
    Value1
}
internal enum Scope2
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4,
    Value5
}
internal enum Role
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4,
    Value5,
    Value6,
    Value7,
    Value8,
    Value9
}
internal enum Channel
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4
}
internal enum Tier
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4,
    Value5,
    Value6,
    Value7,
    Value8,
    Value9
}

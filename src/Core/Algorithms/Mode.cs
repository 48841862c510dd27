/*
 * Declares the internal enumeration Mode, with three positionally named values numbered zero
 * through two.
 */
using System.Runtime.CompilerServices;
using Alvadex.Compiler.Udon;

namespace Core.Algorithms;

internal enum Mode
{
    Value0,
    Value1,
    Value2
}

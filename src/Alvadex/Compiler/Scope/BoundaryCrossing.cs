using Microsoft.CodeAnalysis;
using Alvadex.Compiler.Diagnostics;

namespace Alvadex.Compiler.Scope
{
    /// <summary>
    /// One edge from code that compiles into a type declared only in excluded sources, at the first
    /// place it was seen.
    /// </summary>
    public sealed class BoundaryCrossing
    {
        public BoundaryCrossing(INamedTypeSymbol from, INamedTypeSymbol to, SourceLocation location, string reason)
        {
            From = from;
            To = to;
            Location = location;
            Message = $"'{from.ToDisplayString()}' uses '{to.ToDisplayString()}', which is excluded from compilation ({reason}). " +
                "Compiled code cannot reach excluded code: stop excluding it, or remove the use.";
        }

        public INamedTypeSymbol From { get; }
        public INamedTypeSymbol To { get; }
        public SourceLocation Location { get; }

        /// <summary>The UDN0008 text.</summary>
        public string Message { get; }
    }
}

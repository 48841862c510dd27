using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Alvadex.Compiler.Scope
{
    /// <summary>The source types reached from one entry script.</summary>
    public sealed class RootClosure
    {
        /// <summary>The entry script.</summary>
        public INamedTypeSymbol Root { get; }

        /// <summary>The reachable source types.</summary>
        public IReadOnlyList<INamedTypeSymbol> Reached { get; }

        /// <summary>
        /// Reached is held as passed, so later changes the caller makes to that list show through.
        /// </summary>
        public RootClosure(INamedTypeSymbol root, IReadOnlyList<INamedTypeSymbol> reached)
        {
            Root = root;
            Reached = reached;
        }
    }
}

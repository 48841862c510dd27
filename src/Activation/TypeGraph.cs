using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Alvadex.Compiler.Scope;

namespace Activation
{
    /// <summary>
    /// Numbers the compilation's declared types by display name and indexes which of them implement
    /// each interface.
    /// </summary>
    internal sealed class TypeGraph
    {
        private readonly Dictionary<INamedTypeSymbol, int> ordinals = new Dictionary<INamedTypeSymbol, int>(SymbolEqualityComparer.Default);
        private readonly Dictionary<INamedTypeSymbol, List<INamedTypeSymbol>> implementors = new Dictionary<INamedTypeSymbol, List<INamedTypeSymbol>>(SymbolEqualityComparer.Default);

        /// <summary>
        /// Walks every type declaration in the compilation once; the further declarations of a
        /// partial type add nothing.
        /// </summary>
        public TypeGraph(Compilation compilation, ExcludedSources excluded)
        {
            var types = GlobalDeclarationOrder(compilation, excluded);
            // Ordinal display-name order makes ordinals and implementer lists independent of
            // syntax-tree order.
            types.Sort((a, b) => string.CompareOrdinal(a.ToDisplayString(), b.ToDisplayString()));

            // Ordinals start at 1, so 0 can mean "not a numbered type". For example, the third
            // name in order gets 3.
            for (var i = 0; i < types.Count; i++) ordinals[types[i]] = i + 1;

            foreach (var type in types)
            {
                // Abstract types and Unity behaviours still get ordinals but are never listed as
                // implementers.
                if (type.IsAbstract || BehaviourScanner.IsUnityBehaviour(type)) continue;
                // AllInterfaces includes interfaces reached through bases and other interfaces, so
                // a type is listed under each of them.
                foreach (var iface in type.AllInterfaces)
                {
                    if (!implementors.TryGetValue(iface, out var list)) implementors[iface] = list = new List<INamedTypeSymbol>();
                    list.Add(type);
                }
            }
        }

        /// <summary>Zero for anything that is not a declared type in the assembly, such as a generic instance.</summary>
        public int GetOrdinal(INamedTypeSymbol type) => ordinals.TryGetValue(type, out var n) ? n : 0;

        /// <summary>
        /// The concrete types, other than Unity behaviours, that implement <paramref name="iface"/>
        /// directly or through a base, in display-name order.
        /// </summary>
        public IReadOnlyList<INamedTypeSymbol> GetImplementers(INamedTypeSymbol iface) =>
            implementors.TryGetValue(iface, out var l) ? l : Array.Empty<INamedTypeSymbol>();

        /// <summary>
        /// Every non-interface, non-generic type declared in the compilation that is not excluded,
        /// each symbol once.
        /// </summary>
        private static List<INamedTypeSymbol> GlobalDeclarationOrder(Compilation compilation, ExcludedSources excluded)
        {
            var types = new List<INamedTypeSymbol>();
            var seen = new HashSet<INamedTypeSymbol>(SymbolEqualityComparer.Default);

            foreach (var tree in compilation.SyntaxTrees)
            {
                var model = compilation.GetSemanticModel(tree);
                foreach (var node in tree.GetRoot().DescendantNodes().OfType<TypeDeclarationSyntax>())
                {
                    // Interfaces get no ordinal. Nested classes and structs do, because
                    // DescendantNodes reaches them.
                    if (node is InterfaceDeclarationSyntax) continue;
                    if (!(model.GetDeclaredSymbol(node) is INamedTypeSymbol symbol)) continue;
                    if (symbol.TypeKind == TypeKind.Error || symbol.IsGenericType) continue;
                    if (excluded.Classify(symbol) == ExclusionState.Excluded) continue;
                    // Every declaration of a partial type yields the same symbol, so only the
                    // first one is added.
                    if (!seen.Add(symbol)) continue;
                    types.Add(symbol);
                }
            }
            return types;
        }
    }
}

/*
 * Computes the set of source types reachable from a root by a breadth-first walk over cached
 * ScanResults. It gathers their crossings and static members into collections that persist across
 * calls on the same builder. The root's source-declared base chain is seeded first. After that,
 * each dequeued type contributes its referenced types, and, when a TypeGraph is given, an
 * interface contributes its implementers. Behaviour types are recorded but not expanded.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Alvadex.Compiler.Scope;

namespace Activation
{
    internal sealed class ClosureBuilder
    {
        private readonly ScanCache cache;
        private readonly TypeGraph graph;
        private readonly List<BoundaryCrossing> crossings = new List<BoundaryCrossing>();
        /// <summary>
        /// Static members gathered from every scanned type; Symbols returns this live set, which
        /// keeps growing with each CollectReachableTypes call.
        /// </summary>
        private readonly HashSet<ISymbol> symbols = new HashSet<ISymbol>(SymbolEqualityComparer.Default);

        public IReadOnlyCollection<ISymbol> Symbols()
        {
            return this.symbols;
        }

        public IReadOnlyList<BoundaryCrossing> Crossings()
        {
            return this.crossings;
        }

        public ClosureBuilder(ScanCache cache, TypeGraph graph = null)
        {
            this.cache = cache;
            this.graph = graph;
        }

        public IReadOnlyCollection<INamedTypeSymbol> CollectReachableTypes(INamedTypeSymbol root)
        {
            HashSet<INamedTypeSymbol> reached = new HashSet<INamedTypeSymbol>(SymbolEqualityComparer.Default);
            Queue<INamedTypeSymbol> pending = new Queue<INamedTypeSymbol>();
            reached.Add(root);
            pending.Enqueue(root);
            // The base chain stops at the first base without source, so library bases and
            // everything above them are never scanned.
            for (INamedTypeSymbol baseType = root.BaseType; baseType != null && baseType.DeclaringSyntaxReferences.Length > 0; baseType = baseType.BaseType)
            {
                if (reached.Add(baseType))
                {
                    pending.Enqueue(baseType);
                }
            }

            while (pending.Count > 0)
            {
                INamedTypeSymbol current = pending.Dequeue();
                ScanResult scan = this.cache.Get(current);
                foreach (BoundaryCrossing crossing in scan.Crossings())
                {
                    this.AddCrossing(crossing);
                }

                foreach (INamedTypeSymbol referenced in scan.ReferencedTypes())
                {
                    Include(referenced, reached, pending);
                }

                foreach (ISymbol member in scan.StaticMembers())
                {
                    this.symbols.Add(member);
                }

                // An interface reaches its implementers only when a graph was supplied; without
                // one, interfaces lead nowhere further.
                if (current.TypeKind == TypeKind.Interface)
                {
                    if (this.graph != null)
                    {
                        foreach (INamedTypeSymbol implementer in this.graph.GetImplementers(current))
                        {
                            Include(implementer, reached, pending);
                        }
                    }
                }
            }

            // The root is removed, but its source base types stay in the result.
            reached.Remove(root);
            return reached;
        }

        private static void Include(INamedTypeSymbol type, HashSet<INamedTypeSymbol> reached, Queue<INamedTypeSymbol> pending)
        {
            // Adding to reached before the behaviour check means a behaviour type appears in the
            // result even though it is never dequeued.
            if (!reached.Add(type))
            {
                return;
            }

            // Behaviour types are not enqueued, so their own references, crossings and static
            // members are not followed from here.
            if (BehaviourScanner.IsUnityBehaviour(type))
            {
                return;
            }

            pending.Enqueue(type);
        }

        private void AddCrossing(BoundaryCrossing crossing)
        {
            // Crossings are unique per From and To pair; the first one seen keeps its location and
            // reason, checked by linear scan.
            foreach (BoundaryCrossing existing in this.crossings)
            {
                if (!SymbolEqualityComparer.Default.Equals(existing.From, crossing.From))
                {
                    continue;
                }

                if (!SymbolEqualityComparer.Default.Equals(existing.To, crossing.To))
                {
                    continue;
                }

                return;
            }

            this.crossings.Add(crossing);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Alvadex.Compiler.Diagnostics;
using Activation;

namespace Alvadex.Compiler.Scope
{
    /// <summary>
    /// What gets compiled: every root type and every type reachable from one, what stays out, and each edge
    /// from compiled code into code that doesn't compile.
    ///
    /// Each root gets its own closure. Closures overlap by design; a type reached from two roots is one type,
    /// not two.
    /// </summary>
    public sealed class CompilationScope
    {
        /// <summary>One entry per root type, ordered by the root's name.</summary>
        public IReadOnlyList<RootClosure> Roots { get; }

        /// <summary>
        /// Every root and every type a root reaches, each once, ordered by name.
        /// </summary>
        public IReadOnlyList<INamedTypeSymbol> Compiled { get; }

        /// <summary>
        /// Behaviour types that no root reaches and that are not wholly excluded, ordered by name.
        /// </summary>
        public IReadOnlyList<INamedTypeSymbol> NotCompiled { get; }

        /// <summary>
        /// Only types whose every declaration is in an excluded file. A partly excluded type is
        /// never listed here.
        /// </summary>
        public IReadOnlyList<INamedTypeSymbol> Excluded { get; }

        /// <summary>
        /// Every edge from code that compiles to code that doesn't, once per source and target type, ordered by
        /// their names. Each one is reported as UDN0008.
        /// </summary>
        public IReadOnlyList<BoundaryCrossing> Crossings { get; }

        /// <summary>
        /// UDN0009 errors come before the UDN0008 ones, which follow the order of Crossings.
        /// </summary>
        public IReadOnlyList<Alvadex.Compiler.Diagnostics.Diagnostic> Diagnostics { get; }

        private CompilationScope(IReadOnlyList<RootClosure> roots, IReadOnlyList<INamedTypeSymbol> compiled, IReadOnlyList<INamedTypeSymbol> notCompiled, IReadOnlyList<INamedTypeSymbol> excluded, IReadOnlyList<BoundaryCrossing> crossings, IReadOnlyList<Alvadex.Compiler.Diagnostics.Diagnostic> diagnostics)
        {
            Roots = roots;
            Compiled = compiled;
            NotCompiled = notCompiled;
            Excluded = excluded;
            Crossings = crossings;
            Diagnostics = diagnostics;
        }

        public static CompilationScope Compute(
            Compilation compilation,
            RootRule rule,
            ExcludedSources excluded = null)
        {
            if (compilation == null)
            {
                // Reaching for an environment-global compilation when one wasn't passed is the bug this
                // parameter exists to prevent, so it fails here rather than "working".
                throw new ArgumentNullException(nameof(compilation));
            }
            if (rule == null)
            {
                throw new ArgumentNullException(nameof(rule));
            }

            var diagnostics = new DiagnosticBag();
            // A null set means nothing is excluded.
            var excludes = excluded ?? ExcludedSources.None;
            var compiledBases = BehaviourScanner.ResolveRootTypes(compilation, rule.RootBaseTypes, diagnostics);
            var foreignBases = BehaviourScanner.ResolveRootTypes(compilation, rule.ForeignBaseTypes, null);
            var types = BehaviourScanner.FindBehaviourTypes(compilation).ToArray();

            // A type only partly excluded can be neither compiled nor left out.
            foreach (var partial in types.Where(t => excludes.Classify(t) == ExclusionState.Split))
            {
                diagnostics.AddError(
                    "UDN0009",
                    $"'{BehaviourScanner.GetFullName(partial)}' is a partial type with some of its declarations excluded and some not, which has no answer: compiling it pulls in code the project asked to leave out. Exclude all of it or none of it.",
                    LocationOf(partial)
                );
            }

            // Resolved once, so every root's reach is read from rather than re-derived per root.
            var edges = new ScanCache(compilation, excludes);
            var crossings = new List<BoundaryCrossing>();
            // Roots are walked in ordinal name order. When two roots find the same crossing, the
            // first root in that order supplies the message and location that are kept.
            var roots = types
                .Where(t => IsCompiled(t, compiledBases, foreignBases, excludes))
                .OrderBy(BehaviourScanner.GetFullName, StringComparer.Ordinal)
                .Select(t => Compute(edges, t, crossings))
                .ToArray();

            // Roots are added explicitly because Reached need not contain its own root. Distinct
            // under SymbolEqualityComparer keeps a type reached from several roots to one entry.
            var compiled = BehaviourScanner.SortByName(roots.SelectMany(r => r.Reached).Concat(roots.Select(r => r.Root)).Distinct(SymbolEqualityComparer.Default).Cast<INamedTypeSymbol>());
            var excludedTypes = BehaviourScanner.SortByName(types.Where(t => excludes.Classify(t) == ExclusionState.Excluded));
            // Contains is a linear scan, so this grows with types × compiled.
            var notCompiled = BehaviourScanner.SortByName(types
                .Where(t => compiledBases.Any(b => BehaviourScanner.InheritsFromType(t, b)))
                .Where(t => !compiled.Contains(t, SymbolEqualityComparer.Default))
                .Where(t => !excludedTypes.Contains(t, SymbolEqualityComparer.Default)));
            // Sorted only after every root has been walked, so the report order doesn't depend on
            // which root found a crossing.
            var reported = crossings
                .OrderBy(c => BehaviourScanner.GetFullName(c.From), StringComparer.Ordinal)
                .ThenBy(c => BehaviourScanner.GetFullName(c.To), StringComparer.Ordinal)
                .ToArray();
            foreach (var crossing in reported)
            {
                diagnostics.AddError("UDN0008", crossing.Message, crossing.Location);
            }

            return new CompilationScope(roots, compiled, notCompiled, excludedTypes, reported, diagnostics.Snapshot());
        }

        /// <summary>
        /// Adds this root's crossings to the shared list, dropping any whose From and To pair is
        /// already there.
        /// </summary>
        private static RootClosure Compute(ScanCache edges, INamedTypeSymbol root, List<BoundaryCrossing> crossings)
        {
            // Each root gets a fresh walker, so one root's visited types never hide a type from
            // another root's closure.
            var reach = new ClosureBuilder(edges, null);
            var reached = BehaviourScanner.SortByName(reach.CollectReachableTypes(root));
            foreach (var crossing in reach.Crossings())
            {
                if (!crossings.Any(c => SymbolEqualityComparer.Default.Equals(c.From, crossing.From) && SymbolEqualityComparer.Default.Equals(c.To, crossing.To)))
                {
                    crossings.Add(crossing);
                }
            }
            return new RootClosure(root, reached);
        }

        private static SourceLocation LocationOf(INamedTypeSymbol type)
        {
            // Types from metadata have no declaration to point at.
            if (type.DeclaringSyntaxReferences.Length == 0)
            {
                return SourceLocation.None;
            }
            var span = type.DeclaringSyntaxReferences[0].GetSyntax().GetLocation().GetLineSpan();
            return new SourceLocation(span.Path, span.StartLinePosition.Line + 1, span.StartLinePosition.Character + 1);
        }

        private static bool IsCompiled(
            INamedTypeSymbol type,
            IReadOnlyList<INamedTypeSymbol> rootBaseTypes,
            IReadOnlyList<INamedTypeSymbol> foreignBaseTypes,
            ExcludedSources excluded)
        {
            // Abstract and generic aren't roots (deciding to or not to is the author's call, and a definition
            // with unbound type parameters has no layout or methods to emit), but they're still reached below.
            if (type.IsAbstract || type.IsGenericType || type.ContainingType != null || excluded.Classify(type) == ExclusionState.Excluded)
            {
                // Nested types and wholly excluded types are never roots either.
                return false;
            }
            // A foreign base wins over a root base.
            if (foreignBaseTypes.Any(b => BehaviourScanner.InheritsFromTypeChain(type, b)))
            {
                return false;
            }
            return rootBaseTypes.Any(b => BehaviourScanner.InheritsFromType(type, b));
        }
    }
}

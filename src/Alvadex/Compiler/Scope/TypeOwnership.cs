/*
 * Decides, for each behaviour type in a compilation that descends from a RootRule root, whether
 * Alvadex or another compiler owns it and whether Alvadex would build a program asset for it.
 * Compute resolves the root and foreign base names, filters the scanned behaviour types down to
 * those under a root, sorts them by name and classifies each with ClassifyOne. The report keeps
 * one TypeOwnership per type with its reason, and its properties are filters over that list.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Alvadex.Compiler.Diagnostics;
using Activation;
using Diagnostic = Alvadex.Compiler.Diagnostics.Diagnostic;

namespace Alvadex.Compiler.Scope
{
    /// <summary>
    /// Who owns one behaviour type, and why.
    /// </summary>
    public sealed class TypeOwnership
    {
        /// <param name="type">The behaviour type.</param>
        /// <param name="owner">Who owns it.</param>
        /// <param name="becomesAAlvadexProgram">Whether Alvadex would build a program asset for it.</param>
        /// <param name="reason">The user-facing explanation.</param>
        public TypeOwnership(INamedTypeSymbol type, ProgramOwner owner, bool becomesAAlvadexProgram, string reason)
        {
            Type = type;
            Owner = owner;
            BecomesAAlvadexProgram = becomesAAlvadexProgram;
            Reason = reason;
        }

        public INamedTypeSymbol Type { get; }
        public ProgramOwner Owner { get; }
        public bool BecomesAAlvadexProgram { get; }
        public string Reason { get; }
    }

    public sealed class OwnershipReport
    {
        public IReadOnlyList<TypeOwnership> Behaviours { get; }
        public IReadOnlyList<Diagnostic> Diagnostics { get; }

        public IEnumerable<TypeOwnership> Ours => Behaviours.Where(o => o.Owner == ProgramOwner.Alvadex);
        public IEnumerable<TypeOwnership> Theirs => Behaviours.Where(o => o.Owner == ProgramOwner.AnotherCompiler);
        /// <summary>
        /// Only Alvadex-owned types are ever built with true, so Programs is always a subset of
        /// Ours.
        /// </summary>
        public IEnumerable<TypeOwnership> Programs => Behaviours.Where(o => o.BecomesAAlvadexProgram);

        /// <summary>
        /// Alvadex-rooted but not given a program asset.
        /// </summary>
        public IEnumerable<TypeOwnership> OursWithoutAProgram => Behaviours.Where(o => o.Owner == ProgramOwner.Alvadex && !o.BecomesAAlvadexProgram);

        private OwnershipReport(IReadOnlyList<TypeOwnership> behaviours, IReadOnlyList<Diagnostic> diagnostics)
        {
            Behaviours = behaviours;
            Diagnostics = diagnostics;
        }

        /// <summary>
        /// Pure over the compilation and the rule; behaviours come back sorted by name.
        /// </summary>
        public static OwnershipReport Compute(Compilation compilation, RootRule rule)
        {
            if (compilation == null) throw new System.ArgumentNullException(nameof(compilation));
            if (rule == null) throw new System.ArgumentNullException(nameof(rule));

            var diagnostics = new DiagnosticBag();
            var roots = BehaviourScanner.ResolveRootTypes(compilation, rule.RootBaseTypes, diagnostics);
            // Root resolution writes into the report's diagnostic bag. Foreign resolution gets
            // null instead, so nothing it might report reaches Diagnostics.
            var foreign = BehaviourScanner.ResolveRootTypes(compilation, rule.ForeignBaseTypes, null);

            // Sorting happens before classification, so Behaviours keeps name order. Types under
            // no root are dropped here and never appear in the report at all.
            var behaviours = BehaviourScanner.SortByName(BehaviourScanner.FindBehaviourTypes(compilation)
                    .Where(t => IsOrDerivesFrom(t, roots)))
                .Select(t => ClassifyOne(t, foreign))
                .ToArray();

            return new OwnershipReport(behaviours, diagnostics.Snapshot());
        }

        private static bool IsOrDerivesFrom(INamedTypeSymbol type, IReadOnlyList<INamedTypeSymbol> roots)
        {
            foreach (var root in roots) if (BehaviourScanner.InheritsFromType(type, root)) return true;
            return false;
        }

        private static TypeOwnership ClassifyOne(INamedTypeSymbol type, IReadOnlyList<INamedTypeSymbol> foreign)
        {
            // The foreign check runs first, so a type under a foreign base belongs to another
            // compiler even when it is also abstract, generic or nested. With several foreign
            // bases, the first one in the rule's order supplies the reason.
            foreach (var otherBase in foreign)
            {
                if (BehaviourScanner.InheritsFromTypeChain(type, otherBase))
                {
                    return new TypeOwnership(type, ProgramOwner.AnotherCompiler, false,
                        "is or derives from " + BehaviourScanner.GetFullName(otherBase) + ", which another compiler owns");
                }
            }

            // The remaining checks all keep Alvadex ownership and differ only in the reason. Their
            // order decides which reason shows, so an abstract generic type is reported as
            // abstract.
            if (type.IsAbstract) return new TypeOwnership(type, ProgramOwner.Alvadex, false, "abstract, so it cannot be put on a GameObject");
            if (type.IsGenericType) return new TypeOwnership(type, ProgramOwner.Alvadex, false, "generic, so Unity refuses to put it on a GameObject");
            // Nested types stay Alvadex's but never become programs.
            if (type.ContainingType != null) return new TypeOwnership(type, ProgramOwner.Alvadex, false, "nested, so Unity creates no MonoScript for it and a program asset has nothing to key to");

            // Only a concrete, non-generic, top-level type that is under a root and under no
            // foreign base gets a program asset.
            return new TypeOwnership(type, ProgramOwner.Alvadex, true, "a behaviour no other compiler owns");
        }
    }
}

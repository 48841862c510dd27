/*
 * Walks everything one source type touches, through its base type, interfaces, member signatures
 * and the syntax of every member declaration, and records the results into a shared ScanResult.
 * Scan starts the walk, and ScanDeclarations feeds each symbol and type found in the syntax into
 * Visit, which reduces arrays, pointers, type parameters and members to the named types they use.
 * Source-declared types go to ReferencedTypes, or to Crossings when ExcludedSources marks them
 * Excluded. The walk also follows two other paths. It enters the bodies of generic methods whose
 * type arguments are concrete, and it enters static members declared on other behaviour types. The
 * substitution field is swapped for each nested scan and restored afterwards, so type parameters
 * always resolve against the declaration being read.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Scope;

namespace Activation
{
    internal sealed class BoundaryScanner
    {
        private readonly Compilation compilation;
        private readonly ExcludedSources excluded;
        private readonly INamedTypeSymbol type;
        private readonly ScanResult result;
        /// <summary>
        /// Holds constructed types, so List&lt;A&gt; and List&lt;B&gt; are listed separately; it
        /// only keeps ReferencedTypes free of duplicates from this scanner.
        /// </summary>
        private readonly HashSet<INamedTypeSymbol> referenced = new HashSet<INamedTypeSymbol>(SymbolEqualityComparer.Default);
        /// <summary>
        /// Holds crossing targets, so each excluded type is reported once, at the first location
        /// that reached it.
        /// </summary>
        private readonly HashSet<INamedTypeSymbol> crossed = new HashSet<INamedTypeSymbol>(SymbolEqualityComparer.Default);
        /// <summary>
        /// Keyed by the constructed method, so one generic method is rescanned for each distinct
        /// set of type arguments, but never twice for the same set.
        /// </summary>
        private readonly HashSet<IMethodSymbol> visitedMethods = new HashSet<IMethodSymbol>(SymbolEqualityComparer.Default);
        private readonly HashSet<ISymbol> visitedStatics = new HashSet<ISymbol>(SymbolEqualityComparer.Default);
        /// <summary>
        /// Counts nested generic-method scans in VisitMethodBody; a call made while depth is 9 is
        /// refused, so at most nine levels are entered.
        /// </summary>
        private int depth;
        private GenericSubstitution substitution = GenericSubstitution.Empty;

        public BoundaryScanner(Compilation compilation, ExcludedSources excluded, INamedTypeSymbol type, ScanResult result)
        {
            this.compilation = compilation;
            this.excluded = excluded;
            this.type = type;
            this.result = result;
        }

        public void Scan()
        {
            // Base type and interfaces have no syntax node of their own, so they are attributed to
            // the type's first source location, or SourceLocation.None.
            SourceLocation location = FirstSourceLocation(this.type);
            // Maps the scanned type's own type parameters before anything is visited; a later
            // Visit of a type parameter depends on this.
            this.substitution = GenericSubstitution.Create(this.compilation, this.type);
            this.Visit(this.type.BaseType, location);
            foreach (INamedTypeSymbol face in this.type.Interfaces)
            {
                this.Visit(face, location);
            }

            foreach (ISymbol member in this.type.GetMembers())
            {
                // Nested types are not walked as members of this type.
                if (member is INamedTypeSymbol)
                {
                    continue;
                }

                this.Visit(member, FirstSourceLocation(member));
                this.ScanDeclarations(member);
            }
        }

        private void ScanDeclarations(ISymbol symbol)
        {
            foreach (SyntaxReference reference in symbol.DeclaringSyntaxReferences)
            {
                SyntaxNode syntax = reference.GetSyntax();
                SemanticModel model = this.compilation.GetSemanticModel(syntax.SyntaxTree);
                // The predicate stops descent into attribute lists, but the list node itself is
                // still yielded, which is why the check below skips it.
                foreach (SyntaxNode node in syntax.DescendantNodesAndSelf(child => !IsAttributeList(child)))
                {
                    if (IsAttributeList(node))
                    {
                        continue;
                    }

                    SourceLocation location = LocationOf(node);
                    this.Visit(model.GetSymbolInfo(node).Symbol, location);
                    this.Visit(model.GetTypeInfo(node).Type, location);
                    // A deconstructing assignment such as (a, b) = x calls a Deconstruct method
                    // that is read through GetDeconstructionInfo, so it is visited explicitly
                    // here.
                    if (node is AssignmentExpressionSyntax assignment && (assignment.Left is TupleExpressionSyntax || assignment.Left is DeclarationExpressionSyntax))
                    {
                        this.Visit(model.GetDeconstructionInfo(assignment).Method, location);
                    }

                    // A positional pattern such as x is P(var a, var b) may also call a
                    // Deconstruct method, exposed through the pattern operation's
                    // DeconstructSymbol.
                    if (node is RecursivePatternSyntax && model.GetOperation(node) is IRecursivePatternOperation)
                    {
                        this.Visit(((IRecursivePatternOperation)model.GetOperation(node)).DeconstructSymbol, location);
                    }
                }
            }
        }

        private static bool IsAttributeList(SyntaxNode node)
        {
            return node is AttributeListSyntax;
        }

        /// <summary>
        /// Null and any symbol kind not listed below fall through every check and record nothing.
        /// </summary>
        private void Visit(ISymbol symbol, SourceLocation location)
        {
            if (symbol is IArrayTypeSymbol)
            {
                this.Visit(((IArrayTypeSymbol)symbol).ElementType, location);
                return;
            }

            if (symbol is IPointerTypeSymbol)
            {
                this.Visit(((IPointerTypeSymbol)symbol).PointedAtType, location);
                return;
            }

            if (symbol is ITypeParameterSymbol)
            {
                // A type parameter the substitution cannot resolve comes back as a type parameter
                // and is dropped; a resolved one is visited as its concrete type.
                ITypeSymbol substituted = this.substitution.Substitute((ITypeParameterSymbol)symbol);
                if (!(substituted is ITypeParameterSymbol))
                {
                    this.Visit(substituted, location);
                }
                return;
            }

            if (symbol is INamedTypeSymbol)
            {
                // Type arguments are visited before the type itself, so Dictionary<K, Foo> records
                // Foo even when Dictionary has no source.
                INamedTypeSymbol named = this.substitution.SubstituteNamedType((INamedTypeSymbol)symbol);
                foreach (ITypeSymbol argument in named.TypeArguments)
                {
                    this.Visit(argument, location);
                }

                this.AddType(named, location);
                return;
            }

            if (symbol is IMethodSymbol)
            {
                this.Visit(((IMethodSymbol)symbol).ContainingType, location);
                this.Visit(((IMethodSymbol)symbol).ReturnType, location);
                foreach (IParameterSymbol parameter in ((IMethodSymbol)symbol).Parameters)
                {
                    this.Visit(parameter.Type, location);
                }

                foreach (ITypeSymbol argument in ((IMethodSymbol)symbol).TypeArguments)
                {
                    this.Visit(argument, location);
                }

                // Body scanning and static-member handling come after the signature, so the
                // signature's types are always recorded even when those steps stop early.
                this.VisitMethodBody((IMethodSymbol)symbol);
                this.VisitStaticMember(symbol);
                return;
            }

            if (symbol is IFieldSymbol)
            {
                this.Visit(((IFieldSymbol)symbol).ContainingType, location);
                this.Visit(((IFieldSymbol)symbol).Type, location);
                return;
            }

            if (symbol is IPropertySymbol)
            {
                this.Visit(((IPropertySymbol)symbol).ContainingType, location);
                this.Visit(((IPropertySymbol)symbol).Type, location);
                foreach (IParameterSymbol parameter in ((IPropertySymbol)symbol).Parameters)
                {
                    this.Visit(parameter.Type, location);
                }

                this.VisitStaticMember(symbol);
                return;
            }

            if (symbol is IEventSymbol)
            {
                this.Visit(((IEventSymbol)symbol).ContainingType, location);
                this.Visit(((IEventSymbol)symbol).Type, location);
                return;
            }

            if (symbol is ILocalSymbol)
            {
                this.Visit(((ILocalSymbol)symbol).Type, location);
                return;
            }

            if (symbol is IParameterSymbol)
            {
                this.Visit(((IParameterSymbol)symbol).Type, location);
            }
        }

        private void VisitMethodBody(IMethodSymbol method)
        {
            // Reduced extension methods are mapped back to their constructed static form, so the
            // declaration scanned is the real method.
            IMethodSymbol target = this.substitution.SubstituteMethod(method);
            if (target.GetConstructedReducedFrom() is IMethodSymbol)
            {
                target = target.GetConstructedReducedFrom();
            }

            // Only generic methods whose type arguments are all concrete are entered; the body
            // then adds types that appear only after substitution.
            if (!target.IsGenericMethod || target.TypeArguments.Any(GenericSubstitution.ReferencesTypeParameter))
            {
                return;
            }

            // Methods without source, depth past 8, or a constructed method already scanned stop
            // here, which keeps recursive generic calls finite.
            if (target.OriginalDefinition.DeclaringSyntaxReferences.Length == 0 || this.depth > 8 || !this.visitedMethods.Add(target))
            {
                return;
            }

            // The substitution is replaced for the callee and restored after, so the caller's type
            // parameters resolve correctly again.
            GenericSubstitution saved = this.substitution;
            this.substitution = GenericSubstitution.Create(this.compilation, target);
            this.depth++;
            this.ScanDeclarations(target.OriginalDefinition);
            this.depth--;
            this.substitution = saved;
        }

        private void VisitStaticMember(ISymbol symbol)
        {
            if (symbol == null || !symbol.IsStatic || symbol.ContainingType == null)
            {
                return;
            }

            if (symbol is IMethodSymbol)
            {
                // Only ordinary non-generic static methods qualify; constructors, operators,
                // accessors and generic methods are left to the normal signature walk.
                if (((IMethodSymbol)symbol).IsGenericMethod || ((IMethodSymbol)symbol).MethodKind != MethodKind.Ordinary)
                {
                    return;
                }
            }

            INamedTypeSymbol owner = symbol.ContainingType.OriginalDefinition;
            // The member's owner must be non-generic, must not be the scanned type, and must pass
            // BehaviourScanner.IsUnityBehaviour.
            if (owner.IsGenericType || SymbolEqualityComparer.Default.Equals(owner, this.type.OriginalDefinition) || !BehaviourScanner.IsUnityBehaviour(owner))
            {
                return;
            }

            ISymbol definition = symbol.OriginalDefinition;
            // Keyed by the original definition, so each static member is recorded and scanned at
            // most once for this type.
            if (definition.DeclaringSyntaxReferences.Length == 0 || !this.visitedStatics.Add(definition))
            {
                return;
            }

            this.result.StaticMembers().Add(definition);
            GenericSubstitution saved = this.substitution;
            // The owner is non-generic here, so its substitution is built from the owner, not from
            // the scanned type.
            this.substitution = GenericSubstitution.Create(this.compilation, owner);
            this.ScanDeclarations(definition);
            this.substitution = saved;
        }

        private void AddType(INamedTypeSymbol named, SourceLocation location)
        {
            if (named == null || named.TypeKind == TypeKind.Error)
            {
                return;
            }

            // Types that still mention an unresolved type parameter, such as List<T>, are skipped
            // rather than recorded half-bound.
            if (GenericSubstitution.ReferencesTypeParameter(named))
            {
                return;
            }

            INamedTypeSymbol definition = named.OriginalDefinition;
            // Types with no source, such as library types, are neither referenced nor crossings.
            if (definition.DeclaringSyntaxReferences.Length == 0)
            {
                return;
            }

            // Exclusion is judged on the definition, and the crossing records the definition,
            // while the referenced list keeps the constructed type.
            if (this.excluded.Classify(definition) == ExclusionState.Excluded)
            {
                this.AddCrossing(definition, location);
                return;
            }

            if (this.referenced.Add(named))
            {
                this.result.ReferencedTypes().Add(named);
            }
        }

        private void AddCrossing(INamedTypeSymbol target, SourceLocation location)
        {
            // A type never records a crossing to itself even when it is excluded.
            if (SymbolEqualityComparer.Default.Equals(this.type, target))
            {
                return;
            }

            if (this.crossed.Add(target))
            {
                this.result.Crossings().Add(new BoundaryCrossing(this.type, target, location, this.excluded.Reason(target)));
            }
        }

        private static SourceLocation LocationOf(SyntaxNode node)
        {
            return ToSourceLocation(node.GetLocation());
        }

        private static SourceLocation FirstSourceLocation(ISymbol symbol)
        {
            foreach (Location location in symbol.Locations)
            {
                if (location.IsInSource)
                {
                    return ToSourceLocation(location);
                }
            }

            return SourceLocation.None;
        }

        private static SourceLocation ToSourceLocation(Location location)
        {
            FileLinePositionSpan span = location.GetLineSpan();
            return new SourceLocation(span.Path, span.StartLinePosition.Line + 1, span.StartLinePosition.Character + 1);
        }
    }
}

/*
 * Caches Roslyn lookups for one compilation so that analysis passes can share them across threads:
 * semantic models per syntax tree, IOperation scanners per type declaration, and implementing
 * types per interface. Each cache is a ConcurrentDictionary holding Lazy values, so a racing
 * GetOrAdd may create a spare wrapper, but the stored Lazy runs its work once. The class
 * declaration list and the concrete type list are built on first use, and the concrete types reuse
 * both that list and the semantic model cache. BuildOperationCache can fill the operation cache in
 * parallel ahead of time; otherwise GetOperations fills it on demand.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Activation
{
    /// <summary>
    /// A container to query semantic model and IOperation efficiently.
    /// </summary>
    internal sealed class CompilationIndex
    {
        readonly Compilation compilation;

        /// <summary>
        /// If two threads race on one tree, CreateSemanticModel may run twice, but only one model
        /// is stored and both callers get it.
        /// </summary>
        readonly ConcurrentDictionary<SyntaxTree, SemanticModel>
            semanticModels = new ConcurrentDictionary<SyntaxTree, SemanticModel>();

        readonly ConcurrentDictionary<TypeDeclarationSyntax, Lazy<IReadOnlyList<OperationScanner>>> operationCache =
            new ConcurrentDictionary<TypeDeclarationSyntax, Lazy<IReadOnlyList<OperationScanner>>>();

        /// <summary>
        /// SymbolEqualityComparer.Default lets equal interface symbols from separate lookups share
        /// one entry.
        /// </summary>
        readonly ConcurrentDictionary<INamedTypeSymbol, Lazy<IReadOnlyList<INamedTypeSymbol>>> implementorCache =
            new ConcurrentDictionary<INamedTypeSymbol, Lazy<IReadOnlyList<INamedTypeSymbol>>>(SymbolEqualityComparer
                .Default);

        readonly Lazy<IReadOnlyList<ClassDeclarationSyntax>> classDeclarations;
        readonly Lazy<IReadOnlyList<INamedTypeSymbol>> concreteTypes;

        public CompilationIndex(Compilation compilation)
        {
            this.compilation = compilation;
            this.classDeclarations = new Lazy<IReadOnlyList<ClassDeclarationSyntax>>(this.CollectClassDeclarations);
            this.concreteTypes = new Lazy<IReadOnlyList<INamedTypeSymbol>>(this.CollectConcreteTypes);
        }

        public SemanticModel GetSemanticModel(SyntaxTree syntaxTree)
        {
            return this.semanticModels.GetOrAdd(syntaxTree, this.CreateSemanticModel);
        }

        public IReadOnlyList<ClassDeclarationSyntax> ClassDeclarations()
        {
            return this.classDeclarations.Value;
        }

        public IReadOnlyList<INamedTypeSymbol> GetImplementors(INamedTypeSymbol interfaceType)
        {
            return this.implementorCache.GetOrAdd(interfaceType, this.CreateImplementorQuery).Value;
        }

        public void BuildOperationCache(CancellationToken ct)
        {
            var parallelOptions = new ParallelOptions { CancellationToken = ct };
            // Results are discarded, because the loop only forces each class's Lazy entry. A
            // cancelled token ends the loop with an OperationCanceledException.
            System.Threading.Tasks.Parallel.ForEach(this.ClassDeclarations(), parallelOptions, this.CacheOperations);
        }

        public IReadOnlyList<OperationScanner> GetOperations(TypeDeclarationSyntax typeDeclaration)
        {
            return this.operationCache.GetOrAdd(typeDeclaration, this.CreateOperationLoader).Value;
        }

        IReadOnlyList<OperationScanner> CollectOperations(TypeDeclarationSyntax typeDeclarationSyntax)
        {
            // Method-like members give their block or expression body. Accessors are taken from
            // anywhere beneath the members, so accessors of nested types are included while
            // methods of nested types are not.
            var bodies = typeDeclarationSyntax.Members.OfType<BaseMethodDeclarationSyntax>().Select(c => c.Body ?? (SyntaxNode)c.ExpressionBody) // null can be in body and ExpressionBody.
                .Concat(typeDeclarationSyntax.Members.SelectMany(c => c.DescendantNodes().OfType<AccessorDeclarationSyntax>()).Select(c => c.Body ?? (SyntaxNode)c.ExpressionBody));

            var result = new List<OperationScanner>();
            foreach (var body in bodies)
            {
                // Members without a body, such as abstract or partial declarations, arrive here as
                // null.
                if (body == null)
                {
                    continue;
                }

                var semanticModel = this.GetSemanticModel(body.SyntaxTree);
                var operation = semanticModel.GetOperation(body);
                // GetOperation can return null for a node that has no operation, and such nodes
                // are dropped.
                if (operation != null)
                {
                    result.Add(new OperationScanner(operation, semanticModel));
                }
            }

            return result;
        }

        IReadOnlyList<ClassDeclarationSyntax> CollectClassDeclarations()
        {
            // DescendantNodes reaches nested classes too, so each nested class gets its own entry.
            return this.compilation.SyntaxTrees.SelectMany(c =>
                    c.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>())
                .ToList();
        }

        IReadOnlyList<INamedTypeSymbol> CollectConcreteTypes()
        {
            // A partial class yields one declaration per part but a single symbol, so Distinct
            // collapses the parts into one entry. The Cast only turns the null-filtered sequence
            // into non-nullable symbols. Abstract types and types rejected by
            // BehaviourScanner.IsUnityBehaviour are left out.
            return this.ClassDeclarations().Select(this.GetDeclaredType).Where(c => c != null && !c.IsAbstract && BehaviourScanner.IsUnityBehaviour(c))
                .Distinct(SymbolEqualityComparer.Default).Cast<INamedTypeSymbol>().ToList();
        }

        INamedTypeSymbol? GetDeclaredType(ClassDeclarationSyntax classDeclaration)
        {
            return this.GetSemanticModel(classDeclaration.SyntaxTree).GetDeclaredSymbol(classDeclaration);
        }

        SemanticModel CreateSemanticModel(SyntaxTree syntaxTree)
        {
            return this.compilation.GetSemanticModel(syntaxTree);
        }

        Lazy<IReadOnlyList<INamedTypeSymbol>> CreateImplementorQuery(INamedTypeSymbol interfaceType)
        {
            return new Lazy<IReadOnlyList<INamedTypeSymbol>>(() =>
            {
                // AllInterfaces includes interfaces inherited through base types and other
                // interfaces. Ordinal name sorting gives a culture-independent order, and OrderBy
                // keeps types with the same name in concreteTypes order.
                return this.concreteTypes.Value.Where(c => c.AllInterfaces.Contains(interfaceType, SymbolEqualityComparer.Default))
                    .OrderBy(c => c.Name, System.StringComparer.Ordinal).ToList();
            });
        }

        void CacheOperations(ClassDeclarationSyntax member)
        {
            this.GetOperations(member);
        }

        Lazy<IReadOnlyList<OperationScanner>> CreateOperationLoader(TypeDeclarationSyntax memberDeclaration)
        {
            return new Lazy<IReadOnlyList<OperationScanner>>(() => this.CollectOperations(memberDeclaration));
        }
    }
}

/*
 * Finds the source-declared types of a compilation and decides which of them are behaviours. A
 * depth-first walk over the compilation's own assembly yields every named type, and two base-chain
 * walks test inheritance: one against a given symbol and one against UnityEngine.MonoBehaviour by
 * name. Configured root type names are resolved to symbols, and each one that cannot be found is
 * reported. Results can be put in a stable order by fully qualified name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Alvadex.Compiler.Diagnostics;

namespace Activation;

internal static class BehaviourScanner
{
    private const string MonoBehaviourName = "MonoBehaviour";
    private const string UnityEngineNamespace = "UnityEngine";

    public static IEnumerable<INamedTypeSymbol> FindBehaviourTypes(Compilation compilation)
    {
        // Only the assembly being compiled is walked, so types from referenced assemblies never
        // appear; compiler-synthesised types are filtered out.
        return Traverse(compilation.Assembly.GlobalNamespace)
            .Where(static type => !type.IsImplicitlyDeclared);
    }

    /// <summary>
    /// Depth-first: each type is yielded before its nested types, and all types of a namespace come
    /// before those of its child namespaces.
    /// </summary>
    private static IEnumerable<INamedTypeSymbol> Traverse(INamespaceOrTypeSymbol namespaceOrType)
    {
        foreach (var member in namespaceOrType.GetTypeMembers())
        {
            yield return member;

            foreach (var nested in Traverse(member))
            {
                yield return nested;
            }
        }

        if (namespaceOrType is INamespaceSymbol ns)
        {
            foreach (var child in ns.GetNamespaceMembers())
            {
                foreach (var type in Traverse(child))
                {
                    yield return type;
                }
            }
        }
    }

    /// <summary>
    /// Starts at the base type, so a symbol never counts as inheriting from itself.
    /// </summary>
    public static bool InheritsFromType(INamedTypeSymbol symbol, INamedTypeSymbol baseTypeSymbol)
    {
        return InheritsFromTypeChain(symbol.BaseType, baseTypeSymbol);
    }

    public static bool InheritsFromTypeChain(INamedTypeSymbol? symbol, INamedTypeSymbol baseTypeSymbol)
    {
        for (INamedTypeSymbol? current = symbol; current is not null; current = current.BaseType)
        {
            // Comparing original definitions lets a constructed generic match its definition, so
            // Base<int> in the chain matches Base<T>.
            if (SymbolEqualityComparer.Default.Equals(current.OriginalDefinition, baseTypeSymbol.OriginalDefinition))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsUnityBehaviour(ITypeSymbol? symbol)
    {
        // Types with no source declaration, such as those that exist only in metadata, are never
        // treated as behaviours.
        if (symbol is not INamedTypeSymbol named || named.DeclaringSyntaxReferences.Length == 0)
        {
            return false;
        }

        for (INamedTypeSymbol? current = named.BaseType; current is not null; current = current.BaseType)
        {
            if (IsUnityEngineMonoBehaviour(current))
            {
                return true;
            }

            // The walk stops at the first base without source, so a chain that passes through a
            // metadata-only class returns false even if that class derives from MonoBehaviour
            // further up.
            if (current.DeclaringSyntaxReferences.Length == 0)
            {
                return false;
            }
        }

        return false;
    }

    private static bool IsUnityEngineMonoBehaviour(INamedTypeSymbol symbol)
    {
        // The match is by name only: a top-level MonoBehaviour whose namespace is UnityEngine
        // sitting directly under the global namespace.
        return symbol is { Name: MonoBehaviourName, ContainingType: null } &&
               symbol.ContainingNamespace is { Name: UnityEngineNamespace } unityEngine &&
               unityEngine.ContainingNamespace?.IsGlobalNamespace is true;
    }

    /// <summary>
    /// Names are metadata names, as GetTypeByMetadataName expects. The result keeps the configured
    /// order and may be empty.
    /// </summary>
    public static IReadOnlyList<INamedTypeSymbol> ResolveRootTypes(
        Compilation compilation,
        IReadOnlyList<string> configuredRootTypes,
        DiagnosticBag? diagnostics)
    {
        var roots = new List<INamedTypeSymbol>();

        foreach (var name in configuredRootTypes)
        {
            var type = compilation.GetTypeByMetadataName(name);
            if (type is not null)
            {
                roots.Add(type);
                continue;
            }

            // An unresolved name is skipped after it is reported, and it is only reported when a
            // bag is supplied.
            diagnostics?.AddError(
                DiagnosticCodes.Udn0006,
                "Alvadex cannot find the root type '" + name + "', so nothing in this compilation can be a program. " +
                "That is a missing reference rather than a project with no behaviours in it.",
                SourceLocation.None);
        }

        return roots;
    }

    public static INamedTypeSymbol[] SortByName(IEnumerable<INamedTypeSymbol> symbols)
    {
        // Ordinal ordering of the fully qualified display string, which carries the global::
        // prefix, gives the same order on every run.
        return symbols
            .OrderBy(GetFullName, System.StringComparer.Ordinal)
            .ToArray();
    }

    public static string GetFullName(INamedTypeSymbol symbol)
    {
        return symbol.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
    }
}

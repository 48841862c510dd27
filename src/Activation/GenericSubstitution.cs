/*
 * Maps the type parameters of a generic method, and of every type enclosing it, to the type
 * arguments a constructed Roslyn symbol supplies, then rewrites types, methods, fields and
 * properties through that map. Create walks from a method to its containing type and then outward
 * through each enclosing type, collecting pairs. Substitute recurses into arrays and named types,
 * and SubstituteNamedType rebuilds nested types from their instantiated containers. The member
 * methods instantiate the containing type first, then find the matching member there by its
 * original definition. Each Substitute method returns its input unchanged when the map is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Alvadex.Compiler.Udon;

namespace Activation;

/// <summary>
/// The substitution of a generic symbol's type parameters with its type
/// arguments, applied to the types and members used inside that symbol.
/// </summary>
internal sealed class GenericSubstitution
{
    /// <summary>
    /// Has no compilation; every substituting method returns on IsEmpty before the compilation
    /// could be used.
    /// </summary>
    public static readonly GenericSubstitution Empty = new GenericSubstitution(null, new Dictionary<ITypeParameterSymbol, ITypeSymbol>(SymbolEqualityComparer.Default));

    /// <summary>
    /// Read only when Substitute builds a new array type.
    /// </summary>
    private readonly Compilation compilation;
    /// <summary>
    /// Keyed with SymbolEqualityComparer.Default, so lookups compare symbols by identity of meaning
    /// rather than by reference.
    /// </summary>
    private readonly Dictionary<ITypeParameterSymbol, ITypeSymbol> mappings;

    private GenericSubstitution(Compilation compilation, Dictionary<ITypeParameterSymbol, ITypeSymbol> mappings)
    {
        this.compilation = compilation;
        this.mappings = mappings;
    }

    /// <summary>The identity substitution - nothing to replace.</summary>
    public bool IsEmpty => mappings.Count == 0;

    /// <summary>Cache key of a substitution, ordered so equal substitutions give equal keys.</summary>
    public string BuildKey => string.Join(";", mappings
        .Select(pair => pair.Key.ToDisplayString() + "@" + pair.Key.ContainingSymbol?.ToDisplayString() + "=" + pair.Value.ToDisplayString())
        .OrderBy(key => key, System.StringComparer.Ordinal));

    /// <summary>
    /// For Outer&lt;int&gt;.Inner.M&lt;string&gt;, where M&lt;U&gt; is declared in
    /// Outer&lt;T&gt;.Inner, this yields U := string from the method, nothing from Inner, and T :=
    /// int from Outer.
    /// </summary>
    public static GenericSubstitution Create(Compilation compilation, ISymbol symbol)
    {
        var mappings = new Dictionary<ITypeParameterSymbol, ITypeSymbol>(SymbolEqualityComparer.Default);

        if (symbol is IMethodSymbol method) {
            // Keys come from the original definition, so they are the parameters that appear in
            // the declaration's body.
            AddMappings(mappings, method.OriginalDefinition.TypeParameters, method.TypeArguments);
            // The method's type parameters are recorded; from here the loop also covers the
            // enclosing types.
            symbol = method.ContainingType;
        }
        for (var type = symbol as INamedTypeSymbol; type != null; type = type.ContainingType) {
            AddMappings(mappings, type.OriginalDefinition.TypeParameters, type.TypeArguments);
        }

        // With no pairs, the shared Empty instance is returned instead of a new identity map.
        return mappings.Count == 0 ? Empty : new GenericSubstitution(compilation, mappings);
    }

    private static void AddMappings(
        Dictionary<ITypeParameterSymbol, ITypeSymbol> mappings,
        System.Collections.Generic.IReadOnlyList<ITypeParameterSymbol> parameters,
        System.Collections.Generic.IReadOnlyList<ITypeSymbol> arguments)
    {
        // Stops at the shorter list. A parameter seen again overwrites its earlier entry.
        for (int index = 0; index < parameters.Count && index < arguments.Count; index++) {
            // Leave a parameter mapped to itself alone - instantiating it is a no-op,
            // and the identity test is the fast path everywhere else.
            if (arguments[index] is ITypeParameterSymbol parameter && SymbolEqualityComparer.Default.Equals(parameter, parameters[index])) {
                continue;
            }
            mappings[parameters[index]] = arguments[index];
        }
    }

    /// <summary>Whether the type mentions a type parameter anywhere.</summary>
    public static bool ReferencesTypeParameter(ITypeSymbol type)
    {
        // For List<T[]>, the type argument T[] is an array whose element is the parameter T, so
        // the result is true.
        switch (type) {
            case ITypeParameterSymbol:
                return true;
            case IArrayTypeSymbol array:
                return ReferencesTypeParameter(array.ElementType);
            case INamedTypeSymbol named when named.TypeArguments.Any(ReferencesTypeParameter):
                return true;
            // A non-generic nested type inside Outer<T> counts through its container.
            case INamedTypeSymbol { ContainingType: { } containing }:
                return ReferencesTypeParameter(containing);
            default:
                return false;
        }
    }

    /// <summary>Name suffix of a symbol's type arguments - empty when every argument is still a type parameter.</summary>
    public static string MangleTypeArguments(ISymbol symbol)
    {
        // Argument order is outermost type first, then inner types, then the method. Each outer
        // type's arguments are prepended as the loop walks outward.
        var arguments = new List<ITypeSymbol>();
        if (symbol is IMethodSymbol method) {
            arguments.AddRange(method.TypeArguments);
            symbol = method.ContainingType;
        }
        for (var type = symbol as INamedTypeSymbol; type != null; type = type.ContainingType) {
            arguments.InsertRange(0, type.TypeArguments);
        }
        // A list with at least one concrete argument still gets a suffix, with any open parameters
        // mangled by name.
        if (arguments.Count == 0 || arguments.All(argument => argument is ITypeParameterSymbol)) {
            return string.Empty;
        }

        // Outer<int>.M<string> gives "_int_string". Every character that is not a letter or digit
        // becomes '_', so "List<int>" turns into "List_int_".
        var builder = new StringBuilder();
        foreach (var argument in arguments) {
            builder.Append('_');
            foreach (char character in argument.ToDisplayString()) {
                builder.Append(char.IsLetterOrDigit(character) ? character : '_');
            }
        }
        return builder.ToString();
    }

    public ITypeSymbol Substitute(ITypeSymbol type)
    {
        if (IsEmpty) {
            return type;
        }

        switch (type) {
            case ITypeParameterSymbol parameter:
                // A parameter with no entry in the map stays as it is.
                return mappings.TryGetValue(parameter, out var mapped) ? mapped : parameter;
            case IArrayTypeSymbol array: {
                var element = Substitute(array.ElementType);
                // The original array is kept when the element comes back as the same instance.
                // Otherwise a new array of the same rank is built.
                return element == array.ElementType ? array : compilation.CreateArrayTypeSymbol(element, array.Rank);
            }
            case INamedTypeSymbol named:
                return SubstituteNamedType(named);
            default:
                return type;
        }
    }

    /// <summary>Instantiates a named type - <c>Queue&lt;T&gt;</c> with <c>T := int</c> becomes <c>Queue&lt;int&gt;</c>.</summary>
    public INamedTypeSymbol SubstituteNamedType(INamedTypeSymbol type)
    {
        // Unbound generic types such as List<> are returned as they are.
        if (IsEmpty || type == null || type.IsUnboundGenericType) {
            return type;
        }

        var constructedFrom = type.ConstructedFrom;
        if (type.ContainingType != null) {
            var containing = SubstituteNamedType(type.ContainingType);

            // When the containing type instantiates to a different symbol, the
            // nested type is looked up by name and arity in that instantiation.
            if (!SymbolEqualityComparer.Default.Equals(containing, type.ContainingType)) {
                // The member found belongs to the instantiated container; its own type arguments
                // are still replaced below.
                constructedFrom = containing.GetTypeMembers(type.Name, type.Arity).First();
            }
        }

        // A non-generic type's result is its own definition, or the member found in the new
        // container.
        if (!type.IsGenericType) {
            return constructedFrom;
        }

        var arguments = type.TypeArguments.Select(Substitute).ToArray();
        // Records whether the type changed through its container or through any of its arguments.
        bool changed = constructedFrom != type.ConstructedFrom;
        for (int index = 0; index < arguments.Length; index++) {
            changed |= !SymbolEqualityComparer.Default.Equals(arguments[index], type.TypeArguments[index]);
        }
        if (!changed) {
            // Returns the original instance, so callers can detect "no change" by reference.
            return type;
        }
        // When every argument is the definition's own type parameter, the
        // definition itself is the result.
        if (!arguments.Select((argument, index) => argument is ITypeParameterSymbol parameter && SymbolEqualityComparer.Default.Equals(parameter, constructedFrom.TypeParameters[index])).All(matches => matches)) {
            return constructedFrom.Construct(arguments);
        }
        return constructedFrom;
    }

    /// <summary>Instantiates a bare method reference, composing with whatever substitution is in scope.</summary>
    public IMethodSymbol SubstituteMethod(IMethodSymbol method)
    {
        if (IsEmpty || method == null) {
            return method;
        }

        var result = method;
        if (method.ContainingType != null) {
            var containing = SubstituteNamedType(method.ContainingType);
            if (!SymbolEqualityComparer.Default.Equals(containing, method.ContainingType)) {
                // Matches on OriginalDefinition so overloads with the same name are told apart. If
                // no match is found, the input method is kept.
                result = containing.GetMembers(method.Name).OfType<IMethodSymbol>().FirstOrDefault(candidate => SymbolEqualityComparer.Default.Equals(candidate.OriginalDefinition, method.OriginalDefinition)) ?? method;
            }
        }

        // A non-generic method needs only its container replaced.
        if (!method.IsGenericMethod) {
            return result;
        }

        var constructedMethod = result.ConstructedFrom;
        var arguments = method.TypeArguments.Select(Substitute).ToArray();
        // When every substituted argument is the method's own parameter, the result is the open
        // definition.
        if (arguments.Select((argument, index) => argument is ITypeParameterSymbol parameter && SymbolEqualityComparer.Default.Equals(parameter, constructedMethod.TypeParameters[index])).All(matches => matches)) {
            return constructedMethod;
        }

        bool changed = result != method;
        for (int index = 0; index < arguments.Length; index++) {
            changed |= !SymbolEqualityComparer.Default.Equals(arguments[index], method.TypeArguments[index]);
        }
        // The original method is returned when neither its container nor any of its arguments
        // changed.
        return changed ? constructedMethod.Construct(arguments) : method;
    }

    /// <summary>The substitution's C# form of a field, across a generic containing type.</summary>
    public IFieldSymbol SubstituteField(IFieldSymbol field)
    {
        if (IsEmpty || field?.ContainingType == null) {
            return field;
        }
        // A field changes only through its container; fields have no type arguments of their own.
        var containing = SubstituteNamedType(field.ContainingType);
        if (SymbolEqualityComparer.Default.Equals(containing, field.ContainingType)) {
            return field;
        }
        // The field is matched in the instantiated container by its original definition, falling
        // back to the input field.
        return containing.GetMembers(field.Name).OfType<IFieldSymbol>().FirstOrDefault(candidate => SymbolEqualityComparer.Default.Equals(candidate.OriginalDefinition, field.OriginalDefinition)) ?? field;
    }

    /// <summary>The substitution's C# form of a property, across a generic containing type.</summary>
    public IPropertySymbol SubstituteProperty(IPropertySymbol property)
    {
        if (IsEmpty || property?.ContainingType == null) {
            return property;
        }
        var containing = SubstituteNamedType(property.ContainingType);
        if (SymbolEqualityComparer.Default.Equals(containing, property.ContainingType)) {
            return property;
        }
        // The property is found the same way as a field: in the instantiated container, by its
        // original definition.
        return containing.GetMembers(property.Name).OfType<IPropertySymbol>().FirstOrDefault(candidate => SymbolEqualityComparer.Default.Equals(candidate.OriginalDefinition, property.OriginalDefinition)) ?? property;
    }
}

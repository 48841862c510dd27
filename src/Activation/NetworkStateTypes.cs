using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Operations;

namespace Activation;

/// <summary>
/// What makes a type network state: a field of the networking package's Alvadex.Synced&lt;T&gt;,
/// and a behaviour that holds such a field, in itself or in a base.
/// </summary>
internal static class NetworkStateTypes
{
    private const string SyncedName = "Synced";
    private const string NetworkingNamespace = "Alvadex";

    public static bool IsSynced(this ITypeSymbol? type)
    {
        return type is INamedTypeSymbol { Name: SyncedName, Arity: 1, ContainingType: null } named &&
               named.ContainingNamespace is { Name: NetworkingNamespace } ns &&
               ns.ContainingNamespace?.IsGlobalNamespace is true;
    }

    public static bool IsNetworkStateBacked(this ITypeSymbol? type)
    {
        if (type.IsSynced())
        {
            return true;
        }

        if (!BehaviourScanner.IsUnityBehaviour(type))
        {
            return false;
        }

        for (var current = type; current != null; current = current.BaseType)
        {
            foreach (var member in current.GetMembers())
            {
                if (member is IFieldSymbol { IsStatic: false } field && field.Type.IsSynced())
                {
                    return true;
                }
            }
        }

        return false;
    }

    public static bool IsNetworkStateBackedBehaviour(this IArgumentOperation argument)
    {
        var type = argument.Value.Type;
        return BehaviourScanner.IsUnityBehaviour(type) && type.IsNetworkStateBacked();
    }

    /// <summary>A generic container of one element type, such as a list.</summary>
    public static bool IsNetworkStateBackedBehaviourContainer(this INamedTypeSymbol type)
    {
        return type.IsGenericType && type.TypeArguments.Length == 1;
    }

    /// <summary>A generic container of keys and values, such as a dictionary.</summary>
    public static bool GenericClassHasNetworkStateType(this INamedTypeSymbol type)
    {
        return type.IsGenericType && type.TypeArguments.Length == 2;
    }

    /// <summary>The type an assignment writes, when it is network state; otherwise null.</summary>
    public static ITypeSymbol? GetTargetType(this ISimpleAssignmentOperation assignment)
    {
        var type = assignment.Target.Type;
        return type.IsNetworkStateBacked() ? type : null;
    }
}

/*
 * Where network state flows in the code this program compiles: the operations CompilationIndex
 * scans in the declarations of the root, its source bases and the program's own classes that the
 * root reaches. A Synced<T> is a synced slot of its own behaviour, not a value, so one that is
 * returned, assigned, or added to a container cannot be lowered: each is an error at its location,
 * which the lowering then passes over. A behaviour with Synced fields that flows the same ways is an
 * UdonBehaviour reference like any other behaviour, and needs nothing more.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Activation;

internal sealed partial class AlvadexBehaviourCompilation
{
    /// <summary>The syntax of each reported flow, so that a declaration scanned twice reports once.</summary>
    private readonly HashSet<SyntaxNode> syncedFlows = new HashSet<SyntaxNode>();

    private void ReportSyncedFlows()
    {
        var declarations = this.ownTypes.Concat(this.reached.Where(IsObjectType))
            .SelectMany(type => type.OriginalDefinition.DeclaringSyntaxReferences)
            .Select(reference => reference.GetSyntax())
            .OfType<TypeDeclarationSyntax>()
            .Distinct();
        foreach (var scanner in declarations.SelectMany(this.usage.GetOperations))
        {
            foreach (var (returned, method) in scanner.ReturnedValues.Where(found => found.method.ReturnType.IsSynced()))
            {
                this.ReportSyncedFlow(
                    DiagnosticCodes.Udn0010,
                    returned.ReturnedValue,
                    $"'{Snippet(returned.ReturnedValue)}' is a {ShortName(method.ReturnType)}, a synced slot of its own behaviour, so '{method.Name}' cannot return it. Return its '.Value' instead.");
            }

            foreach (var (assignment, type) in scanner.Assignments.Where(found => found.Item2.IsSynced()))
            {
                this.ReportSyncedFlow(
                    DiagnosticCodes.Udn0011,
                    assignment,
                    $"'{Snippet(assignment)}' assigns a {ShortName(type)}, but a synced slot of a behaviour cannot be copied or replaced. Read or write its '.Value' instead.");
            }

            foreach (var call in scanner.GetCollectionCalls())
            {
                var type = call.GetAddedType() ?? call.GetAssignedType();
                if (type.IsSynced())
                {
                    this.ReportSyncedFlow(
                        DiagnosticCodes.Udn0012,
                        call.GetAddedValue() ?? call.GetAssignedValue(),
                        $"'{Snippet(call.GetInvocation())}' puts a {ShortName(type)} into a container, but a synced slot of a behaviour cannot be held there. Store its '.Value' instead.");
                }
            }
        }
    }

    private void ReportSyncedFlow(string code, IOperation operation, string message)
    {
        if (this.syncedFlows.Add(operation.Syntax))
        {
            this.refusals.AddError(code, message, LocationOf(operation));
        }
    }

    /// <summary>A reported flow lowers to a null slot, so that it is not reported again as an unsupported construct.</summary>
    private bool IsSyncedFlow(IOperation operation) => this.syncedFlows.Contains(operation.Syntax);

    private static string ShortName(ITypeSymbol type) => type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
}

/*
 * Turns a laid-out program into Udon assembly text. It writes a data section with one declaration
 * per parameter, then a code section with a short instruction sequence for each IR node, in the
 * program's order. Non-null defaults other than the this marker go into a separate initial heap
 * map, and exported labels become entry points. The heap size counts the parameters plus the
 * distinct extern signatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyntaxNodes;
using Alvadex.Compiler;

namespace Activation;

/// <summary>Writes the Udon assembly text and the initial heap of a laid-out program.</summary>
internal static class UdonAssemblyEmitter
{
    /// <summary>
    /// Jump target written for an EmptyNode in place of a label.
    /// </summary>
    public const string InvalidJumpTarget = "0xFFFFFFFC";

    private static string InterpolationName(Qualifier qualifier) => qualifier switch
    {
        Qualifier.Value1 => "linear",
        Qualifier.Value2 => "smooth",
        _                => "none",
    };

    private static string SyncModeName(Access access) => access switch
    {
        Access.Value1 => "Continuous",
        Access.Value2 => "Manual",
        _             => "None",
    };

    /// <summary>Creates a <see cref="UdonProgramText"/> from the program.</summary>
    public static UdonProgramText Emit(ProgramLayout program)
    {
        var sb = new StringBuilder();
        var initialHeap = new Dictionary<string, object?>(StringComparer.Ordinal);
        var entries = new List<string>();
        // A set, so an extern called many times adds one heap slot, not one per call.
        var externs = new HashSet<string>(StringComparer.Ordinal);

        // heap layout.
        sb.AppendLine(".data_start");
        foreach (var variable in program.Parameters)
        {
            if (variable.IsExported) sb.AppendLine($"    .export {variable.Name}");
            if (variable.Interpolation is { } sync) sb.AppendLine($"    .sync {variable.Name}, {InterpolationName(sync)}");
            // The this marker is declared with the literal this and kept out of the initial heap.
            // Other parameters are declared null and get their value from the heap map.
            if (variable.DefaultValue is ThisMarker) sb.AppendLine($"    {variable.Name}: %{variable.TypeName}, this");
            else
            {
                sb.AppendLine($"    {variable.Name}: %{variable.TypeName}, null");
                // Add throws if two parameters that carry defaults share a name.
                if (variable.DefaultValue is not null) initialHeap.Add(variable.Name, variable.DefaultValue);
            }
        }
        sb.AppendLine(".data_end");
        sb.AppendLine();

        // code layout.
        sb.AppendLine(".code_start");
        foreach (var node in program.Nodes)
        {
            switch (node)
            {
                case TextNode x:
                    // Entry points follow node order, and the export directive comes before the
                    // label it names.
                    if (x.IsExported) { sb.AppendLine($"    .export {x.Text}"); entries.Add(x.Text); }
                    sb.AppendLine($"    {x.Text}:");
                    break;
                case PairNode x:
                    sb.AppendLine($"        PUSH, {x.First.Name}");
                    sb.AppendLine($"        PUSH, {x.Second.Name}");
                    sb.AppendLine($"        COPY");
                    break;
                case ListNode x:
                    externs.Add(x.Name);
                    // Operands are pushed in item order before the EXTERN that consumes them.
                    foreach (var item in x.Items) sb.AppendLine($"        PUSH, {item.Name}");
                    sb.AppendLine($"        EXTERN, \"{x.Name}\"");
                    break;
                case TypedNode x:
                    sb.AppendLine($"        PUSH, {x.Condition.Name}");
                    sb.AppendLine($"        JUMP_IF_FALSE, {x.Label}");
                    break;
                case NameNode x:
                    sb.AppendLine($"        JUMP, {x.Identifier}");
                    break;
                case EmptyNode:
                    sb.AppendLine($"        JUMP, {InvalidJumpTarget}");
                    break;
                case UnaryNode x:
                    sb.AppendLine($"        PUSH, {x.Operand.Name}");
                    break;
                case ParenNode x:
                    sb.AppendLine($"        PUSH, {x.Inner.Name}");
                    sb.AppendLine($"        COPY");
                    break;
                case SpreadNode x:
                    sb.AppendLine($"        JUMP_INDIRECT, {x.Source.Name}");
                    break;
                default:
                    // every IR node has a case above; throwing is better than silent loss
                    throw new NotSupportedException($"The emitter has no case for IR node '{node.GetType().Name}'.");
            }
        }
        sb.AppendLine(".code_end");

        // Heap size example: 3 parameters and ListNodes naming externs A, A and B give 3 + 2 = 5.
        return new UdonProgramText(sb.ToString(), (uint)(program.Parameters.Count + externs.Count), initialHeap, entries, SyncModeName(program.SyncMode), program.LayoutMembers);
    }
}

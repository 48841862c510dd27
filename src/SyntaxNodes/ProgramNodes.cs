using System.Collections.Generic;
using Activation;
using Alvadex.Compiler.Udon;

namespace SyntaxNodes;

/// <summary>
/// One instruction of a laid-out program. UdonAssemblyEmitter says what each kind writes.
/// </summary>
internal abstract class NodeBase
{
}

/// <summary>PUSH First, PUSH Second, COPY: copies First into Second.</summary>
internal sealed class PairNode : NodeBase
{
    public PairNode(ValueSpec first, ValueSpec second)
    {
        First = first;
        Second = second;
    }

    public ValueSpec First { get; }

    public ValueSpec Second { get; }
}

/// <summary>PUSH each item, then EXTERN Name; a result slot, if any, is the last item.</summary>
internal sealed class ListNode : NodeBase
{
    public ListNode(string name, ValueSpec[] items)
    {
        Name = name;
        Items = items;
    }

    public string Name { get; }

    public IReadOnlyList<ValueSpec> Items { get; }
}

/// <summary>PUSH Condition, then JUMP_IF_FALSE Label.</summary>
internal sealed class TypedNode : NodeBase
{
    public TypedNode(ValueSpec condition, string label)
    {
        Condition = condition;
        Label = label;
    }

    public ValueSpec Condition { get; }

    public string Label { get; }
}

/// <summary>JUMP Identifier.</summary>
internal sealed class NameNode : NodeBase
{
    public NameNode(string identifier)
    {
        Identifier = identifier;
    }

    public string Identifier { get; }
}

/// <summary>Ends the program's run.</summary>
internal sealed class EmptyNode : NodeBase
{
}

/// <summary>PUSH Operand.</summary>
internal sealed class UnaryNode : NodeBase
{
    public UnaryNode(ValueSpec operand)
    {
        Operand = operand;
    }

    public ValueSpec Operand { get; }
}

/// <summary>PUSH Inner, COPY: pops the value under it into Inner.</summary>
internal sealed class ParenNode : NodeBase
{
    public ParenNode(ValueSpec inner)
    {
        Inner = inner;
    }

    public ValueSpec Inner { get; }
}

/// <summary>JUMP_INDIRECT Source.</summary>
internal sealed class SpreadNode : NodeBase
{
    public SpreadNode(ValueSpec source)
    {
        Source = source;
    }

    public ValueSpec Source { get; }
}

/// <summary>A label; an exported one is an entry point.</summary>
internal sealed class TextNode : NodeBase
{
    public TextNode(string text, bool isExported)
    {
        Text = text;
        IsExported = isExported;
    }

    public string Text { get; }

    public bool IsExported { get; }
}

/// <summary>
/// A compiled program before emission: its heap variables, its instructions, its sync mode and
/// the layouts of its serialized fields.
/// </summary>
internal sealed class ProgramLayout
{
    public ProgramLayout(
        List<ValueSpec> parameters,
        List<NodeBase> nodes,
        Access syncMode,
        IReadOnlyDictionary<string, LayoutMember> layoutMembers)
    {
        Parameters = parameters;
        Nodes = nodes;
        SyncMode = syncMode;
        LayoutMembers = layoutMembers;
    }

    public IReadOnlyList<ValueSpec> Parameters { get; }

    public IEnumerable<NodeBase> Nodes { get; }

    /// <summary>The sync mode: Value1 Continuous, Value2 Manual, otherwise None.</summary>
    public Access SyncMode { get; }

    public IReadOnlyDictionary<string, LayoutMember> LayoutMembers { get; }
}

/*
 * Shrinks a program's node list by removing temporary values that only pass data along. Each round
 * runs three rewrites in order: folding a list's last item into the pair that follows it,
 * forwarding single-use values to their source, and merging two adjacent pairs that chain through
 * one temporary. Every rewrite returns the names it removed and a map from each removed name to
 * the name that replaces it. Rounds repeat until none of the rewrites removes anything. The
 * removed names then drop out of the parameters, and TypeOfSymbol defaults are redirected through
 * the collected renames.
 */
using System.Collections.Generic;
using System.Linq;
using SyntaxNodes;
using Alvadex.Compiler.Udon;

namespace Activation;

internal static class ProgramOptimizer
{
    public static ProgramLayout Optimize(ProgramLayout program)
    {
        var nodes = program.Nodes.ToList();
        var removed = new HashSet<string>(System.StringComparer.Ordinal);
        var renames = new Dictionary<string, string>(System.StringComparer.Ordinal);

        // Each round that reports a removal also drops at least one node, so the loop always ends.
        var changed = true;
        while (changed)
        {
            var (folded, foldedRemoved, foldedRenames) = FoldListTail(nodes);
            var (forwarded, forwardedRemoved, forwardedRenames) = ForwardSingleUse(folded);
            var (collapsed, collapsedRemoved, collapsedRenames) = CollapsePairChains(forwarded);

            changed = foldedRemoved.Count > 0 || forwardedRemoved.Count > 0 || collapsedRemoved.Count > 0;

            removed.UnionWith(foldedRemoved);
            removed.UnionWith(forwardedRemoved);
            removed.UnionWith(collapsedRemoved);

            // A later rename for the same key overwrites an earlier one. Chains such as a→b
            // followed by b→c are resolved in RenameTypeOf.
            foreach (var rename in foldedRenames.Concat(forwardedRenames).Concat(collapsedRenames))
            {
                renames[rename.Key] = rename.Value;
            }

            nodes = collapsed;
        }

        // SyncMode and LayoutMembers are carried over unchanged; only the parameter list and the
        // nodes are rewritten.
        return new ProgramLayout(
            program.Parameters
                .Where(spec => !removed.Contains(spec.Name))
                .Select(spec => RenameTypeOf(spec, renames))
                .ToList(),
            nodes,
            program.SyncMode,
            program.LayoutMembers);
    }

    private static ValueSpec RenameTypeOf(ValueSpec spec, IReadOnlyDictionary<string, string> renames)
    {
        if (spec.DefaultValue is not TypeOfSymbol typeOf || !renames.TryGetValue(typeOf.Symbol, out var target))
        {
            return spec;
        }

        // Follows the rename chain for at most as many steps as there are entries, so a cycle
        // cannot loop forever. For example, with a→b and b→c, TypeOf(a) becomes TypeOf(c).
        var remaining = renames.Count;
        while (remaining-- > 0 && renames.TryGetValue(target, out var next))
        {
            target = next;
        }

        return new ValueSpec(spec.Name, spec.TypeName, spec.Kind, spec.IsExported, new TypeOfSymbol(target), spec.Interpolation);
    }

    /// <summary>
    /// Rewrites a ListNode directly followed by a PairNode when the list's last item is the pair's
    /// first operand. For example, list [x, t] followed by pair (t, y) becomes list [x, y], t is
    /// removed, and t is renamed to y.
    /// </summary>
    private static (List<NodeBase> Nodes, HashSet<string> Removed, Dictionary<string, string> Renames) FoldListTail(
        IReadOnlyList<NodeBase> nodes)
    {
        var uses = CountOperandUses(nodes);
        var result = new List<NodeBase>(nodes.Count);
        var removed = new HashSet<string>(System.StringComparer.Ordinal);
        var renames = new Dictionary<string, string>(System.StringComparer.Ordinal);

        var index = 0;
        while (index < nodes.Count)
        {
            if (index + 1 < nodes.Count &&
                nodes[index] is ListNode list &&
                nodes[index + 1] is PairNode pair &&
                list.Items.Count > 0)
            {
                var last = list.Items[list.Items.Count - 1];
                // A use count of exactly 2 means t appears only as the list tail and as the pair
                // source, so nothing else reads it after the pair is dropped.
                if (last != null &&
                    last.Kind == Priority.Value2 &&
                    string.Equals(last.Name, pair.First.Name, System.StringComparison.Ordinal) &&
                    string.Equals(last.TypeName, pair.Second.TypeName, System.StringComparison.Ordinal) &&
                    uses[last.Name] == 2)
                {
                    var items = list.Items.ToArray();
                    items[items.Length - 1] = pair.Second;
                    result.Add(new ListNode(list.Name, items));
                    removed.Add(last.Name);
                    renames[last.Name] = pair.Second.Name;
                    // Consumes both nodes, so the new list is not tested against the node after
                    // the pair in this pass; the next round can do that.
                    index += 2;
                    continue;
                }
            }

            result.Add(nodes[index]);
            index++;
        }

        return (result, removed, renames);
    }

    /// <summary>
    /// Finds pairs (s, v) where s has kind Value3, v has kind Value2, their type names match, and v is
    /// counted once by CountVariableUses. Each such v is replaced by s wherever it appears, and its
    /// defining pair is dropped.
    /// </summary>
    private static (List<NodeBase> Nodes, HashSet<string> Removed, Dictionary<string, string> Renames) ForwardSingleUse(
        IReadOnlyList<NodeBase> nodes)
    {
        // This count only looks at pair destinations, paren contents and list tails, unlike the
        // operand count the other rewrites use.
        var uses = CountVariableUses(nodes);
        var sources = new Dictionary<string, ValueSpec>(System.StringComparer.Ordinal);

        foreach (var node in nodes)
        {
            if (node is PairNode pair &&
                pair.First.Kind == Priority.Value3 &&
                pair.Second.Kind == Priority.Value2 &&
                string.Equals(pair.First.TypeName, pair.Second.TypeName, System.StringComparison.Ordinal) &&
                uses[pair.Second.Name] == 1)
            {
                sources[pair.Second.Name] = pair.First;
            }
        }

        // Returns fresh empty sets so the caller can tell that this pass changed nothing.
        if (sources.Count == 0)
        {
            return (
                nodes.ToList(),
                new HashSet<string>(System.StringComparer.Ordinal),
                new Dictionary<string, string>(System.StringComparer.Ordinal));
        }

        var result = new List<NodeBase>(nodes.Count);
        var renames = sources.ToDictionary(
            static entry => entry.Key,
            static entry => entry.Value.Name,
            System.StringComparer.Ordinal);

        foreach (var node in nodes)
        {
            // The pair that defined a forwarded value is dropped. Its source now sits directly in
            // every place that read the value.
            if (node is PairNode pair && pair.First.Kind == Priority.Value3 && sources.ContainsKey(pair.Second.Name))
            {
                continue;
            }

            result.Add(Substitute(node, sources));
        }

        return (result, new HashSet<string>(sources.Keys, System.StringComparer.Ordinal), renames);
    }

    /// <summary>
    /// Merges pair (a, t) followed by pair (t, b) into pair (a, b) when t has kind Value2 or
    /// Value1, all three type names agree, and t is used exactly twice, once written and once read. t
    /// is then removed and renamed to b.
    /// </summary>
    private static (List<NodeBase> Nodes, HashSet<string> Removed, Dictionary<string, string> Renames) CollapsePairChains(
        IReadOnlyList<NodeBase> nodes)
    {
        var uses = CountOperandUses(nodes);
        var result = new List<NodeBase>(nodes.Count);
        var removed = new HashSet<string>(System.StringComparer.Ordinal);
        var renames = new Dictionary<string, string>(System.StringComparer.Ordinal);

        var index = 0;
        while (index < nodes.Count)
        {
            if (index + 1 < nodes.Count &&
                nodes[index] is PairNode first &&
                nodes[index + 1] is PairNode second &&
                (first.Second.Kind == Priority.Value2 || first.Second.Kind == Priority.Value1) &&
                string.Equals(first.Second.Name, second.First.Name, System.StringComparison.Ordinal) &&
                string.Equals(first.First.TypeName, first.Second.TypeName, System.StringComparison.Ordinal) &&
                string.Equals(second.Second.TypeName, first.Second.TypeName, System.StringComparison.Ordinal) &&
                uses[first.Second.Name] == 2)
            {
                result.Add(new PairNode(first.First, second.Second));
                removed.Add(first.Second.Name);
                renames[first.Second.Name] = second.Second.Name;
                index += 2;
                continue;
            }

            result.Add(nodes[index]);
            index++;
        }

        return (result, removed, renames);
    }

    /// <summary>
    /// Rebuilds a node with every operand that is a key of sources swapped for its source spec;
    /// null operands and unlisted node kinds pass through unchanged.
    /// </summary>
    private static NodeBase Substitute(NodeBase node, IReadOnlyDictionary<string, ValueSpec> sources)
    {
        ValueSpec Resolve(ValueSpec spec)
        {
            return spec != null && sources.TryGetValue(spec.Name, out var source) ? source : spec;
        }

        switch (node)
        {
            case PairNode pair:
                return new PairNode(Resolve(pair.First), Resolve(pair.Second));
            case ListNode list:
                return new ListNode(list.Name, list.Items.Select(Resolve).ToArray());
            case TypedNode typed:
                return new TypedNode(Resolve(typed.Condition), typed.Label);
            case UnaryNode unary:
                return new UnaryNode(Resolve(unary.Operand));
            case ParenNode paren:
                return new ParenNode(Resolve(paren.Inner));
            case SpreadNode spread:
                return new SpreadNode(Resolve(spread.Source));
            default:
                return node;
        }
    }

    private static Dictionary<string, int> CountVariableUses(IReadOnlyList<NodeBase> nodes)
    {
        var counts = new Dictionary<string, int>(System.StringComparer.Ordinal);

        void Count(ValueSpec spec)
        {
            if (spec == null)
            {
                return;
            }

            counts[spec.Name] = counts.TryGetValue(spec.Name, out var count) ? count + 1 : 1;
        }

        foreach (var node in nodes)
        {
            switch (node)
            {
                case PairNode pair:
                    Count(pair.Second);
                    break;
                case ParenNode paren:
                    Count(paren.Inner);
                    break;
                case ListNode list:
                    if (list.Items.Count > 0)
                    {
                        Count(list.Items[list.Items.Count - 1]);
                    }

                    break;
            }
        }

        return counts;
    }

    /// <summary>
    /// Counts every operand position of every node kind that Substitute knows, so a name used
    /// anywhere else pushes its count above the limits the rewrites require.
    /// </summary>
    private static Dictionary<string, int> CountOperandUses(IReadOnlyList<NodeBase> nodes)
    {
        var counts = new Dictionary<string, int>(System.StringComparer.Ordinal);

        void Count(ValueSpec spec)
        {
            if (spec == null)
            {
                return;
            }

            counts[spec.Name] = counts.TryGetValue(spec.Name, out var count) ? count + 1 : 1;
        }

        foreach (var node in nodes)
        {
            switch (node)
            {
                case PairNode pair:
                    Count(pair.First);
                    Count(pair.Second);
                    break;
                case ListNode list:
                    foreach (var item in list.Items)
                    {
                        Count(item);
                    }

                    break;
                case TypedNode typed:
                    Count(typed.Condition);
                    break;
                case UnaryNode unary:
                    Count(unary.Operand);
                    break;
                case ParenNode paren:
                    Count(paren.Inner);
                    break;
                case SpreadNode spread:
                    Count(spread.Source);
                    break;
            }
        }

        return counts;
    }
}

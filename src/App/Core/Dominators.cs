/*
 * Computes immediate dominators for the blocks reachable from block 0 by iterating over reverse
 * post order until no entry changes, then answers dominance queries, tree depth, children,
 * dominance frontiers and a preorder walk of the dominator tree from that table. Unreachable
 * blocks keep Unresolved as their immediate dominator and are treated as dominating nothing and
 * being dominated by nothing. The entry is its own immediate dominator, so every walk up the tree
 * stops at block 0 explicitly, and each such walk has a step guard.
 */
using System.Collections.Generic;

namespace App.Core;

internal sealed class Dominators
{
    private const int Unresolved = -1;

    private readonly int[] _immediateDominators;
    /// <summary>
    /// Despite the name this holds each block's rank in reverse post order; lower means earlier,
    /// and unreachable blocks keep int.MaxValue.
    /// </summary>
    private readonly int[] _postOrderIndex;
    private readonly IReadOnlyList<int> _reversePostOrder;
    private readonly ControlFlowGraph _graph;

    private Dominators(ControlFlowGraph graph, int[] idom, int[] postIndex, IReadOnlyList<int> rpo)
    {
        _graph = graph;
        _immediateDominators = idom;
        _postOrderIndex = postIndex;
        _reversePostOrder = rpo;
    }

    public ControlFlowGraph Graph => _graph;
    public IReadOnlyList<int> ReversePostOrder => _reversePostOrder;

    public static Dominators Compute(ControlFlowGraph graph)
    {
        int blocks = graph.BlockCount();
        int[] idom = new int[blocks];
        int[] postIndex = new int[blocks];
        IReadOnlyList<int> order = graph.ReversePostOrder();
        for (int i = 0; i < blocks; i++)
        {
            idom[i] = Unresolved;
            postIndex[i] = int.MaxValue;
        }

        for (int rank = 0; rank < order.Count; rank++)
        {
            postIndex[order[rank]] = rank;
        }

        if (blocks == 0)
        {
            return new Dominators(graph, idom, postIndex, order);
        }

        // Block 0 is the DFS root and so sits at rank 0, which is why the loop below starts at
        // rank 1.
        idom[0] = 0;
        bool changed = true;
        while (changed)
        {
            changed = false;
            for (int rank = 1; rank < order.Count; rank++)
            {
                int block = order[rank];
                int candidate = Unresolved;
                foreach (int pred in graph.Blocks()[block].Predecessors())
                {
                    if (idom[pred] == Unresolved)
                    {
                        continue;
                    }

                    // Only predecessors already given a dominator take part; the first becomes the
                    // candidate and each further one is merged with it by walking both up the tree
                    // to their common ancestor.
                    candidate = candidate == Unresolved ? pred : Resolve(idom, postIndex, pred, candidate);
                }

                if (candidate != Unresolved && idom[block] != candidate)
                {
                    idom[block] = candidate;
                    changed = true;
                }
            }
        }

        return new Dominators(graph, idom, postIndex, order);
    }

    /// <summary>
    /// Moves whichever finger is later in reverse post order up to its immediate dominator until
    /// the two meet. In the diamond 0 to 1 and 2, both to 3, with ranks 0, 2, 1, 3 for blocks 0, 1,
    /// 2, 3, merging 2 and 1 first lifts 1 to 0, then lifts 2 to 0, and returns 0.
    /// </summary>
    private static int Resolve(int[] idom, int[] postIndex, int first, int second)
    {
        // Caps total steps at twice the block count plus two, so the walk always ends; when the
        // cap runs out, whatever first holds is returned.
        int guard = (idom.Length * 2) + 2;
        while (first != second && guard-- > 0)
        {
            while (postIndex[first] > postIndex[second] && guard-- > 0)
            {
                first = idom[first];
            }

            while (postIndex[second] > postIndex[first] && guard-- > 0)
            {
                second = idom[second];
            }
        }

        return first;
    }

    public int IdomOf(int block)
    {
        if (block < 0 || block >= _immediateDominators.Length)
        {
            return Unresolved;
        }

        return _immediateDominators[block];
    }

    public bool IsReachable(int block)
        => block >= 0 && block < _immediateDominators.Length && _immediateDominators[block] != Unresolved;

    public bool Dominates(int dominator, int block)
    {
        if (!IsReachable(dominator) || !IsReachable(block))
        {
            return false;
        }

        int guard = _immediateDominators.Length + 1;
        int cursor = block;
        while (guard-- > 0)
        {
            if (cursor == dominator)
            {
                return true;
            }

            // Reaching the entry without meeting dominator means it is not an ancestor; stopping
            // here matters because the entry's immediate dominator is itself.
            if (cursor == 0)
            {
                return false;
            }

            cursor = _immediateDominators[cursor];
        }

        return false;
    }

    /// <summary>
    /// Depth is the number of steps up to block 0, so the entry has depth 0 and its direct children
    /// depth 1; unreachable blocks give -1.
    /// </summary>
    public int DepthOf(int block)
    {
        if (!IsReachable(block))
        {
            return Unresolved;
        }

        int depth = 0;
        int cursor = block;
        int guard = _immediateDominators.Length + 1;
        while (cursor != 0 && guard-- > 0)
        {
            cursor = _immediateDominators[cursor];
            depth++;
        }

        return depth;
    }

    /// <summary>
    /// Children come back in reverse post order; block 0 is skipped so the entry's self-reference
    /// does not list it as its own child.
    /// </summary>
    public System.Collections.Generic.List<int> ChildrenOf(int dominator)
    {
        List<int> children = new List<int>();
        foreach (int candidate in _reversePostOrder)
        {
            if (candidate == 0)
            {
                continue;
            }

            if (_immediateDominators[candidate] == dominator)
            {
                children.Add(candidate);
            }
        }

        return children;
    }

    public System.Collections.Generic.List<System.Collections.Generic.List<int>> DominanceFrontiers()
    {
        List<List<int>> frontiers = new List<List<int>>(_immediateDominators.Length);
        for (int i = 0; i < _immediateDominators.Length; i++)
        {
            frontiers.Add(new List<int>());
        }

        for (int block = 0; block < _immediateDominators.Length; block++)
        {
            IReadOnlyList<int> preds = _graph.Blocks()[block].Predecessors();
            if (preds.Count < 2 || !IsReachable(block))
            {
                continue;
            }

            foreach (int pred in preds)
            {
                int runner = pred;
                int guard = _immediateDominators.Length + 1;
                // For each join block, each predecessor walks up the tree until it reaches the
                // join's immediate dominator, adding the join to the frontier of every block it
                // passes. An unreachable predecessor stops at once.
                while (IsReachable(runner) && runner != _immediateDominators[block] && guard-- > 0)
                {
                    if (!frontiers[runner].Contains(block))
                    {
                        frontiers[runner].Add(block);
                    }

                    // The entry has no parent, so the walk ends here even if block 0 was not the
                    // join's immediate dominator.
                    if (runner == 0)
                    {
                        break;
                    }

                    runner = _immediateDominators[runner];
                }
            }
        }

        return frontiers;
    }

    public System.Collections.Generic.List<int> DominatorTreePreorder()
    {
        List<int> output = new List<int>(_immediateDominators.Length);
        Stack<int> pending = new Stack<int>();
        if (_immediateDominators.Length == 0)
        {
            return output;
        }

        pending.Push(0);
        while (pending.Count > 0)
        {
            int block = pending.Pop();
            output.Add(block);
            List<int> children = ChildrenOf(block);
            // Children are pushed in reverse so they pop, and appear in the output, in reverse
            // post order.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                pending.Push(children[i]);
            }
        }

        return output;
    }
}

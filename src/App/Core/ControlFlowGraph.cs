/*
 * Holds the blocks of one function, indexed by block id with block 0 as entry, together with the
 * number of registers the instructions use. ReversePostOrder walks from the entry and lists only
 * reachable blocks, UnreachableBlocks is its complement, and WithBlock returns a copy with one
 * block replaced.
 */
using System.Collections.Generic;

namespace App.Core;

internal sealed class ControlFlowGraph
{
    private readonly IReadOnlyList<BasicBlock> _blocks;
    private readonly int _registerCount;

    public IReadOnlyList<BasicBlock> Blocks() => _blocks;
    public int RegisterCount() => _registerCount;

    public ControlFlowGraph(IReadOnlyList<BasicBlock> blocks, int registerCount)
    {
        _blocks = blocks;
        _registerCount = registerCount;
    }

    public BasicBlock? Entry
    {
        get { return Blocks().Count > 0 ? Blocks()[0] : null; }
    }

    public int BlockCount() => Blocks().Count;

    /// <summary>
    /// Depth-first search without recursion: each stack entry pairs a block with the index of the
    /// next successor to try, and a block is added to order only after all its successors are done,
    /// so reversing post order puts each block before its successors, except along back edges.
    /// </summary>
    public IReadOnlyList<int> ReversePostOrder()
    {
        List<int> order = new List<int>(Blocks().Count);
        bool[] seen = new bool[Blocks().Count];
        Stack<KeyValuePair<int, int>> stack = new Stack<KeyValuePair<int, int>>();
        if (Blocks().Count == 0)
        {
            return order;
        }

        seen[0] = true;
        stack.Push(new KeyValuePair<int, int>(0, 0));
        while (stack.Count > 0)
        {
            KeyValuePair<int, int> top = stack.Pop();
            IReadOnlyList<int> edges = Blocks()[top.Key].Successors();
            if (top.Value < edges.Count)
            {
                // The current block is pushed back with the next successor index before its child,
                // so it resumes after the child finishes.
                stack.Push(new KeyValuePair<int, int>(top.Key, top.Value + 1));
                int next = edges[top.Value];
                if (next >= 0 && next < Blocks().Count && !seen[next])
                {
                    seen[next] = true;
                    stack.Push(new KeyValuePair<int, int>(next, 0));
                }
            }
            else
            {
                order.Add(top.Key);
            }
        }

        order.Reverse();
        return order;
    }

    /// <summary>
    /// A block is unreachable here when no path of successor edges from block 0 reaches it.
    /// </summary>
    public List<int> UnreachableBlocks()
    {
        bool[] visited = new bool[Blocks().Count];
        foreach (int index in ReversePostOrder())
        {
            visited[index] = true;
        }

        List<int> output = new List<int>();
        for (int i = 0; i < visited.Length; i++)
        {
            if (!visited[i])
            {
                output.Add(i);
            }
        }

        return output;
    }

    public ControlFlowGraph WithBlock(int index, BasicBlock block)
    {
        // Copies the block list so this graph is unaffected; an index outside the list makes the
        // List indexer throw.
        return new ControlFlowGraph(new List<BasicBlock>(Blocks()) { [index] = block }, RegisterCount());
    }
}

/*
 * Finds loops from dominator information: an edge whose target dominates its source is a back
 * edge, its target is a loop header, and every block in that edge's natural loop gains one level
 * of depth. Depth then feeds a rough execution frequency estimate, ten times per level up to six
 * levels.
 */
using System.Collections.Generic;

namespace App.Core;

internal sealed class LoopInfo
{
    private readonly int[] _depths;
    private readonly List<KeyValuePair<int, int>> _backEdges;
    private readonly List<int> _headers;

    private LoopInfo(int[] depths, List<KeyValuePair<int, int>> backEdges, List<int> headers)
    {
        _depths = depths;
        _backEdges = backEdges;
        _headers = headers;
    }

    public IReadOnlyList<KeyValuePair<int, int>> BackEdges => _backEdges;
    public IReadOnlyList<int> LoopHeaders => _headers;

    public int LoopDepthOf(int block)
    {
        if (block < 0 || block >= _depths.Length)
        {
            return 0;
        }

        return _depths[block];
    }

    public int MaxLoopDepth
    {
        get
        {
            int max = 0;
            foreach (int depth in _depths)
            {
                if (depth > max)
                {
                    max = depth;
                }
            }

            return max;
        }
    }

    public static LoopInfo Analyze(Dominators dominators)
    {
        ControlFlowGraph graph = dominators.Graph;
        int[] depths = new int[graph.BlockCount()];
        List<KeyValuePair<int, int>> backEdges = new List<KeyValuePair<int, int>>();
        List<int> headers = new List<int>();
        for (int block = 0; block < graph.BlockCount(); block++)
        {
            foreach (int successor in graph.Blocks()[block].Successors())
            {
                // Self-loops count, since a reachable block dominates itself; edges out of or into
                // unreachable blocks never pass Dominates.
                if (successor < 0 || !dominators.Dominates(successor, block))
                {
                    continue;
                }

                backEdges.Add(new KeyValuePair<int, int>(block, successor));
                if (!headers.Contains(successor))
                {
                    headers.Add(successor);
                }

                // Depth is raised once per back edge, so a header with two back edges adds 2 to
                // blocks that lie in both of their loops.
                foreach (int member in NaturalLoop(graph, successor, block))
                {
                    depths[member]++;
                }
            }
        }

        return new LoopInfo(depths, backEdges, headers);
    }

    /// <summary>
    /// Collects the header, the tail, and every block that reaches the tail by predecessor edges;
    /// the header is a member from the start, so the search never goes past it. Members come back
    /// sorted ascending.
    /// </summary>
    public static List<int> NaturalLoop(ControlFlowGraph graph, int header, int tail)
    {
        List<int> members = new List<int> { header };
        Stack<int> pending = new Stack<int>();
        // For a self-loop the tail is the header, nothing is pushed, and the loop is the header
        // alone.
        if (tail != header)
        {
            members.Add(tail);
            pending.Push(tail);
        }

        while (pending.Count > 0)
        {
            int block = pending.Pop();
            foreach (int pred in graph.Blocks()[block].Predecessors())
            {
                if (!members.Contains(pred))
                {
                    members.Add(pred);
                    pending.Push(pred);
                }
            }
        }

        members.Sort();
        return members;
    }

    public int EstimatedFrequency(int block)
    {
        int depth = LoopDepthOf(block);
        int frequency = 1;
        // The cap at six levels keeps the result at most 1,000,000; depth 2 gives 100 and depth 9
        // still gives 1,000,000.
        for (int i = 0; i < depth && i < 6; i++)
        {
            frequency *= 10;
        }

        return frequency;
    }
}

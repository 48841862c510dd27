/*
 * Holds an undirected interference graph over register ids, as sorted neighbor lists with cached
 * degrees. Build derives the edges by sweeping live intervals. RemoveNode returns a new graph
 * without one node and shares untouched lists with the old one. CanCoalesce tests whether two
 * nodes may merge under a given color count. Interferes and RemoveNode binary-search the lists, so
 * they rely on Build having sorted them.
 */
using System;
using System.Collections.Generic;

namespace App.Core;

internal sealed class InterferenceGraph
{
    private readonly List<int>[] _neighbors;
    private readonly int[] _degrees;

    private InterferenceGraph(List<int>[] neighbors, int[] degrees)
    {
        _neighbors = neighbors;
        _degrees = degrees;
    }

    public int Count => _neighbors.Length;

    public int EdgeCount
    {
        // Each edge adds one to both endpoints' degrees, so the total is halved.
        get
        {
            int total = 0;
            foreach (int degree in _degrees)
            {
                total += degree;
            }

            return total / 2;
        }
    }

    public int Degree(int node)
    {
        if (node < 0 || node >= _degrees.Length)
        {
            return 0;
        }

        return _degrees[node];
    }

    public IReadOnlyList<int> Neighbors(int node)
    {
        if (node < 0 || node >= _neighbors.Length)
        {
            return Array.Empty<int>();
        }

        return _neighbors[node];
    }

    public bool Interferes(int left, int right)
    {
        if (left < 0 || left >= _neighbors.Length)
        {
            return false;
        }

        return _neighbors[left].BinarySearch(right) >= 0;
    }

    /// <summary>
    /// Expects intervals ordered by start, the order IntervalBuilder.Build returns. An active
    /// interval is dropped once its end falls before the new start, and every one still active gets
    /// an edge. So [0,4] and [4,8] interfere, while [0,3] and [4,8] do not.
    /// </summary>
    public static InterferenceGraph Build(
        int registerCount,
        IReadOnlyList<LiveInterval> intervals)
    {
        List<int>[] neighbors = new List<int>[registerCount];
        int[] degrees = new int[registerCount];
        for (int index = 0; index < registerCount; index++)
        {
            neighbors[index] = new List<int>();
        }

        List<LiveInterval> active = new();
        foreach (LiveInterval interval in intervals)
        {
            for (int index = active.Count - 1; index >= 0; index--)
            {
                if (active[index].End < interval.Start)
                {
                    active.RemoveAt(index);
                }
            }

            foreach (LiveInterval other in active)
            {
                AddEdge(neighbors, degrees, interval.Id(), other.Id());
            }

            active.Add(interval);
        }

        for (int index = 0; index < registerCount; index++)
        {
            neighbors[index].Sort();
        }

        return new InterferenceGraph(neighbors, degrees);
    }

    private static void AddEdge(List<int>[] neighbors, int[] degrees, int left, int right)
    {
        if (left == right || left < 0 || right < 0 || left >= neighbors.Length || right >= neighbors.Length)
        {
            return;
        }

        // The duplicate check keeps each degree equal to its list length when the same pair meets
        // twice.
        if (neighbors[left].Contains(right))
        {
            return;
        }

        neighbors[left].Add(right);
        neighbors[right].Add(left);
        degrees[left]++;
        degrees[right]++;
    }

    /// <summary>
    /// Only lists that contained the node are copied before the removal, and each of those loses
    /// one degree. The removed node keeps an empty list and degree 0, so node indexes stay the
    /// same.
    /// </summary>
    public InterferenceGraph RemoveNode(int node)
    {
        List<int>[] neighbors = new List<int>[_neighbors.Length];
        int[] degrees = new int[_degrees.Length];
        Array.Copy(_degrees, degrees, _degrees.Length);
        for (int index = 0; index < _neighbors.Length; index++)
        {
            if (index == node)
            {
                neighbors[index] = new List<int>();
                degrees[index] = 0;
                continue;
            }

            int found = _neighbors[index].BinarySearch(node);
            if (found < 0)
            {
                neighbors[index] = _neighbors[index];
            }
            else
            {
                neighbors[index] = new List<int>(_neighbors[index]);
                neighbors[index].RemoveAt(found);
                degrees[index]--;
            }
        }

        return new InterferenceGraph(neighbors, degrees);
    }

    /// <summary>
    /// Interfering pairs are refused. Otherwise the two neighbor sets are merged, and coalescing is
    /// allowed only when fewer than colors of those neighbors have degree at least colors. With
    /// colors 3 and merged neighbors of degree 5, 4 and 1, two are significant, so the result is
    /// true.
    /// </summary>
    public bool CanCoalesce(int left, int right, int colors)
    {
        if (Interferes(left, right))
        {
            return false;
        }

        List<int> combined = new(Neighbors(left));
        foreach (int neighbor in Neighbors(right))
        {
            if (!combined.Contains(neighbor))
            {
                combined.Add(neighbor);
            }
        }

        int significant = 0;
        foreach (int neighbor in combined)
        {
            if (Degree(neighbor) >= colors)
            {
                significant++;
            }
        }

        return significant < colors;
    }
}

/*
 * Stores a directed, weighted graph as per-node adjacency lists built once in the constructor.
 * Nodes are the indices 0 to NodeCount - 1. Neighbors returns a node's outgoing edges in the order
 * they were given, and EdgeCount totals the lists.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal struct Edge
    {
        public int From;

        public int To;

        public int Weight;

        public Edge(int from, int to, int weight)
        {
            this.From = from;
            this.To = to;
            this.Weight = weight;
        }
    }

    internal sealed class Graph
    {
        private readonly List<Edge>[] adjacency;

        private readonly int nodeCount;

        public int NodeCount => this.nodeCount;

        public Graph(int nodeCount, IReadOnlyList<Edge> edges)
        {
            // A negative node count is treated as an empty graph.
            this.nodeCount = Math.Max(0, nodeCount);
            this.adjacency = new List<Edge>[this.NodeCount];
            for (int i = 0; i < this.NodeCount; i++)
            {
                this.adjacency[i] = new List<Edge>();
            }

            foreach (Edge edge in edges)
            {
                // Edges whose source is out of range are dropped; the target is not checked here.
                if (edge.From >= 0 && edge.From < this.NodeCount)
                {
                    this.adjacency[edge.From].Add(edge);
                }
            }
        }

        public IReadOnlyList<Edge> Neighbors(int node)
        {
            if (node < 0 || node >= this.adjacency.Length)
            {
                // Out-of-range nodes have no neighbours rather than throwing.
                return Array.Empty<Edge>();
            }

            return this.adjacency[node];
        }

        public int EdgeCount
        {
            get
            {
                // Recomputed on each read by summing every list.
                int count = 0;
                foreach (List<Edge> edges in this.adjacency)
                {
                    count += edges.Count;
                }

                return count;
            }
        }
    }
}

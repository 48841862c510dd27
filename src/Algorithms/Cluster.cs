/*
 * Mutable group of item ids together with the similarity at which it was last merged.
 */
using System.Collections.Generic;

namespace Algorithms
{
    internal sealed class Cluster
    {
        public double Score;
        public readonly List<int> Members = new List<int>();
    }
}

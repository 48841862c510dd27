/*
 * Divides the range 0 to total into consecutive (Offset, Count) pieces of chunkSize, with a
 * shorter final piece.
 */
using System;
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Splits a range into disjoint chunks.
    /// </summary>
    internal static class ChunkSplitter
    {
        public static List<(int Offset, int Count)> SplitIntoChunks(int total, int chunkSize)
        {
            var result = new List<(int, int)>();
            // A chunk size of zero or less becomes 1 so the loop always advances; e.g. total 10
            // and size 4 give (0,4), (4,4), (8,2), and a total of zero gives an empty list.
            int safeChunk = Math.Max(1, chunkSize);
            for (int offset = 0; offset < total; offset += safeChunk)
            {
                int count = Math.Min(safeChunk, total - offset);
                result.Add((offset, count));
            }
            return result;
        }
    }
}

/*
 * Hands out consecutive ints from blocks reserved through an allocator, which is given a block
 * size and returns the block's first value.
 */
using System;

namespace Core.Algorithms
{
    /// <summary>
    /// Unique counter that draws new value blocks from an allocator.
    /// </summary>
    internal sealed class RefillingCounter
    {
        private const int CHUNK_SIZE = 64;

        private readonly Func<int, int> _allocator;
        private int _nextValue;
        private int _remainingInChunk;

        public RefillingCounter(Func<int, int> allocator, int chunkSize)
        {
            _allocator = allocator;
            // The first block is sized by the constructor's chunkSize (at least 1); later blocks
            // use CHUNK_SIZE.
            _nextValue = allocator(Math.Max(1, chunkSize));
            _remainingInChunk = Math.Max(1, chunkSize);
        }

        public int Next()
        {
            // When a block is used up, a new one is fetched, so values run consecutively only
            // within a block; e.g. a chunk of 2 starting at 10 gives 10 and 11, then the
            // allocator's next start.
            if (_remainingInChunk == 0)
            {
                _nextValue = _allocator(CHUNK_SIZE);
                _remainingInChunk = CHUNK_SIZE;
            }
            int result = _nextValue;
            _nextValue++;
            _remainingInChunk--;
            return result;
        }
    }
}

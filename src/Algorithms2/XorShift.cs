/*
 * A small 32-bit xorshift pseudo-random generator (shifts 13, 17, 5) stored as a mutable struct;
 * each copy carries its own state and repeats the same sequence.
 */
namespace Algorithms2
{
    internal struct XorShift
    {
        private uint state;

        public static XorShift Create(uint seed)
        {
            // A zero state would stay zero forever, since each shift-xor of zero is zero, so it
            // starts from 1 instead.
            return new XorShift { state = seed == 0u ? 1u : seed };
        }

        public uint NextUInt()
        {
            uint x = this.state;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            this.state = x;
            return x;
        }

        public double NextDouble()
        {
            // The result lies between 0 and 1, both ends included.
            return this.NextUInt() / (double)uint.MaxValue;
        }

        public int NextBelow(int bound)
        {
            if (bound <= 0)
            {
                // Returns without advancing the state.
                return 0;
            }

            return (int)(this.NextUInt() % (uint)bound);
        }
    }
}

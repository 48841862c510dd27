/*
 * Pairs a value with its position in an ordering, as built by GreedyOrdering.
 */
namespace Algorithms
{
    internal struct Indexed
    {
        public int Value;
        public int Position;

        public Indexed(int value, int position)
        {
            Value = value;
            Position = position;
        }
    }
}

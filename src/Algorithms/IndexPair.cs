/*
 * Plain pair of integer indices with public mutable fields.
 */
namespace Algorithms
{
    internal struct IndexPair
    {
        public int First;
        public int Second;

        public IndexPair(int first, int second)
        {
            First = first;
            Second = second;
        }
    }
}

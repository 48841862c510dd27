/*
 * Directed edge between two integer nodes, read by ChainResolver.
 */
namespace Algorithms
{
    internal struct Link
    {
        public int From;
        public int To;

        public Link(int from, int to)
        {
            From = from;
            To = to;
        }
    }
}

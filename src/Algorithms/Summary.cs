/*
 * Pairs a total with a count; IsSameAs is true only when both fields match.
 */
namespace Algorithms
{
    internal struct Summary
    {
        public int Total;
        public int Count;

        public Summary(int total, int count)
        {
            Total = total;
            Count = count;
        }

        public bool IsSameAs(Summary other)
        {
            return Total == other.Total && Count == other.Count;
        }
    }
}

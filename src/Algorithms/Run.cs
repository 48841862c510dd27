/*
 * Span of Length consecutive integers beginning at Start.
 */
namespace Algorithms
{
    internal struct Run
    {
        public int Start;
        public int Length;

        public Run(int start, int length)
        {
            Start = start;
            Length = length;
        }

        public bool Covers(int value)
        {
            // The end is exclusive: Run(5,3) covers 5, 6 and 7.
            return value >= Start && value < Start + Length;
        }
    }
}

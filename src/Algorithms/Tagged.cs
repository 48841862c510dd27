/*
 * Integer id paired with a text label, written and read by TaggedFormatter.
 */
namespace Algorithms
{
    internal struct Tagged
    {
        public int Id;
        public string Label;

        public Tagged(int id, string label)
        {
            Id = id;
            Label = label;
        }
    }
}

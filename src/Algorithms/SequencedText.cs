/*
 * Text entry stamped with the sequence number TextLog assigned when it was appended.
 */
namespace Algorithms
{
    internal struct SequencedText
    {
        public string Text;
        public int Sequence;

        public SequencedText(string text, int sequence)
        {
            Text = text;
            Sequence = sequence;
        }
    }
}

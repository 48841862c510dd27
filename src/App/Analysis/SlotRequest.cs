/*
 * Defines a hashable key of three ints and a frame slot request made of a size and an alignment.
 */
using App.Core;
namespace App.Analysis
{
	internal struct TripleKey : System.IEquatable<TripleKey>
	{
		public int First, Second, Third;
		public TripleKey(int first, int second, int third) { this.First = first; this.Second = second; this.Third = third; }
		public bool Equals(TripleKey other) { return First == other.First && Second == other.Second && Third == other.Third; }
		public override bool Equals(object obj) { return (obj is TripleKey) && Equals((TripleKey)obj); }
		/// <summary>
		/// Mixes First with Second and then with Third, so keys that are Equal also hash alike.
		/// </summary>
		public override int GetHashCode() { return HashMixer.Combine(HashMixer.Combine(First, Second), Third); }
	}
	internal struct SlotRequest
	{
		public int Size;
		public int Alignment;
		public SlotRequest(int size, int alignment) { Size = size; this.Alignment = alignment; }
		/// <summary>
		/// Uniform(8) asks for 8 bytes on an 8-byte boundary.
		/// </summary>
		public static SlotRequest Uniform(int size) { return new SlotRequest(size, size); }
	}
}

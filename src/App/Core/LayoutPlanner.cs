/*
 * Assigns frame offsets to slot requests, placing them in descending alignment with ties kept in
 * input order, and pads each one up to its alignment. The returned array is indexed like the
 * input, and the final offset is reported as the frame size.
 */
using System.Collections.Generic;
using App.Analysis;
namespace App.Core
{
	internal struct Placement
	{
		public int Offset;   // frame byte offset
		public int Padding;
		public Placement(int offset, int padding) { this.Offset = offset; this.Padding = padding; }
	}
	internal static class LayoutPlanner
	{
		public static Placement[] Layout(IReadOnlyList<SlotRequest> slots, out int frameSize)
		{
			LayoutPlanner.SlotOrderComparer comparer = new LayoutPlanner.SlotOrderComparer(); comparer.Slots = slots;
			int[] order = new int[comparer.Slots.Count];
			for(int index = 0; index < order.Length; index++)
			{
				order[index] = index;
			}
			// Example: requests {size 1 align 1, size 8 align 8} put the 8-byte slot at offset 0
			// and the 1-byte slot at 8, for a frame size of 9.
			System.Array.Sort(order, new System.Comparison<int>(comparer.Compare));
			Placement[] placements = new Placement[comparer.Slots.Count];
			int offset = 0;
			for(int i = 0; i < order.Length; i++)
			{
				int index = order[i];
				SlotRequest slot = comparer.Slots[index];
				int aligned = LayoutPlanner.AlignUp(offset, System.Math.Max(1, slot.Alignment));
				int padding = aligned - offset;
				placements[index] = new Placement(aligned, padding);
				// A size below 1 still takes one byte, so two slots never share an offset.
				offset = aligned + System.Math.Max(1, slot.Size);
			}
			frameSize = offset;
			return placements;
		}
		public static int AlignUp(int value, int alignment)
		{
			// An alignment of 1 or less leaves the value unchanged; AlignUp(13, 8) is 16.
			if(alignment <= 1)
			{
				return value;
			}
			int remainder = value % alignment;
			if(remainder != 0)
			{
				return value + (alignment - remainder);
			}
			return value;
		}
		// total padding relative to the frame size, in 10000ths
		public static int PaddingRatio(IReadOnlyList<Placement> placements, int frameSize)
		{
			if(frameSize <= 0)
			{
				return 0;
			}
			int padding = 0;
			foreach(Placement placement in placements)
			{
				padding += placement.Padding;
			}
			// The math is done in long so that padding times 10000 cannot overflow. For example, 3
			// bytes of padding in a 24-byte frame gives 1250.
			return (int)((long)padding * 10000L / (long)frameSize);
		}
		private sealed class SlotOrderComparer
		{
			public IReadOnlyList<SlotRequest> Slots;
			internal int Compare(int left, int right)
			{
				int result;
				SlotRequest other = Slots[right];
				result = other.Alignment.CompareTo(Slots[left].Alignment);
				if(result == 0)
				{
					return left.CompareTo(right);
				}
				return result;
			}
		}
	}
}

/*
 * Scores placed frame slots and digests a layout. TotalCost pairs placements with slot requests by
 * index and stops at the shorter list.
 */
using System.Collections.Generic;
using App.Analysis;
namespace App.Core
{
	internal static class LayoutCost
	{
		public const int LineBytes = 16;
		public static int SpanCost(Placement placement, int size)
		{
			int start = placement.Offset;
			int end = placement.Offset + System.Math.Max(1, size) - 1;
			int crosses = (start / LineBytes != end / LineBytes) ? 1 : 0;
			return 1 + crosses * 2 + placement.Padding;
		}
		public static int TotalCost(IReadOnlyList<Placement> placements, IReadOnlyList<SlotRequest> slots)
		{
			int total = 0;
			for(int i = 0; i < placements.Count && i < slots.Count; i++)
			{
				total += LayoutCost.SpanCost(placements[i], slots[i].Size);
			}
			return total;
		}
		// byte-level digest.
		public static int LayoutHash(IReadOnlyList<Placement> placements)
		{
			int hash = placements.Count;
			foreach(Placement placement in placements)
			{
				hash = HashMixer.Combine(hash, placement.Offset << 8 ^ placement.Padding);
			}
			return hash;
		}
	}
}

/*
 * Estimates how often blocks and instruction kinds run from loop depth, and orders, counts and
 * formats verifier findings by severity. ComputeWeights gives each block a weight, which
 * BlockCost, TopIndices, Sum and KindAggregator then read. FindingClassifier maps each Channel to
 * a severity and a message, and FindingReporter builds sorted lists, counts and text on top of
 * that mapping.
 */
using App.Core;

namespace App.Analysis
{
	internal static class WeightCalculator
	{
		public const int DecimalBase = 10;
		public const int BinaryBase = 2;
		public static long[] ComputeWeights(ControlFlowGraph graph, LoopInfo loops)
		{
			long[] weights = new long[graph.BlockCount()];
			for(int block = 0; block < graph.BlockCount(); block++)
			{
				long weight = 1L;
				// The weight is 10 raised to the loop depth, with the depth capped at 6: a block
				// three loops deep weighs 1000, and one six or more loops deep weighs 1000000.
				int depth = System.Math.Min(loops.LoopDepthOf(block), 6);
				for(int level = 0; level < depth; level++)
				{
					weight *= DecimalBase;
				}
				weights[block] = weight;
			}
			return weights;
		}
		/// <summary>
		/// An out-of-range block costs 0. A block with two or more successors costs half its weight
		/// but at least 1, so 1000 becomes 500 and 1 stays 1.
		/// </summary>
		public static long BlockCost(ControlFlowGraph graph, long[] weights, int block, int hint)
		{
			if(block < 0 || block >= weights.Length)
			{
				return 0L;
			}
			if(graph.Blocks()[block].Successors().Count <= 1)
			{
				return weights[block];
			}
			return System.Math.Max(1L, weights[block] / 2L);
		}
		/// <summary>
		/// Returns up to count indices, heaviest first, with ties broken by the lower index. For
		/// example, weights {10,100,10} with count 2 give [1,0]. A count above the length returns
		/// every index.
		/// </summary>
		public static System.Collections.Generic.List<int> TopIndices(long[] weights, int count)
		{
			WeightCalculator.WeightComparer comparer = new WeightCalculator.WeightComparer();
			comparer.Weights = weights;
			int[] order = new int[comparer.Weights.Length];
			for(int index = 0; index < order.Length; index++)
			{
				order[index] = index;
			}
			System.Array.Sort<int>(order, new System.Comparison<int>(comparer.CompareByWeight));
			System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>(System.Math.Min(count, order.Length));
			for(int index = 0; index < order.Length && index < count; index++)
			{
				result.Add(order[index]);
			}
			return result;
		}
		public static long Sum(long[] values)
		{
			long total = 0L;
			for(int index = 0; index < values.Length; index++)
			{
				total += values[index];
			}
			return total;
		}
		private sealed class WeightComparer
		{
			public long[] Weights;
			internal int CompareByWeight(int left, int right)
			{
				// Right is compared against left so that larger weights sort first; the index
				// tiebreak makes the order total and repeatable.
				int result = Weights[right].CompareTo(Weights[left]);
				if(result == 0)
				{
					return left.CompareTo(right);
				}
				return result;
			}
		}
	}

	internal static class KindAggregator
	{
		// per-opcode execution-count estimate
		public static System.Collections.Generic.Dictionary<Stage, long> SumByKind(ControlFlowGraph graph, long[] weights)
		{
			System.Collections.Generic.Dictionary<Stage, long> totals = new System.Collections.Generic.Dictionary<Stage, long>();
			for(int block = 0; block < graph.BlockCount(); block++)
			{
				// Blocks beyond the end of the weight array count with weight 1.
				long weight = (block < weights.Length) ? weights[block] : 1L;
				foreach(Instruction step in graph.Blocks()[block].Steps())
				{
					long previous;
					// Each step adds its block's weight to the total for its kind, so a kind that
					// appears twice in a block of weight 100 gains 200.
					totals[step.Kind()] = totals.TryGetValue(step.Kind(), out previous) ? previous + weight : weight;
				}
			}
			return totals;
		}
		/// <summary>
		/// Picks the kind with the largest total, and the lower enum value wins ties. An empty map
		/// returns Stage.Value0.
		/// </summary>
		public static Stage DominantKind(System.Collections.Generic.Dictionary<Stage, long> totals)
		{
			Stage best = Stage.Value0;
			long bestCount = -1L;
			foreach(System.Collections.Generic.KeyValuePair<Stage, long> pair in totals)
			{
				if(pair.Value > bestCount || (pair.Value == bestCount && pair.Key < best))
				{
					best = pair.Key;
					bestCount = pair.Value;
				}
			}
			return best;
		}
	}

	internal static class FindingClassifier
	{
		/// <summary>
		/// Channel.Value0 maps to info, Value3 and Value4 to warnings, and Value1 and Value2 to
		/// errors, matching the labels Summarize uses. Any channel without a case defaults to
		/// warning.
		/// </summary>
		public static Target SeverityOf(Channel kind)
		{
			switch(kind)
			{
				case Channel.Value0:
				{
					return Target.Value0;
				}
				case Channel.Value3:
				case Channel.Value4:
				{
					return Target.Value1;
				}
				case Channel.Value1:
				case Channel.Value2:
				{
					return Target.Value2;
				}
			}
			return Target.Value1;
		}
		public static string Describe(Channel kind)
		{
			switch(kind)
			{
				case Channel.Value0:
				{
					return "block has no path from the entry";
				}
				case Channel.Value1:
				{
					return "value read before any definition reaches it";
				}
				case Channel.Value2:
				{
					return "value defined twice in the same block";
				}
				case Channel.Value3:
				{
					return "phi source count does not match predecessor count";
				}
				case Channel.Value4:
				{
					return "block does not end in exactly one terminator";
				}
			}
			return "unclassified finding";
		}
	}

	internal static class FindingReporter
	{
		/// <summary>
		/// Sorts a copy and leaves the input list unchanged. Errors come first, then findings by
		/// ascending block and op index, so a whole-block finding with op -1 comes before that
		/// block's op findings of the same severity.
		/// </summary>
		public static System.Collections.Generic.List<Finding> SortedFindings(System.Collections.Generic.IReadOnlyList<Finding> findings)
		{
			System.Collections.Generic.List<Finding> sorted = new System.Collections.Generic.List<Finding>(findings);
			sorted.Sort((Finding left, Finding right) => {
				int bySeverity = FindingClassifier.SeverityOf(right.Kind).CompareTo(FindingClassifier.SeverityOf(left.Kind));
				if(bySeverity != 0)
				{
					return bySeverity;
				}
				int byBlock = left.BlockIndex.CompareTo(right.BlockIndex);
				if(byBlock == 0)
				{
					return left.OpIndex.CompareTo(right.OpIndex);
				}
				return byBlock;
			});
			return sorted;
		}
		public static int CountBySeverity(System.Collections.Generic.IReadOnlyList<Finding> findings, Target severity)
		{
			int count = 0;
			foreach(Finding finding in findings)
			{
				if(FindingClassifier.SeverityOf(finding.Kind) == severity)
				{
					count += 1;
				}
			}
			return count;
		}
		public static bool HasErrors(System.Collections.Generic.IReadOnlyList<Finding> findings)
		{
			return CountBySeverity(findings, Target.Value2) > 0;
		}
		public static string Summarize(System.Collections.Generic.IReadOnlyList<Finding> findings)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append(CountBySeverity(findings, Target.Value2)).Append(" error(s), ");
			builder.Append(CountBySeverity(findings, Target.Value1)).Append(" warning(s), ");
			builder.Append(CountBySeverity(findings, Target.Value0)).Append(" info");
			return builder.ToString();
		}
		public static string Format(Finding finding)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			// The severity prints as the Target member name, as in "[Value2] block 3 op 5: ...".
			// The op part is left out when OpIndex is negative.
			builder.Append('[').Append(FindingClassifier.SeverityOf(finding.Kind)).Append("] block ").Append(finding.BlockIndex);
			if(finding.OpIndex >= 0)
			{
				builder.Append(" op ").Append(finding.OpIndex);
			}
			builder.Append(": ").Append(FindingClassifier.Describe(finding.Kind));
			return builder.ToString();
		}
	}
}

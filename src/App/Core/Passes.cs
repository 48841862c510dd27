/*
 * Orders a basic block's instructions by list scheduling, and defines a read-only report of
 * allocation statistics. OpLatency gives each instruction kind a latency, and CriticalPath sums
 * those latencies backwards along def-use chains within the block. ScheduleBuilder then repeatedly
 * issues the ready step with the longest remaining path. AllocationReport only stores counts and
 * prints them for logs.
 */
using System;
using System.Collections.Generic;
using Activation;

namespace App.Core
{
	internal static class OpLatency
	{
		/// <summary>
		/// The kinds IrPrinter names mov and const cost 1; bin, un and cmp cost 2; load and store
		/// cost 3; call and extern cost 6; any other kind costs 1.
		/// </summary>
		public static int Latency(Stage kind)
		{
			switch(kind)
			{
				case Stage.Value1:
				case Stage.Value2:
				{
					return 1;
				}
				case Stage.Value5:
				case Stage.Value6:
				case Stage.Value7:
				{
					return 2;
				}
				case Stage.Value3:
				case Stage.Value4:
				{
					return 3;
				}
				case Stage.Value10:
				case Stage.Value13:
				{
					return 6;
				}
			}
			return 1;
		}
	}

	internal static class CriticalPath
	{
		// critical path length per op, in the same instructions the scheduler
		// works with. Reverse order, because every use sits after its def.
		public static int[] CriticalPathDepths(BasicBlock block)
		{
			int count = block.Steps().Count;
			int[] depths = new int[count];
			Dictionary<int, int> deepestUse = new Dictionary<int, int>();
			List<int> operands = new List<int>();
			int index = count - 1;
			while(index >= 0)
			{
				Instruction step = block.Steps()[index];
				int deepest = 0;
				// A step's depth is its own latency plus the deepest depth among later steps that
				// read its target. If a store reads a bin that reads a const, the depths are 6, 5
				// and 3.
				if(step.Target() >= 0 && deepestUse.TryGetValue(step.Target(), out int use))
				{
					deepest = use;
				}
				depths[index] = deepest + OpLatency.Latency(step.Kind());
				if(step.Target() >= 0)
				{
					// The steps above that read this target read this definition, so an earlier
					// definition of the same register does not wait for them.
					deepestUse.Remove(step.Target());
				}
				operands.Clear();
				step.CollectOperands(operands);
				foreach(int operand in operands)
				{
					// deepestUse holds, for each register, the deepest step above that reads it.
					deepestUse[operand] = Math.Max(deepestUse.TryGetValue(operand, out int other) ? other : 0, depths[index]);
				}
				index--;
			}
			return depths;
		}
	}

	internal struct IndexPair
	{
		public int First;
		public int Second;
		public IndexPair(int first, int second) { this.First = first; this.Second = second; }
	}

	internal static class ScheduleBuilder
	{
		// list scheduling: ready instructions issue in order of their
		// critical path suffix
		public static System.Collections.Generic.List<int> Schedule(BasicBlock block)
		{
			int count = block.Steps().Count;
			// The depths are computed once, up front, and scheduling never changes them.
			int[] depths = CriticalPath.CriticalPathDepths(block);
			bool[] scheduled = new bool[count];
			List<int> order = new List<int>(count);
			List<int> operands = new List<int>();
			// Each round issues one step, so count+1 rounds are enough; the cap guards the loop.
			int rounds = count + 1;
			while(order.Count < count && rounds-- > 0)
			{
				int best = -1;
				int bestDepth = int.MinValue;
				int index = 0;
				while(index < count)
				{
					// The strict > keeps the earliest ready step among those of equal depth.
					if(!scheduled[index] && ScheduleBuilder.IsReady(block, index, scheduled, operands) && depths[index] > bestDepth)
					{
						best = index;
						bestDepth = depths[index];
					}
					index++;
				}
				// If nothing is ready, the first step not yet issued is taken, so the schedule
				// still covers every step.
				if(best < 0)
				{
					int fallback = 0;
					while(fallback < count)
					{
						if(!scheduled[fallback])
						{
							best = fallback;
							break;
						}
						fallback++;
					}
				}
				if(best < 0)
				{
					break;
				}
				// order lists original step positions in the order they are issued.
				scheduled[best] = true;
				order.Add(best);
			}
			return order;
		}
		/// <summary>
		/// An operand with no earlier definition in the block counts as already available.
		/// </summary>
		private static bool IsReady(BasicBlock block, int index, bool[] scheduled, List<int> operands)
		{
			Instruction step = block.Steps()[index];
			operands.Clear();
			step.CollectOperands(operands);
			foreach(int operand in operands)
			{
				// The nearest earlier step that defines the operand must already be issued.
				int position = index - 1;
				while(position >= 0 && block.Steps()[position].Target() != operand)
				{
					position--;
				}
				if(position >= 0 && !scheduled[position])
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Seeds the hash with the sequence length, then mixes in each item in order.
		/// </summary>
		public static int HashSequence(IReadOnlyList<int> sequence)
		{
			int hash = sequence.Count;
			foreach(int item in sequence)
			{
				hash = HashMixer.Combine(hash, item);
			}
			return hash;
		}
	}

	/// <summary>
	/// Every field is set once by the constructor and exposed through an accessor method of the
	/// same name.
	/// </summary>
	internal sealed class AllocationReport
	{
		private readonly int blocks;
		private readonly int values;
		private readonly int redundant;
		private readonly int expanded;
		private readonly int split;
		private readonly int rounds;
		private readonly int pressure;
		private readonly AllocationResult summary;
		private readonly IReadOnlyDictionary<Opcode, int> valueIndex;
		private readonly int fingerprint;
		public int Blocks()
		{
			return this.blocks;
		}
		public int Values()
		{
			return this.values;
		}
		public int Redundant()
		{
			return this.redundant;
		}
		public int Expanded()
		{
			return this.expanded;
		}
		public int Split()
		{
			return this.split;
		}
		public int Rounds()
		{
			return this.rounds;
		}
		public int Pressure()
		{
			return this.pressure;
		}
		public AllocationResult Summary()
		{
			return this.summary;
		}
		public IReadOnlyDictionary<Opcode, int> ValueIndex()
		{
			return this.valueIndex;
		}
		public int Fingerprint()
		{
			return this.fingerprint;
		}
		public AllocationReport(int blocks, int values, int redundant, int expanded, int split, int rounds, int pressure, AllocationResult summary, IReadOnlyDictionary<Opcode, int> valueIndex, int fingerprint)
		{
			this.blocks = blocks;
			this.values = values;
			this.redundant = redundant;
			this.expanded = expanded;
			this.split = split;
			this.rounds = rounds;
			this.pressure = pressure;
			this.summary = summary;
			this.valueIndex = valueIndex;
			this.fingerprint = fingerprint;
		}
		// compact form for logs
		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("blocks=").Append(this.Blocks());
			builder.Append(" values=").Append(this.Values());
			builder.Append(" redundant=").Append(this.Redundant());
			builder.Append(" expanded=").Append(this.Expanded());
			builder.Append(" split=").Append(this.Split());
			builder.Append(" rounds=").Append(this.Rounds());
			builder.Append(" pressure=").Append(this.Pressure());
			builder.Append(" slots=").Append(this.Summary().RegisterCount());
			builder.Append(" spills=").Append(this.Summary().SpillCount());
			// The fingerprint prints as 8 lowercase hex digits, so a negative value shows its
			// two's-complement bits; -1 prints as ffffffff.
			builder.Append(" fp=").Append(this.Fingerprint().ToString("x8"));
			return builder.ToString();
		}
	}

}

/*
 * Scans loop headers for two-input Stage.Value12 steps where one input comes from a Stage.Value5
 * step that combines the Value12 step's own Target with a constant, and records them. It also
 * checks whether a register's value can be computed without any definition inside given loop
 * blocks. FindConstantOperands uses Simplifier.IndexNodesById for definitions and the caller's
 * constantOf lookup, while CanBypass and IsDefinedIn take a loop's block list.
 */
using System;
using System.Collections.Generic;
using App.Core;

namespace Activation
{
	internal static class ArithmeticMatcher
	{
		public static List<MatchRecord> FindConstantOperands(ControlFlowGraph graph, LoopInfo loops, Func<int, long?> constantOf)
		{
			List<MatchRecord> matches = new List<MatchRecord>();
			Dictionary<int, Instruction> definitions = Simplifier.IndexNodesById(graph);
			foreach (int header in loops.LoopHeaders)
			{
				foreach (Instruction phi in graph.Blocks()[header].Steps())
				{
					if (phi.Kind() != Stage.Value12 || phi.Extras().Count != 2)
					{
						continue;
					}
					for (int side = 0; side < 2; side++)
					{
						int incoming = phi.Extras()[side];
						int other = phi.Extras()[1 - side];
						// A candidate must be a Stage.Value5 definition with Flags 0 or 1 whose
						// Left reads this Value12 step's Target.
						if (!definitions.TryGetValue(incoming, out var step) || step.Kind() != Stage.Value5 || (step.Flags() != 0 && step.Flags() != 1) || step.Left() != phi.Target())
						{
							continue;
						}
						long? amount = constantOf(step.Right());
						if (amount.HasValue)
						{
							// Flags 1 negates the constant, so a constant of 4 is recorded as -4.
							matches.Add(new MatchRecord(header, phi.Target(), (step.Flags() == 1) ? (-amount.Value) : amount.Value, other));
							// Each Value12 step yields at most one record, and side 0 wins when
							// both inputs qualify.
							break;
						}
					}
				}
			}
			return matches;
		}

		public static bool CanBypass(int register, List<int> loopBlocks, ControlFlowGraph graph, Dictionary<int, Instruction> definitions, int depth)
		{
			// When depth runs out the answer is false, so long definition chains count as not
			// bypassable.
			if (depth <= 0)
			{
				return false;
			}
			if (!definitions.TryGetValue(register, out var definition))
			{
				return true;
			}
			if (definition.Kind() == Stage.Value2)
			{
				return true;
			}
			// The code does not look through calls or Value12 and Value3 definitions. They pass
			// only when no step in the loop blocks targets the register.
			if (definition.IsCall || definition.Kind() == Stage.Value12 || definition.Kind() == Stage.Value3)
			{
				return !IsDefinedIn(register, loopBlocks, graph);
			}
			if (!IsDefinedIn(register, loopBlocks, graph))
			{
				return true;
			}
			List<int> operands = new List<int>();
			definition.CollectOperands(operands);
			foreach (int operand in operands)
			{
				if (!CanBypass(operand, loopBlocks, graph, definitions, depth - 1))
				{
					return false;
				}
			}
			return true;
		}

		private static bool IsDefinedIn(int register, List<int> blockIds, ControlFlowGraph graph)
		{
			foreach (int blockId in blockIds)
			{
				foreach (Instruction step in graph.Blocks()[blockId].Steps())
				{
					if (step.Target() == register)
					{
						return true;
					}
				}
			}
			return false;
		}

		internal struct MatchRecord
		{
			public int Position;
			public int Target;
			public long Value;
			public int Operand;

			public MatchRecord(int position, int target, long value, int operand)
			{
				Position = position;
				Target = target;
				Value = value;
				Operand = operand;
			}
		}
	}
}

/*
 * Renders a control flow graph as text: one header line per block, followed by one indented line
 * per instruction. Print walks the blocks in index order, PrintBlock writes each header and
 * PrintInstruction writes each step, while StageName, RoleName and LevelName turn enum values into
 * mnemonics. Flag.Value1 adds predecessor, successor and operand lists to the output.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace App.Core
{
	internal static class IrPrinter
	{
		/// <summary>
		/// An empty graph yields an empty string.
		/// </summary>
		public static string Print(ControlFlowGraph graph, Flag mode)
		{
			StringBuilder builder = new StringBuilder();
			int index = 0;
			while(true)
			{
				if(index >= graph.BlockCount())
				{
					break;
				}
				IrPrinter.PrintBlock(builder, graph, index, mode);
				index++;
			}
			return builder.ToString();
		}
		private static void PrintBlock(StringBuilder builder, ControlFlowGraph graph, int index, Flag mode)
		{
			BasicBlock block = graph.Blocks()[index];
			builder.Append("block ").Append(index);
			// In Flag.Value1 mode the header reads like "block 2 pred[0,1] succ[3]:"; otherwise it
			// reads "block 2:".
			if(mode == Flag.Value1)
			{
				builder.Append(" pred[");
				IrPrinter.AppendList(builder, block.Predecessors());
				builder.Append("] succ[");
				IrPrinter.AppendList(builder, block.Successors());
				builder.Append(']');
			}
			builder.Append(':').Append('\n');
			foreach(Instruction step in block.Steps())
			{
				IrPrinter.PrintInstruction(builder, step, mode);
			}
		}
		/// <summary>
		/// Joins the values with commas and no spaces, and writes nothing for an empty list.
		/// </summary>
		private static void AppendList(StringBuilder builder, IReadOnlyList<int> values)
		{
			for(int index = 0; index < values.Count; index++)
			{
				if(index > 0)
				{
					builder.Append(',');
				}
				builder.Append(values[index]);
			}
		}
		private static void PrintInstruction(StringBuilder builder, Instruction step, Flag mode)
		{
			builder.Append("  ");
			// A step with a target prints like "v4 = bin.add v1, v2". The left and right registers
			// are printed only when they are 0 or above.
			if(step.HasTarget())
			{
				builder.Append('v').Append(step.Target()).Append(" = ");
			}
			builder.Append(IrPrinter.StageName(step.Kind()));
			// Flags carries a Role for Stage.Value5 and a Level for Stage.Value7, printed as a
			// dotted suffix such as bin.add or cmp.lt.
			if(step.Kind() == Stage.Value5)
			{
				builder.Append('.').Append(IrPrinter.RoleName((Role)step.Flags()));
			}
			else if(step.Kind() == Stage.Value7)
			{
				builder.Append('.').Append(IrPrinter.LevelName((Level)step.Flags()));
			}
			if(step.Left() >= 0)
			{
				builder.Append(" v").Append(step.Left());
			}
			if(step.Right() >= 0)
			{
				builder.Append(", v").Append(step.Right());
			}
			// Only Stage.Value2 prints its immediate, and only Stage.Value13 prints a quoted
			// label, which is skipped when null.
			if(step.Kind() == Stage.Value2)
			{
				builder.Append(' ').Append(step.Immediate());
			}
			if(step.Kind() == Stage.Value13 && step.Label() != null)
			{
				builder.Append(" \"").Append(step.Label()).Append('"');
			}
			// The operand list prints as " ->[1,3]" only in Flag.Value1 mode and only when it is
			// not empty.
			if(mode == Flag.Value1 && step.Operands().Count > 0)
			{
				builder.Append(" ->[");
				IrPrinter.AppendList(builder, step.Operands());
				builder.Append(']');
			}
			builder.Append('\n');
		}
		/// <summary>
		/// Kinds without a case print as "op"; RoleName and LevelName likewise fall back to "bin"
		/// and "cmp".
		/// </summary>
		private static string StageName(Stage kind)
		{
			switch(kind)
			{
				case Stage.Value0:
				{
					return "nop";
				}
				case Stage.Value1:
				{
					return "mov";
				}
				case Stage.Value2:
				{
					return "const";
				}
				case Stage.Value3:
				{
					return "load";
				}
				case Stage.Value4:
				{
					return "store";
				}
				case Stage.Value5:
				{
					return "bin";
				}
				case Stage.Value6:
				{
					return "un";
				}
				case Stage.Value7:
				{
					return "cmp";
				}
				case Stage.Value8:
				{
					return "br";
				}
				case Stage.Value9:
				{
					return "jmp";
				}
				case Stage.Value10:
				{
					return "call";
				}
				case Stage.Value11:
				{
					return "ret";
				}
				case Stage.Value12:
				{
					return "phi";
				}
				case Stage.Value13:
				{
					return "extern";
				}
			}
			return "op";
		}
		private static string RoleName(Role role)
		{
			switch(role)
			{
				case Role.Value0:
				{
					return "add";
				}
				case Role.Value1:
				{
					return "sub";
				}
				case Role.Value2:
				{
					return "mul";
				}
				case Role.Value3:
				{
					return "div";
				}
				case Role.Value4:
				{
					return "rem";
				}
				case Role.Value5:
				{
					return "and";
				}
				case Role.Value6:
				{
					return "or";
				}
				case Role.Value7:
				{
					return "xor";
				}
				case Role.Value8:
				{
					return "shl";
				}
				case Role.Value9:
				{
					return "shr";
				}
			}
			return "bin";
		}
		private static string LevelName(Level level)
		{
			switch(level)
			{
				case Level.Value0:
				{
					return "eq";
				}
				case Level.Value1:
				{
					return "ne";
				}
				case Level.Value2:
				{
					return "lt";
				}
				case Level.Value3:
				{
					return "ge";
				}
				case Level.Value4:
				{
					return "gt";
				}
				case Level.Value5:
				{
					return "le";
				}
			}
			return "cmp";
		}
	}
}

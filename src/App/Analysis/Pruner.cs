/*
 * Removes instructions whose results are never read, and separately drops unreachable blocks; both
 * keep the graph's register count. Prune rebuilds the graph round by round, using CollectUsed to
 * gather every register that is read and IsDead to judge each step, and it tallies removals per
 * Source. BlockCompactor renumbers the surviving blocks and rewrites their successor, predecessor
 * and terminator targets through one remap table.
 */
using System.Collections.Generic;
using App.Core;

namespace App.Analysis
{
	internal static class Pruner
	{
		// removes unused values until a fixpoint or a round cap
		public static ControlFlowGraph Prune(ControlFlowGraph graph, out int removed, out System.Collections.Generic.Dictionary<Source, int> bySource)
		{
			removed = 0;
			bySource = new System.Collections.Generic.Dictionary<Source, int>();
			ControlFlowGraph current = graph;
			bool changed = true;
			// Removing one step can leave its operands unread, so rounds repeat until nothing
			// changes. The cap bounds the work: 5 blocks allow at most 28 rounds.
			int rounds = graph.BlockCount() * 4 + 8;
			while(changed && rounds-- > 0)
			{
				changed = false;
				// Reads are collected again each round from the current graph, so a step kept in
				// one round can become dead in the next.
				System.Collections.Generic.HashSet<int> used = CollectUsed(current);
				System.Collections.Generic.List<BasicBlock> blocks = new System.Collections.Generic.List<BasicBlock>(current.BlockCount());
				foreach(BasicBlock block in current.Blocks())
				{
					System.Collections.Generic.List<Instruction> kept = new System.Collections.Generic.List<Instruction>(block.Steps().Count);
					foreach(Instruction step in block.Steps())
					{
						if(IsDead(step, used))
						{
							changed = true;
							removed = removed + 1;
							// Removed Stage.Value1 steps count under Source.Value1, and every
							// other kind counts under Source.Value0.
							Source source = step.Kind() == Stage.Value1 ? Source.Value1 : Source.Value0;
							int count;
							bySource[source] = bySource.TryGetValue(source, out count) ? count + 1 : 1;
							continue;
						}
						kept.Add(step);
					}
					blocks.Add(block.WithSteps(kept));
				}
				current = new ControlFlowGraph(blocks, current.RegisterCount());
			}
			// Unreachable blocks are only counted here under Source.Value2; they are not removed.
			System.Collections.Generic.List<int> unreachable = current.UnreachableBlocks();
			if(unreachable.Count > 0)
			{
				bySource[Source.Value2] = unreachable.Count;
			}
			return current;
		}
		// a value is dead when nothing reads its target
		private static bool IsDead(Instruction step, System.Collections.Generic.HashSet<int> used)
		{
			// Steps that write no register, calls, and Stage.Value12 steps are always kept,
			// whatever reads them.
			if(!step.HasTarget())
			{
				return false;
			}
			if(step.IsCall)
			{
				return false;
			}
			if(step.Kind() == Stage.Value12)
			{
				return false;
			}
			return !used.Contains(step.Target());
		}
		// values read anywhere in the function
		private static System.Collections.Generic.HashSet<int> CollectUsed(ControlFlowGraph graph)
		{
			System.Collections.Generic.HashSet<int> used = new System.Collections.Generic.HashSet<int>();
			System.Collections.Generic.List<int> operands = new System.Collections.Generic.List<int>();
			foreach(BasicBlock block in graph.Blocks())
			{
				foreach(Instruction step in block.Steps())
				{
					operands.Clear();
					step.CollectOperands(operands);
					foreach(int operand in operands)
					{
						used.Add(operand);
					}
					// A call's Left register counts as read in addition to what CollectOperands
					// reports, so the value it names is not pruned.
					if(step.IsCall && step.Left() >= 0)
					{
						used.Add(step.Left());
					}
				}
			}
			return used;
		}
	}

	internal static class BlockCompactor
	{
		// removes blocks that were made unreachable, compacting indices
		public static ControlFlowGraph Compact(ControlFlowGraph graph)
		{
			// With no unreachable block, the same graph object is returned unchanged.
			System.Collections.Generic.HashSet<int> removed = new System.Collections.Generic.HashSet<int>(graph.UnreachableBlocks());
			if(removed.Count == 0)
			{
				return graph;
			}
			int[] remap = new int[graph.BlockCount()];
			System.Collections.Generic.List<BasicBlock> blocks = new System.Collections.Generic.List<BasicBlock>();
			for(int index = 0; index < graph.BlockCount(); index++)
			{
				remap[index] = removed.Contains(index) ? -1 : (blocks.Count == 0 && index == 0) ? 0 : blocks.Count;
			}
			int next = 0;
			// Kept blocks get consecutive new indices in their old order and removed blocks get
			// -1. For example, removing block 1 of 0..3 maps 0, 2 and 3 to 0, 1 and 2.
			for(int index = 0; index < graph.BlockCount(); index++)
			{
				if(removed.Contains(index))
				{
					remap[index] = -1;
				}
				else
				{
					remap[index] = next++;
				}
			}
			for(int index = 0; index < graph.BlockCount(); index++)
			{
				if(removed.Contains(index))
				{
					continue;
				}
				BasicBlock block = graph.Blocks()[index];
				System.Collections.Generic.List<Instruction> steps = RemapSteps(block.Steps(), remap);
				System.Collections.Generic.List<int> successors = RemapIndices(block.Successors(), remap);
				System.Collections.Generic.List<int> predecessors = RemapIndices(block.Predecessors(), remap);
				// Each kept block is rebuilt under its new index.
				blocks.Add(new BasicBlock(remap[index], steps, successors, predecessors));
			}
			return new ControlFlowGraph(blocks, graph.RegisterCount());
		}
		private static System.Collections.Generic.List<Instruction> RemapSteps(System.Collections.Generic.IReadOnlyList<Instruction> steps, int[] remap)
		{
			System.Collections.Generic.List<Instruction> result = new System.Collections.Generic.List<Instruction>(steps.Count);
			for(int index = 0; index < steps.Count; index++)
			{
				Instruction step = steps[index];
				// Only a final terminator that has operands gets those operands treated as block
				// indices and remapped; every other step is reused as it is.
				if(index == steps.Count - 1 && step.IsTerminator() && step.Operands().Count > 0)
				{
					System.Collections.Generic.List<int> operands = RemapIndices(step.Operands(), remap);
					result.Add(new Instruction(step.Kind(), step.Target(), step.Left(), step.Right(), step.Immediate(), step.Flags(), operands, step.Extras(), step.Label()));
				}
				else
				{
					result.Add(step);
				}
			}
			return result;
		}
		// drops references to blocks removed during compaction
		private static System.Collections.Generic.List<int> RemapIndices(System.Collections.Generic.IReadOnlyList<int> indices, int[] remap)
		{
			System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>(indices.Count);
			foreach(int index in indices)
			{
				// Negative, out-of-range and removed targets are dropped, so a branch to a removed
				// block loses that operand instead of pointing at the wrong block.
				if(index >= 0 && index < remap.Length && remap[index] >= 0)
				{
					result.Add(remap[index]);
				}
			}
			return result;
		}
	}
}

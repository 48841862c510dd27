/*
 * Lowers Stage.Value12 steps into plain register copies on each incoming edge.
 * ResolveParallelCopies gathers (target, source) pairs per block and predecessor index with
 * CollectPairsAt. BuildSwapSequence orders them so that no register is overwritten before it has
 * been read. The moves then go before the predecessor's terminator, or into a new split block that
 * RetargetBlock wires in when the predecessor has several successors. Cycles are broken with fresh
 * registers numbered from the graph's register count.
 */
using System;
using System.Collections.Generic;
using App.Core;

namespace Activation
{
	internal static class PermutationPlanner
	{
		/// <summary>
		/// Turns a parallel copy set (Key is the destination, Value the source) into sequential
		/// moves. readers counts the pending copies that read each register, and a destination
		/// becomes ready once nothing reads it. For example, with {1&lt;-2, 2&lt;-1} nothing is
		/// ready at first. So 1 is saved to a new register t, the copy into 2 is changed to read t,
		/// and the emitted moves are t&lt;-1, 1&lt;-2, 2&lt;-t.
		/// </summary>
		public static List<Instruction> BuildSwapSequence(IReadOnlyList<KeyValuePair<int, int>> copies, ref int nextRegister)
		{
			List<Instruction> moves = new List<Instruction>();
			Dictionary<int, int> pending = new Dictionary<int, int>();
			Dictionary<int, int> readers = new Dictionary<int, int>();
			foreach (KeyValuePair<int, int> copy in copies)
			{
				if (copy.Key != copy.Value)
				{
					pending[copy.Key] = copy.Value;
					readers[copy.Value] = readers.TryGetValue(copy.Value, out var count) ? (count + 1) : 1;
				}
			}
			List<int> ready = new List<int>();
			foreach (int destination in pending.Keys) {
				if (!readers.ContainsKey(destination))
				{
					ready.Add(destination);
				}
			}
			ready.Sort();
			// Caps the outer rounds at twice the copy count plus two.
			int budget = pending.Count * 2 + 2;
			while (pending.Count > 0 && (budget--) > 0)
			{
				while (ready.Count > 0)
				{
					int destination = ready[0];
					ready.RemoveAt(0);
					if (pending.TryGetValue(destination, out var source))
					{
						moves.Add(Instruction.CreateRegister(destination, source));
						pending.Remove(destination);
						if (readers.TryGetValue(source, out var remaining))
						{
							if (remaining == 1)
							{
								readers.Remove(source);
								// After its last reader has been emitted, a source that is still a
								// pending destination can itself be overwritten.
								if (pending.ContainsKey(source))
								{
									ready.Add(source);
								}
							}
							else
							{
								readers[source] = remaining - 1;
							}
						}
					}
				}
				if (pending.Count == 0)
				{
					break;
				}
				// Any copies still pending here wait on each other in cycles, and the smallest
				// pending destination is picked to break one.
				int cycleStart = int.MaxValue;
				foreach (int key in pending.Keys)
				{
					if (key < cycleStart)
					{
						cycleStart = key;
					}
				}
				// cycleStart is saved to a fresh register and every copy reading it is redirected
				// there, so it has no readers left and becomes ready.
				int temporary = nextRegister++;
				moves.Add(Instruction.CreateRegister(temporary, cycleStart));
				readers.Remove(cycleStart);
				foreach (int key in new List<int>(pending.Keys))
				{
					if (pending[key] == cycleStart)
					{
						pending[key] = temporary;
					}
				}
				readers[temporary] = 1;
				ready.Add(cycleStart);
			}
			return moves;
		}

		public static List<KeyValuePair<int, int>> CollectPairsAt(BasicBlock block, int predecessorIndex)
		{
			List<KeyValuePair<int, int>> pairs = new List<KeyValuePair<int, int>>();
			foreach (Instruction step in block.Steps())
			{
				if (step.Kind() == Stage.Value12 && predecessorIndex >= 0 && predecessorIndex < step.Extras().Count && step.Extras()[predecessorIndex] >= 0)
				{
					pairs.Add(new KeyValuePair<int, int>(step.Target(), step.Extras()[predecessorIndex]));
				}
			}
			return pairs;
		}

		public static ControlFlowGraph ResolveParallelCopies(ControlFlowGraph graph, out int splitCount)
		{
			List<BasicBlock> blocks = new List<BasicBlock>(graph.Blocks());
			List<List<Instruction>> appended = new List<List<Instruction>>();
			int nextRegister = graph.RegisterCount();
			int splits = 0;
			for (int index = 0; index < graph.BlockCount(); index++)
			{
				appended.Add(new List<Instruction>());
			}
			for (int blockIndex = 0; blockIndex < graph.BlockCount(); blockIndex++)
			{
				BasicBlock block = graph.Blocks()[blockIndex];
				for (int edge = 0; edge < block.Predecessors().Count; edge++)
				{
					List<KeyValuePair<int, int>> pairs = CollectPairsAt(block, edge);
					if (pairs.Count != 0)
					{
						int predecessor = block.Predecessors()[edge];
						List<Instruction> moves = BuildSwapSequence(pairs, ref nextRegister);
						if (graph.Blocks()[predecessor].Successors().Count > 1)
						{
							// The split block takes the next free id and holds the moves followed
							// by a jump to this block. The predecessor's terminator and successors
							// are redirected to the split block.
							int splitId = blocks.Count;
							moves.Add(Instruction.CreateJump(blockIndex));
							blocks.Add(new BasicBlock(splitId, moves, new int[1] { blockIndex }, new int[1] { predecessor }));
							blocks[predecessor] = RetargetBlock(blocks[predecessor], blockIndex, splitId);
							splits++;
						}
						else
						{
							appended[predecessor].AddRange(moves);
						}
					}
				}
			}
			// This loop rebuilds only the original blocks. Value12 steps are dropped and appended
			// moves go before any trailing terminator, while split blocks keep their own steps.
			for (int index = 0; index < graph.BlockCount(); index++)
			{
				List<Instruction> steps = new List<Instruction>();
				foreach (Instruction step in blocks[index].Steps())
				{
					if (step.Kind() != Stage.Value12)
					{
						steps.Add(step);
					}
				}
				Instruction terminator = ((steps.Count > 0 && steps[steps.Count - 1].IsTerminator()) ? steps[steps.Count - 1] : null);
				if (terminator != null)
				{
					steps.RemoveAt(steps.Count - 1);
				}
				steps.AddRange(appended[index]);
				if (terminator != null)
				{
					steps.Add(terminator);
				}
				blocks[index] = blocks[index].WithSteps(steps);
			}
			splitCount = splits;
			return new ControlFlowGraph(blocks, nextRegister);
		}

		/// <summary>
		/// Replaces oldTarget with newTarget in the trailing terminator's operands, keeping its
		/// other fields, and in the successor list.
		/// </summary>
		private static BasicBlock RetargetBlock(BasicBlock block, int oldTarget, int newTarget)
		{
			List<Instruction> steps = new List<Instruction>(block.Steps());
			List<int> successors = new List<int>(block.Successors());
			if (steps.Count > 0 && steps[steps.Count - 1].IsTerminator())
			{
				Instruction terminator = steps[steps.Count - 1];
				List<int> operands = new List<int>(terminator.Operands());
				for (int index = 0; index < operands.Count; index++)
				{
					if (operands[index] == oldTarget)
					{
						operands[index] = newTarget;
					}
				}
				steps[steps.Count - 1] = new Instruction(terminator.Kind(), terminator.Target(), terminator.Left(), terminator.Right(), terminator.Immediate(), terminator.Flags(), operands, terminator.Extras(), terminator.Label());
			}
			for (int index = 0; index < successors.Count; index++)
			{
				if (successors[index] == oldTarget)
				{
					successors[index] = newTarget;
				}
			}
			return new BasicBlock(block.Id, steps, successors, block.Predecessors());
		}
	}
}

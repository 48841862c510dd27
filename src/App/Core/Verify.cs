/*
 * Checks a control flow graph and records each problem as a Finding that holds a Channel kind, a
 * block index and an op index. Detect first reports every unreachable block, then CheckBlock scans
 * each block for mismatched Stage.Value12 arity, duplicate definitions and misplaced terminators.
 */
using System.Collections.Generic;
namespace App.Core
{
	internal struct Finding
	{
		public Channel Kind;
		public int BlockIndex;  // block id
		public int OpIndex;   // op index, -1 means the block as a whole
		public Finding(Channel kind, int blockIndex, int opIndex) { this.Kind = kind; this.BlockIndex = blockIndex; this.OpIndex = opIndex; }
	}
	internal static class FindingDetector
	{
		public static System.Collections.Generic.List<Finding> Detect(ControlFlowGraph graph)
		{
			List<Finding> findings = new List<Finding>();
			foreach(int block in graph.UnreachableBlocks())
			{
				findings.Add(new Finding(Channel.Value0, block, -1));
			}
			int index = 0;
			while(index < graph.BlockCount())
			{
				FindingDetector.CheckBlock(graph, index, findings);
				index++;
			}
			return findings;
		}
		private static void CheckBlock(ControlFlowGraph graph, int blockIndex, List<Finding> findings)
		{
			BasicBlock block = graph.Blocks()[blockIndex];
			HashSet<int> defined = new System.Collections.Generic.HashSet<int>();
			for(int index = 0; index < block.Steps().Count; index++)
			{
				Instruction step = block.Steps()[index];
				// A Stage.Value12 step must list one extra per predecessor; two predecessors with
				// three extras give a Channel.Value3 finding.
				if(step.Kind() == Stage.Value12 && step.Extras().Count != block.Predecessors().Count)
				{
					findings.Add(new Finding(Channel.Value3, blockIndex, index));
				}
				if(step.Target() >= 0 && !defined.Add(step.Target()))
				{
					findings.Add(new Finding(Channel.Value2, blockIndex, index));
				}
				// Only a terminator before the last step is flagged here; a missing final
				// terminator is checked after the loop.
				if(index != block.Steps().Count - 1 || !step.IsTerminator())
				{
					if(step.IsTerminator() && index != block.Steps().Count - 1)
					{
						findings.Add(new Finding(Channel.Value4, blockIndex, index));
					}
				}
			}
			// A block whose last step is not a terminator is flagged only when it has more than
			// one successor, and an empty block is never flagged.
			if(block.Steps().Count > 0 && !block.Steps()[block.Steps().Count - 1].IsTerminator() && block.Successors().Count > 1)
			{
				findings.Add(new Finding(Channel.Value4, blockIndex, block.Steps().Count - 1));
			}
		}
		/// <summary>
		/// True when the list is empty or holds only Channel.Value0 findings.
		/// </summary>
		public static bool IsClean(IReadOnlyList<Finding> findings)
		{
			foreach(Finding finding in findings)
			{
				if(finding.Kind != Channel.Value0)
				{
					return false;
				}
			}
			return true;
		}
	}
}

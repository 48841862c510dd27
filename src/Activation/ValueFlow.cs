/*
 * Computes one lattice value per register (undefined, a constant, or overdefined) by sparse
 * conditional propagation starting from block 0. Two work queues drive it: one holds blocks whose
 * instructions must all be visited, the other registers whose value just changed. The uses of each
 * register come from an index built once up front. Visit evaluates one instruction, raises its
 * target through Raise and marks control edges, and a phi meets only inputs from edges already
 * marked executable. Block work is drained before register work, and a step budget bounds the
 * loop.
 */
using System;
using System.Collections.Generic;
using App.Core;

namespace Activation
{
    internal static class ValueFlow
    {
        #region Abstract interpretation

        /// <summary>
        /// Forward abstract interpretation over the control-flow graph: one lattice
        /// value per register, propagated only along edges found to be executable.
        /// </summary>
        public static LatticeValue[] ComputeValues(ControlFlowGraph graph)
        {
            int registerCount = graph.RegisterCount();
            LatticeValue[] values = new LatticeValue[registerCount];
            bool[] reachable = new bool[graph.BlockCount()];
            // Holds the executable edges, each packed by EdgeKey into one long.
            HashSet<long> edges = new HashSet<long>();
            Queue<int> blockWork = new Queue<int>();
            Queue<int> registerWork = new Queue<int>();

            Dictionary<int, List<KeyValuePair<int, int>>> uses = BuildUseIndex(graph);
            for (int i = 0; i < registerCount; i++) values[i] = LatticeValue.Undefined;
            // With no blocks there is nothing to execute, so every register stays Undefined.
            if (graph.BlockCount() == 0) return values;

            reachable[0] = true;
            blockWork.Enqueue(0);
            // Each dequeue from either queue costs one unit. For 3 blocks and 5 registers the loop
            // runs at most (3 + 5 + 1) * 8 = 72 times, and any work left after that is dropped.
            int budget = (graph.BlockCount() + registerCount + 1) * 4 * 2;
            while ((blockWork.Count > 0 || registerWork.Count > 0) && budget-- > 0)
            {
                if (blockWork.Count > 0)
                {
                    int block = blockWork.Dequeue();
                    for (int step = 0; step < graph.Blocks()[block].Steps().Count; step++) Visit(graph, block, step, values, reachable, edges, blockWork, registerWork);
                    // A block with no steps has no last step to fall through from, so it falls
                    // through here.
                    if (graph.Blocks()[block].Steps().Count == 0) foreach (int successor in graph.Blocks()[block].Successors()) MarkEdge(block, successor, reachable, edges, blockWork);
                }
                else
                {
                    int register = registerWork.Dequeue();
                    // A changed register revisits each instruction that reads it, but only in
                    // blocks already reachable. Uses in other blocks are visited when their block
                    // is first queued.
                    if (uses.TryGetValue(register, out List<KeyValuePair<int, int>> users))
                        foreach (KeyValuePair<int, int> use in users)
                            if (reachable[use.Key]) Visit(graph, use.Key, use.Value, values, reachable, edges, blockWork, registerWork);
                }
            }
            return values;
        }

        /// <summary>
        /// Maps each register to the (block, step) positions of the instructions whose
        /// CollectOperands output lists it.
        /// </summary>
        private static Dictionary<int, List<KeyValuePair<int, int>>> BuildUseIndex(ControlFlowGraph graph)
        {
            Dictionary<int, List<KeyValuePair<int, int>>> uses = new Dictionary<int, List<KeyValuePair<int, int>>>();
            List<int> operands = new List<int>();
            for (int block = 0; block < graph.BlockCount(); block++)
                for (int step = 0; step < graph.Blocks()[block].Steps().Count; step++)
                {
                    operands.Clear(); graph.Blocks()[block].Steps()[step].CollectOperands(operands);
                    foreach (int operand in operands)
                    {
                        if (!uses.TryGetValue(operand, out List<KeyValuePair<int, int>> users)) uses[operand] = users = new List<KeyValuePair<int, int>>();
                        users.Add(new KeyValuePair<int, int>(block, step));
                    }
                }
            return uses;
        }

        private static void Visit(ControlFlowGraph graph, int block, int step, LatticeValue[] values, bool[] reachable, HashSet<long> edges, Queue<int> blockWork, Queue<int> registerWork)
        {
            Instruction instruction = graph.Blocks()[block].Steps()[step];
            Stage stage = instruction.Kind();
            // Value2 loads its immediate, Value1 copies a register, Value12 is a phi, and Value8
            // is a conditional branch. Value9 marks every operand as a target block, and Value11
            // has no effect. Any other instruction with a target makes that target overdefined.
            switch (stage)
            {
                case Stage.Value2: Raise(instruction.Target(), LatticeValue.OfConstant(instruction.Immediate()), values, registerWork); break;
                case Stage.Value1: Raise(instruction.Target(), ValueOf(instruction.Left(), values), values, registerWork); break;
                case Stage.Value5: Raise(instruction.Target(), EvaluateBinary(instruction, values), values, registerWork); break;
                case Stage.Value7: Raise(instruction.Target(), EvaluateCompare(instruction, values), values, registerWork); break;
                case Stage.Value12: Raise(instruction.Target(), EvaluatePhi(graph, block, instruction, values, edges), values, registerWork); break;
                case Stage.Value8: VisitBranch(graph, block, instruction, values, reachable, edges, blockWork); break;
                case Stage.Value9:
                    foreach (int target in instruction.Operands()) MarkEdge(block, target, reachable, edges, blockWork);
                    break;
                case Stage.Value11: break;
                default:
                    if (instruction.Target() >= 0) Raise(instruction.Target(), LatticeValue.Overdefined, values, registerWork);
                    break;
            }
            // last instruction of a block without its own terminator: fall through to the successors
            if (step == graph.Blocks()[block].Steps().Count - 1 && !instruction.IsTerminator())
                foreach (int successor in graph.Blocks()[block].Successors()) MarkEdge(block, successor, reachable, edges, blockWork);
        }

        private static LatticeValue ValueOf(int register, LatticeValue[] values) => (register < 0 || register >= values.Length) ? LatticeValue.Overdefined : values[register];

        private static LatticeValue EvaluateBinary(Instruction instruction, LatticeValue[] values)
        {
            LatticeValue left = ValueOf(instruction.Left(), values), right = ValueOf(instruction.Right(), values);
            // Overdefined is checked before undefined, so an annihilating constant can settle the
            // result early. A fold that fails makes the result overdefined.
            if (left.IsOverdefined || right.IsOverdefined) return EvaluateAnnihilator(instruction, left, right);
            if (left.IsUndefined || right.IsUndefined) return LatticeValue.Undefined;
            if (!ConstantFolder.TryFold((Role)instruction.Flags(), left.constant, right.constant, out long folded)) return LatticeValue.Overdefined;
            return LatticeValue.OfConstant(folded);
        }

        private static LatticeValue EvaluateAnnihilator(Instruction instruction, LatticeValue left, LatticeValue right) // one side overdefined: the other may still fix the result
        {
            Role role = (Role)instruction.Flags();
            // Multiply or and with a constant 0 on either side gives 0, and or with a constant -1
            // gives -1. For x overdefined times a constant 0, the result is 0.
            if (role == Role.Value2 || role == Role.Value5) { if (left.IsConstant && left.constant == 0L) return LatticeValue.OfConstant(0L); if (right.IsConstant && right.constant == 0L) return LatticeValue.OfConstant(0L); }
            if (role == Role.Value6) { if (left.IsConstant && left.constant == -1L) return LatticeValue.OfConstant(-1L); if (right.IsConstant && right.constant == -1L) return LatticeValue.OfConstant(-1L); }
            return LatticeValue.Overdefined;
        }

        private static LatticeValue EvaluateCompare(Instruction instruction, LatticeValue[] values)
        {
            LatticeValue left = ValueOf(instruction.Left(), values), right = ValueOf(instruction.Right(), values);
            // Comparisons have no annihilator, so any overdefined operand makes the result
            // overdefined.
            if (left.IsOverdefined || right.IsOverdefined) return LatticeValue.Overdefined;
            if (left.IsUndefined || right.IsUndefined) return LatticeValue.Undefined;
            if (!ConstantFolder.TryCompare((Level)instruction.Flags(), left.constant, right.constant, out long folded)) return LatticeValue.Overdefined;
            return LatticeValue.OfConstant(folded);
        }

        private static LatticeValue EvaluatePhi(ControlFlowGraph graph, int block, Instruction instruction, LatticeValue[] values, HashSet<long> edges)
        {
            LatticeValue result = LatticeValue.Undefined;
            System.Collections.Generic.IReadOnlyList<int> predecessors = graph.Blocks()[block].Predecessors();
            // The i-th extra input pairs with the i-th predecessor, and inputs past the end of
            // either list are ignored.
            for (int i = 0; i < instruction.Extras().Count && i < predecessors.Count; i++)
                if (edges.Contains(EdgeKey(predecessors[i], block))) result = result.Meet(ValueOf(instruction.Extras()[i], values));
            return result; // inputs over edges not yet executable are ignored
        }

        private static void VisitBranch(ControlFlowGraph graph, int block, Instruction instruction, LatticeValue[] values, bool[] reachable, HashSet<long> edges, Queue<int> blockWork)
        {
            LatticeValue condition = ValueOf(instruction.Left(), values);
            // A branch with fewer than two targets marks nothing. An undefined condition marks
            // nothing yet; register work revisits the branch once the condition register is
            // raised. A constant condition selects Operands()[0] when nonzero and Operands()[1]
            // when zero; otherwise both targets are marked.
            if (instruction.Operands().Count < 2) return;
            if (condition.IsUndefined) return;
            if (condition.IsConstant) MarkEdge(block, condition.constant != 0L ? instruction.Operands()[0] : instruction.Operands()[1], reachable, edges, blockWork);
            else { MarkEdge(block, instruction.Operands()[0], reachable, edges, blockWork); MarkEdge(block, instruction.Operands()[1], reachable, edges, blockWork); }
        }

        private static void MarkEdge(int from, int to, bool[] reachable, HashSet<long> edges, Queue<int> blockWork)
        {
            // Targets outside the block range are ignored, and an edge already recorded is not
            // processed again, so each edge enqueues its target at most once.
            if (to < 0 || to >= reachable.Length) return;
            if (!edges.Add(EdgeKey(from, to))) return;
            if (!reachable[to]) { reachable[to] = true; blockWork.Enqueue(to); }
            else blockWork.Enqueue(to); // new edge into an already reachable block: its phi inputs may have grown
        }

        /// <summary>
        /// The source fills the high 32 bits and the target, cast to uint, fills the low 32: the
        /// edge from 2 to 5 gives 2 * 2^32 + 5.
        /// </summary>
        private static long EdgeKey(int from, int to) => ((long)from << 32) | (uint)to;

        private static void Raise(int register, LatticeValue value, LatticeValue[] values, Queue<int> registerWork)
        {
            // Registers outside the array, including a target of -1, are ignored.
            if (register < 0 || register >= values.Length) return;
            LatticeValue previous = values[register], merged = previous.Meet(value);
            // Only a real change is stored and queued, so a value that Meet leaves unchanged stops
            // propagation there.
            if (merged.SameAs(previous)) return;
            values[register] = merged; registerWork.Enqueue(register);
        }

        #endregion
    }
}

/*
 * Simplifies single instructions in place: it folds constants, applies algebraic identities, puts
 * operands in canonical order and reassociates chains of constants. Simplify dispatches by
 * instruction kind to rules that each return a RewriteResult naming the rule that fired, or
 * Opcode.Value0 when none did. RewriteToFixpoint reruns the rules over every block until a round
 * changes nothing or eight rounds pass. It looks up constants and producing instructions through a
 * RewriteContext, which holds the dataflow values and a target-register index that is updated as
 * nodes are rewritten.
 */
using System;
using System.Collections.Generic;
using App.Core;

namespace Activation
{
    /// <summary>
    /// A Kind of Opcode.Value0 marks an unchanged instruction; any other Kind names the rule that
    /// produced Node.
    /// </summary>
    internal struct RewriteResult { public Instruction Node; public Opcode Kind; public bool IsRewritten() => Kind != Opcode.Value0; public static RewriteResult Keep(Instruction node) { RewriteResult result = default; result.Node = node; result.Kind = Opcode.Value0; return result; } public static RewriteResult WithKind(Instruction node, Opcode kind) { RewriteResult result = default; result.Node = node; result.Kind = kind; return result; } }

    internal static class Simplifier
    {
        #region Rules

        /// <summary>One application of the local rules → (rewritten instruction, fired rule).
        /// Never removes an instruction or changes its target register; an
        /// instruction no rule applies to is returned unchanged.</summary>
        public static RewriteResult Simplify(Instruction node, Func<int, long?> constantOf, Func<int, Instruction> nodeOf)
        {
            // Value5 instructions are binary operations, Value7 comparisons, and Value6 negation
            // or bitwise complement; every other kind passes through unchanged.
            switch (node.Kind())
            {
                case Stage.Value5:  return SimplifyBinary(node, constantOf, nodeOf);
                case Stage.Value7:  return SimplifyCompare(node, constantOf);
                case Stage.Value6:  return SimplifyNegation(node, constantOf, nodeOf);
                default:   return RewriteResult.Keep(node);
            }
        }

        private static RewriteResult SimplifyBinary(Instruction node, Func<int, long?> constantOf, Func<int, Instruction> nodeOf)
        {
            // Both operand constants come from constantOf. A node whose right operand is held in
            // the immediate, with right register -1, therefore sees right as null, because -1 is
            // never indexed.
            Role role = (Role)node.Flags(); long? left = constantOf(node.Left()), right = constantOf(node.Right());
            if (left.HasValue && right.HasValue && ConstantFolder.TryFold(role, left.Value, right.Value, out long folded)) return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), folded), Opcode.Value23);
            // Moving a lone constant to the right lets every rule below test only right. The swap
            // fires only for roles that ValueKey reports as commutative.
            if (left.HasValue && !right.HasValue && ValueKey.IsCommutative(role)) return RewriteResult.WithKind(Instruction.CreateBinary(node.Target(), role, node.Right(), node.Left()), Opcode.Value24); // commutative canonical

            switch (role)
            {
                case Role.Value0: return SimplifyAdd(node, right, constantOf, nodeOf);
                case Role.Value1: return SimplifySubtract(node, right, nodeOf);
                case Role.Value2: return SimplifyMultiply(node, right, constantOf, nodeOf);
                case Role.Value3: return SimplifyDivide(node, right);
                case Role.Value4: return SimplifyRemainder(node, right);
                case Role.Value5: return SimplifyAnd(node, right, constantOf, nodeOf);
                case Role.Value6: return SimplifyOr(node, right);
                case Role.Value7: return SimplifyXor(node, right);
                case Role.Value8:
                case Role.Value9: return SimplifyShift(node, right);
                default: return RewriteResult.Keep(node);
            }
        }

        private static RewriteResult SimplifyAdd(Instruction node, long? right, Func<int, long?> constantOf, Func<int, Instruction> nodeOf)
        {
            // x + 0 becomes a copy, and x + (negation of y), where the negation is a Value6 node
            // with flags 0, becomes x - y.
            if (right == 0L) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value1);
            Instruction rightNode = nodeOf(node.Right());
            if (rightNode != null && rightNode.Kind() == Stage.Value6 && rightNode.Flags() == 0) return RewriteResult.WithKind(Instruction.CreateBinary(node.Target(), Role.Value1, node.Left(), rightNode.Left()), Opcode.Value27);
            return Reassociate(node, Role.Value0, right, constantOf, nodeOf, Opcode.Value31);
        }

        /// <summary>
        /// (x op c1) op c2 becomes x op (c1 op c2), the folded constant carried in the immediate
        /// with no right register, as for a shift by a constant. Any other node is kept.
        /// </summary>
        private static RewriteResult Reassociate(Instruction node, Role role, long? right, Func<int, long?> constantOf, Func<int, Instruction> nodeOf, Opcode kind)
        {
            // Fires only when right is constant, the left operand's producer has the same binary
            // role with a constant right, and folding succeeds. Worked: t1 = x + 3 and t2 = t1 + 4
            // give t2 = x + 7 in the immediate, reading x directly. Because the result has right
            // register -1, later rounds see its right as null.
            Instruction leftNode = nodeOf(node.Left());
            if (leftNode != null && leftNode.Kind() == Stage.Value5 && leftNode.Flags() == (int)role && right.HasValue && constantOf(leftNode.Right()) is long inner && ConstantFolder.TryFold(role, inner, right.Value, out long folded))
                return RewriteResult.WithKind(new Instruction(Stage.Value5, node.Target(), leftNode.Left(), -1, folded, (int)role, null, null, null), kind);
            return RewriteResult.Keep(node);
        }

        private static RewriteResult SimplifySubtract(Instruction node, long? right, Func<int, Instruction> nodeOf)
        {
            // x - 0 is a copy, x - x is 0, and x - (negation of y) becomes x + y.
            if (right == 0L) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value2);
            if (node.Left() == node.Right()) return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), 0L), Opcode.Value3);
            Instruction rightNode = nodeOf(node.Right());
            if (rightNode != null && rightNode.Kind() == Stage.Value6 && rightNode.Flags() == 0) return RewriteResult.WithKind(Instruction.CreateBinary(node.Target(), Role.Value0, node.Left(), rightNode.Left()), Opcode.Value28);
            return RewriteResult.Keep(node);
        }

        private static RewriteResult SimplifyMultiply(Instruction node, long? right, Func<int, long?> constantOf, Func<int, Instruction> nodeOf)
        {
            // Checks run in the order 0, 1, -1, power of two, so -1 becomes a negation rather than
            // reaching the power test. A factor of 8 becomes a shift by Log2(8) = 3 held in the
            // immediate.
            if (right == 0L) return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), 0L), Opcode.Value4);
            if (right == 1L) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value5);
            if (right == -1L) return RewriteResult.WithKind(new Instruction(Stage.Value6, node.Target(), node.Left(), -1, 0L, 0, null, null, null), Opcode.Value6);
            if (right.HasValue && ConstantFolder.IsPowerOfTwo(right.Value)) return RewriteResult.WithKind(new Instruction(Stage.Value5, node.Target(), node.Left(), -1, ConstantFolder.Log2(right.Value), (int)Role.Value8, null, null, null), Opcode.Value7);
            return Reassociate(node, Role.Value2, right, constantOf, nodeOf, Opcode.Value32);
        }

        private static RewriteResult SimplifyDivide(Instruction node, long? right)
        {
            // Only division by 1 is rewritten.
            if (right == 1L) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value8);
            return RewriteResult.Keep(node);
        }

        private static RewriteResult SimplifyRemainder(Instruction node, long? right)
        {
            // Any value modulo 1 or -1 leaves remainder 0.
            if (right == 1L || right == -1L) return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), 0L), Opcode.Value10);
            return RewriteResult.Keep(node);
        }

        private static RewriteResult SimplifyAnd(Instruction node, long? right, Func<int, long?> constantOf, Func<int, Instruction> nodeOf)
        {
            // x & 0 is 0, x & -1 (all bits set) is x, and x & x is x. Otherwise, constant masks
            // are combined by Reassociate.
            if (right == 0L) return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), 0L), Opcode.Value12);
            if (right == -1L) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value13);
            if (node.Left() == node.Right()) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value14);
            return Reassociate(node, Role.Value5, right, constantOf, nodeOf, Opcode.Value30);
        }

        private static RewriteResult SimplifyOr(Instruction node, long? right)
        {
            // x | 0 and x | x are x, and x | -1 is -1.
            if (right == 0L) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value15);
            if (right == -1L) return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), -1L), Opcode.Value16);
            if (node.Left() == node.Right()) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value17);
            return RewriteResult.Keep(node);
        }

        private static RewriteResult SimplifyXor(Instruction node, long? right)
        {
            // x ^ 0 is x and x ^ x is 0.
            if (right == 0L) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value18);
            if (node.Left() == node.Right()) return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), 0L), Opcode.Value19);
            return RewriteResult.Keep(node);
        }

        private static RewriteResult SimplifyShift(Instruction node, long? right)
        {
            // A zero count becomes a copy. A constant count outside 0..31 keeps only its low five
            // bits and moves into the immediate: 33 becomes 1 and -1 becomes 31.
            if (right == 0L) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), node.Left()), Opcode.Value20);
            if (right.HasValue && (right.Value & 31L) != right.Value)                        // reduce the count to 0..31
                return RewriteResult.WithKind(new Instruction(node.Kind(), node.Target(), node.Left(), -1, right.Value & 31L, node.Flags(), null, null, null), Opcode.Value21);
            return RewriteResult.Keep(node);
        }

        private static RewriteResult SimplifyCompare(Instruction node, Func<int, long?> constantOf)
        {
            Level relation = (Level)node.Flags(); long? left = constantOf(node.Left()), right = constantOf(node.Right());
            if (left.HasValue && right.HasValue && ConstantFolder.TryCompare(relation, left.Value, right.Value, out long folded)) return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), folded), Opcode.Value23);
            if (node.Left() == node.Right())
            {
                bool reflexive = relation == Level.Value0 || relation == Level.Value3 || relation == Level.Value5;
                return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), reflexive ? 1L : 0L), Opcode.Value22); // x R x holds exactly for the reflexive relations
            }
            // A lone left constant is moved to the right, and InvertRelation mirrors the relation
            // so the comparison keeps its meaning with the operands swapped.
            if (left.HasValue && !right.HasValue) return RewriteResult.WithKind(Instruction.CreateCompare(node.Target(), InvertRelation(relation), node.Right(), node.Left()), Opcode.Value24); // commutative canonical
            return RewriteResult.Keep(node);
        }

        /// <summary>
        /// Mirrors a relation for swapped operands: Value2 and Value4 trade places, as do Value3
        /// and Value5, and every other relation maps to itself.
        /// </summary>
        public static Level InvertRelation(Level relation) => relation switch { Level.Value2 => Level.Value4, Level.Value4 => Level.Value2, Level.Value5 => Level.Value3, Level.Value3 => Level.Value5, _ => relation };

        public static Level ReverseRelation(Level relation) => relation ^ Level.Value1; // involutive complement

        private static RewriteResult SimplifyNegation(Instruction node, Func<int, long?> constantOf, Func<int, Instruction> nodeOf)
        {
            long? operand = constantOf(node.Left());
            // Flags 0 negates and any other flags complement; either result is passed through
            // ConstantFolder.SignExtend32.
            if (operand.HasValue) return RewriteResult.WithKind(Instruction.CreateConstant(node.Target(), node.Flags() == 0 ? ConstantFolder.SignExtend32(-operand.Value) : ConstantFolder.SignExtend32(~operand.Value)), Opcode.Value26); // ~const / -const fold
            Instruction inner = nodeOf(node.Left());
            // Two nested nodes with the same flags cancel, so the target copies the innermost
            // operand.
            if (inner != null && inner.Kind() == Stage.Value6 && inner.Flags() == node.Flags()) return RewriteResult.WithKind(Instruction.CreateRegister(node.Target(), inner.Left()), Opcode.Value25); // involution
            return RewriteResult.Keep(node);
        }

        /// <summary>Applies the local rules in rounds until none fires (at most eight
        /// rounds) and counts how often each rule fired.</summary>
        public static ControlFlowGraph RewriteToFixpoint(ControlFlowGraph graph, LatticeValue[] values, out Dictionary<Opcode, int> firedRules)
        {
            // The lattice values are used as given in every round, while the target index is
            // updated as nodes are rewritten.
            RewriteContext context = new RewriteContext();
            context.KnownValues = values;
            Dictionary<Opcode, int> counts = new Dictionary<Opcode, int>();
            context.NodesById = IndexNodesById(graph);
            ControlFlowGraph current = graph;
            int round = 0;
            bool changed = true;
            Func<int, long?> constantOf = context.GetConstantValue;
            Func<int, Instruction> nodeOf = context.GetNodeById;
            // apply rules while anything fires (bounded)
            while (changed && round < 8)
            {
                changed = false; round++;
                List<BasicBlock> blocks = new List<BasicBlock>(current.BlockCount());
                foreach (BasicBlock block in current.Blocks())
                {
                    List<Instruction> steps = new List<Instruction>(block.Steps().Count);
                    foreach (Instruction step in block.Steps())
                    {
                        RewriteResult result = Simplify(step, constantOf, nodeOf);
                        // Replacing the index entry makes the rewritten node visible to later
                        // instructions in the same round, so one round can chain rules.
                        // Instructions with a negative target are not indexed.
                        if (result.IsRewritten()) { changed = true; counts[result.Kind] = counts.TryGetValue(result.Kind, out int fired) ? fired + 1 : 1; if (result.Node.Target() >= 0) context.NodesById[result.Node.Target()] = result.Node; }
                        steps.Add(result.Node);
                    }
                    blocks.Add(block.WithSteps(steps));
                }
                // No rule allocates registers, so the register count carries over unchanged.
                current = new ControlFlowGraph(blocks, current.RegisterCount());
            }
            firedRules = counts;
            return current;
        }

        /// <summary>
        /// Maps each target register to the instruction that writes it. If several instructions
        /// write one register, the last in block order wins, and negative targets are skipped.
        /// </summary>
        public static Dictionary<int, Instruction> IndexNodesById(ControlFlowGraph graph) { Dictionary<int, Instruction> nodes = new Dictionary<int, Instruction>(); foreach (BasicBlock block in graph.Blocks()) foreach (Instruction step in block.Steps()) if (step.Target() >= 0) nodes[step.Target()] = step; return nodes; }

        private sealed class RewriteContext
        {
            public LatticeValue[] KnownValues;
            public Dictionary<int, Instruction> NodesById;

            /// <summary>
            /// A constant lattice value wins. Otherwise a register whose indexed producer is a
            /// Value2 node, the kind ValueFlow treats as a constant load, yields that node's
            /// immediate. Registers beyond KnownValues rely on the index alone, and anything else
            /// gives null.
            /// </summary>
            internal long? GetConstantValue(int register)
            {
                if (register >= 0 && register < KnownValues.Length && KnownValues[register].IsConstant) return KnownValues[register].constant;
                if (!NodesById.TryGetValue(register, out Instruction node) || node.Kind() != Stage.Value2) return null;
                return node.Immediate();
            }

            internal Instruction GetNodeById(int register) => NodesById.TryGetValue(register, out Instruction node) ? node : null;
        }

        #endregion
    }
}

/*
 * Replaces multiplications by cheap constants that are not powers of two with shift and add/sub
 * chains, and divisions by powers of two with a biased shift sequence. ToSignedDigits splits a
 * factor into signed power-of-two terms and DigitCost prices them. ExpandSmallConstants rewrites
 * each block, passing one fresh-register counter through both builders; the counter starts at the
 * graph's register count.
 */
using System;
using System.Collections.Generic;
using App.Core;

namespace Activation
{
    internal static class SignedDigitEncoder
    {
        #region Multiplication and division by constants

        /// <summary>
        /// A factor is expanded only when DigitCost is strictly below this value.
        /// </summary>
        public const int MaxDigitCost = 4;
        public const int SingleDigit = 1;
        public const int UnitStep = 1;

        internal struct DigitTerm { public int Shift; public bool IsNegative; public DigitTerm(int shift, bool isNegative) { Shift = shift; IsNegative = isNegative; } }

        /// <summary>
        /// Scans the magnitude from bit 0 upward. A set bit whose next bit is also set becomes a
        /// minus term, and the run is carried upward; any other set bit becomes a plus term. For 7
        /// this gives -2^0 + 2^3. The value 3 is exempt, so it stays 2^0 + 2^1. A negative value
        /// flips every sign, and zero gives no terms.
        /// </summary>
        public static List<DigitTerm> ToSignedDigits(long value) // non-adjacent form: each nonzero digit compiles to one add/sub
        {
            List<DigitTerm> digits = new List<DigitTerm>();
            long rest = value;
            bool negative = rest < 0; if (negative) rest = -rest;
            for (int bit = 0; rest != 0 && bit < 40; rest >>= 1, bit++)
                if ((rest & 1) != 0)
                {
                    if ((rest & 3) == 3 && rest != 3) { digits.Add(new DigitTerm(bit, !negative)); rest++; }
                    else { digits.Add(new DigitTerm(bit, negative)); rest--; }
                }
            return digits;
        }

        /// <summary>
        /// Counts one shift for each term with a nonzero Shift, plus one add/sub for each term
        /// after the first. For 10 the terms are +2^1 and +2^3, so the cost is 2 + 1 = 3 and 10 is
        /// cheap.
        /// </summary>
        public static int DigitCost(IReadOnlyList<DigitTerm> digits)
        {
            if (digits.Count == 0) return 0;
            int cost = 0; foreach (DigitTerm digit in digits) cost += digit.Shift > 0 ? 1 : 0;
            cost += digits.Count - 1; // non-first digits each add one add/sub
            return cost;
        }

        public static bool IsCheapMultiplier(long value) => DigitCost(ToSignedDigits(value)) < MaxDigitCost;

        /// <summary>
        /// Writes node.Left() times factor into node.Target(); the multiply's right register is not
        /// read. Intermediates take fresh registers, and only the last step writes the target. For
        /// 7 it negates x, shifts x by 3, then adds the two into the target.
        /// </summary>
        public static List<Instruction> BuildMultiplyNodes(Instruction node, long factor, ref int nextRegister)
        {
            List<Instruction> result = new List<Instruction>();
            List<DigitTerm> digits = ToSignedDigits(factor);
            // Zero has no terms, so the product is the constant 0.
            if (digits.Count == 0) { result.Add(Instruction.CreateConstant(node.Target(), 0L)); return result; }
            int accumulator = -1;
            for (int i = 0; i < digits.Count; i++)
            {
                DigitTerm term = digits[i];
                int shifted = node.Left();
                if (term.Shift > 0) { shifted = nextRegister++; result.Add(new Instruction(Stage.Value5, shifted, node.Left(), -1, term.Shift, (int)Role.Value8, null, null, null)); }
                // The first term seeds the accumulator, and it is negated first if it is a minus
                // term.
                if (accumulator < 0)
                {
                    if (term.IsNegative)
                    { int negated = i == digits.Count - 1 ? node.Target() : nextRegister++; result.Add(new Instruction(Stage.Value6, negated, shifted, -1, 0L, 0, null, null, null)); accumulator = negated; }
                    else { accumulator = shifted; if (i == digits.Count - 1) result.Add(Instruction.CreateRegister(node.Target(), shifted)); }
                }
                else
                {
                    int sum = i == digits.Count - 1 ? node.Target() : nextRegister++;
                    result.Add(Instruction.CreateBinary(sum, term.IsNegative ? Role.Value1 : Role.Value0, accumulator, shifted)); accumulator = sum;
                }
            }
            return result;
        }

        public static List<Instruction> BuildMaskedShiftNodes(Instruction node, int shift, ref int nextRegister)
        {
            List<Instruction> result = new List<Instruction>();
            // Uses three fresh registers. A negative dividend is biased by divisor - 1, so the
            // final shift rounds toward zero: for divisor 8, the mask is 7 and the final shift 3.
            int sign = nextRegister++;
            int bias = nextRegister++;
            int biased = nextRegister++;
            // Worked for divisor 8: -9 gives sign -1 and bias 7, -9 + 7 = -2, and -2 shifted by 3
            // gives -1. For 9 the bias is 0 and the result is 1.
            result.Add(new Instruction(Stage.Value5, sign, node.Left(), -1, 31L, (int)Role.Value9, null, null, null));
            result.Add(new Instruction(Stage.Value5, bias, sign, -1, (1L << shift) - 1, (int)Role.Value5, null, null, null));
            result.Add(Instruction.CreateBinary(biased, Role.Value0, node.Left(), bias));
            result.Add(new Instruction(Stage.Value5, node.Target(), biased, -1, shift, (int)Role.Value9, null, null, null));
            return result;
        }

        /// <summary>
        /// Multiplies by powers of two are left as they are, because the simplifier turns those
        /// into one shift. expanded receives the number of instructions replaced. The returned
        /// graph's register count covers every fresh register the builders allocated.
        /// </summary>
        public static ControlFlowGraph ExpandSmallConstants(ControlFlowGraph graph, Func<int, long?> constantOf, out int expanded)
        {
            int nextRegister = graph.RegisterCount(), count = 0;
            List<BasicBlock> blocks = new List<BasicBlock>(graph.BlockCount());
            foreach (BasicBlock block in graph.Blocks())
            {
                List<Instruction> steps = new List<Instruction>();
                foreach (Instruction step in block.Steps())
                {
                    if (step.Kind() == Stage.Value5 && step.Flags() == (int)Role.Value2)
                    {
                        long? factor = constantOf(step.Right());
                        if (factor.HasValue && !ConstantFolder.IsPowerOfTwo(factor.Value) && IsCheapMultiplier(factor.Value))
                            { steps.AddRange(BuildMultiplyNodes(step, factor.Value, ref nextRegister)); count++; continue; }
                    }
                    if (step.Kind() == Stage.Value5 && step.Flags() == (int)Role.Value3)
                    { long? divisor = constantOf(step.Right()); if (divisor.HasValue && ConstantFolder.IsPowerOfTwo(divisor.Value) && divisor.Value > 1) { steps.AddRange(BuildMaskedShiftNodes(step, ConstantFolder.Log2(divisor.Value), ref nextRegister)); count++; continue; } }
                    steps.Add(step);
                }
                blocks.Add(block.WithSteps(steps));
            }
            expanded = count; return new ControlFlowGraph(blocks, nextRegister);
        }

        #endregion
    }
}

/*
 * Estimates sizes in bytes. An instruction gets a fixed header plus a word per present operand,
 * and a ControlFlowGraph totals its instructions over all blocks. Method signatures are sized by
 * summing TypeConversions.SizeOf of their parameter and return types.
 */
using System.Collections.Generic;
using App.Core;

namespace Algorithms2
{
    internal static class SizeEstimator
    {
        public const int HeaderSize = 8;

        public const int WordSize = 4;

        public static int EstimateSize(Instruction instruction)
        {
            int size = HeaderSize;
            // A negative value counts as absent.
            if (instruction.Left() >= 0)
            {
                size += WordSize;
            }

            if (instruction.Right() >= 0)
            {
                size += WordSize;
            }

            // Only instructions of kind Stage.Value13 add their label's length.
            if (instruction.Kind() == Stage.Value13 && instruction.Label() != null)
            {
                size += instruction.Label().Length;
            }

            // For example, Left 2, Right -1 and three operands on an instruction that is not
            // Value13 give 8 + 4 + 12 = 24.
            size += instruction.Operands().Count * WordSize;
            return size;
        }

        public static int EstimateTotal(ControlFlowGraph graph)
        {
            int total = 0;
            foreach (BasicBlock block in graph.Blocks())
            {
                foreach (Instruction instruction in block.Steps())
                {
                    total += EstimateSize(instruction);
                }
            }

            return total;
        }
    }

    internal static class SignatureSize
    {
        public static int EstimateSignatures(IReadOnlyList<MethodSignature> signatures)
        {
            int total = 0;
            foreach (MethodSignature signature in signatures)
            {
                foreach (string parameterType in signature.ParameterTypes())
                {
                    total += TypeConversions.SizeOf(parameterType);
                }

                // A return type equal to "SystemVoid" adds nothing.
                if (signature.ReturnType != "SystemVoid")
                {
                    total += TypeConversions.SizeOf(signature.ReturnType);
                }
            }

            return total;
        }
    }
}

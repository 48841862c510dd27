/*
 * Gives every register a value number by walking the dominator tree from block 0 with a scoped
 * hash table, so a constant or operation already computed in a dominating block reuses that
 * block's number. During the walk it tracks a lattice value per number, the register that first
 * held each number, and how many operations matched an existing number. Number must run first;
 * Rewrite then turns each instruction whose value is already held elsewhere into a register copy
 * from the first holder, or into a constant load when its number is a known constant.
 */
using System.Collections.Generic;
using App.Core;

namespace Activation;

internal static class NumberingPass
{
    /// <summary>
    /// Registers start at -1, meaning no number yet. Any register still at -1 after the walk, such
    /// as one defined only in blocks the walk never reached, gets a fresh overdefined number, so
    /// every entry in the result is valid.
    /// </summary>
    public static NumberingResult Number(ControlFlowGraph graph, Dominators dominators)
    {
        int registerCount = graph.RegisterCount();
        int[] locations = new int[registerCount];
        List<LatticeValue> constants = new();
        Dictionary<int, int> copies = new();
        ValueNumbering numbering = new();
        int redundant = 0;
        for (int register = 0; register < registerCount; register++)
        {
            locations[register] = -1;
        }

        // The budget of registerCount + 1 caps how deep the recursion goes down the dominator
        // tree; blocks below it are left unnumbered.
        NumberBlock(graph, dominators, 0, locations, constants, copies, numbering, ref redundant, registerCount + 1);
        for (int register = 0; register < registerCount; register++)
        {
            if (locations[register] < 0)
            {
                locations[register] = Record(numbering.Fresh(), LatticeValue.Overdefined, constants);
            }
        }

        return new NumberingResult(locations, constants.ToArray(), copies, redundant);
    }

    /// <summary>
    /// The scope is pushed before this block's instructions and popped after its dominator
    /// children. Keys assigned here are therefore visible only to blocks this one dominates, and
    /// they are gone before a sibling is visited.
    /// </summary>
    private static void NumberBlock(
        ControlFlowGraph graph,
        Dominators dominators,
        int blockIndex,
        int[] locations,
        List<LatticeValue> constants,
        Dictionary<int, int> copies,
        ValueNumbering numbering,
        ref int redundant,
        int depthBudget)
    {
        if (depthBudget <= 0)
        {
            return;
        }

        numbering.PushScope();
        foreach (Instruction instruction in graph.Blocks()[blockIndex].Steps())
        {
            NumberInstruction(instruction, locations, constants, copies, numbering, ref redundant);
        }

        foreach (int child in dominators.ChildrenOf(blockIndex))
        {
            NumberBlock(graph, dominators, child, locations, constants, copies, numbering, ref redundant, depthBudget - 1);
        }

        numbering.PopScope();
    }

    private static void NumberInstruction(
        Instruction instruction,
        int[] locations,
        List<LatticeValue> constants,
        Dictionary<int, int> copies,
        ValueNumbering numbering,
        ref int redundant)
    {
        int target = instruction.Target();
        // A target outside the register range is ignored, so no number is stored for it.
        if (target < 0 || target >= locations.Length)
        {
            return;
        }

        switch (instruction.Kind())
        {
            case Stage.Value2:
                locations[target] = NumberConstant(instruction.Immediate(), constants, copies, numbering, target);
                return;
            // The target takes its left operand's number and becomes an alias of that value.
            case Stage.Value1:
                locations[target] = LookupOperand(instruction.Left(), locations, constants, numbering);
                return;
            case Stage.Value12:
                locations[target] = NumberPhi(instruction, locations, constants, copies, numbering);
                return;
            case Stage.Value5:
            case Stage.Value7:
                locations[target] = NumberOperation(instruction, locations, constants, copies, numbering, ref redundant);
                return;
            // Any other kind gets a unique overdefined number that no later instruction can match,
            // and the target is recorded as its holder.
            default:
                locations[target] = Record(numbering.Fresh(), LatticeValue.Overdefined, constants);
                copies[locations[target]] = target;
                return;
        }
    }

    /// <summary>
    /// The key holds only the immediate, with both operands -1, so equal constants in the current
    /// scope chain share one number. The holder register is set only when the number is first
    /// assigned.
    /// </summary>
    private static int NumberConstant(
        long value,
        List<LatticeValue> constants,
        Dictionary<int, int> copies,
        ValueNumbering numbering,
        int target)
    {
        ValueKey key = new ValueKey
        {
            Kind = (int)Stage.Value2,
            Payload = value,
            Left = -1,
            Right = -1
        };

        if (numbering.TryFind(key, out int existing))
        {
            return existing;
        }

        int number = numbering.Assign(key);
        Record(number, LatticeValue.OfConstant(value), constants);
        copies[number] = target;
        return number;
    }

    /// <summary>
    /// An out-of-range or unnumbered operand gets a fresh overdefined number with no holder, which
    /// makes any key built from it unique.
    /// </summary>
    private static int LookupOperand(
        int register,
        int[] locations,
        List<LatticeValue> constants,
        ValueNumbering numbering)
    {
        if (register >= 0 && register < locations.Length && locations[register] >= 0)
        {
            return locations[register];
        }

        return Record(numbering.Fresh(), LatticeValue.Overdefined, constants);
    }

    /// <summary>
    /// Returns the shared number when every operand already carries the same one. Otherwise the
    /// merge gets a new number whose value is the meet of its inputs: operands numbered 4 and 7,
    /// both constant 3, give constant 3 under a new number, and an unnumbered operand forces
    /// overdefined. An empty operand list also gets a fresh number. Merges are never keyed, so two
    /// identical merges get different numbers.
    /// </summary>
    private static int NumberPhi(
        Instruction instruction,
        int[] locations,
        List<LatticeValue> constants,
        Dictionary<int, int> copies,
        ValueNumbering numbering)
    {
        int common = -1;
        bool allSame = instruction.Extras().Count > 0;
        LatticeValue merged = LatticeValue.Undefined;
        foreach (int operand in instruction.Extras())
        {
            int number = operand >= 0 && operand < locations.Length ? locations[operand] : -1;
            if (number < 0)
            {
                allSame = false;
                merged = LatticeValue.Overdefined;
                continue;
            }

            if (common < 0)
            {
                common = number;
            }
            else if (common != number)
            {
                allSame = false;
            }

            merged = merged.Meet(constants[number]);
        }

        if (allSame && common >= 0)
        {
            return common;
        }

        int fresh = Record(numbering.Fresh(), merged, constants);
        copies[fresh] = instruction.Target();
        return fresh;
    }

    /// <summary>
    /// Operands are numbered first so the key names values rather than registers. A result that
    /// folds to a constant shares the number of any equal constant in scope; otherwise a table hit
    /// counts as one redundant computation.
    /// </summary>
    private static int NumberOperation(
        Instruction instruction,
        int[] locations,
        List<LatticeValue> constants,
        Dictionary<int, int> copies,
        ValueNumbering numbering,
        ref int redundant)
    {
        int left = LookupOperand(instruction.Left(), locations, constants, numbering);
        int right = LookupOperand(instruction.Right(), locations, constants, numbering);
        LatticeValue value = Evaluate(instruction, constants[left], constants[right]);
        if (value.IsConstant)
        {
            return NumberConstant(value.constant, constants, copies, numbering, instruction.Target());
        }

        ValueKey key = ValueKey.Create(instruction, left, right);
        if (numbering.TryFind(key, out int existing))
        {
            redundant++;
            return existing;
        }

        int number = numbering.Assign(key);
        Record(number, value, constants);
        copies[number] = instruction.Target();
        return number;
    }

    /// <summary>
    /// Overdefined wins over undefined, and undefined wins over constant. With two constants,
    /// Value5 folds through TryFold and Value7 through TryCompare; a refused fold, such as division
    /// by zero, gives overdefined.
    /// </summary>
    private static LatticeValue Evaluate(Instruction instruction, LatticeValue left, LatticeValue right)
    {
        if (left.IsOverdefined || right.IsOverdefined)
        {
            return LatticeValue.Overdefined;
        }

        if (left.IsUndefined || right.IsUndefined)
        {
            return LatticeValue.Undefined;
        }

        if (instruction.Kind() == Stage.Value5 &&
            ConstantFolder.TryFold((Role)instruction.Flags(), left.constant, right.constant, out long folded))
        {
            return LatticeValue.OfConstant(folded);
        }

        if (instruction.Kind() == Stage.Value7 &&
            ConstantFolder.TryCompare((Level)instruction.Flags(), left.constant, right.constant, out long compared))
        {
            return LatticeValue.OfConstant(compared);
        }

        return LatticeValue.Overdefined;
    }

    /// <summary>
    /// Pads the list with undefined entries until the index exists, then writes to it. For example,
    /// number 5 on a list of 3 adds indices 3 to 5 and sets index 5.
    /// </summary>
    private static int Record(int number, LatticeValue value, List<LatticeValue> constants)
    {
        while (constants.Count <= number)
        {
            constants.Add(LatticeValue.Undefined);
        }

        constants[number] = value;
        return number;
    }

    /// <summary>
    /// Operands are renamed to the register that first held their value. Calls and Value12
    /// instructions always keep their computation, and Value2 instructions are never rebuilt as
    /// constant loads. The new graph keeps the same register count.
    /// </summary>
    public static ControlFlowGraph Rewrite(ControlFlowGraph graph, NumberingResult numbering)
    {
        List<BasicBlock> blocks = new(graph.BlockCount());
        foreach (BasicBlock block in graph.Blocks())
        {
            List<Instruction> steps = new(block.Steps().Count);
            foreach (Instruction instruction in block.Steps())
            {
                int left = instruction.Left() >= 0 ? numbering.Resolve(instruction.Left()) : instruction.Left();
                int right = instruction.Right() >= 0 ? numbering.Resolve(instruction.Right()) : instruction.Right();
                Instruction rewritten = instruction.WithOperands(left, right);
                int target = instruction.Target();
                if (target >= 0 &&
                    numbering.Resolve(target) != target &&
                    !instruction.IsCall &&
                    instruction.Kind() != Stage.Value12)
                {
                    rewritten = Instruction.CreateRegister(target, numbering.Resolve(target));
                }
                else if (target >= 0 &&
                         numbering.TryGetConstant(target, out long value) &&
                         instruction.Kind() != Stage.Value2 &&
                         !instruction.IsCall &&
                         instruction.Kind() != Stage.Value12)
                {
                    rewritten = Instruction.CreateConstant(target, value);
                }

                steps.Add(rewritten);
            }

            blocks.Add(block.WithSteps(steps));
        }

        return new ControlFlowGraph(blocks, graph.RegisterCount());
    }
}

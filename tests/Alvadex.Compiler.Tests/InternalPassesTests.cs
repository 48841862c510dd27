/*
 * Drives single compiler passes directly on hand-built instructions and blocks: simplifying a
 * chain of binary steps, a shift-based signed division, value flow, liveness, copy coalescing and
 * scheduling, plus a few small rules. Instruction lists are checked by executing them through Run,
 * which folds each step with ConstantFolder.
 */
using System.Collections.Generic;
using Activation;
using App.Core;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class InternalPassesTests
{
    [Theory]
    [InlineData((int)Role.Value0, 10, 3, 4)]
    [InlineData((int)Role.Value2, 10, 3, 5)]
    [InlineData((int)Role.Value5, 0b1111, 0b0110, 0b0011)]
    public void AConstantChainFoldsBothConstants(int operation, long x, long inner, long outer)
    {
        var role = (Role)operation;
        // r2 = r0 op r1 and r3 = r2 op r4, with r1 and r4 constant.
        var innerNode = Instruction.CreateBinary(2, role, 0, 1);
        var constants = new Dictionary<int, long> { [1] = inner, [4] = outer };
        // The constant lookup answers only for r1 and r4, and the definition lookup yields
        // innerNode for r2, so Simplify can look through r2 to both constants.
        var rewritten = Simplifier.Simplify(
            Instruction.CreateBinary(3, role, 2, 4),
            register => constants.TryGetValue(register, out long value) ? value : null,
            register => register == 2 ? innerNode : null);

        Assert.True(rewritten.IsRewritten());
        ConstantFolder.TryFold(role, x, inner, out long step);
        ConstantFolder.TryFold(role, step, outer, out long expected);
        // Only r0 and r4 are supplied, so this passes only if the rewritten node reads neither r1
        // nor r2; either lookup would throw KeyNotFoundException.
        Assert.Equal(expected, Run(new[] { rewritten.Node }, new Dictionary<int, long> { [0] = x, [4] = outer }, 3));
    }

    [Fact]
    public void ASignedDivisionByEightRoundsTowardZero()
    {
        int next = 10;
        var steps = SignedDigitEncoder.BuildMaskedShiftNodes(Instruction.CreateBinary(1, Role.Value3, 0, -1), 3, ref next);

        // C# division truncates toward zero, so -9 gives -1 and -1 gives 0, where a plain
        // arithmetic shift by 3 would give -2 and -1. The expansion must also end by writing r1.
        foreach (long x in new long[] { -9, -8, -1, 9 })
            Assert.Equal(x / 8, Run(steps, new Dictionary<int, long> { [0] = x }, 1));
    }

    [Fact]
    public void ValuesFlowThroughAnEmptyBlockAndARetGetsNoEdges()
    {
        // Block 0 sets r0 = 5 and falls into the empty block 1, which falls into block 2: r1 = r0 + r0.
        var graph = new ControlFlowGraph(new[]
        {
            new BasicBlock(0, new[] { Instruction.CreateConstant(0, 5) }, new[] { 1 }, new int[0]),
            new BasicBlock(1, new Instruction[0], new[] { 2 }, new[] { 0 }),
            new BasicBlock(2, new[] { Instruction.CreateBinary(1, Role.Value0, 0, 0) }, new int[0], new[] { 1 }),
        }, 2);
        // The result is indexed by register. r1 is the constant 10 only if the 5 from block 0
        // passes through the empty block 1 unchanged.
        LatticeValue sum = ValueFlow.ComputeValues(graph)[1];
        Assert.True(sum.IsConstant);
        Assert.Equal(10, sum.constant);

        // A ret whose Operands name no block of the list.
        var built = ControlFlowBuilder.Build(new[]
        {
            Instruction.CreateConstant(0, 1),
            new Instruction(Stage.Value11, -1, 0, -1, 0, 0, new[] { 7 }, null, null),
        });
        // Operand 7 names no block, so the builder adds no successor for it instead of failing.
        Assert.Empty(built.Blocks()[0].Successors());
    }

    [Fact]
    public void ARegisterThatDiesInsideItsBlockIsLiveOnEntry()
    {
        // Block 0: r0 = 1, jmp block 1. Block 1: r1 = r0 + r0, ret r1.
        var graph = ControlFlowBuilder.Build(new[]
        {
            Instruction.CreateConstant(0, 1),
            Instruction.CreateJump(2),
            Instruction.CreateBinary(1, Role.Value0, 0, 0),
            Instruction.CreateReturn(1),
        });
        LivenessResult liveness = Liveness.Analyze(graph);

        // r0 is read in block 1 and never after it, so it is absent from block 1's live-out set
        // yet live on entry to the block.
        Assert.False(liveness.LiveOut[1].Contains(0));
        Assert.True(liveness.IsLiveIn(1, 0));
    }

    [Fact]
    public void CopiesWhoseClassesInterfereStayApart()
    {
        // r0 overlaps r2 only; r1 overlaps neither. The copy r1 = r2 merges first, so r0 = r1
        // would put r0 and r2 in one class.
        var graph = InterferenceGraph.Build(3, new[]
        {
            new LiveInterval(0, 0, 5, new int[0], 1, false),
            new LiveInterval(2, 3, 4, new int[0], 1, false),
            new LiveInterval(1, 6, 8, new int[0], 1, false),
        });
        // Copies are merged in list order. After (1,2) joins r1 and r2, the copy (0,1) would put
        // r0 in a class that holds r2, which overlaps r0, so that merge is refused even though r0
        // and r1 never overlap.
        var parent = GraphColoringAllocator.CoalesceCopies(graph, new[] { new KeyValuePair<int, int>(1, 2), new KeyValuePair<int, int>(0, 1) }, 8);

        Assert.Equal(1, GraphColoringAllocator.FindRoot(parent, 2));
        Assert.Equal(0, GraphColoringAllocator.FindRoot(parent, 0));
    }

    [Fact]
    public void ADefinitionIsScheduledBeforeItsUseAndCarriesItsDepth()
    {
        // r1 = 1; r2 = r1 + r1; r4 = call. The constant's path runs through the add.
        var block = new BasicBlock(0, new[]
        {
            Instruction.CreateConstant(1, 1),
            Instruction.CreateBinary(2, Role.Value0, 1, 1),
            new Instruction(Stage.Value10, 4, -1, -1, 0, 0, null, null, null),
        }, new int[0], new int[0]);

        // The call has the greatest depth, 6, followed by the constant's 3 and the add's 2. The
        // schedule lists instruction indices in that order, which also keeps the constant ahead of
        // the add that reads it.
        Assert.Equal(new[] { 3, 2, 6 }, CriticalPath.CriticalPathDepths(block));
        Assert.Equal(new[] { 2, 0, 1 }, ScheduleBuilder.Schedule(block));
    }

    [Fact]
    public void SmallRulesKeepTheirMeaning()
    {
        Assert.Equal(Phase.Value1, TypeConversions.Classify("SystemSByte", "SystemInt16"));

        var items = new[] { new global::Algorithms.Interval(0, 2), new global::Algorithms.Interval(3, 5), new global::Algorithms.Interval(6, 9) };
        // Interval(3, 5) holds 4 and is filtered out; the other two do not reach 4 and stay in
        // order.
        Assert.Equal(new[] { items[0], items[2] }, global::Core.Algorithms.ItemFilter.FilterOut(items, item => item, new global::Algorithms.Interval(4, 4)));

        var index = new Planning.MultiIndex();
        Planning.Assignment.Assign(new global::Core.Algorithms.ReservationTable(), new global::Algorithms.MaxTracker(), index, 7, "owner", new[] { "red" });
        Assert.True(index.Contains("red", 7));
    }

    // Runs binary steps; a step with no right register takes its immediate.
    private static long Run(IEnumerable<Instruction> steps, Dictionary<int, long> registers, int result)
    {
        foreach (var step in steps)
        {
            // The Flags value selects the operation, and a right register below zero means the
            // immediate is used instead. Writing each target back lets later steps read earlier
            // results.
            ConstantFolder.TryFold((Role)step.Flags(), registers[step.Left()], step.Right() >= 0 ? registers[step.Right()] : step.Immediate(), out long value);
            registers[step.Target()] = value;
        }
        return registers[result];
    }
}

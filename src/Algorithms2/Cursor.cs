/*
 * Walks the instructions of a ControlFlowGraph block by block, in the block sequence given by
 * bufferOrder rather than by block index. A Cursor names a block index (Group) and an instruction
 * index within that block's Steps (Item). Advance moves it one instruction forward, and Resolve
 * fetches the instruction it points at.
 */
using System.Collections.Generic;
using App.Core;

namespace Algorithms2
{
    internal struct Cursor
    {
        public int Group;

        public int Item;

        public Cursor(int group, int item)
        {
            this.Group = group;
            this.Item = item;
        }

        public static Cursor Zero => new Cursor(0, 0);
    }

    internal static class CursorNavigation
    {
        public static bool Advance(ControlFlowGraph graph, IReadOnlyList<int> bufferOrder, ref Cursor cursor)
        {
            // Searches linearly for where the cursor's block sits in the given order; a block
            // absent from it leaves the cursor unchanged and returns false.
            int bufferPosition = -1;
            for (int i = 0; i < bufferOrder.Count; i++)
            {
                if (bufferOrder[i] == cursor.Group)
                {
                    bufferPosition = i;
                    break;
                }
            }

            if (bufferPosition < 0)
            {
                return false;
            }

            BasicBlock node = graph.Blocks()[cursor.Group];
            if (cursor.Item + 1 < node.Steps().Count)
            {
                cursor = new Cursor
                {
                    Group = cursor.Group,
                    Item = cursor.Item + 1
                };
                return true;
            }

            // Blocks with no steps are skipped: with bufferOrder [2, 0, 1], the cursor on the last
            // step of block 2 and block 0 empty, the cursor moves to (1, 0).
            for (int i = bufferPosition + 1; i < bufferOrder.Count; i++)
            {
                int nodeIndex = bufferOrder[i];
                if (graph.Blocks()[nodeIndex].Steps().Count > 0)
                {
                    cursor = new Cursor
                    {
                        Group = nodeIndex,
                        Item = 0
                    };
                    return true;
                }
            }

            // At the end of the order the cursor is left as it was.
            return false;
        }

        /// <summary>
        /// Does no bounds checks, so the cursor must point at an existing step.
        /// </summary>
        public static Instruction Resolve(ControlFlowGraph graph, Cursor cursor)
        {
            return graph.Blocks()[cursor.Group].Steps()[cursor.Item];
        }
    }
}

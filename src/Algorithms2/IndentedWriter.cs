/*
 * Builds indented text line by line. OpenBlock writes a header line at the current depth and nests
 * the following lines one level deeper until the matching CloseBlock. Lines are kept with their
 * depth and a sequence number, and Render turns each into two spaces per level, the text and a
 * newline.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Algorithms2
{
    internal struct Line
    {
        public int Indent;

        public string Text;

        /// <summary>
        /// Taken from a counter that only grows, so it equals the line's position in the list.
        /// </summary>
        public long Order;

        public Line(int indent, string text, long order)
        {
            this.Indent = indent;
            this.Text = text;
            this.Order = order;
        }
    }

    internal sealed class IndentedWriter
    {
        private readonly List<Line> lines = new List<Line>();

        private int indent;

        private long nextOrder;

        public void OpenBlock(string text)
        {
            this.lines.Add(new Line(this.indent, text, this.nextOrder++));
            this.indent++;
        }

        public void CloseBlock()
        {
            // Extra CloseBlock calls stop at depth zero instead of going negative.
            if (this.indent > 0)
            {
                this.indent--;
            }
        }

        public void AddLine(string text)
        {
            this.lines.Add(new Line(this.indent, text, this.nextOrder++));
        }

        public IReadOnlyList<Line> Lines => this.lines;

        public string Render()
        {
            StringBuilder builder = new StringBuilder();
            foreach (Line line in this.lines)
            {
                // Depth 3 gives six leading spaces.
                builder.Append(' ', line.Indent * 2);
                builder.Append(line.Text);
                builder.Append('\n');
            }

            return builder.ToString();
        }

        public int MaxIndent()
        {
            // An empty writer reports 0.
            int deepest = 0;
            foreach (Line line in this.lines)
            {
                deepest = Math.Max(deepest, line.Indent);
            }

            return deepest;
        }
    }
}

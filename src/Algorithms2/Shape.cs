/*
 * Models a box of three integer dimensions, with helpers to grow it, test whether one box fits
 * inside another, and compute bounding boxes and total volumes.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal struct Shape
    {
        public int Width;

        public int Height;

        public int Depth;

        public Shape(int width, int height, int depth)
        {
            this.Width = width;
            this.Height = height;
            this.Depth = depth;
        }

        /// <summary>
        /// Negative dimensions count as 0, and the long product keeps sizes like 2000 x 2000 x 2000
        /// (8,000,000,000) from overflowing int.
        /// </summary>
        public long Volume => (long)Math.Max(0, this.Width) * Math.Max(0, this.Height) * Math.Max(0, this.Depth);

        public Shape Grow(int amount)
        {
            // A negative amount shrinks each dimension, which may then go negative.
            return new Shape(this.Width + amount, this.Height + amount, this.Depth + amount);
        }
    }

    internal static class ShapeOps
    {
        public static bool Fits(Shape inner, Shape outer)
        {
            // Compares axis by axis with no rotation, and equal dimensions fit.
            return inner.Width <= outer.Width && inner.Height <= outer.Height && inner.Depth <= outer.Depth;
        }

        public static Shape Bounding(IReadOnlyList<Shape> shapes)
        {
            // Starting from 0 means an empty list gives a 0 x 0 x 0 box and negative dimensions
            // never lower the result.
            int width = 0;
            int height = 0;
            int depth = 0;
            foreach (Shape shape in shapes)
            {
                width = Math.Max(width, shape.Width);
                height = Math.Max(height, shape.Height);
                depth = Math.Max(depth, shape.Depth);
            }

            return new Shape(width, height, depth);
        }

        public static long TotalVolume(IReadOnlyList<Shape> shapes)
        {
            long total = 0L;
            foreach (Shape shape in shapes)
            {
                total += shape.Volume;
            }

            return total;
        }
    }
}

/*
 * Immutable descriptions of values: a labelled code position, a constructor call with its
 * arguments, a default given by its memory layout, a fixed-length array allocation, and the
 * LayoutMember tree that describes layouts. Each constructor throws on missing or out-of-range
 * input, so a built instance always holds its data, and each ToString gives a short readable form.
 */
using System;
using System.Collections.Immutable;

namespace Alvadex.Compiler.Udon
{
    /// <summary>
    /// The address of a labelled position in the generated code.
    /// </summary>
    public sealed class CodeAddress
    {
        public CodeAddress(string label)
        {
            // Both null and the empty string are refused, so Label is never empty and ToString
            // always yields "&" followed by at least one character.
            if (string.IsNullOrEmpty(label))
            {
                throw new ArgumentException("A code address needs a label to resolve.", nameof(label));
            }

            Label = label;
        }

        /// <summary>The label whose address this is.</summary>
        public string Label { get; }

        public override string ToString() => "&" + Label;
    }

    /// <summary>
    /// A value built by invoking a constructor with the given arguments.
    /// </summary>
    public sealed class ConstructedValue
    {
        public ConstructedValue(object[] arguments)
        {
            // Only a null array is refused; its elements are not checked, and the array is kept as
            // passed rather than copied.
            Arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
        }

        public object[] Arguments { get; }

        /// <summary>
        /// With arguments {1, "a"} this prints "new(1, a)".
        /// </summary>
        public override string ToString() => "new(" + string.Join(", ", Arguments) + ")";
    }

    /// <summary>
    /// A default value described by its memory layout.
    /// </summary>
    public sealed class SerializedDefault
    {
        public SerializedDefault(LayoutMember layout)
        {
            Layout = layout ?? throw new ArgumentNullException(nameof(layout));
        }

        public LayoutMember Layout { get; }

        public override string ToString() => $"serialized-default({Layout})";
    }

    /// <summary>An array allocation of a fixed length.</summary>
    public sealed class ArrayOfLength
    {
        public ArrayOfLength(int length)
        {
            // Zero is accepted and describes an empty array; only negative lengths throw, and new
            // ArrayOfLength(3) prints as "new[3]".
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            Length = length;
        }

        public int Length { get; }

        public override string ToString() => $"new[{Length}]";
    }

    /// <summary>
    /// The memory layout of a value: a scalar, a composite of members, an array or a list.
    /// </summary>
    public abstract class LayoutMember
    {
        /// <summary>
        /// The private constructor lets only the nested classes derive, so a layout is always one
        /// of Scalar, Composite, Array or List.
        /// </summary>
        private LayoutMember() { }

        public sealed class Scalar : LayoutMember
        {
            public Scalar(string udonType)
            {
                UdonType = udonType ?? throw new ArgumentNullException(nameof(udonType));
            }

            public string UdonType { get; }

            public override string ToString() => "scalar(" + UdonType + ")";
        }

        /// <summary>
        /// Member is not itself a layout: it pairs a name with a layout and is what a Composite
        /// holds per int key, so a member "x" with scalar "T" prints as "x:scalar(T)".
        /// </summary>
        public sealed class Member
        {
            public Member(string name, LayoutMember layout)
            {
                Name = name ?? throw new ArgumentNullException(nameof(name));
                Layout = layout ?? throw new ArgumentNullException(nameof(layout));
            }

            public string Name { get; }

            public LayoutMember Layout { get; }

            public override string ToString() => $"{Name}:{Layout}";
        }

        public sealed class Composite : LayoutMember
        {
            /// <summary>
            /// Size, Discriminator and the member keys are stored unchecked; only a null dictionary
            /// throws.
            /// </summary>
            public Composite(
                int size,
                int discriminator,
                System.Collections.Generic.IReadOnlyDictionary<int, Member> members)
            {
                Size = size;
                Discriminator = discriminator;
                Members = members ?? throw new ArgumentNullException(nameof(members));
            }

            public int Size { get; }

            public int Discriminator { get; }

            public System.Collections.Generic.IReadOnlyDictionary<int, Member> Members { get; }

            /// <summary>
            /// Only the member count is printed, so two composites with equal size, discriminator
            /// and count print alike.
            /// </summary>
            public override string ToString() =>
                $"composite(size={Size}, discriminator={Discriminator}, members={Members.Count})";
        }

        /// <summary>
        /// Array and List hold the same data, an element layout plus an Udon array type name; they
        /// differ only in their class and in ToString.
        /// </summary>
        public sealed class Array : LayoutMember
        {
            public Array(LayoutMember element, string udonArrayType)
            {
                Element = element ?? throw new ArgumentNullException(nameof(element));
                UdonArrayType = udonArrayType ?? throw new ArgumentNullException(nameof(udonArrayType));
            }

            public LayoutMember Element { get; }

            public string UdonArrayType { get; }

            public override string ToString() => $"array({Element})";
        }

        public sealed class List : LayoutMember
        {
            public List(LayoutMember element, string udonArrayType)
            {
                Element = element ?? throw new ArgumentNullException(nameof(element));
                UdonArrayType = udonArrayType ?? throw new ArgumentNullException(nameof(udonArrayType));
            }

            public LayoutMember Element { get; }

            public string UdonArrayType { get; }

            public override string ToString() => $"list({Element})";
        }
    }
}

/*
 * Builds extern signature strings of the shape Type.__method__params__return and tells whether a
 * given signature is one the program recognizes. Operator name maps and PrimitiveOperatorTable
 * generate op_ signatures for each listed primitive type. During type initialization these are
 * merged with a literal set and with AllowedSignatures into the KnownExterns set, which
 * IsKnownExtern queries. The Try methods turn a Roslyn operator kind and an operand type into a
 * signature without checking it against that set. BuildExternSignature passes parameter and return
 * types through UdonTypeNames.SignatureName, while BuildRawSignature uses them as given.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;
using System.Collections.Generic;

namespace Activation {
    /// <summary>
    /// All state lives in static readonly fields and constants, filled once when the type is first
    /// used, so the class carries no per-call state. Every public member is either a constant or a
    /// pure function of its arguments, apart from IsKnownExtern, which reads the set built during
    /// initialization.
    /// </summary>
    internal static class UdonExternSignatures {
        /// <summary>
        /// Maps a binary operator kind to the op_ method name used in a signature.
        /// OperatorSignatures reads this map with the indexer, so every kind in any Binary array of
        /// PrimitiveOperatorTable must be a key here. A missing key throws KeyNotFoundException
        /// during type initialization, which then surfaces as TypeInitializationException on first
        /// use of the class. TryGetBinaryOperatorSignature checks this map before
        /// ComparisonOperatorNames, and the two maps share no key.
        /// </summary>
        private static readonly Dictionary<BinaryOperatorKind, string> ArithmeticOperatorNames = new Dictionary<BinaryOperatorKind, string>() {
            [BinaryOperatorKind.Add] = "op_Addition",
            [BinaryOperatorKind.Subtract] = "op_Subtraction",
            [BinaryOperatorKind.Multiply] = "op_Multiplication",
            [BinaryOperatorKind.Divide] = "op_Division",
            [BinaryOperatorKind.Remainder] = "op_Remainder",
            [BinaryOperatorKind.LeftShift] = "op_LeftShift",
            [BinaryOperatorKind.RightShift] = "op_RightShift",
            [BinaryOperatorKind.And] = "op_LogicalAnd",
            [BinaryOperatorKind.Or] = "op_LogicalOr",
            [BinaryOperatorKind.ExclusiveOr] = "op_LogicalXor"
        };
        /// <summary>
        /// Comparison names kept apart from arithmetic ones because their result type is always
        /// SystemBoolean rather than the operand type. Both OperatorSignatures and
        /// TryGetBinaryOperatorSignature rely on that split. Every kind in a Compare array of the
        /// table must be a key here, for the same initialization reason as the arithmetic map.
        /// </summary>
        private static readonly Dictionary<BinaryOperatorKind, string> ComparisonOperatorNames = new Dictionary<BinaryOperatorKind, string>() {
            [BinaryOperatorKind.Equals] = "op_Equality",
            [BinaryOperatorKind.NotEquals] = "op_Inequality",
            [BinaryOperatorKind.LessThan] = "op_LessThan",
            [BinaryOperatorKind.LessThanOrEqual] = "op_LessThanOrEqual",
            [BinaryOperatorKind.GreaterThan] = "op_GreaterThan",
            [BinaryOperatorKind.GreaterThanOrEqual] = "op_GreaterThanOrEqual",
        };
        /// <summary>
        /// Only Minus and Not have names. TryGetUnaryOperatorSignature returns false for any other
        /// unary kind, and a table entry that lists another unary kind would throw while the class
        /// initializes.
        /// </summary>
        private static readonly Dictionary<UnaryOperatorKind, string> UnaryOperatorNames = new Dictionary<UnaryOperatorKind, string>() {
            [UnaryOperatorKind.Minus] = "op_UnaryMinus",
            [UnaryOperatorKind.Not] = "op_UnaryNegation",
        };
        /// <summary>
        /// This array is shared by reference between several table rows, as the Compare column of
        /// every numeric type and of SystemChar. Changing an element would change all of those rows
        /// at once.
        /// </summary>
        private static readonly BinaryOperatorKind[] ComparisonOperators = new[] {
            BinaryOperatorKind.Equals,
            BinaryOperatorKind.NotEquals,
            BinaryOperatorKind.LessThan,
            BinaryOperatorKind.LessThanOrEqual,
            BinaryOperatorKind.GreaterThan,
            BinaryOperatorKind.GreaterThanOrEqual
        };
        /// <summary>
        /// Shared Compare column for SystemBoolean and SystemString, which get only op_Equality and
        /// op_Inequality signatures and no ordering comparisons.
        /// </summary>
        private static readonly BinaryOperatorKind[] EqualityOperators = new[] {
            BinaryOperatorKind.Equals,
            BinaryOperatorKind.NotEquals
        };
        /// <summary>
        /// Empty columns make the matching loop in OperatorSignatures yield nothing for that row,
        /// instead of needing a null check.
        /// </summary>
        private static readonly BinaryOperatorKind[] NoBinaryOperators = System.Array.Empty<BinaryOperatorKind>();
        /// <summary>
        /// Same role for the Unary column: rows using it generate no unary operator signatures.
        /// </summary>
        private static readonly UnaryOperatorKind[] NoUnaryOperators = System.Array.Empty<UnaryOperatorKind>();
        /// <summary>
        /// Each row names a type and the binary, comparison and unary operators that get generated
        /// signatures for it. For SystemInt32 that is 10 binary, 6 comparison and 1 unary, so 17
        /// signatures. Only the SystemInt32 row lists LeftShift and RightShift. Rows with
        /// NoBinaryOperators, such as SystemByte, get only comparison signatures.
        /// </summary>
        internal static readonly (string RealName, BinaryOperatorKind[] Binary, BinaryOperatorKind[] Compare, UnaryOperatorKind[] Unary)[] PrimitiveOperatorTable = new[] {
            ("SystemInt32", new[] {
                BinaryOperatorKind.Add,
                BinaryOperatorKind.Subtract,
                BinaryOperatorKind.Multiply,
                BinaryOperatorKind.Divide,
                BinaryOperatorKind.Remainder,
                BinaryOperatorKind.LeftShift,
                BinaryOperatorKind.RightShift,
                BinaryOperatorKind.And,
                BinaryOperatorKind.Or,
                BinaryOperatorKind.ExclusiveOr
            }, ComparisonOperators, new[] {
                UnaryOperatorKind.Minus
            }),
            ("SystemSingle", new[] {
                BinaryOperatorKind.Add,
                BinaryOperatorKind.Subtract,
                BinaryOperatorKind.Multiply,
                BinaryOperatorKind.Divide,
                BinaryOperatorKind.Remainder
            }, ComparisonOperators, new[] {
                UnaryOperatorKind.Minus
            }),
            ("SystemBoolean", new[] {
                BinaryOperatorKind.And,
                BinaryOperatorKind.Or,
                BinaryOperatorKind.ExclusiveOr
            }, EqualityOperators, new[] {
                UnaryOperatorKind.Not
            }),
            ("SystemString", new BinaryOperatorKind[] { BinaryOperatorKind.Add }, EqualityOperators, NoUnaryOperators),
            ("SystemChar", NoBinaryOperators, ComparisonOperators, NoUnaryOperators),
            ("SystemSByte", NoBinaryOperators, ComparisonOperators, NoUnaryOperators),
            ("SystemUInt32", new[] {
                BinaryOperatorKind.Add,
                BinaryOperatorKind.Subtract,
                BinaryOperatorKind.Multiply,
                BinaryOperatorKind.Divide,
                BinaryOperatorKind.And,
                BinaryOperatorKind.Or,
                BinaryOperatorKind.ExclusiveOr
            }, ComparisonOperators, NoUnaryOperators),
            ("SystemDouble", new[] {
                BinaryOperatorKind.Add,
                BinaryOperatorKind.Subtract,
                BinaryOperatorKind.Multiply,
                BinaryOperatorKind.Divide,
                BinaryOperatorKind.Remainder
            }, ComparisonOperators, new[] {
                UnaryOperatorKind.Minus
            }),
            ("SystemByte", NoBinaryOperators, ComparisonOperators, NoUnaryOperators),
            ("SystemInt16", NoBinaryOperators, ComparisonOperators, NoUnaryOperators),
            ("SystemUInt16", NoBinaryOperators, ComparisonOperators, NoUnaryOperators),
            ("SystemInt64", new[] {
                BinaryOperatorKind.Add,
                BinaryOperatorKind.Subtract,
                BinaryOperatorKind.Multiply,
                BinaryOperatorKind.Divide,
                BinaryOperatorKind.And,
                BinaryOperatorKind.Or,
                BinaryOperatorKind.ExclusiveOr
            }, ComparisonOperators, new[] {
                UnaryOperatorKind.Minus
            }),
            ("SystemUInt64", new[] {
                BinaryOperatorKind.Add,
                BinaryOperatorKind.Subtract,
                BinaryOperatorKind.Multiply,
                BinaryOperatorKind.Divide,
                BinaryOperatorKind.And,
                BinaryOperatorKind.Or,
                BinaryOperatorKind.ExclusiveOr
            }, ComparisonOperators, NoUnaryOperators),
            ("SystemDecimal", new[] {
                BinaryOperatorKind.Add,
                BinaryOperatorKind.Subtract,
                BinaryOperatorKind.Divide
            }, ComparisonOperators, NoUnaryOperators),
        };
        /// <summary>
        /// Signatures added to KnownExterns exactly as written: no part of them passes through
        /// UdonTypeNames.SignatureName. An entry must therefore already be in its final form, and a
        /// string that differs in any character, including case, will never match in IsKnownExtern.
        /// </summary>
        private static readonly string[] AllowedSignatures = new string[] {
            "SystemString.__Intern__SystemString__SystemString",
            "SystemString.__IsInterned__SystemString__SystemString",
            "SystemString.__Compare__SystemString_SystemString__SystemInt32",
            "SystemString.__CompareOrdinal__SystemString_SystemString__SystemInt32",
            "SystemString.__EndsWith__SystemChar__SystemBoolean",
            "SystemString.__Equals__SystemString__SystemBoolean",
            "SystemString.__Equals__SystemString_SystemString__SystemBoolean",
            "SystemString.__GetHashCode__SystemInt32",
            "SystemString.__StartsWith__SystemChar__SystemBoolean",
            "SystemString.__Copy__SystemString__SystemString",
            "SystemString.__ToCharArray__SystemCharArray",
            "SystemString.__ToCharArray__SystemInt32_SystemInt32__SystemCharArray",
            "SystemString.__IsNullOrWhiteSpace__SystemString__SystemBoolean",
            "SystemString.__IsNormalized__SystemBoolean",
            "SystemString.__Normalize__SystemString",
            "SystemString.__Concat__SystemString_SystemString__SystemString",
            "SystemString.__Replace__SystemChar_SystemChar__SystemString",
            "SystemString.__ToLowerInvariant__SystemString",
            "SystemString.__ToUpperInvariant__SystemString",
            "SystemString.__Trim__SystemChar__SystemString",
            "SystemString.__TrimStart__SystemString",
            "SystemString.__TrimStart__SystemChar__SystemString",
            "SystemString.__TrimEnd__SystemString",
            "SystemString.__TrimEnd__SystemChar__SystemString",
            "SystemString.__Contains__SystemChar__SystemBoolean",
            "SystemString.__IndexOf__SystemChar__SystemInt32",
            "SystemString.__IndexOf__SystemChar_SystemInt32__SystemInt32",
            "SystemString.__IndexOf__SystemString_SystemInt32__SystemInt32",
            "SystemString.__LastIndexOf__SystemChar_SystemInt32__SystemInt32",
            "SystemString.__LastIndexOf__SystemString_SystemInt32__SystemInt32",

            // SystemMath
            "SystemMath.__Acos__SystemDouble__SystemDouble",
            "SystemMath.__Asin__SystemDouble__SystemDouble",
            "SystemMath.__Atan__SystemDouble__SystemDouble",
            "SystemMath.__Atan2__SystemDouble_SystemDouble__SystemDouble",
            "SystemMath.__Ceiling__SystemDouble__SystemDouble",
            "SystemMath.__Cos__SystemDouble__SystemDouble",
            "SystemMath.__Cosh__SystemDouble__SystemDouble",
            "SystemMath.__Exp__SystemDouble__SystemDouble",
            "SystemMath.__Floor__SystemDouble__SystemDouble",
            "SystemMath.__Log__SystemDouble__SystemDouble",
            "SystemMath.__Log10__SystemDouble__SystemDouble",
            "SystemMath.__Pow__SystemDouble_SystemDouble__SystemDouble",
            "SystemMath.__Sin__SystemDouble__SystemDouble",
            "SystemMath.__Sinh__SystemDouble__SystemDouble",
            "SystemMath.__Sqrt__SystemDouble__SystemDouble",
            "SystemMath.__Tan__SystemDouble__SystemDouble",
            "SystemMath.__Tanh__SystemDouble__SystemDouble",
            "SystemMath.__Abs__SystemInt16__SystemInt16",
            "SystemMath.__Abs__SystemInt32__SystemInt32",
            "SystemMath.__Abs__SystemInt64__SystemInt64",
            "SystemMath.__Abs__SystemSByte__SystemSByte",
            "SystemMath.__Abs__SystemDecimal__SystemDecimal",
            "SystemMath.__Abs__SystemDouble__SystemDouble",
            "SystemMath.__Abs__SystemSingle__SystemSingle",
            "SystemMath.__BigMul__SystemInt32_SystemInt32__SystemInt64",
            "SystemMath.__Ceiling__SystemDecimal__SystemDecimal",
            "SystemMath.__Floor__SystemDecimal__SystemDecimal",
            "SystemMath.__IEEERemainder__SystemDouble_SystemDouble__SystemDouble",
            "SystemMath.__Log__SystemDouble_SystemDouble__SystemDouble",
            "SystemMath.__Max__SystemByte_SystemByte__SystemByte",
            "SystemMath.__Max__SystemDecimal_SystemDecimal__SystemDecimal",
            "SystemMath.__Max__SystemDouble_SystemDouble__SystemDouble",
            "SystemMath.__Max__SystemInt16_SystemInt16__SystemInt16",
            "SystemMath.__Max__SystemInt32_SystemInt32__SystemInt32",
            "SystemMath.__Max__SystemInt64_SystemInt64__SystemInt64",
            "SystemMath.__Max__SystemSByte_SystemSByte__SystemSByte",
            "SystemMath.__Max__SystemSingle_SystemSingle__SystemSingle",
            "SystemMath.__Max__SystemUInt16_SystemUInt16__SystemUInt16",
            "SystemMath.__Max__SystemUInt32_SystemUInt32__SystemUInt32",
            "SystemMath.__Max__SystemUInt64_SystemUInt64__SystemUInt64",
            "SystemMath.__Min__SystemByte_SystemByte__SystemByte",
            "SystemMath.__Min__SystemDecimal_SystemDecimal__SystemDecimal",
            "SystemMath.__Min__SystemDouble_SystemDouble__SystemDouble",
            "SystemMath.__Min__SystemInt16_SystemInt16__SystemInt16",
            "SystemMath.__Min__SystemInt32_SystemInt32__SystemInt32",
            "SystemMath.__Min__SystemInt64_SystemInt64__SystemInt64",
            "SystemMath.__Min__SystemSByte_SystemSByte__SystemSByte",
            "SystemMath.__Min__SystemSingle_SystemSingle__SystemSingle",
            "SystemMath.__Min__SystemUInt16_SystemUInt16__SystemUInt16",
            "SystemMath.__Min__SystemUInt32_SystemUInt32__SystemUInt32",
            "SystemMath.__Min__SystemUInt64_SystemUInt64__SystemUInt64",
            "SystemMath.__Round__SystemDecimal__SystemDecimal",
            "SystemMath.__Round__SystemDecimal_SystemInt32__SystemDecimal",
            "SystemMath.__Round__SystemDouble__SystemDouble",
            "SystemMath.__Round__SystemDouble_SystemInt32__SystemDouble",
            "SystemMath.__Sign__SystemDecimal__SystemInt32",
            "SystemMath.__Sign__SystemDouble__SystemInt32",
            "SystemMath.__Sign__SystemInt16__SystemInt32",
            "SystemMath.__Sign__SystemInt32__SystemInt32",
            "SystemMath.__Sign__SystemInt64__SystemInt32",
            "SystemMath.__Sign__SystemSByte__SystemInt32",
            "SystemMath.__Sign__SystemSingle__SystemInt32",
            "SystemMath.__Truncate__SystemDecimal__SystemDecimal",

            // SystemConvert
            "SystemConvert.__ToBoolean__SystemBoolean__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemSByte__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemChar__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemByte__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemInt16__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemUInt16__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemInt32__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemUInt32__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemInt64__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemUInt64__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemString__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemSingle__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemDouble__SystemBoolean",
            "SystemConvert.__ToBoolean__SystemDecimal__SystemBoolean",
            "SystemConvert.__ToChar__SystemBoolean__SystemChar",
            "SystemConvert.__ToChar__SystemChar__SystemChar",
            "SystemConvert.__ToChar__SystemSByte__SystemChar",
            "SystemConvert.__ToChar__SystemByte__SystemChar",
            "SystemConvert.__ToChar__SystemInt16__SystemChar",
            "SystemConvert.__ToChar__SystemUInt16__SystemChar",
            "SystemConvert.__ToChar__SystemInt32__SystemChar",
            "SystemConvert.__ToChar__SystemUInt32__SystemChar",
            "SystemConvert.__ToChar__SystemInt64__SystemChar",
            "SystemConvert.__ToChar__SystemUInt64__SystemChar",
            "SystemConvert.__ToChar__SystemString__SystemChar",
            "SystemConvert.__ToChar__SystemSingle__SystemChar",
            "SystemConvert.__ToChar__SystemDouble__SystemChar",
            "SystemConvert.__ToChar__SystemDecimal__SystemChar",
            "SystemConvert.__ToSByte__SystemBoolean__SystemSByte",
            "SystemConvert.__ToSByte__SystemSByte__SystemSByte",
            "SystemConvert.__ToSByte__SystemChar__SystemSByte",
            "SystemConvert.__ToSByte__SystemByte__SystemSByte",
            "SystemConvert.__ToSByte__SystemInt16__SystemSByte",
            "SystemConvert.__ToSByte__SystemUInt16__SystemSByte",
            "SystemConvert.__ToSByte__SystemInt32__SystemSByte",
            "SystemConvert.__ToSByte__SystemUInt32__SystemSByte",
            "SystemConvert.__ToSByte__SystemInt64__SystemSByte",
            "SystemConvert.__ToSByte__SystemUInt64__SystemSByte",
            "SystemConvert.__ToSByte__SystemSingle__SystemSByte",
            "SystemConvert.__ToSByte__SystemDouble__SystemSByte",
            "SystemConvert.__ToSByte__SystemDecimal__SystemSByte",
            "SystemConvert.__ToSByte__SystemString__SystemSByte",
            "SystemConvert.__ToByte__SystemBoolean__SystemByte",
            "SystemConvert.__ToByte__SystemByte__SystemByte",
            "SystemConvert.__ToByte__SystemChar__SystemByte",
            "SystemConvert.__ToByte__SystemSByte__SystemByte",
            "SystemConvert.__ToByte__SystemInt16__SystemByte",
            "SystemConvert.__ToByte__SystemUInt16__SystemByte",
            "SystemConvert.__ToByte__SystemInt32__SystemByte",
            "SystemConvert.__ToByte__SystemUInt32__SystemByte",
            "SystemConvert.__ToByte__SystemInt64__SystemByte",
            "SystemConvert.__ToByte__SystemUInt64__SystemByte",
            "SystemConvert.__ToByte__SystemSingle__SystemByte",
            "SystemConvert.__ToByte__SystemDouble__SystemByte",
            "SystemConvert.__ToByte__SystemDecimal__SystemByte",
            "SystemConvert.__ToByte__SystemString__SystemByte",
            "SystemConvert.__ToInt16__SystemBoolean__SystemInt16",
            "SystemConvert.__ToInt16__SystemChar__SystemInt16",
            "SystemConvert.__ToInt16__SystemSByte__SystemInt16",
            "SystemConvert.__ToInt16__SystemByte__SystemInt16",
            "SystemConvert.__ToInt16__SystemUInt16__SystemInt16",
            "SystemConvert.__ToInt16__SystemInt32__SystemInt16",
            "SystemConvert.__ToInt16__SystemUInt32__SystemInt16",
            "SystemConvert.__ToInt16__SystemInt16__SystemInt16",
            "SystemConvert.__ToInt16__SystemInt64__SystemInt16",
            "SystemConvert.__ToInt16__SystemUInt64__SystemInt16",
            "SystemConvert.__ToInt16__SystemSingle__SystemInt16",
            "SystemConvert.__ToInt16__SystemDouble__SystemInt16",
            "SystemConvert.__ToInt16__SystemDecimal__SystemInt16",
            "SystemConvert.__ToInt16__SystemString__SystemInt16",
            "SystemConvert.__ToUInt16__SystemBoolean__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemChar__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemSByte__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemByte__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemInt16__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemInt32__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemUInt16__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemUInt32__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemInt64__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemUInt64__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemSingle__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemDouble__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemDecimal__SystemUInt16",
            "SystemConvert.__ToUInt16__SystemString__SystemUInt16",
            "SystemConvert.__ToInt32__SystemBoolean__SystemInt32",
            "SystemConvert.__ToInt32__SystemChar__SystemInt32",
            "SystemConvert.__ToInt32__SystemSByte__SystemInt32",
            "SystemConvert.__ToInt32__SystemByte__SystemInt32",
            "SystemConvert.__ToInt32__SystemInt16__SystemInt32",
            "SystemConvert.__ToInt32__SystemUInt16__SystemInt32",
            "SystemConvert.__ToInt32__SystemUInt32__SystemInt32",
            "SystemConvert.__ToInt32__SystemInt32__SystemInt32",
            "SystemConvert.__ToInt32__SystemInt64__SystemInt32",
            "SystemConvert.__ToInt32__SystemUInt64__SystemInt32",
            "SystemConvert.__ToInt32__SystemSingle__SystemInt32",
            "SystemConvert.__ToInt32__SystemDecimal__SystemInt32",
            "SystemConvert.__ToInt32__SystemString__SystemInt32",
            "SystemConvert.__ToUInt32__SystemBoolean__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemChar__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemSByte__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemByte__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemInt16__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemUInt16__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemInt32__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemUInt32__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemInt64__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemUInt64__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemSingle__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemDouble__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemDecimal__SystemUInt32",
            "SystemConvert.__ToUInt32__SystemString__SystemUInt32",
            "SystemConvert.__ToInt64__SystemBoolean__SystemInt64",
            "SystemConvert.__ToInt64__SystemChar__SystemInt64",
            "SystemConvert.__ToInt64__SystemSByte__SystemInt64",
            "SystemConvert.__ToInt64__SystemByte__SystemInt64",
            "SystemConvert.__ToInt64__SystemInt16__SystemInt64",
            "SystemConvert.__ToInt64__SystemUInt16__SystemInt64",
            "SystemConvert.__ToInt64__SystemInt32__SystemInt64",
            "SystemConvert.__ToInt64__SystemUInt32__SystemInt64",
            "SystemConvert.__ToInt64__SystemUInt64__SystemInt64",
            "SystemConvert.__ToInt64__SystemInt64__SystemInt64",
            "SystemConvert.__ToInt64__SystemSingle__SystemInt64",
            "SystemConvert.__ToInt64__SystemDouble__SystemInt64",
            "SystemConvert.__ToInt64__SystemDecimal__SystemInt64",
            "SystemConvert.__ToInt64__SystemString__SystemInt64",
            "SystemConvert.__ToUInt64__SystemBoolean__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemChar__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemSByte__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemByte__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemInt16__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemUInt16__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemInt32__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemUInt32__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemInt64__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemUInt64__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemSingle__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemDouble__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemDecimal__SystemUInt64",
            "SystemConvert.__ToUInt64__SystemString__SystemUInt64",
            "SystemConvert.__ToSingle__SystemSByte__SystemSingle",
            "SystemConvert.__ToSingle__SystemByte__SystemSingle",
            "SystemConvert.__ToSingle__SystemChar__SystemSingle",
            "SystemConvert.__ToSingle__SystemInt16__SystemSingle",
            "SystemConvert.__ToSingle__SystemUInt16__SystemSingle",
            "SystemConvert.__ToSingle__SystemInt32__SystemSingle",
            "SystemConvert.__ToSingle__SystemUInt32__SystemSingle",
            "SystemConvert.__ToSingle__SystemInt64__SystemSingle",
            "SystemConvert.__ToSingle__SystemUInt64__SystemSingle",
            "SystemConvert.__ToSingle__SystemSingle__SystemSingle",
            "SystemConvert.__ToSingle__SystemDouble__SystemSingle",
            "SystemConvert.__ToSingle__SystemDecimal__SystemSingle",
            "SystemConvert.__ToSingle__SystemString__SystemSingle",
            "SystemConvert.__ToSingle__SystemBoolean__SystemSingle",
            "SystemConvert.__ToDouble__SystemSByte__SystemDouble",
            "SystemConvert.__ToDouble__SystemByte__SystemDouble",
            "SystemConvert.__ToDouble__SystemInt16__SystemDouble",
            "SystemConvert.__ToDouble__SystemChar__SystemDouble",
            "SystemConvert.__ToDouble__SystemUInt16__SystemDouble",
            "SystemConvert.__ToDouble__SystemUInt32__SystemDouble",
            "SystemConvert.__ToDouble__SystemInt64__SystemDouble",
            "SystemConvert.__ToDouble__SystemUInt64__SystemDouble",
            "SystemConvert.__ToDouble__SystemDouble__SystemDouble",
            "SystemConvert.__ToDouble__SystemDecimal__SystemDouble",
            "SystemConvert.__ToDouble__SystemString__SystemDouble",
            "SystemConvert.__ToDouble__SystemBoolean__SystemDouble",
            "SystemConvert.__ToDecimal__SystemSByte__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemByte__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemChar__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemInt16__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemUInt16__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemInt32__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemUInt32__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemInt64__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemUInt64__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemSingle__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemDouble__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemString__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemDecimal__SystemDecimal",
            "SystemConvert.__ToDecimal__SystemBoolean__SystemDecimal",
            "SystemConvert.__ToString__SystemBoolean__SystemString",
            "SystemConvert.__ToString__SystemChar__SystemString",
            "SystemConvert.__ToString__SystemSByte__SystemString",
            "SystemConvert.__ToString__SystemByte__SystemString",
            "SystemConvert.__ToString__SystemInt16__SystemString",
            "SystemConvert.__ToString__SystemUInt16__SystemString",
            "SystemConvert.__ToString__SystemInt32__SystemString",
            "SystemConvert.__ToString__SystemUInt32__SystemString",
            "SystemConvert.__ToString__SystemInt64__SystemString",
            "SystemConvert.__ToString__SystemUInt64__SystemString",
            "SystemConvert.__ToString__SystemSingle__SystemString",
            "SystemConvert.__ToString__SystemDouble__SystemString",
            "SystemConvert.__ToString__SystemDecimal__SystemString",
            "SystemConvert.__ToString__SystemString__SystemString",
            "SystemConvert.__ToByte__SystemString_SystemInt32__SystemByte",
            "SystemConvert.__ToSByte__SystemString_SystemInt32__SystemSByte",
            "SystemConvert.__ToInt16__SystemString_SystemInt32__SystemInt16",
            "SystemConvert.__ToUInt16__SystemString_SystemInt32__SystemUInt16",
            "SystemConvert.__ToInt32__SystemString_SystemInt32__SystemInt32",
            "SystemConvert.__ToUInt32__SystemString_SystemInt32__SystemUInt32",
            "SystemConvert.__ToInt64__SystemString_SystemInt32__SystemInt64",
            "SystemConvert.__ToUInt64__SystemString_SystemInt32__SystemUInt64",
            "SystemConvert.__ToString__SystemByte_SystemInt32__SystemString",
            "SystemConvert.__ToString__SystemInt16_SystemInt32__SystemString",
            "SystemConvert.__ToString__SystemInt32_SystemInt32__SystemString",
            "SystemConvert.__ToString__SystemInt64_SystemInt32__SystemString",
            "SystemConvert.__FromBase64String__SystemString__SystemByteArray",

            // Value types
            "SystemInt32.__CompareTo__SystemInt32__SystemInt32",
            "SystemInt32.__Equals__SystemInt32__SystemBoolean",
            "SystemInt32.__GetHashCode__SystemInt32",
            "SystemInt32.__ToString__SystemString__SystemString",
            "SystemInt32.__Parse__SystemString__SystemInt32",
            "SystemSingle.__IsInfinity__SystemSingle__SystemBoolean",
            "SystemSingle.__IsNaN__SystemSingle__SystemBoolean",
            "SystemSingle.__IsNegativeInfinity__SystemSingle__SystemBoolean",
            "SystemSingle.__IsPositiveInfinity__SystemSingle__SystemBoolean",
            "SystemSingle.__CompareTo__SystemSingle__SystemInt32",
            "SystemSingle.__Equals__SystemSingle__SystemBoolean",
            "SystemSingle.__GetHashCode__SystemInt32",
            "SystemSingle.__ToString__SystemString__SystemString",
            "SystemSingle.__Parse__SystemString__SystemSingle",
            "SystemDouble.__IsInfinity__SystemDouble__SystemBoolean",
            "SystemDouble.__IsNaN__SystemDouble__SystemBoolean",
            "SystemDouble.__IsNegativeInfinity__SystemDouble__SystemBoolean",
            "SystemDouble.__IsPositiveInfinity__SystemDouble__SystemBoolean",
            "SystemDouble.__CompareTo__SystemDouble__SystemInt32",
            "SystemDouble.__Equals__SystemDouble__SystemBoolean",
            "SystemDouble.__GetHashCode__SystemInt32",
            "SystemDouble.__ToString__SystemString__SystemString",
            "SystemDouble.__Parse__SystemString__SystemDouble"
        };
        /// <summary>
        /// Static field initializers run in textual order, so this field must stay below every
        /// field BuildKnownExterns reads: the operator maps, the operator arrays,
        /// PrimitiveOperatorTable and AllowedSignatures. Moved above them, it would see those
        /// fields still null and fail during type initialization. The public constants are
        /// compile-time values, so they are safe in any position.
        /// </summary>
        private static readonly HashSet<string> KnownExterns = BuildKnownExterns();
        /// <summary>
        /// Runs once, in three steps: the literal entries, then the generated operator signatures,
        /// then AllowedSignatures. Order does not affect the result, because a set keeps one copy
        /// of each string.
        /// </summary>
        private static HashSet<string> BuildKnownExterns() {
            // The ordinal comparer makes lookups exact and case-sensitive, so "systemstring..."
            // does not match "SystemString...". The collection initializer calls Add for each
            // entry, and Add only returns false on a duplicate without throwing. Strings that also
            // appear among the constants or in AllowedSignatures are therefore harmless.
            HashSet<string> externs = new HashSet<string>(System.StringComparer.Ordinal) {
                "UnityEngineTransform.__Rotate__SystemSingle_SystemSingle_SystemSingle__SystemVoid",
                "UnityEngineTime.__get_deltaTime__SystemSingle",
                "UnityEngineDebug.__Log__SystemObject__SystemVoid",
                "SystemString.__get_Length__SystemInt32",
                "SystemString.__Substring__SystemInt32__SystemString",
                "SystemString.__Substring__SystemInt32_SystemInt32__SystemString",
                "SystemString.__Contains__SystemString__SystemBoolean",
                "SystemString.__ToUpper__SystemString",
                "SystemString.__ToLower__SystemString",
                "SystemString.__Trim__SystemString",
                "SystemString.__IndexOf__SystemString__SystemInt32",
                "SystemString.__Replace__SystemString_SystemString__SystemString",
                "SystemString.__StartsWith__SystemString__SystemBoolean",
                "SystemString.__EndsWith__SystemString__SystemBoolean",
                "SystemString.__IsNullOrEmpty__SystemString__SystemBoolean",
                "SystemString.__ToString__SystemString",
                "SystemString.__Split__SystemCharArray__SystemStringArray",
                "SystemString.__Split__SystemChar_SystemStringSplitOptions__SystemStringArray",
                "SystemString.__Split__SystemString_SystemStringSplitOptions__SystemStringArray",
                "SystemString.__Join__SystemString_SystemStringArray__SystemString",
                "SystemString.__PadLeft__SystemInt32__SystemString",
                "SystemString.__PadLeft__SystemInt32_SystemChar__SystemString",
                "SystemString.__PadRight__SystemInt32__SystemString",
                "SystemString.__PadRight__SystemInt32_SystemChar__SystemString",
                "SystemString.__Remove__SystemInt32__SystemString",
                "SystemString.__Remove__SystemInt32_SystemInt32__SystemString",
                "SystemString.__Insert__SystemInt32_SystemString__SystemString",
                "SystemString.__LastIndexOf__SystemString__SystemInt32",
                "SystemString.__LastIndexOf__SystemChar__SystemInt32",
                "SystemString.__CompareTo__SystemString__SystemInt32",
                "SystemChar.__ToString__SystemString",
                "SystemInt32.__ToString__SystemString",
                "SystemSingle.__ToString__SystemString",
                "SystemBoolean.__ToString__SystemString",
                "SystemSByte.__ToString__SystemString",
                "SystemUInt32.__ToString__SystemString",
                "SystemDouble.__ToString__SystemString",
                "SystemByte.__ToString__SystemString",
                "SystemInt16.__ToString__SystemString",
                "SystemUInt16.__ToString__SystemString",
                "SystemInt64.__ToString__SystemString",
                "SystemUInt64.__ToString__SystemString",
                "SystemDecimal.__ToString__SystemString",
                "SystemConvert.__ToDouble__SystemSingle__SystemDouble",
                "SystemConvert.__ToDouble__SystemInt32__SystemDouble",
                "SystemMath.__Truncate__SystemDouble__SystemDouble",
                "SystemConvert.__ToInt32__SystemDouble__SystemInt32",
                ObjectArrayConstructorSignature,
                ObjectConstructorSignature,
                ObjectArrayGetSignature,
                ObjectArraySetSignature,
                "SystemObject.__Equals__SystemObject_SystemObject__SystemBoolean",
                "SystemObject.__Equals__SystemObject__SystemBoolean",
                ArrayLengthSignature,
                "SystemArray.__Copy__SystemArray_SystemArray_SystemInt32__SystemVoid",
                "SystemArray.__CreateInstance__SystemType_SystemInt32__SystemArray",
                ArrayGetValueSignature,
                ArraySetValueSignature,
                "VRCUdonCommonInterfacesIUdonEventReceiver.__SetProgramVariable__SystemString_SystemObject__SystemVoid",
                "VRCUdonCommonInterfacesIUdonEventReceiver.__SendCustomEvent__SystemString__SystemVoid",
                GetProgramVariableSignature,
                SendCustomNetworkEventSignature,
                SendCustomNetworkEventWithValueSignature,
                RequestSerializationSignature,
                UnityObjectEqualitySignature,
                UnityObjectInequalitySignature,
                ObjectEqualitySignature,
                ObjectInequalitySignature,
                SendCustomEventDelayedSecondsSignature,
                SendCustomEventDelayedFramesSignature,
            };
            // The generated op_ signatures come from BuildExternSignature, so their type parts are
            // whatever UdonTypeNames.SignatureName returns for the row names. The literal entries
            // above, by contrast, are fixed text.
            foreach (string signature in OperatorSignatures()) {
                externs.Add(signature);
            }
            // These are added verbatim; see the rule on AllowedSignatures.
            foreach (string signature in AllowedSignatures) {
                externs.Add(signature);
            }
            return externs;
        }

        /// <summary>
        /// A lazy iterator, fully consumed once by BuildKnownExterns during type initialization. It
        /// uses the indexer on the name maps, not TryGetValue, so a kind in the table with no name
        /// entry throws here instead of being skipped.
        /// </summary>
        private static IEnumerable<string> OperatorSignatures() {
            foreach ((string name, BinaryOperatorKind[] binary, BinaryOperatorKind[] compare, UnaryOperatorKind[] unary) in PrimitiveOperatorTable) {
                foreach (BinaryOperatorKind op in binary) {
                    // Both operands and the result use the row's own type, shifts included. For
                    // the SystemInt32 row this gives the same parameter list
                    // TryGetBinaryOperatorSignature builds for shifts, since its right operand is
                    // also SystemInt32.
                    yield return BuildExternSignature(name, ArithmeticOperatorNames[op], new[] { name, name }, name);
                }
                foreach (BinaryOperatorKind op in compare) {
                    // The two operands have the row's type and the result is fixed to
                    // SystemBoolean. For example, the SystemChar row yields op_LessThan with two
                    // SystemChar operands returning SystemBoolean.
                    yield return BuildExternSignature(name, ComparisonOperatorNames[op], new[] { name, name }, "SystemBoolean");
                }
                foreach (UnaryOperatorKind op in unary) {
                    // A unary signature has a single parameter of the row's type and returns that
                    // same type.
                    yield return BuildExternSignature(name, UnaryOperatorNames[op], new[] { name }, name);
                }
            }
        }

        private const string EventReceiverTypeName = "VRCUdonCommonInterfacesIUdonEventReceiver";
        /// <summary>
        /// Returns true, with a built signature and result type, when the kind has an arithmetic or
        /// comparison name. The operandType is not looked up in PrimitiveOperatorTable or
        /// KnownExterns, so a true return does not mean the signature is recognized. Kinds in
        /// neither map, such as ConditionalAnd, give false with both out values null.
        /// </summary>
        public static bool TryGetBinaryOperatorSignature(BinaryOperatorKind kind, string operandType, out string signature, out string resultType) {
            if (ArithmeticOperatorNames.TryGetValue(kind, out string methodName)) {
                resultType = operandType;
                // Shifts take a SystemInt32 count whatever the left operand's type. LeftShift on
                // "SystemInt64" builds parameters SystemInt64 and SystemInt32 with result
                // SystemInt64. Every other arithmetic kind repeats operandType for both operands.
                string rightType = kind == BinaryOperatorKind.LeftShift || kind == BinaryOperatorKind.RightShift ? "SystemInt32" : operandType;
                signature = BuildExternSignature(operandType, methodName, new[] { operandType, rightType }, resultType);
                return true;
            }
            // Reached only when the kind is not arithmetic. Both operands take operandType and the
            // result is fixed to SystemBoolean, matching what OperatorSignatures generates for
            // Compare columns.
            if (ComparisonOperatorNames.TryGetValue(kind, out string comparisonName)) {
                resultType = "SystemBoolean";
                signature = BuildExternSignature(operandType, comparisonName, new[] { operandType, operandType }, resultType);
                return true;
            }
            // Both out values must be assigned on the failure path; null tells the caller there is
            // nothing to use.
            signature = null;
            resultType = null;
            return false;
        }
        /// <summary>
        /// Builds a one-parameter signature whose parameter and result both take operandType. As
        /// with the binary variant, the result is not checked against KnownExterns.
        /// </summary>
        public static bool TryGetUnaryOperatorSignature(UnaryOperatorKind kind, string operandType, out string signature) {
            if (UnaryOperatorNames.TryGetValue(kind, out string methodName)) {
                signature = BuildExternSignature(operandType, methodName, new[] { operandType }, operandType);
                return true;
            }


            // Every unary kind other than Minus and Not ends here with a null signature.
            signature = null;
            return false;
        }
        /// <summary>
        /// Uses the raw builder, so type appears unchanged in both the declaring and return
        /// positions. CreateConstructorSignature("SystemObjectArray") gives
        /// "SystemObjectArray.__ctor__SystemInt32__SystemObjectArray", equal to
        /// ObjectArrayConstructorSignature. The single parameter is always a SystemInt32.
        /// </summary>
        public static string CreateConstructorSignature(string type) => BuildRawSignature(type, "ctor", new[] { "SystemInt32" }, type);
        /// <summary>
        /// GetIndexerSignature("SystemObjectArray", "SystemObject") equals ObjectArrayGetSignature.
        /// The index is always SystemInt32 and elementType is the returned element type.
        /// </summary>
        public static string GetIndexerSignature(string type, string elementType) => BuildRawSignature(type, "Get", new[] { "SystemInt32" }, elementType);
        /// <summary>
        /// Raw form with index first and value second, returning SystemVoid.
        /// SetIndexerSignature("SystemObjectArray", "SystemObject") equals ObjectArraySetSignature.
        /// </summary>
        public static string SetIndexerSignature(string type, string elementType) => BuildRawSignature(type, "Set", new[] { "SystemInt32", elementType }, "SystemVoid");
        /// <summary>
        /// Exact ordinal membership test against the set built at initialization; the set is never
        /// changed afterwards. A null argument would make HashSet.Contains throw
        /// ArgumentNullException.
        /// </summary>
        public static bool IsKnownExtern(string signature) => KnownExterns.Contains(signature);
        /// <summary>
        /// The method name is "To" followed by shortName, so it must be the short form such as
        /// "Double". Passing "SystemDouble" would give "ToSystemDouble", which no entry in the tables
        /// has. sourceType is the single source type and resultType the result type.
        /// </summary>
        public static string ConvertSignature(string sourceType, string resultType, string shortName) => BuildExternSignature("SystemConvert", $"To{shortName}", new string[] { sourceType }, resultType);
        /// <summary>
        /// Only parameter and return types pass through UdonTypeNames.SignatureName; the declaring
        /// type and the method name are used as given. With two parameters the result reads
        /// type.__method__P1_P2__R, where each P and R is what UdonTypeNames.SignatureName returns.
        /// emptyParameters matters only when parameters is empty: false gives type.__method__R and
        /// true gives type.__method____R.
        /// </summary>
        public static string BuildExternSignature(string type, string method, IReadOnlyList<string> parameters, string returnType, bool emptyParameters = false) {
            // Stays empty when there are no parameters and emptyParameters is false, which gives
            // the shorter form with one "__" before the return type.
            string parameterPart = string.Empty;
            // Starting with "_" and then adding "_" before each parameter puts "__" after the
            // method name and single "_" between parameters. For two parameters this builds
            // "__P1_P2".
            if (parameters.Count > 0) {
                parameterPart = "_";
                foreach (string parameter in parameters) {
                    parameterPart += "_" + UdonTypeNames.SignatureName(parameter);
                }
            } else if (emptyParameters) {
                // Together with the "__" added before the return type, this gives the
                // four-underscore form such as "SystemObject.__ctor____SystemObject".
                parameterPart = "__";
            }

            // The return type also goes through SignatureName, so every type in the result is
            // translated except the declaring type in front.
            return type + ".__" + method + parameterPart + "__" + UdonTypeNames.SignatureName(returnType);
        }
        /// <summary>
        /// Same layout as BuildExternSignature, but every string is used exactly as passed.
        /// CreateConstructorSignature and both indexer helpers rely on it, so their arguments must
        /// already be in final signature form.
        /// </summary>
        private static string BuildRawSignature(string type, string method, IReadOnlyList<string> parameters, string returnType, bool emptyParameters = false) {
            string parameterPart = string.Empty;
            if (parameters.Count > 0) {
                parameterPart = "_";
                foreach (string parameter in parameters) {
                    parameterPart += "_" + parameter;
                }
            } else if (emptyParameters) {
                parameterPart = "__";
            }

            return type + ".__" + method + parameterPart + "__" + returnType;
        }

        /// <summary>
        /// Identical to a literal entry in the KnownExterns set, so IsKnownExtern returns true for
        /// it.
        /// </summary>
        public const string SetProgramVariableSignature = "VRCUdonCommonInterfacesIUdonEventReceiver.__SetProgramVariable__SystemString_SystemObject__SystemVoid";
        /// <summary>
        /// Also present as a literal in the KnownExterns set.
        /// </summary>
        public const string SendCustomEventSignature = "VRCUdonCommonInterfacesIUdonEventReceiver.__SendCustomEvent__SystemString__SystemVoid";
        /// <summary>
        /// Listed in the KnownExterns set through this constant. The parameter list is the variable
        /// name and the result is SystemObject.
        /// </summary>
        public const string GetProgramVariableSignature = "VRCUdonCommonInterfacesIUdonEventReceiver.__GetProgramVariable__SystemString__SystemObject";
        /// <summary>
        /// In the KnownExterns set. The network event target comes before the event name in the
        /// parameter list.
        /// </summary>
        public const string SendCustomNetworkEventSignature = "VRCUdonCommonInterfacesIUdonEventReceiver.__SendCustomNetworkEvent__VRCUdonCommonInterfacesNetworkEventTarget_SystemString__SystemVoid";
        /// <summary>
        /// Same as the constant above with an extra SystemObject value parameter at the end. Both
        /// overloads are in the KnownExterns set.
        /// </summary>
        public const string SendCustomNetworkEventWithValueSignature = "VRCUdonCommonInterfacesIUdonEventReceiver.__SendCustomNetworkEvent__VRCUdonCommonInterfacesNetworkEventTarget_SystemString_SystemObject__SystemVoid";
        /// <summary>
        /// Has no parameters and uses the two-underscore form, so there is nothing between the
        /// method name and "__SystemVoid".
        /// </summary>
        public const string RequestSerializationSignature = "VRCUdonCommonInterfacesIUdonEventReceiver.__RequestSerialization__SystemVoid";
        /// <summary>
        /// In the KnownExterns set. Parameters are the event name, a SystemSingle delay and an
        /// event timing value, in that order.
        /// </summary>
        public const string SendCustomEventDelayedSecondsSignature = "VRCUdonCommonInterfacesIUdonEventReceiver.__SendCustomEventDelayedSeconds__SystemString_SystemSingle_VRCUdonCommonEnumsEventTiming__SystemVoid";
        /// <summary>
        /// Same as the constant above but with a SystemInt32 delay; both delayed forms are in the
        /// KnownExterns set.
        /// </summary>
        public const string SendCustomEventDelayedFramesSignature = "VRCUdonCommonInterfacesIUdonEventReceiver.__SendCustomEventDelayedFrames__SystemString_SystemInt32_VRCUdonCommonEnumsEventTiming__SystemVoid";

        // SystemObject
        public const string ObjectArrayConstructorSignature = "SystemObjectArray.__ctor__SystemInt32__SystemObjectArray";
        /// <summary>
        /// With no parameters this form has four underscores between the name and the return type,
        /// the shape both builders produce when emptyParameters is true. ArrayLengthSignature uses
        /// the two-underscore form that they produce when emptyParameters is false.
        /// </summary>
        public const string ObjectConstructorSignature = "SystemObject.__ctor____SystemObject";
        /// <summary>
        /// In the KnownExterns set. GetIndexerSignature("SystemObjectArray", "SystemObject")
        /// produces this same string.
        /// </summary>
        public const string ObjectArrayGetSignature = "SystemObjectArray.__Get__SystemInt32__SystemObject";
        /// <summary>
        /// In the KnownExterns set. The index comes before the value, unlike
        /// ArraySetValueSignature.
        /// </summary>
        public const string ObjectArraySetSignature = "SystemObjectArray.__Set__SystemInt32_SystemObject__SystemVoid";
        /// <summary>
        /// Its text matches a literal entry in the KnownExterns set, so IsKnownExtern accepts it.
        /// </summary>
        public const string ObjectEqualsObjectSignature = "SystemObject.__Equals__SystemObject_SystemObject__SystemBoolean";
        /// <summary>
        /// The one-argument form; it also matches a literal entry in the KnownExterns set.
        /// </summary>
        public const string ObjectEqualsSignature = "SystemObject.__Equals__SystemObject__SystemBoolean";
        // Due to some quirks of how unity works when objects are destroyed these two are special
        public const string UnityObjectEqualitySignature = "UnityEngineObject.__op_Equality__UnityEngineObject_UnityEngineObject__SystemBoolean";
        /// <summary>
        /// Both this and UnityObjectEqualitySignature are listed in the KnownExterns set.
        /// </summary>
        public const string UnityObjectInequalitySignature = "UnityEngineObject.__op_Inequality__UnityEngineObject_UnityEngineObject__SystemBoolean";
        /// <summary>
        /// The SystemObject counterparts of the pair above, also in the KnownExterns set. They are
        /// separate strings, so they never match a UnityEngineObject lookup.
        /// </summary>
        public const string ObjectEqualitySignature = "SystemObject.__op_Equality__SystemObject_SystemObject__SystemBoolean";
        public const string ObjectInequalitySignature = "SystemObject.__op_Inequality__SystemObject_SystemObject__SystemBoolean";
        /// <summary>
        /// Two-underscore form with no parameters; also in the KnownExterns set.
        /// </summary>
        public const string ArrayLengthSignature = "SystemArray.__get_Length__SystemInt32";
        /// <summary>
        /// Same text as a literal in the KnownExterns set, where it is added a second time without
        /// effect.
        /// </summary>
        public const string ArrayCopySignature = "SystemArray.__Copy__SystemArray_SystemArray_SystemInt32__SystemVoid";
        /// <summary>
        /// Same text as a literal in the KnownExterns set. The parameters are a SystemType and a
        /// SystemInt32.
        /// </summary>
        public const string ArrayCreateInstanceSignature = "SystemArray.__CreateInstance__SystemType_SystemInt32__SystemArray";
        /// <summary>
        /// In the KnownExterns set. Returns SystemObject whatever the array's element type.
        /// </summary>
        public const string ArrayGetValueSignature = "SystemArray.__GetValue__SystemInt32__SystemObject";
        /// <summary>
        /// In the KnownExterns set. The value comes before the index here, the reverse of
        /// ObjectArraySetSignature and SetIndexerSignature.
        /// </summary>
        public const string ArraySetValueSignature = "SystemArray.__SetValue__SystemObject_SystemInt32__SystemVoid";
    }
}

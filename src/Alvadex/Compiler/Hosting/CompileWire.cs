/*
 * Converts compile batches and compilation results to and from binary streams. Each write method
 * has a read method that must consume exactly the same fields in the same order, because the
 * stream carries no field names. Counts come before collections, boolean flags mark optional
 * parts, and strings use the BinaryWriter length prefix. Heap values and layouts are written as a
 * kind byte followed by a body for that kind, recursing for nested values, arrays and composite
 * members. An unknown kind or an unsupported type throws instead of being skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Activation;
using Microsoft.CodeAnalysis.CSharp;
using Alvadex.Compiler;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Udon;

namespace Alvadex.Compiler.Hosting;

/// <summary>
/// The binary form of a compile batch and of the compiler's result.
/// </summary>
public static class CompileWire
{
    /// <summary>
    /// Field order here is the contract ReadBatch follows: the source, reference and define lists,
    /// the assembly name, the excluded pairs, the language version, the optional event ids, the
    /// root type names, then the read paths.
    /// </summary>
    public static void WriteBatch(BinaryWriter writer, CompileBatch batch)
    {
        Strings(writer, batch.SourcePaths);
        Strings(writer, batch.ReferencePaths);
        Strings(writer, batch.Defines);
        writer.Write(batch.AssemblyName);
        writer.Write(batch.Excluded.Count);
        foreach (var (path, reason) in batch.Excluded)
        {
            writer.Write(path);
            writer.Write(reason);
        }
        // The enum's integer value is written and ReadBatch casts it back, so even an unnamed
        // value round-trips.
        writer.Write((int)batch.LanguageVersion);
        // The flag keeps a null map apart from an empty one: null writes only false, while an
        // empty map writes true and a zero count.
        writer.Write(batch.EventIds is not null);
        if (batch.EventIds is not null)
        {
            writer.Write(batch.EventIds.Count);
            foreach (var (name, id) in batch.EventIds)
            {
                writer.Write(name);
                writer.Write(id);
            }
        }
        Strings(writer, batch.RootTypeNames);
        Strings(writer, batch.ReadPaths);
    }

    /// <summary>
    /// Reads the fields in WriteBatch's order, and a false event flag leaves eventIds null.
    /// </summary>
    public static CompileBatch ReadBatch(BinaryReader reader)
    {
        var sources = Strings(reader);
        var references = Strings(reader);
        var defines = Strings(reader);
        var assemblyName = reader.ReadString();
        var excludedCount = reader.ReadInt32();
        // Paths are keyed case-insensitively and the indexer overwrites, so two paths that differ
        // only in case collapse to the last one read.
        var excluded = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // C# evaluates the index before the right-hand side, so each path is read before its
        // reason, matching the write order.
        for (var index = 0; index < excludedCount; index++)
            excluded[reader.ReadString()] = reader.ReadString();
        var languageVersion = (LanguageVersion)reader.ReadInt32();
        Dictionary<string, byte>? eventIds = null;
        if (reader.ReadBoolean())
        {
            var count = reader.ReadInt32();
            // Event names are ordinal keys, and a repeated name keeps its last id.
            eventIds = new Dictionary<string, byte>(StringComparer.Ordinal);
            for (var index = 0; index < count; index++)
                eventIds[reader.ReadString()] = reader.ReadByte();
        }
        var roots = Strings(reader);
        var reads = Strings(reader);
        return new CompileBatch(sources, references, defines, assemblyName, excluded, languageVersion, eventIds, roots, reads);
    }

    /// <summary>
    /// The layout mirrors ReadResult. When there is no program, the output ends at the program
    /// flag, and ReadResult then returns a result with no program, built from the diagnostics
    /// and the reached sources.
    /// </summary>
    public static void WriteResult(BinaryWriter writer, CompilationResult result)
    {
        // Each diagnostic takes six fields: id, severity as an int, message, then the path, line
        // and character of its location. ReadResult reads line and character as two Int32 values.
        writer.Write(result.Diagnostics.Count);
        foreach (var diagnostic in result.Diagnostics)
        {
            writer.Write(diagnostic.Id);
            writer.Write((int)diagnostic.Severity);
            writer.Write(diagnostic.Message);
            writer.Write(diagnostic.Location.Path);
            writer.Write(diagnostic.Location.Line);
            writer.Write(diagnostic.Location.Character);
        }
        // Reached sources get their own presence flag, separate from whether a program follows.
        writer.Write(result.ReachedSources is not null);
        if (result.ReachedSources is not null)
            Strings(writer, result.ReachedSources);
        writer.Write(result.Program is not null);
        // With no program the output ends after a false flag, and nothing is written after it.
        if (result.Program is not UdonProgramText program)
            return;
        writer.Write(program.Assembly);
        // ReadResult reads this back as a UInt32.
        writer.Write(program.HeapSize);
        writer.Write(program.InitialHeap.Count);
        // Each initial heap entry is its name followed by a tagged value from Value.
        foreach (var (name, value) in program.InitialHeap)
        {
            writer.Write(name);
            Value(writer, value);
        }
        Strings(writer, program.EntryPoints);
        writer.Write(program.SyncMode);
        // Serialized layouts are count-prefixed pairs of name and layout, and they are the last
        // section of a result.
        writer.Write(program.SerializedLayouts.Count);
        foreach (var (name, layout) in program.SerializedLayouts)
        {
            writer.Write(name);
            Layout(writer, layout);
        }
    }

    public static CompilationResult ReadResult(BinaryReader reader)
    {
        var count = reader.ReadInt32();
        var diagnostics = new List<Diagnostic>(count);
        for (var index = 0; index < count; index++)
        {
            var id = reader.ReadString();
            var severity = (DiagnosticSeverity)reader.ReadInt32();
            var message = reader.ReadString();
            // Arguments are evaluated left to right, so path, line and character come off the
            // stream in the order they were written.
            var location = new SourceLocation(reader.ReadString(), reader.ReadInt32(), reader.ReadInt32());
            diagnostics.Add(new Diagnostic(id, severity, message, location));
        }
        var reached = reader.ReadBoolean() ? Strings(reader) : null;
        // A false program flag ends the read here, mirroring the early return in WriteResult.
        if (!reader.ReadBoolean())
            return CompilationResult.Compiled(null, diagnostics, reached);

        var assembly = reader.ReadString();
        var heapSize = reader.ReadUInt32();
        var valueCount = reader.ReadInt32();
        // Add throws on a repeated name instead of overwriting it.
        var initialHeap = new Dictionary<string, object?>(valueCount, StringComparer.Ordinal);
        for (var index = 0; index < valueCount; index++)
        {
            var name = reader.ReadString();
            initialHeap.Add(name, Value(reader));
        }
        var entries = Strings(reader);
        var syncMode = reader.ReadString();
        var layoutCount = reader.ReadInt32();
        var layouts = new Dictionary<string, LayoutMember>(layoutCount, StringComparer.Ordinal);
        for (var index = 0; index < layoutCount; index++)
        {
            var name = reader.ReadString();
            layouts.Add(name, Layout(reader));
        }
        var program = new UdonProgramText(assembly, heapSize, initialHeap, entries, syncMode, layouts);
        return CompilationResult.Compiled(program, diagnostics, reached);
    }

    /// <summary>
    /// Every value the backend is permitted to place on the heap: a scalar, a string, an array, a
    /// type reference, a code address, a layout's zeroing values, a constructed value, or the
    /// <c>this</c> marker. An unsupported value is an error rather than a guess.
    /// </summary>
    private static void Value(BinaryWriter writer, object? value)
    {
        // Null is tested first because every later branch needs a runtime type. It writes only the
        // tag byte.
        if (value is null)
        {
            writer.Write((byte)HeapValueKind.Null);
            return;
        }
        if (value is TypeOfSymbol type)
        {
            writer.Write((byte)HeapValueKind.TypeOfSymbol);
            writer.Write(type.Symbol);
            return;
        }
        if (value is CodeAddress address)
        {
            writer.Write((byte)HeapValueKind.CodeAddress);
            writer.Write(address.Label);
            return;
        }
        // The marker carries no data, and the reader returns the shared instance.
        if (value is ThisMarker)
        {
            writer.Write((byte)HeapValueKind.Sentinel);
            return;
        }
        if (value is SerializedDefault zero)
        {
            writer.Write((byte)HeapValueKind.SerializedDefault);
            Layout(writer, zero.Layout);
            return;
        }
        if (value is ConstructedValue constructed)
        {
            writer.Write((byte)HeapValueKind.ConstructedValue);
            // Arguments are count-prefixed, and each is written recursively with its own tag.
            writer.Write(constructed.Arguments.Length);
            foreach (var argument in constructed.Arguments)
                Value(writer, argument);
            return;
        }
        if (value is ArrayOfLength placeholder)
        {
            writer.Write((byte)HeapValueKind.ArrayOfLength);
            writer.Write(placeholder.Length);
            return;
        }
        // Array is tested after the special kinds and before the scalar table. A string is not an
        // Array, so it reaches the table.
        if (value is Array array)
        {
            writer.Write((byte)HeapValueKind.ArrayValue);
            // The element type name is written before the length, and each item carries its own
            // tag, so an object array may mix kinds. Example: an int array {1, 2} writes tag 19,
            // "System.Int32" and 2, then tag 7 with 1 and tag 7 with 2.
            writer.Write(WireType(array.GetType().GetElementType()));
            writer.Write(array.Length);
            foreach (var item in array)
                Value(writer, item);
            return;
        }
        // The lookup uses the exact runtime type, so an enum value or any other type missing from
        // HeapTypeCodes throws instead of being written as its underlying number.
        if (!HeapTypeCodes.TryGetValue(value.GetType(), out var kind))
            throw new NotSupportedException($"A heap value of type {value.GetType().FullName} has no wire form.");
        writer.Write((byte)kind);
        // Each cast unboxes to the exact type the tag was chosen from, so none can fail here.
        switch (kind)
        {
            case HeapValueKind.Boolean: writer.Write((bool)value); break;
            case HeapValueKind.Char: writer.Write((char)value); break;
            case HeapValueKind.SByte: writer.Write((sbyte)value); break;
            case HeapValueKind.Int16: writer.Write((short)value); break;
            case HeapValueKind.Int32: writer.Write((int)value); break;
            case HeapValueKind.Int64: writer.Write((long)value); break;
            case HeapValueKind.Single: writer.Write((float)value); break;
            case HeapValueKind.Double: writer.Write((double)value); break;
            case HeapValueKind.Decimal: writer.Write((decimal)value); break;
            case HeapValueKind.String: writer.Write((string)value); break;
            case HeapValueKind.Byte: writer.Write((byte)value); break;
            case HeapValueKind.UInt16: writer.Write((ushort)value); break;
            case HeapValueKind.UInt32: writer.Write((uint)value); break;
            case HeapValueKind.UInt64: writer.Write((ulong)value); break;
        }
    }

    /// <summary>
    /// Reverses the writing Value. It reads a tag, then the body that tag names, recursing for
    /// arrays and constructed values, and it returns scalars boxed as the exact type written.
    /// </summary>
    private static object? Value(BinaryReader reader)
    {
        // The tag byte decides how much of the stream the rest of this call consumes.
        var kind = (HeapValueKind)reader.ReadByte();
        switch (kind)
        {
            case HeapValueKind.Null: return null;
            case HeapValueKind.Boolean: return reader.ReadBoolean();
            case HeapValueKind.Char: return reader.ReadChar();
            case HeapValueKind.SByte: return reader.ReadSByte();
            case HeapValueKind.Byte: return reader.ReadByte();
            case HeapValueKind.Int16: return reader.ReadInt16();
            case HeapValueKind.UInt16: return reader.ReadUInt16();
            case HeapValueKind.Int32: return reader.ReadInt32();
            case HeapValueKind.UInt32: return reader.ReadUInt32();
            case HeapValueKind.Int64: return reader.ReadInt64();
            case HeapValueKind.UInt64: return reader.ReadUInt64();
            case HeapValueKind.Single: return reader.ReadSingle();
            case HeapValueKind.Double: return reader.ReadDouble();
            case HeapValueKind.Decimal: return reader.ReadDecimal();
            case HeapValueKind.String: return reader.ReadString();
            case HeapValueKind.TypeOfSymbol: return new TypeOfSymbol(reader.ReadString());
            case HeapValueKind.CodeAddress: return new CodeAddress(reader.ReadString());
            case HeapValueKind.Sentinel: return ThisMarker.Instance;
            case HeapValueKind.SerializedDefault: return new SerializedDefault(Layout(reader));
            case HeapValueKind.ArrayOfLength: return new ArrayOfLength(reader.ReadInt32());
            case HeapValueKind.ConstructedValue:
            {
                var count = reader.ReadInt32();
                var arguments = new object?[count];
                for (var index = 0; index < count; index++)
                    arguments[index] = Value(reader);
                return new ConstructedValue(arguments);
            }
            case HeapValueKind.ArrayValue:
            {
                // The element type is resolved by name before the length, in the order the
                // writing Value wrote them.
                var element = Type(reader.ReadString());
                var length = reader.ReadInt32();
                // CreateInstance builds an array of the named element type. SetValue then stores
                // each decoded item, and it throws for an item whose type does not fit that
                // element type.
                var array = Array.CreateInstance(element, length);
                for (var index = 0; index < length; index++)
                    array.SetValue(Value(reader), index);
                return array;
            }
            default:
                // An unknown tag stops reading, since the length of its body cannot be known.
                throw new InvalidDataException($"Unknown heap value kind {kind}.");
        }
    }

    private static string WireType(Type? element)
    {
        // Accepts object, the HeapTypeCodes types and this assembly's own types, which are the
        // ones Type can find again from a bare full name.
        if (element == typeof(object) || HeapTypeCodes.ContainsKey(element!) || element!.Assembly == typeof(CompileWire).Assembly)
            return element.FullName!;
        throw new NotSupportedException($"A heap array of {element.FullName} has no wire form.");
    }

    /// <summary>
    /// GetType with a name that carries no assembly searches the calling assembly and the core
    /// library. This assembly is then searched as a fallback.
    /// </summary>
    private static Type Type(string name)
        => System.Type.GetType(name) ?? typeof(CompileWire).Assembly.GetType(name)
            ?? throw new InvalidDataException($"Unknown heap array element type {name}.");

    /// <summary>
    /// Each layout starts with its LayoutKind byte. Composite and collection layouts then recurse
    /// into their members or element.
    /// </summary>
    private static void Layout(BinaryWriter writer, LayoutMember layout)
    {
        switch (layout)
        {
            case LayoutMember.Scalar scalar:
                writer.Write((byte)LayoutKind.Scalar);
                writer.Write(scalar.UdonType);
                break;
            case LayoutMember.Composite composite:
                writer.Write((byte)LayoutKind.Composite);
                // Composite body: size, discriminator and member count, then for each member its
                // offset, name and nested layout.
                writer.Write(composite.Size);
                writer.Write(composite.Discriminator);
                writer.Write(composite.Members.Count);
                foreach (var (offset, member) in composite.Members)
                {
                    writer.Write(offset);
                    writer.Write(member.Name);
                    Layout(writer, member.Layout);
                }
                break;
            case LayoutMember.Array array:
                writer.Write((byte)LayoutKind.ArrayLayout);
                // The array type name is written before the element layout. The reader reads it
                // first but passes it to the constructor second.
                writer.Write(array.UdonArrayType);
                Layout(writer, array.Element);
                break;
            case LayoutMember.List list:
                writer.Write((byte)LayoutKind.ListLayout);
                writer.Write(list.UdonArrayType);
                Layout(writer, list.Element);
                break;
            default:
                // A null layout lands here and is reported as null.
                throw new NotSupportedException($"A layout of type {layout?.GetType().FullName ?? "null"} has no wire form.");
        }
    }

    private static LayoutMember Layout(BinaryReader reader)
    {
        var kind = (LayoutKind)reader.ReadByte();
        switch (kind)
        {
            case LayoutKind.Scalar:
                return new LayoutMember.Scalar(reader.ReadString());
            case LayoutKind.Composite:
            {
                var size = reader.ReadInt32();
                var discriminator = reader.ReadInt32();
                var count = reader.ReadInt32();
                var members = new Dictionary<int, LayoutMember.Member>(count);
                for (var index = 0; index < count; index++)
                {
                    var offset = reader.ReadInt32();
                    var name = reader.ReadString();
                    // Members are keyed by offset, so a repeated offset makes Add throw.
                    members.Add(offset, new LayoutMember.Member(name, Layout(reader)));
                }
                return new LayoutMember.Composite(size, discriminator, members);
            }
            case LayoutKind.ArrayLayout:
            {
                var udonType = reader.ReadString();
                return new LayoutMember.Array(Layout(reader), udonType);
            }
            case LayoutKind.ListLayout:
            {
                var udonType = reader.ReadString();
                return new LayoutMember.List(Layout(reader), udonType);
            }
            default:
                throw new InvalidDataException($"Unknown layout kind {kind}.");
        }
    }

    /// <summary>
    /// Writes the count, then each string with BinaryWriter's length prefix.
    /// </summary>
    private static void Strings(BinaryWriter writer, IReadOnlyCollection<string> values)
    {
        writer.Write(values.Count);
        foreach (var value in values)
            writer.Write(value);
    }

    private static string[] Strings(BinaryReader reader)
    {
        // A zero count gives an empty array, not null.
        var count = reader.ReadInt32();
        var values = new string[count];
        for (var index = 0; index < count; index++)
            values[index] = reader.ReadString();
        return values;
    }

    /// <summary>
    /// Maps exact runtime types to their tags. The writer looks values up here, and WireType also
    /// accepts these types as array elements.
    /// </summary>
    private static readonly Dictionary<Type, HeapValueKind> HeapTypeCodes = new()
    {
        [typeof(bool)] = HeapValueKind.Boolean,
        [typeof(char)] = HeapValueKind.Char,
        [typeof(sbyte)] = HeapValueKind.SByte,
        [typeof(byte)] = HeapValueKind.Byte,
        [typeof(short)] = HeapValueKind.Int16,
        [typeof(ushort)] = HeapValueKind.UInt16,
        [typeof(int)] = HeapValueKind.Int32,
        [typeof(uint)] = HeapValueKind.UInt32,
        [typeof(long)] = HeapValueKind.Int64,
        [typeof(ulong)] = HeapValueKind.UInt64,
        [typeof(float)] = HeapValueKind.Single,
        [typeof(double)] = HeapValueKind.Double,
        [typeof(decimal)] = HeapValueKind.Decimal,
        [typeof(string)] = HeapValueKind.String,
    };

    /// <summary>
    /// Member order fixes each tag byte, from Null at 0 to ArrayOfLength at 21, so reordering or
    /// inserting members changes the bytes both sides must share.
    /// </summary>
    private enum HeapValueKind : byte
    {
        Null, Boolean, Char, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64,
        Single, Double, Decimal, String, TypeOfSymbol, CodeAddress, Sentinel, SerializedDefault, ArrayValue,
        ConstructedValue, ArrayOfLength,
    }

    /// <summary>
    /// Layout tags follow the same rule, running from Scalar at 0 to ListLayout at 3.
    /// </summary>
    private enum LayoutKind : byte
    {
        Scalar, Composite, ArrayLayout, ListLayout,
    }
}

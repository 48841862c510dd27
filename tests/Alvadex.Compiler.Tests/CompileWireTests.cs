/*
 * Checks that CompileWire writes and reads a CompileBatch and a CompilationResult without loss,
 * including every kind of initial heap value and of LayoutMember the test builds. Bytes runs a
 * write into a fresh buffer, and Reader wraps bytes for reading them back.
 */
using System.Collections.Generic;
using System.IO;
using Activation;
using Alvadex.Compiler;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Hosting;
using Alvadex.Compiler.Udon;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class CompileWireTests
{
    [Fact]
    public void ABatchAndAResultWithEveryHeapValueAndLayoutKindRoundTrip()
    {
        // Every collection argument is non-empty and the optional dictionary is set, so a field
        // the wire drops or reorders changes the rewritten bytes.
        var batch = new CompileBatch(
            new[] { "A.cs", "B.cs" }, new[] { "Refs.dll" }, new[] { "UNITY" }, "Program",
            new Dictionary<string, string> { ["B.cs"] = "the project excludes it" }, LanguageVersion.CSharp9,
            new Dictionary<string, byte> { ["Interact"] = 7 }, new[] { "Ns.A" }, new[] { "A.cs" });
        var scalar = new LayoutMember.Scalar("SystemInt32");
        var composite = new LayoutMember.Composite(2, 1, new Dictionary<int, LayoutMember.Member>
        {
            [0] = new LayoutMember.Member("items", new LayoutMember.Array(scalar, "SystemInt32Array")),
            [1] = new LayoutMember.Member("names", new LayoutMember.List(new LayoutMember.Scalar("SystemString"), "SystemStringArray")),
        });
        // One entry for each heap value kind, from null and each primitive through the compiler's
        // marker types to an int array, an object array holding a null, and a ConstructedValue
        // that nests an int array.
        var heap = new Dictionary<string, object>
        {
            ["null"] = null, ["bool"] = true, ["char"] = 'c', ["sbyte"] = (sbyte)-1, ["byte"] = (byte)2, ["short"] = (short)-3,
            ["ushort"] = (ushort)4, ["int"] = -5, ["uint"] = 6u, ["long"] = -7L, ["ulong"] = 8ul, ["float"] = 9.5f,
            ["double"] = 10.25, ["decimal"] = 11.125m, ["string"] = "text", ["type"] = new TypeOfSymbol("SystemInt32"),
            ["address"] = new CodeAddress("loop"), ["this"] = ThisMarker.Instance, ["default"] = new SerializedDefault(composite),
            ["ints"] = new[] { 1, 2 }, ["objects"] = new object[] { "a", 1, null }, ["constructed"] = new ConstructedValue(new object[] { 1f, new[] { 2 } }),
            ["array"] = new ArrayOfLength(3),
        };
        var program = new UdonProgramText("code", 23, heap, new[] { "_start" }, "Manual", new Dictionary<string, LayoutMember> { ["state"] = composite });
        var diagnostic = new Diagnostic("UDN0001", DiagnosticSeverity.Warning, "note", new SourceLocation("A.cs", 3, 4));
        var result = CompilationResult.Compiled(program, new[] { diagnostic }, new[] { "A.cs" });

        var batchBytes = Bytes(writer => CompileWire.WriteBatch(writer, batch));
        var resultBytes = Bytes(writer => CompileWire.WriteResult(writer, result));
        var batchBack = CompileWire.ReadBatch(Reader(batchBytes));
        var resultBack = CompileWire.ReadResult(Reader(resultBytes));

        // Written again, what was read gives the same bytes: every field and every kind came back.
        Assert.Equal(batchBytes, Bytes(writer => CompileWire.WriteBatch(writer, batchBack)));
        Assert.Equal(resultBytes, Bytes(writer => CompileWire.WriteResult(writer, resultBack)));
        // Equal bytes can't show that a value came back as the same .NET type. These lines check
        // that the keys keep their order, that ThisMarker is read as the same single instance,
        // that an int array stays int[] and that the decimal keeps its value.
        Assert.Equal(heap.Keys, resultBack.Program.InitialHeap.Keys);
        Assert.Same(ThisMarker.Instance, resultBack.Program.InitialHeap["this"]);
        Assert.Equal(new[] { 1, 2 }, Assert.IsType<int[]>(resultBack.Program.InitialHeap["ints"]));
        Assert.Equal(11.125m, resultBack.Program.InitialHeap["decimal"]);
    }

    /// <summary>
    /// The writer is disposed before ToArray so that everything it buffered reaches the stream.
    /// ToArray still works on the MemoryStream after the writer has closed it.
    /// </summary>
    private static byte[] Bytes(System.Action<BinaryWriter> write)
    {
        using var buffer = new MemoryStream();
        using (var writer = new BinaryWriter(buffer))
        {
            write(writer);
        }
        return buffer.ToArray();
    }

    private static BinaryReader Reader(byte[] bytes) => new BinaryReader(new MemoryStream(bytes));
}

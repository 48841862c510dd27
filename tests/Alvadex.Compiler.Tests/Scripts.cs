/*
 * Builds compiler inputs for the tests from one fixed list of metadata references: a stub assembly
 * copied next to the test binaries, plus the running runtime's core library and System.Runtime.
 * Request wraps source texts into a CompilationRequest for a named root type. Compile builds a
 * Roslyn compilation and fails the calling test on any error. Names turns type symbols into
 * display strings for comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvadex.Compiler;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace Alvadex.Compiler.Tests;

/// <summary>Requests for behaviour scripts compiled against the stand-in references.</summary>
internal static class Scripts
{
    /// <summary>
    /// The folder of the runtime hosting the tests, taken from the location of the assembly that
    /// defines object, so System.Runtime.dll matches the running runtime.
    /// </summary>
    private static readonly string RuntimeFolder = Path.GetDirectoryName(typeof(object).Assembly.Location)!;

    public static IReadOnlyList<string> References { get; } = new[]
    {
        Path.Combine(AppContext.BaseDirectory, "StubReferences.dll"),
        typeof(object).Assembly.Location,
        Path.Combine(RuntimeFolder, "System.Runtime.dll"),
    };

    /// <summary>Each source is named Script0.cs, Script1.cs and so on.</summary>
    public static CompilationRequest Request(string rootTypeName, params string[] sources) =>
        new CompilationRequest(
            sources.Select((text, index) => new SourceFile($"Script{index}.cs", text)),
            References,
            rootTypeName: rootTypeName);

    /// <summary>The README's example behaviours.</summary>
    public static string Example { get; } = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "examples", "Counter.cs"));

    /// <summary>A Roslyn compilation of the files, each under its path; it must compile without errors.</summary>
    public static Compilation Compile(params (string Path, string Text)[] files)
    {
        var compilation = CSharpCompilation.Create("Scripts",
            files.Select(file => CSharpSyntaxTree.ParseText(file.Text, path: file.Path)),
            References.Select(path => MetadataReference.CreateFromFile(path)),
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        // Only errors fail the test; warnings are allowed.
        Assert.DoesNotContain(compilation.GetDiagnostics(), d => d.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error);
        return compilation;
    }

    /// <summary>
    /// Display strings include namespaces, containing types and type parameters, for example
    /// Game.Menu.Item and Game.Pool&lt;T&gt;.
    /// </summary>
    public static string[] Names(IEnumerable<INamedTypeSymbol> types) => types.Select(type => type.ToDisplayString()).ToArray();
}

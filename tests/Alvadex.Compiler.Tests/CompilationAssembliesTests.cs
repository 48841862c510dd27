/*
 * Checks CompilationAssemblies.SharingSources on small assembly graphs written as text. Each case
 * names a root and the other assemblies whose sources it shares, and an unknown root shares none.
 */
using System.Linq;
using Alvadex.Compiler.Scope;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class CompilationAssembliesTests
{
    // Each word is NAME:REFERENCES, with a leading '*' for an editor assembly; R is the runtime.
    [Theory]
    [InlineData("A:B,R B:R C:A,R *D:A,R", "A", "B C")]
    [InlineData("A:X,R X:Y Y:R", "A", "")]
    [InlineData("A:D,R *D:H,R H:R", "A", "")]
    [InlineData("A:R E:X,R X:A", "A", "E")]
    [InlineData("A:B,R B:R G:B,R", "A", "B G")]
    [InlineData("A:B,R B:R C:A,R *D:A,R", "B", "A C")]
    [InlineData("A:B,R B:R", "Unknown", "")]
    public void SharingSourcesFollowsNonEditorAssembliesThatReferenceTheRuntime(string graph, string root, string expected)
    {
        // For example, "*D:A,R" becomes AssemblyEdges("D", true, ["A", "R"]): the star is stripped
        // from the name and kept only as the editor flag.
        var assemblies = graph.Split(' ').Select(word =>
        {
            var parts = word.TrimStart('*').Split(':');
            return new AssemblyEdges(parts[0], word.StartsWith("*"), parts[1].Split(','));
        });

        var sharing = CompilationAssemblies.SharingSources(root, assemblies, "R");

        // Sorting by ordinal makes the joined names independent of the order SharingSources
        // returns them in.
        Assert.Equal(expected, string.Join(" ", sharing.OrderBy(name => name, System.StringComparer.Ordinal)));
    }
}

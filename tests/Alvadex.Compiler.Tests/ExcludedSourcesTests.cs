/*
 * Checks how ExcludedSources turns the source files that declare a type into an exclusion state
 * and a reason. One shared compilation puts a partial class in both a kept file and an excluded
 * file, so a single theory reaches all three states. FromPaths builds the same map with one stock
 * reason.
 */
using System.Collections.Generic;
using Alvadex.Compiler.Scope;
using Microsoft.CodeAnalysis;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class ExcludedSourcesTests
{
    private static readonly Compilation Game = Scripts.Compile(
        ("Game.cs", "public partial class Split : UnityEngine.MonoBehaviour { } public class Kept { }"),
        ("Lib/Tools.cs", "public partial class Split { } public class Tool { }"));

    [Theory]
    [InlineData("Kept", ExclusionState.None, "")]
    [InlineData("Tool", ExclusionState.Excluded, "editor only")]
    [InlineData("Split", ExclusionState.Split, "editor only")]
    public void ClassifyAndReasonReadEveryDeclarationWhateverThePathsCase(string type, ExclusionState state, string reason)
    {
        // This key differs from the declared "Lib/Tools.cs" only in letter case, so each expected
        // match shows that paths compare without case.
        var excluded = new ExcludedSources(new Dictionary<string, string> { ["LIB/tools.CS"] = "editor only" });
        var symbol = Game.GetTypeByMetadataName(type);

        Assert.Equal(state, excluded.Classify(symbol));
        Assert.Equal(reason, excluded.Reason(symbol));
        Assert.Equal(ExclusionState.None, ExcludedSources.None.Classify(symbol));
    }

    [Fact]
    public void FromPathsFoldsCaseAndGivesEveryFileOneReason()
    {
        // Both paths name one file up to case, so they fold into a single entry.
        var excluded = ExcludedSources.FromPaths(new[] { "lib/tools.cs", "Lib/Tools.cs" });

        Assert.Single(excluded.Paths);
        Assert.Equal(ExclusionState.Excluded, excluded.Classify(Game.GetTypeByMetadataName("Tool")));
        Assert.Equal("the project excludes it", excluded.Reason(Game.GetTypeByMetadataName("Tool")));
    }
}

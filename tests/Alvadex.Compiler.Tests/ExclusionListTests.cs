/*
 * Tests the text form of an exclusion list: parsing, with UDN0007 for bad lines; writing back in a
 * fixed, normalised form; and matching assemblies and GUIDs against enabled entries. Parse takes a
 * file name that appears in diagnostic locations.
 */
using System.Linq;
using Alvadex.Compiler.Scope;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class ExclusionListTests
{
    private const string Guid = "0123456789abcdef0123456789abcdef";

    [Fact]
    public void ParseThenWriteRoundTrips()
    {
        // The input mixes CRLF and LF endings and has a blank line of spaces, an empty trailing
        // comment and a second Zeta.Tools entry. The written text drops the blank line and the old
        // header and keeps the first Zeta.Tools entry with its comment. It lists the asm entries
        // by name before the guid entry and lowercases the GUID.
        var text = "# Exclusions for the build\r\n" +
            "asm:Zeta.Tools   # editor only\r\n" +
            "!guid:0123456789ABCDEF0123456789ABCDEF # kept for later\n" +
            "   \n" +
            "asm:Alpha\n" +
            "!asm:Beta #\n" +
            "!asm:Zeta.Tools # a second time\n";

        var written = ExclusionList.Parse(text).Write();

        Assert.Equal(
            "# Alvadex exclusions. One per line; order is not significant.\n" +
            "asm:Alpha\n" +
            "!asm:Beta\n" +
            "asm:Zeta.Tools   # editor only\n" +
            "!guid:" + Guid + "   # kept for later\n",
            written);
        // Writing is a fixed point: parsing the written text gives no diagnostics, and writing it
        // again gives the same text.
        var again = ExclusionList.Parse(written);
        Assert.Empty(again.Diagnostics);
        Assert.Equal(written, again.Write());
    }

    [Theory]
    [InlineData("bogus", "starts with neither")]
    [InlineData("ASM:Upper", "starts with neither")]
    [InlineData("! asm:Spaced", "starts with neither")]
    [InlineData("asm: # no name", "needs an assembly name")]
    [InlineData("guid:12345", "32 hexadecimal digits")]
    public void ABadLineIsUdn0007AtItsLineAndIsLeftOut(string line, string says)
    {
        // The bad line is second, after a comment, so the reported line is 2 and comment lines are
        // counted. The good line after it is still kept.
        var list = ExclusionList.Parse("# notes\n" + line + "\nasm:Good", "exclusions.txt");

        var error = Assert.Single(list.Diagnostics);
        Assert.Equal("UDN0007", error.Id);
        Assert.Equal(("exclusions.txt", 2), (error.Location.Path, error.Location.Line));
        Assert.Contains(says, error.Message);
        Assert.Equal("asm:Good", Assert.Single(list.Exclusions).ToString());
    }

    [Theory]
    [InlineData("Tools", null, "asm:Tools")]
    [InlineData("tools", null, null)]
    [InlineData("Old", null, null)]
    [InlineData("Other", " 0123456789ABCDEF0123456789ABCDEF ", "guid:" + Guid)]
    [InlineData("Other", "ffffffffffffffffffffffffffffffff", null)]
    public void MatchFindsTheEnabledExclusionThatCovers(string assembly, string guid, string expected)
    {
        var list = ExclusionList.Parse("asm:Tools # editor only\n!asm:Old\nguid:" + Guid);

        // Null entries in the GUID list are skipped. The spaced uppercase GUID matches after
        // trimming and case folding, while assembly names keep their case and the disabled
        // !asm:Old matches nothing.
        Assert.Equal(expected, list.Match(assembly, new[] { null, guid })?.ToString());
        Assert.Equal(expected != null, list.Excludes(assembly, new[] { guid }));
    }

    [Fact]
    public void UnmatchedListsRulesNothingInTheBuildMatchesDisabledOnesToo()
    {
        var list = ExclusionList.Parse("asm:Tools\n!asm:Old\nguid:" + Guid);

        // Tools matches, so only !asm:Old and the unused guid remain, in list order. A null GUID
        // list is accepted.
        Assert.Equal(new[] { "!asm:Old", "guid:" + Guid }, list.Unmatched(new[] { "Tools" }, null).Select(e => e.ToString()));
        Assert.Empty(list.Unmatched(new[] { "Tools", "Old" }, new[] { Guid.ToUpperInvariant() }));
    }
}

/*
 * Checks the licence gate in front of the compiler. Compile and CompileAll refuse with a single
 * UDN0015 before reading any source or reference. LicenceMessages.RefuseFor turns a licence's
 * state and validity window into either null, letting compilation go on, or a refusal whose
 * message says what to do.
 */
using System;
using System.Linq;
using System.Threading;
using Activation;
using Alvadex.Compiler;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Licensing;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class LicenceTests
{
    // A reference that does not exist throws as soon as it is loaded, so a refusal here shows
    // that nothing was parsed or bound.
    private static readonly CompilationRequest Unreadable = new CompilationRequest(
        new[] { new SourceFile("Broken.cs", "class {") },
        new[] { "/nonexistent/reference.dll" },
        rootTypeName: "Root");

    [Fact]
    public void CompileIsRefusedBeforeAnythingIsParsed()
    {
        // Plain Compile, not CompileLicensed, goes through the gate and reports the licence as not
        // activated.
        var result = AlvadexCompiler.Compile(Unreadable);

        Assert.False(result.Success);
        var error = Assert.Single(result.Diagnostics);
        Assert.Equal(DiagnosticSeverity.Error, error.Severity);
        Assert.Equal("UDN0015", error.Id);
        Assert.Contains("not activated", error.Message);
    }

    [Fact]
    public void CompileAllRefusesEveryRoot()
    {
        var compiled = 0;
        // The callback counts compiled roots. It stays at zero, while each of the three roots
        // still gets its own refusal.
        var results = AlvadexCompiler.CompileAll(Unreadable, new[] { "A", "B", "C" }, _ => compiled++, CancellationToken.None);

        Assert.Equal(3, results.Count);
        Assert.All(results, result => Assert.Equal("UDN0015", Assert.Single(result.Diagnostics).Id));
        Assert.Equal(0, compiled);
    }

    /// <summary>
    /// A value outside the enum gets the same message as Invalid.
    /// </summary>
    [Theory]
    [InlineData(LicenceState.NotActivated, "not activated")]
    [InlineData(LicenceState.Expired, "expired")]
    [InlineData(LicenceState.OtherMachine, "another machine")]
    [InlineData(LicenceState.Invalid, "could not be verified")]
    [InlineData((LicenceState)42, "could not be verified")]
    public void EachStateOtherThanActiveIsRefusedWithWhatToDo(LicenceState state, string says)
    {
        var refusal = LicenceMessages.RefuseFor(new LicenceInfo(state), DateTimeOffset.UtcNow);

        var error = Assert.Single(refusal.Diagnostics);
        Assert.Contains(says, error.Message);
        Assert.Contains("then compile again", error.Message);
    }

    [Fact]
    public void AnActiveLicencePassesOnlyWithinItsDates()
    {
        var now = new DateTimeOffset(2026, 6, 1, 0, 0, 0, TimeSpan.Zero);
        var from = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var until = new DateTimeOffset(2026, 12, 31, 0, 0, 0, TimeSpan.Zero);

        Assert.Null(LicenceMessages.RefuseFor(new LicenceInfo(LicenceState.Active), now));
        Assert.Null(LicenceMessages.RefuseFor(new LicenceInfo(LicenceState.Active, from, until), now));
        // A start one day after now is refused, and the message names that start day in
        // year-month-day form. An end one day before now is refused in the same way and names the
        // end day.
        var early = LicenceMessages.RefuseFor(new LicenceInfo(LicenceState.Active, validFrom: now.AddDays(1)), now);
        Assert.Contains("2026-06-02", early.Diagnostics.Single().Message);
        var late = LicenceMessages.RefuseFor(new LicenceInfo(LicenceState.Active, validUntil: now.AddDays(-1)), now);
        Assert.Contains("2026-05-31", late.Diagnostics.Single().Message);
        // An Expired state is refused even when now lies inside its window, and the message quotes
        // the end of the window.
        var expired = LicenceMessages.RefuseFor(new LicenceInfo(LicenceState.Expired, from, until), now);
        Assert.Contains("2026-12-31", expired.Diagnostics.Single().Message);
        // A missing licence is refused rather than passed.
        Assert.NotNull(LicenceMessages.RefuseFor(null, now));
    }
}

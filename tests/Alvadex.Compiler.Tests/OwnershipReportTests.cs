/*
 * Checks OwnershipReport.Compute against one shared compilation that holds several kinds of type:
 * concrete, abstract, generic and nested behaviours, behaviours derived from another compiler's
 * base class, and a plain class. The first test checks which types are reported as behaviours and
 * which of them become programs. The theory checks each behaviour's owner, program flag and reason
 * text. The last test checks that a root base type absent from the compilation yields diagnostic
 * UDN0006 and no behaviours.
 */
using System.Linq;
using Alvadex.Compiler.Scope;
using Microsoft.CodeAnalysis;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class OwnershipReportTests
{
    /// <summary>
    /// Compiled once and shared by every test. The second namespace declares the other compiler's
    /// base class in this same source, so Legacy and LegacyBase resolve without an extra reference.
    /// Helper derives from no behaviour, so it must appear in no list.
    /// </summary>
    private static readonly Compilation Game = Scripts.Compile(("Game.cs", @"using UnityEngine;
namespace Game
{
    public class Player : MonoBehaviour { }
    public abstract class Actor : MonoBehaviour { }
    public class Pool<T> : MonoBehaviour { }
    public class Menu : MonoBehaviour { public class Item : MonoBehaviour { } }
    public class Legacy : UdonSharp.UdonSharpBehaviour { }
    public abstract class LegacyBase : UdonSharp.UdonSharpBehaviour { }
    public class Helper { }
}
namespace UdonSharp { public class UdonSharpBehaviour : UnityEngine.MonoBehaviour { } }"));

    [Fact]
    public void ComputeReportsEveryBehaviourByNameAndWhichBecomePrograms()
    {
        var report = OwnershipReport.Compute(Game, RootRule.MonoBehaviours);

        // The report must list every MonoBehaviour-derived type, including the other compiler's
        // base class itself, in alphabetical display-name order. Helper is absent.
        Assert.Equal(
            new[] { "Game.Actor", "Game.Legacy", "Game.LegacyBase", "Game.Menu", "Game.Menu.Item", "Game.Player", "Game.Pool<T>", "UdonSharp.UdonSharpBehaviour" },
            Scripts.Names(report.Behaviours.Select(o => o.Type)));
        // Only Menu and Player become programs, because they are concrete, non-generic, top-level
        // and outside the other compiler's hierarchy.
        Assert.Equal(new[] { "Game.Menu", "Game.Player" }, Scripts.Names(report.Programs.Select(o => o.Type)));
        Assert.Empty(report.Diagnostics);
    }

    [Theory]
    [InlineData("Game.Player", ProgramOwner.Alvadex, true, "a behaviour no other compiler owns")]
    [InlineData("Game.Actor", ProgramOwner.Alvadex, false, "abstract, so it cannot be put on a GameObject")]
    [InlineData("Game.Pool<T>", ProgramOwner.Alvadex, false, "generic, so Unity refuses")]
    [InlineData("Game.Menu.Item", ProgramOwner.Alvadex, false, "nested, so Unity creates no MonoScript")]
    [InlineData("Game.Legacy", ProgramOwner.AnotherCompiler, false, "derives from global::UdonSharp.UdonSharpBehaviour, which another compiler owns")]
    [InlineData("Game.LegacyBase", ProgramOwner.AnotherCompiler, false, "another compiler owns")]
    public void EachBehaviourHasItsOwnerAndReason(string type, ProgramOwner owner, bool program, string reason)
    {
        var ownership = OwnershipReport.Compute(Game, RootRule.MonoBehaviours).Behaviours.Single(o => o.Type.ToDisplayString() == type);

        Assert.Equal((owner, program), (ownership.Owner, ownership.BecomesAAlvadexProgram));
        // Contains rather than Equal, so the reason may carry more text around the expected
        // phrase.
        Assert.Contains(reason, ownership.Reason);
    }

    [Fact]
    public void AMissingRootBaseTypeIsUdn0006()
    {
        // Missing.Behaviour names no type in the compilation.
        var report = OwnershipReport.Compute(Game, new RootRule(new[] { "Missing.Behaviour" }));

        Assert.Equal("UDN0006", Assert.Single(report.Diagnostics).Id);
        Assert.Empty(report.Behaviours);
    }
}

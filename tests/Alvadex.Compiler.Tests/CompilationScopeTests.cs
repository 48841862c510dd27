/*
 * Tests CompilationScope.Compute, which takes a compilation from Scripts.Compile, a RootRule and
 * optional excluded source paths. It sorts the types into roots, the types each root reaches, and
 * compiled, not-compiled and excluded types. Diagnostics report what the sorting can't settle: a
 * use of an excluded type (UDN0008), a partial type split between an excluded and a kept file
 * (UDN0009) and a missing root base type (UDN0006).
 */
using System.Collections.Generic;
using System.Linq;
using Alvadex.Compiler.Scope;
using Xunit;

namespace Alvadex.Compiler.Tests;

public class CompilationScopeTests
{
    [Fact]
    public void ComputeSortsTypesIntoRootsReachedNotCompiledAndExcluded()
    {
        // Actor is abstract, Pool<T> is generic, Menu.Item is nested and Legacy derives through
        // UdonSharp's base, and the assertions show that none of them becomes a root. Player still
        // becomes one through its abstract base Actor.
        var compilation = Scripts.Compile(
            ("Game.cs", @"using UnityEngine;
namespace Game
{
    public abstract class Actor : MonoBehaviour { protected Helper helper; }
    public class Player : Actor { }
    public class Door : MonoBehaviour { }
    public class Helper { }
    public class Unused { }
    public class Pool<T> : MonoBehaviour { }
    public class Menu : MonoBehaviour { public class Item : MonoBehaviour { } }
    public class Legacy : UdonSharp.UdonSharpBehaviour { }
}
namespace UdonSharp { public class UdonSharpBehaviour : UnityEngine.MonoBehaviour { } }"),
            ("Editor/Gizmo.cs", "namespace Game { public class Gizmo : UnityEngine.MonoBehaviour { } }"));

        var scope = CompilationScope.Compute(compilation, RootRule.MonoBehaviours, ExcludedSources.FromPaths(new[] { "Editor/Gizmo.cs" }));

        Assert.Equal(new[] { "Game.Door", "Game.Menu", "Game.Player" }, Scripts.Names(scope.Roots.Select(r => r.Root)));
        // Player reaches its base Actor and, through Actor's helper field, Helper. Compiled is
        // then the roots together with what they reach.
        Assert.Equal(new[] { "Game.Actor", "Game.Helper" }, Scripts.Names(scope.Roots.Single(r => r.Root.Name == "Player").Reached));
        Assert.Equal(new[] { "Game.Actor", "Game.Door", "Game.Helper", "Game.Menu", "Game.Player" }, Scripts.Names(scope.Compiled));
        // Only behaviours are "not compiled": the unused plain class is not listed.
        Assert.Equal(new[] { "Game.Legacy", "Game.Menu.Item", "Game.Pool<T>", "UdonSharp.UdonSharpBehaviour" }, Scripts.Names(scope.NotCompiled));
        // Gizmo is excluded only because its file was passed to ExcludedSources, and it appears in
        // no other list.
        Assert.Equal(new[] { "Game.Gizmo" }, Scripts.Names(scope.Excluded));
        Assert.Empty(scope.Diagnostics);
    }

    [Fact]
    public void EachCrossingIntoAnExcludedFileIsOneUdn0008WithItsReason()
    {
        var compilation = Scripts.Compile(
            ("Game.cs", @"using UnityEngine;
namespace Game
{
    public class Player : MonoBehaviour
    {
        Tool tool;
        Helper helper;
        void Start() { tool = new Tool(); }
    }
    public class Door : MonoBehaviour { Helper helper; }
    public class Helper { Tool tool; }
}"),
            ("Editor/Tool.cs", "namespace Game { public class Tool { } }"));
        // The key is lower-case while the file is Editor/Tool.cs, so the test depends on the path
        // lookup ignoring case. The value is the reason quoted in each message.
        var excluded = new ExcludedSources(new Dictionary<string, string> { ["editor/tool.cs"] = "only the editor uses it" });

        var scope = CompilationScope.Compute(compilation, RootRule.MonoBehaviours, excluded);

        // Player names Tool twice and Helper is reached from two roots: still one crossing each.
        Assert.Equal(new[] { "Game.Helper", "Game.Player" }, Scripts.Names(scope.Crossings.Select(c => c.From)));
        Assert.All(scope.Crossings, c => Assert.Equal("Game.Tool", c.To.ToDisplayString()));
        Assert.Equal(new[] { 11, 6 }, scope.Diagnostics.Select(d => d.Location.Line));
        Assert.All(scope.Diagnostics, d =>
        {
            Assert.Equal("UDN0008", d.Id);
            Assert.Equal("Game.cs", d.Location.Path);
            Assert.Contains("'Game.Tool', which is excluded from compilation (only the editor uses it)", d.Message);
        });
        Assert.StartsWith("'Game.Player' uses", scope.Diagnostics[1].Message);
        Assert.DoesNotContain("Game.Tool", Scripts.Names(scope.Compiled));
    }

    [Fact]
    public void APartialTypeSplitAcrossAnExcludedAndAKeptFileIsUdn0009()
    {
        var compilation = Scripts.Compile(
            ("Game.cs", "namespace Game\n{\n    public partial class Player : UnityEngine.MonoBehaviour { }\n}"),
            ("Editor/Player.Editor.cs", "namespace Game { public partial class Player { Tool tool; } public class Tool { } }"));

        // Player is declared partly in Game.cs and partly in the excluded file, whose part adds a
        // Tool field.
        var scope = CompilationScope.Compute(compilation, RootRule.MonoBehaviours, ExcludedSources.FromPaths(new[] { "Editor/Player.Editor.cs" }));

        Assert.Equal(new[] { "UDN0009", "UDN0008" }, scope.Diagnostics.Select(d => d.Id));
        var split = scope.Diagnostics[0];
        Assert.Contains("'global::Game.Player' is a partial type", split.Message);
        Assert.Equal(("Game.cs", 3), (split.Location.Path, split.Location.Line));
        Assert.Equal(new[] { "Game.Tool" }, Scripts.Names(scope.Excluded));
    }

    [Fact]
    public void AMissingRootBaseTypeIsUdn0006AndAMissingForeignOneIsNothing()
    {
        var compilation = Scripts.Compile(("Game.cs", "public class Player : UnityEngine.MonoBehaviour { }"));
        // Neither Missing type exists. Only the one in the first list, the root base types, gives
        // a diagnostic.
        var rule = new RootRule(new[] { "Missing.Behaviour", "UnityEngine.MonoBehaviour" }, new[] { "Missing.Foreign" });

        var scope = CompilationScope.Compute(compilation, rule);

        var missing = Assert.Single(scope.Diagnostics);
        Assert.Equal("UDN0006", missing.Id);
        Assert.Contains("'Missing.Behaviour'", missing.Message);
        // The missing base type does not stop Player, declared in the global namespace, from
        // becoming a root through MonoBehaviour.
        Assert.Equal(new[] { "Player" }, Scripts.Names(scope.Roots.Select(r => r.Root)));
    }
}

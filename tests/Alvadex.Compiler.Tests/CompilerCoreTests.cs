/*
 * Calls AlvadexCompiler's licensed entry points directly. Most tests compile one source and then
 * either inspect the program's entry points, initial heap and assembly text, or run it on
 * UdonMachine and compare the lines it logged in order. The rest check the error id, line and
 * column reported for code the core refuses.
 */
using System;
using System.Linq;
using System.Threading;
using Alvadex.Compiler;
using Alvadex.Compiler.Udon;
using Xunit;

namespace Alvadex.Compiler.Tests;

/// <summary>The compiler core, behind the licence check, as AlvadexCompiler joins it.</summary>
public class CompilerCoreTests
{
    /// <summary>
    /// Compiles one file named Script.cs against Scripts.References with the given root. A
    /// registry, when one is passed, decides which externs and types are allowed.
    /// </summary>
    private static CompilationResult Compile(string root, string source, IExternRegistry registry = null) =>
        AlvadexCompiler.CompileLicensed(new CompilationRequest(
            new[] { new SourceFile("Script.cs", source) }, Scripts.References, rootTypeName: root, externRegistry: registry));

    /// <summary>
    /// Puts body in a public Go method of a Probe behaviour, with members added to the class. Fails
    /// the test with the diagnostics if the source doesn't compile, and otherwise runs Go once.
    /// </summary>
    private static UdonMachine Run(string body, string members = "")
    {
        var result = Compile("Probe", "using UnityEngine; public class Probe : MonoBehaviour { " + members + " public void Go() { " + body + " } }");
        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        return new UdonMachine(result.Program).Run("Go");
    }

    [Fact]
    public void CompileTurnsTheExampleIntoAProgramThatDoesWhatItSays()
    {
        var result = AlvadexCompiler.CompileLicensed(Scripts.Request("Example.Counter", Scripts.Example));

        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        var program = result.Program;
        Assert.Equal(new[] { "_start", "_update", "_interact", "Report" }, program.EntryPoints);
        Assert.Equal(1, program.InitialHeap["step"]);
        Assert.Equal("clicks", program.InitialHeap["label"]);
        Assert.Contains(".export step", program.Assembly);
        Assert.Contains(".export label", program.Assembly);
        Assert.DoesNotContain(".export count", program.Assembly);
        Assert.Equal("Script0.cs", Assert.Single(result.ReachedSources));

        // The machine keeps its state across runs, since its log holds lines from both _start and
        // the later runs. The count of 10 and the sum of 55 (1 + 2 + ... + 10) come from the ten
        // _interact runs.
        var machine = new UdonMachine(program).Run("_start").Run("_update").Run("_update");
        for (var click = 0; click < 10; click++)
        {
            machine.Run("_interact");
        }

        Assert.Equal(new[] { "Counter ready: clicks", "clicks: 10 (sum 55) after 1s" }, machine.Log);
    }

    [Fact]
    public void CompileAllCompilesEachRootInOrderAndStopsWhenCancelled()
    {
        var request = Scripts.Request(null, Scripts.Example);
        var finished = new System.Collections.Concurrent.ConcurrentBag<int>();

        // Spinner is index 0 and Counter is index 1, so the results follow the order of the roots.
        // The finished indexes are sorted before they are compared, so the order in which they
        // arrive doesn't matter.
        var results = AlvadexCompiler.CompileAllLicensed(request, new[] { "Example.Spinner", "Example.Counter" }, finished.Add, CancellationToken.None);

        Assert.Equal(new[] { "_update" }, results[0].Program.EntryPoints);
        Assert.Equal(90f, results[0].Program.InitialHeap["speed"]);
        Assert.Contains("Report", results[1].Program.EntryPoints);
        Assert.Equal(new[] { 0, 1 }, finished.OrderBy(index => index));
        using var cancelled = new CancellationTokenSource();
        cancelled.Cancel();
        Assert.ThrowsAny<OperationCanceledException>(() =>
            AlvadexCompiler.CompileAllLicensed(request, new[] { "Example.Counter" }, null, cancelled.Token));
    }

    [Fact]
    public void StatementsAndExpressionsRunAsTheSourceSays()
    {
        // Traced: the while loop adds the odd values 1, 3 and 5 of i to give 9 and leaves i at 7.
        // (int)2.75f is 2. && skips Check(3) once Check(-1) is false, while || goes on to Check(4)
        // after Check(-2). i++ gives 7 and leaves 8, and ++i gives 9. total starts at Seed() * 2 =
        // 40, and only Early(false) adds 1, giving 41.
        var machine = Run(
            "int i = 0; int sum = 0; while (true) { i++; if (i > 6) break; if (i % 2 == 0) continue; sum += i; } Debug.Log(sum);" +
            "int n = 3; do { n--; } while (n > 0); Debug.Log(n);" +
            "for (int k = 0; k < 3; ++k) { Debug.Log(Name(k) + \"/\" + Code(Name(k))); }" +
            "float f = 2.75f; int t = (int)f; Debug.Log(t); Debug.Log(-t); Debug.Log(f * 2);" +
            "bool yes = Check(1) && Check(2); bool no = Check(-1) && Check(3); bool any = Check(-2) || Check(4); Debug.Log(yes + \" \" + no + \" \" + any + \" \" + !any);" +
            "int post = i++; int pre = ++i; Debug.Log(post + \",\" + pre + \",\" + (i > 7 ? \"big\" : \"small\"));" +
            "Early(true); Early(false); Debug.Log(total); Debug.Log((target == null) + \" \" + (target != null));",
            "public Transform target; private int total = Seed() * 2; private static int Seed() { return 20; }" +
            "private string Name(int k) { switch (k) { case 0: return \"zero\"; case 1: case 2: return \"some\"; default: return \"many\"; } }" +
            "private int Code(string s) { switch (s) { case \"zero\": return 0; default: return 1; } }" +
            "private bool Check(int v) { Debug.Log(\"check \" + v); return v > 0; }" +
            "private void Early(bool stop) { if (stop) { return; } total += 1; }");

        Assert.Equal(new[]
        {
            "9", "0", "zero/0", "some/1", "some/1", "2", "-2", "5.5",
            "check 1", "check 2", "check -1", "check -2", "check 4", "True False True False",
            "7,9,big", "41", "True False",
        }, machine.Log);
    }

    [Fact]
    public void ACompilerErrorIsRefusedWithItsPortingHint()
    {
        var result = Compile("Door", "public class Door : UdonSharpBehaviour { }");

        var error = Assert.Single(result.Errors);
        Assert.Equal("UDN0014", error.Id);
        Assert.Contains("'UdonSharpBehaviour' -> 'AlvadexBehaviour'", error.Message);
        Assert.Equal((1, 21), (error.Location.Line, error.Location.Character));
    }

    /// <summary>
    /// Refuses every extern whose signature starts with UnityEngineDebug. and the GameObject type,
    /// and allows everything else.
    /// </summary>
    private sealed class Refusing : IExternRegistry
    {
        public bool IsSupported(string signature) => !signature.StartsWith("UnityEngineDebug.");

        public bool IsTypeSupported(string udonName) => udonName != "UnityEngineGameObject";
    }

    [Fact]
    public void AnExternOrTypeTheRegistryRefusesIsAnErrorAtItsUse()
    {
        var result = Compile("Door", "using UnityEngine; public class Door : MonoBehaviour {\n public GameObject target;\n void Start() {\n  Debug.Log(1); } }", new Refusing());

        Assert.False(result.Success);
        Assert.Collection(result.Errors.OrderBy(error => error.Location.Line),
            error => Assert.Equal(("UDN0005", 2), (error.Id, error.Location.Line)),
            error => Assert.Equal(("UDN0005", 4, "The extern 'UnityEngineDebug.__Log__SystemObject__SystemVoid' is not one Udon exposes, so 'Debug.Log(1)' cannot run in Udon."),
                (error.Id, error.Location.Line, error.Message)));
    }

    [Theory]
    [InlineData("Missing", "cannot find the root behaviour 'Missing'")]
    [InlineData("Plain", "does not derive from UnityEngine.MonoBehaviour")]
    public void ARootThatIsNotABehaviourIsRefused(string root, string says)
    {
        // Missing names no type at all, and Plain exists but is not a behaviour. Both give
        // UDN0003, each with its own message.
        var result = Compile(root, "public class Plain { }");

        var error = Assert.Single(result.Errors);
        Assert.Equal("UDN0003", error.Id);
        Assert.Contains(says, error.Message);
    }

    [Fact]
    public void AConstructTheCoreDoesNotLowerIsAnErrorNamingIt()
    {
        var result = Compile("Door", "using UnityEngine; public class Door : MonoBehaviour {\n void Start() {\n  try { Debug.Log(1); } finally { } } }");

        var error = Assert.Single(result.Errors);
        Assert.Equal(("UDN0004", 3, 3), (error.Id, error.Location.Line, error.Location.Character));
        Assert.Contains("Try", error.Message);
    }

    [Fact]
    public void ACallThatCanReachItsOwnMethodAgainIsAnErrorAtTheCall()
    {
        var result = Compile("Probe", "using UnityEngine; public class Probe : MonoBehaviour {\n public void Go() { Debug.Log(Fact(5)); Debug.Log(Twice(Twice(3))); Ping(2); }\n" +
            " int Fact(int n) { return n <= 1 ? 1 : n * Fact(n - 1); }\n int Twice(int v) { return v * 2; }\n" +
            " void Ping(int n) { if (n > 0) { Pong(n); } }\n void Pong(int n) { Ping(n - 1); } }");

        Assert.Equal(new[] { ("UDN0004", 3, 44), ("UDN0004", 5, 34), ("UDN0004", 6, 21) },
            result.Errors.Select(error => (error.Id, error.Location.Line, error.Location.Character)).OrderBy(error => error.Line));
        Assert.Contains("'Fact'", result.Errors.First(error => error.Location.Line == 3).Message);
        Assert.Null(result.Program);

        // Raising an event calls the handlers subscribed to it, here after the raise is compiled.
        var raised = Compile("Clock", "using System; using UnityEngine;\npublic class Ticker { public event Action<int> Tick; public void Fire(int n) { Tick(n); } }\n" +
            "public class Clock : MonoBehaviour { Ticker ticker = new Ticker();\n void Interact() { ticker.Fire(2); }\n void Start() { ticker.Tick += OnTick; }\n" +
            " void OnTick(int n) { if (n > 0) { ticker.Fire(n - 1); } } }");

        Assert.Equal(new[] { ("UDN0004", 2, 80), ("UDN0004", 6, 36) },
            raised.Errors.Select(error => (error.Id, error.Location.Line, error.Location.Character)).OrderBy(error => error.Line));
        Assert.Null(raised.Program);
    }

    [Fact]
    public void CodeNestedTooDeeplyIsUdn0002()
    {
        // Roslyn binds a long chain of + without recursing, while the core lowers it recursively,
        // so the chain reaches the end of the compile thread's stack.
        var sum = string.Join(" + ", Enumerable.Repeat("n", 64000));
        // 64000 operands of + build 63999 nested binary expressions, and the test expects exactly
        // one error, UDN0002.
        var result = Compile("Deep", "using UnityEngine; public class Deep : MonoBehaviour { public int n; void Start() { Debug.Log(" + sum + "); } }");

        Assert.Equal("UDN0002", Assert.Single(result.Errors).Id);
    }
}

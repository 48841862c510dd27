/*
 * Checks the two heap layouts for an object that a behaviour holds in a field: one slot per used
 * field, named object_field, or one object-array slot for the whole object. Passing the object to
 * a method forces the whole layout. A program whose paired layout is too large ends up in the
 * whole layout.
 */
using System.Linq;
using Alvadex.Compiler;
using Xunit;

namespace Alvadex.Compiler.Tests;

/// <summary>The two heap layouts of an object embedded in the behaviour, behind the licence check.</summary>
public class HeapLayoutTests
{
    /// <summary>
    /// Joins the diagnostics into the failure message, so a failed compile shows why.
    /// </summary>
    private static UdonProgramText Compile(string members, string types)
    {
        var result = AlvadexCompiler.CompileLicensed(Scripts.Request("Probe", "using UnityEngine; public class Probe : MonoBehaviour { " + members + " } " + types));
        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        return result.Program;
    }

    [Fact]
    public void AnEmbeddedObjectsFieldsArePairedWithSlotsUnlessTheObjectIsUsedWhole()
    {
        const string Stats = "public class Stats { public int hp = 5; public string name; }";
        var paired = Compile("Stats stats = new Stats(); public void Go() { stats.hp += 2; stats.name = \"x\"; Debug.Log(stats.name + stats.hp); }", Stats);
        var whole = Compile("Stats stats = new Stats(); public void Go() { Show(stats); } void Show(Stats shown) { Debug.Log(shown.hp); }", Stats);

        Assert.Contains("stats_hp: %SystemInt32", paired.Assembly);
        Assert.DoesNotContain("stats: %", paired.Assembly);
        Assert.Equal(5, paired.InitialHeap["stats_hp"]);
        // Go adds 2 to the initial 5 and logs "x" + 7 as x7.
        Assert.Equal(new[] { "x7" }, new UdonMachine(paired).Run("Go").Log);
        Assert.Contains("stats: %SystemObjectArray", whole.Assembly);
        Assert.Equal(new[] { "5" }, new UdonMachine(whole).Run("Go").Log);
    }

    [Fact]
    public void AProgramOverBudgetWithPairedCellsIsCompiledAgainAndTheSmallerKept()
    {
        var fields = string.Concat(Enumerable.Range(0, 600).Select(index => $"public string f{index}; "));
        // Six hundred string fields would each need a slot if paired. The kept program stays under
        // PruneThreshold and holds big as one object array. The unset f599 adds nothing to the
        // logged text.
        var program = Compile("Big big = new Big(); public void Go() { big.f1 = \"a\"; Debug.Log(big.f1 + big.f599); }", "public class Big { " + fields + "}");

        Assert.True(program.HeapSize < UdonProgramText.PruneThreshold, program.HeapSize.ToString());
        Assert.Contains("big: %SystemObjectArray", program.Assembly);
        Assert.DoesNotContain("big_f1", program.Assembly);
        Assert.Equal(new[] { "a" }, new UdonMachine(program).Run("Go").Log);
    }
}

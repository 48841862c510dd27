/*
 * Runs source with arrays, the program's own classes and structs, events, interfaces, generics and
 * other behaviours through the licensed compiler. It checks the emitted assembly, the initial
 * heap, the serialized layouts and the UdonMachine log. Compile builds a Probe behaviour from
 * member text plus extra types, and Run also asserts success and executes Go. Calls into another
 * behaviour appear in the log as the program-variable and custom-event externs they become.
 */
using System.Linq;
using System.Threading;
using Alvadex.Compiler;
using Alvadex.Compiler.Udon;
using Xunit;

namespace Alvadex.Compiler.Tests;

/// <summary>Arrays, the program's own classes, generics and other behaviours in the compiler core, behind the licence check.</summary>
public class OwnTypesTests
{
    private static CompilationResult Compile(string members, string types = "") =>
        AlvadexCompiler.CompileLicensed(Scripts.Request("Probe",
            "using System; using System.Collections.Generic; using UnityEngine; public class Probe : MonoBehaviour { " + members + " } " + types));

    private static UdonMachine Run(string members, string types = "")
    {
        var result = Compile(members, types);
        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        return new UdonMachine(result.Program).Run("Go");
    }

    [Fact]
    public void ArraysAreCreatedReadWrittenMeasuredAndWalked()
    {
        // counts ends as 0, 5, 5, so sum is 10, and words[0] becomes "b" + 3. The log walks words
        // before printing sum.
        var result = Compile("int[] counts = new int[3];" +
            "public void Go() { counts[1] = 5; counts[2] += counts[1]; string[] words = new[] { \"a\", \"b\" }; words[0] = words[1] + counts.Length;" +
            " int sum = 0; foreach (int count in counts) { sum += count; } foreach (var word in words) { Debug.Log(word); } Debug.Log(sum); }");

        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        // The array field's length is recorded in the initial heap.
        Assert.Equal(3, Assert.IsType<ArrayOfLength>(result.Program.InitialHeap["counts"]).Length);
        Assert.Contains("counts: %SystemInt32Array", result.Program.Assembly);
        Assert.Equal(new[] { "b3", "b", "10" }, new UdonMachine(result.Program).Run("Go").Log);
    }

    [Fact]
    public void OwnClassesAndStructsAreObjectArraysWithTheirConstructorsAndMethods()
    {
        var machine = Run(
            "public void Go() { var a = new Account(\"ann\", 10); a.Deposit(5); Account.Opened++; var p = new Point(); var q = p; q.X = 3;" +
            " Debug.Log(a.Describe() + \" \" + a.Balance + \" \" + Account.Opened + \" \" + p.X + \" \" + q.X); }",
            "public class Named { public string name; public Named(string name) { this.name = name; } public virtual string Describe() { return name; } }" +
            "public class Account : Named { public static int Opened = 1; public int Balance { get; private set; } int fee = 1;" +
            " public Account(string name, int start) : base(name) { Balance = start - fee; } public void Deposit(int amount) { Balance += amount; }" +
            " public override string Describe() { return base.Describe() + \"!\"; } }" +
            "public struct Point { public int X; }");

        // Balance is 10 minus the fee of 1, which is 9, showing that the field initializer runs
        // before the constructor body. Deposit then brings it to 14. Opened goes from 1 to 2, and
        // the override appends "!" to the base result. q is a copy of p, so p.X stays 0 while q.X
        // is 3.
        Assert.Equal(new[] { "ann! 14 2 0 3" }, machine.Log);
    }

    [Fact]
    public void AFieldLikeEventCallsEachHandlerUntilItIsRemoved()
    {
        var machine = Run(
            "public void Go() { var bell = new Bell(); var ear = new Ear(\"ear\"); bell.Rang += ear.Hear; bell.Rang += Heard; bell.Ring(1); bell.Rang -= ear.Hear; bell.Ring(2); }" +
            "void Heard(int times) { Debug.Log(\"probe \" + times); }",
            "public class Bell { public event Action<int> Rang; public void Ring(int times) { Rang?.Invoke(times); } }" +
            "public class Ear { string name; public Ear(string name) { this.name = name; } public void Hear(int times) { Debug.Log(name + \" \" + times); } }");

        // Handlers run in the order they were added. Removing ear.Hear leaves only Heard for the
        // second ring.
        Assert.Equal(new[] { "ear 1", "probe 1", "probe 2" }, machine.Log);
    }

    [Fact]
    public void AnInterfaceCallDispatchesToEachImplementer()
    {
        var machine = Run(
            "public void Go() { IShape[] shapes = { new Square(2), new Circle() }; foreach (IShape shape in shapes) { Debug.Log(shape.Name + \" \" + shape.Area()); } }",
            "public interface IShape { string Name { get; } float Area(); }" +
            "public class Square : IShape { float side; public Square(float side) { this.side = side; } public string Name => \"square\"; public float Area() { return side * side; } }" +
            "public class Circle : IShape { public string Name { get; } = \"circle\"; public float Area() { return 3f; } }");

        // Each element dispatches to its own class: Square logs 2 × 2 as 4, and the auto-property
        // initializer supplies the name circle.
        Assert.Equal(new[] { "square 4", "circle 3" }, machine.Log);
    }

    [Fact]
    public void EachInstantiationOfAGenericHasItsOwnNames()
    {
        var result = Compile(
            "public void Go() { var box = new Box<int>(); box.Put(4); Debug.Log(First(new[] { box.Take() }) + First(new[] { \"x\" })); }" +
            "static T First<T>(T[] items) { return items[0]; }",
            "public class Box<T> { T item; public void Put(T value) { item = value; } public T Take() { return item; } }");

        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        // Each instantiation gets slots named with its type argument: First has separate int and
        // string return slots, and Box<int>.Put has a Put_int_0 parameter slot.
        Assert.Contains("First_int_return: %SystemInt32", result.Program.Assembly);
        Assert.Contains("First_string_return: %SystemString", result.Program.Assembly);
        Assert.Contains("Put_int_0: %SystemInt32", result.Program.Assembly);
        Assert.Equal(new[] { "4x" }, new UdonMachine(result.Program).Run("Go").Log);
    }

    [Fact]
    public void AnotherBehaviourIsCalledReadAndWrittenThroughItsUdonBehaviour()
    {
        var machine = Run(
            "public Door door; public IKnockable knocker; public void Go() { bool was = door.open; door.open = true; Debug.Log(knocker.Knock(3)); }",
            "public interface IKnockable { string Knock(int times); }" +
            "public class Door : MonoBehaviour, IKnockable { public bool open; public string Knock(int times) { return \"knock\"; } }");

        // Even the unused read of door.open becomes a GetProgramVariable. The interface call sets
        // the parameter slot Knock_0, sends the Knock event and reads Knock_return, which is empty
        // here, so the logged result is empty.
        Assert.Equal(new[]
        {
            "GetProgramVariable(open, False)", "SetProgramVariable(open, True)",
            "SetProgramVariable(Knock_0, 3)", "SendCustomEvent(Knock)", "GetProgramVariable(Knock_return, )", "",
        }, machine.Log);
    }

    [Fact]
    public void ACallIntoAnotherBehaviourSetsTheSlotsItsProgramReadsThroughAnInterfaceOrAnOverride()
    {
        var request = Scripts.Request(null, "using UnityEngine; public interface IRing { void Ring(int times); }" +
            "public class Horn : MonoBehaviour, IRing { public void Ring(int count) { Debug.Log(\"horn \" + count); } }" +
            "public class Chime : MonoBehaviour { public virtual void Play(int notes) { } }" +
            "public class Gong : Chime { public override void Play(int strikes) { Debug.Log(\"gong \" + strikes); } }" +
            "public class Hall : MonoBehaviour { public Horn horn; public Chime chime; public Gong gong; public void Go() { IRing ring = horn; ring.Ring(3); chime.Play(4); gong.Play(5); } }");
        // Results come back in the order the roots were given; no progress callback is passed.
        var results = AlvadexCompiler.CompileAllLicensed(request, new[] { "Hall", "Horn", "Gong" }, null, CancellationToken.None);

        // Slots are named by method and parameter position, not by parameter name. So Ring_0 and
        // Play_0 match what Horn and Gong read, even though their parameters are named count and
        // strikes, and the virtual chime.Play uses the same slot as gong.Play.
        Assert.Equal(new[] { "SetProgramVariable(Ring_0, 3)", "SetProgramVariable(Play_0, 4)", "SetProgramVariable(Play_0, 5)" },
            new UdonMachine(results[0].Program).Run("Go").Log.Where(line => line.StartsWith("Set")));
        // Each callee runs alone with its slot preset, as a caller would leave it.
        Assert.Equal(new[] { "horn 3" }, new UdonMachine(results[1].Program) { ["Ring_0"] = 3 }.Run("Ring").Log);
        Assert.Equal(new[] { "gong 4" }, new UdonMachine(results[2].Program) { ["Play_0"] = 4 }.Run("Play").Log);
    }

    [Fact]
    public void SerializedFieldsOfTheProgramsTypesCarryTheirLayouts()
    {
        var result = Compile(
            "public Slot slot; public Item[] items; [SerializeField] List<Item> extra; public Vector3 offset = new Vector3(1, 2, 3); public void Go() { }",
            "[Serializable] public class Slot { public int count; public Item item; } [Serializable] public struct Item { public string name; }");

        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        var layouts = result.Program.SerializedLayouts;
        // Slot is a composite of size 3 with count as an Int32 scalar at key 1 and item at key 2.
        // The item composite has the one member name.
        var slot = Assert.IsType<LayoutMember.Composite>(layouts["slot"]);
        Assert.Equal(3, slot.Size);
        Assert.Equal(("count", "SystemInt32"), (slot.Members[1].Name, Assert.IsType<LayoutMember.Scalar>(slot.Members[1].Layout).UdonType));
        Assert.Equal("name", Assert.Single(Assert.IsType<LayoutMember.Composite>(slot.Members[2].Layout).Members).Value.Name);
        // The initial value for slot refers to the same layout object.
        Assert.Same(slot, Assert.IsType<SerializedDefault>(result.Program.InitialHeap["slot"]).Layout);
        // Item is a struct, yet an Item array lowers to an object array, as the List<Item> field
        // does on the heap.
        Assert.Equal("SystemObjectArray", Assert.IsType<LayoutMember.Array>(layouts["items"]).UdonArrayType);
        Assert.IsType<LayoutMember.Composite>(Assert.IsType<LayoutMember.List>(layouts["extra"]).Element);
        Assert.Contains("extra: %SystemObjectArray", result.Program.Assembly);
        // The Vector3 initializer is kept as a constructor call, with its int literals converted
        // to float.
        Assert.Equal(new object[] { 1f, 2f, 3f }, Assert.IsType<ConstructedValue>(result.Program.InitialHeap["offset"]).Arguments);
    }

    [Fact]
    public void ACrossingIntoAnExcludedClassRefusesTheRoot()
    {
        var request = Scripts.Request("Probe", "using UnityEngine; public class Probe : MonoBehaviour { void Start() { Tool.Use(); } }", "public static class Tool { public static void Use() { } }");
        // The request is rebuilt with an exclusion list naming Script1.cs. Probe's call into Tool
        // crosses into excluded code, and the root is refused with one UDN0008.
        var result = AlvadexCompiler.CompileLicensed(new CompilationRequest(request.Sources, request.ReferencePaths, rootTypeName: "Probe",
            excluded: Alvadex.Compiler.Scope.ExcludedSources.FromPaths(new[] { "Script1.cs" })));

        Assert.Equal("UDN0008", Assert.Single(result.Errors).Id);
    }
}

/*
 * Checks how Synced<T> fields of a behaviour are lowered. Each becomes a plain heap slot of T with
 * a sync line whose interpolation comes from its constructor. Writes to Value add a
 * RequestSerialization call, and subscribed handlers run from the deserialization entry. Uses that
 * need the wrapper as an object are errors at their source position.
 */
using System.Linq;
using Alvadex.Compiler;
using Xunit;

namespace Alvadex.Compiler.Tests;

/// <summary>Network state in the compiler core, behind the licence check.</summary>
public class NetworkStateTests
{
    private static UdonProgramText Compile(string members)
    {
        var result = AlvadexCompiler.CompileLicensed(Scripts.Request("Probe",
            "using Alvadex; using UnityEngine; using VRC.Udon.Common; using VRC.Udon.Common.Interfaces; public class Probe : MonoBehaviour { " + members + " }"));
        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        return result.Program;
    }

    [Fact]
    public void ASyncedFieldIsASyncedSlotOfItsValueTypeWithTheInterpolationItDeclares()
    {
        var program = Compile(
            "public Synced<int> score; Synced<float> height = new Synced<float>(SyncInterpolation.Linear);" +
            "Synced<Vector3> spot = new(SyncInterpolation.Smooth); void Start() { Debug.Log(score.Value + height.Value); Debug.Log(spot.Value); }");

        // Removing carriage returns lets the multi-line expectations match whatever line endings
        // the assembly uses. A public field is also exported, and a field without interpolation
        // reads as none.
        Assert.Contains(".export score\n    .sync score, none\n    score: %SystemInt32, null", program.Assembly.Replace("\r", ""));
        Assert.Contains(".sync height, linear\n    height: %SystemSingle, null", program.Assembly.Replace("\r", ""));
        Assert.Contains(".sync spot, smooth\n    spot: %UnityEngineVector3, null", program.Assembly.Replace("\r", ""));
        Assert.DoesNotContain("Synced", program.Assembly);
    }

    [Fact]
    public void WritingValueRequestsSerializationAndReadingDoesNot()
    {
        var machine = new UdonMachine(Compile(
            "Synced<int> score; Synced<float> height;" +
            "void Start() { Debug.Log(score.Value); }" +
            "void Interact() { score.Value += 2; score.Value++; height.Value = score.Value * 0.5f; }"));

        // Start reads score and logs 0 without serializing. Interact writes Value three times (+=
        // 2, ++ and the height assignment), so three calls follow, and the read inside the last
        // write adds none. score ends at 0 + 2 + 1 = 3 and height at 3 × 0.5 = 1.5.
        machine.Run("_start").Run("_interact");

        Assert.Equal(new[] { "0", "RequestSerialization()", "RequestSerialization()", "RequestSerialization()" }, machine.Log);
        Assert.Equal((3, 1.5f), ((int)machine["score"], (float)machine["height"]));
    }

    [Fact]
    public void SyncModeIsNoneWithoutSyncedFieldsContinuousWhenOneIsInterpolatedAndOtherwiseManual()
    {
        // No synced field gives None, and synced fields without interpolation give Manual. A mix
        // with one interpolated field gives Continuous.
        Assert.Equal("None", Compile("int count;").SyncMode);
        Assert.Equal("Manual", Compile("Synced<int> count = new Synced<int>();").SyncMode);
        Assert.Equal("Continuous", Compile("Synced<int> count; Synced<float> height = new Synced<float>(SyncInterpolation.Smooth);").SyncMode);
    }

    [Fact]
    public void SubscribedHandlersRunWhenNewStateArrives()
    {
        var handlers = "Synced<int> score; void Start() { score.Subscribe(OnScore); score.Subscribe(OnScore); }" +
            "void OnScore() { Debug.Log(\"score \" + score.Value); }";
        var withOwn = new UdonMachine(Compile(handlers + " void OnDeserialization(DeserializationResult result) { Debug.Log(\"arrived\"); }"));
        var alone = Compile(handlers);

        // The heap slot is set directly before the deserialization entry runs. OnScore logs once
        // even though it was subscribed twice, and it runs ahead of the behaviour's own handler.
        withOwn["score"] = 4;
        withOwn.Run("_onDeserialization");

        Assert.Equal(new[] { "score 4", "arrived" }, withOwn.Log);
        // Without its own OnDeserialization, the behaviour still gets a _onDeserialization entry,
        // which runs the handler with the default 0.
        Assert.Equal(new[] { "_start", "_onDeserialization" }, alone.EntryPoints);
        Assert.Equal(new[] { "score 0" }, new UdonMachine(alone).Run("_onDeserialization").Log);
    }

    [Fact]
    public void NetworkAndDelayedEventsAreTheirExternsOnThisBehaviour()
    {
        var machine = new UdonMachine(Compile(
            "void Interact() { this.SendCustomNetworkEvent(NetworkEventTarget.Owner, \"Hit\"); this.SendCustomNetworkEvent(NetworkEventTarget.All, \"Hit\", 3);" +
            " this.SendCustomEventDelayedSeconds(\"Later\", 1.5f); this.SendCustomEventDelayedFrames(\"Later\", 2); }"));

        machine.Run("_interact");

        // Owner is logged as 1 and All as 0. The delayed calls log a trailing 0 that the source
        // never passes.
        Assert.Equal(new[]
        {
            "SendCustomNetworkEvent(1, Hit)", "SendCustomNetworkEvent(0, Hit, 3)", "SendCustomEventDelayedSeconds(Later, 1.5, 0)", "SendCustomEventDelayedFrames(Later, 2, 0)",
        }, machine.Log);
    }

    [Fact]
    public void ANetworkConstructTheCoreDoesNotLowerIsUdn0004()
    {
        var result = AlvadexCompiler.CompileLicensed(Scripts.Request("Probe",
            "using Alvadex; using UnityEngine; public class Probe : MonoBehaviour {\n static SyncInterpolation mode;\n Synced<int> score = new Synced<int>(mode);\n" +
            " void Start() {\n score.Subscribe(() => Debug.Log(1));\n Debug.Log(score); } }"));

        Assert.Equal(new[] { ("UDN0004", 3), ("UDN0004", 5), ("UDN0004", 6) }, result.Errors.Select(error => (error.Id, error.Location.Line)).OrderBy(error => error.Line));
    }

    [Fact]
    public void ASyncedValueReturnedAssignedOrAddedIsAnErrorThereWhileItsBehaviourFlowsAsAnyBehaviour()
    {
        var door = "using Alvadex; using UnityEngine; public class Door : MonoBehaviour { public Synced<bool> open; public void Knock(Door by) { } }";
        // Positions are one-based. UDN0010 marks the returned value at 4,9 and again in Tally at
        // 10,71, UDN0011 marks the assignment start at 6,2, and UDN0012 marks the value handed to
        // Add at 7,30 and 8,49.
        var flows = AlvadexCompiler.CompileLicensed(Scripts.Request("Probe",
            "using System.Collections.Generic; using Alvadex; using UnityEngine; public class Probe : MonoBehaviour {\n Synced<int> score; Synced<int> spare;\n" +
            " public Synced<int> Score() {\n return score; }\n void Start() {\n spare = score;\n new List<Synced<int>>().Add(score);\n" +
            " new Dictionary<string, Synced<int>>().Add(\"a\", score);\n new Tally(); } }\n" +
            "public class Tally { Synced<int> count; public Synced<int> Count() => count; }", door));
        var behaviours = AlvadexCompiler.CompileLicensed(Scripts.Request("Probe",
            "using UnityEngine; public class Probe : MonoBehaviour { public Door door; Door[] doors = new Door[1];" +
            " public void Go() { Door held = Pick(); doors[0] = held; door.Knock(held); Debug.Log(new Holder(held).door); } Door Pick() { return door; } }" +
            "public class Holder { public Door door; public Holder(Door door) { this.door = door; } }", door));

        // The containers themselves are externs the built-in set lacks, each a UDN0005 of its own.
        Assert.Equal(new[] { ("UDN0010", 4, 9), ("UDN0011", 6, 2), ("UDN0012", 7, 30), ("UDN0012", 8, 49), ("UDN0010", 10, 71) },
            flows.Errors.Where(error => error.Id != "UDN0005").Select(error => (error.Id, error.Location.Line, error.Location.Character)));
        Assert.True(behaviours.Success, string.Join("\n", behaviours.Diagnostics));
        // door is never assigned, so the Door passed to Knock and the one read back through Holder
        // both print empty. The call still sets Knock_0 and sends the Knock event.
        Assert.Equal(new[] { "SetProgramVariable(Knock_0, )", "SendCustomEvent(Knock)", "" }, new UdonMachine(behaviours.Program).Run("Go").Log);
    }
}

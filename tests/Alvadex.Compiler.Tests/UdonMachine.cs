/*
 * Interprets the text assembly of a compiled Udon program so tests can run its entry points and
 * read the results. The constructor parses the text in one pass. Lines before .code_start declare
 * heap names with a type and an initial value, label lines record the index of the next
 * instruction, and the remaining lines become an opcode with an optional operand. It then checks
 * every operand against the heap, the labels and the known externs. Run walks the instructions
 * from a label, using a stack of heap names. Extern reads values from the heap, computes with
 * dynamic operators and writes any result to the last pushed name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvadex.Compiler.Udon;
using Xunit;

namespace Alvadex.Compiler.Tests;

/// <summary>
/// Runs a compiled program's assembly the way the Udon VM does, for the externs the tests use,
/// after checking that every pushed name, jump target and extern is defined.
/// </summary>
internal sealed class UdonMachine
{
    /// <summary>
    /// A jump to this target ends a run instead of naming a label.
    /// </summary>
    private const string Halt = "0xFFFFFFFC";
    /// <summary>
    /// Externs with this prefix are logged as calls rather than computed.
    /// </summary>
    private const string Receiver = "VRCUdonCommonInterfacesIUdonEventReceiver.";

    /// <summary>
    /// Each instruction is its opcode, followed by its operand when the line has a comma.
    /// </summary>
    private readonly List<string[]> code = new List<string[]>();
    private readonly Dictionary<string, int> labels = new Dictionary<string, int>(StringComparer.Ordinal);
    private readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.Ordinal);
    /// <summary>
    /// Values live only here; the run stack holds heap names, not values.
    /// </summary>
    private readonly Dictionary<string, object> heap = new Dictionary<string, object>(StringComparer.Ordinal);

    public UdonMachine(UdonProgramText program)
    {
        var inCode = false;
        foreach (var raw in program.Assembly.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0))
        {
            // The .code_start line itself is then skipped by the directive check, like every other
            // dot line.
            if (raw == ".code_start") inCode = true;
            if (raw.StartsWith(".")) continue;
            if (!inCode)
            {
                // A data line reads name: %Type, value. The name ends at the colon, and the type
                // runs from the percent sign to the first comma.
                var name = raw.Substring(0, raw.IndexOf(':'));
                types[name] = raw.Substring(raw.IndexOf('%') + 1, raw.IndexOf(',') - raw.IndexOf('%') - 1);
                // Lines ending in ", this" get the placeholder string "this". Otherwise the name
                // takes the program's InitialHeap value, falling back to the type's default.
                heap[name] = raw.EndsWith(", this") ? "this" : program.InitialHeap.TryGetValue(name, out var value) ? value : Default(types[name]);
                // An ArrayOfLength value becomes a real array whose element type is the heap type
                // without its Array suffix; for example, SystemInt32Array gives an int[] of that
                // length.
                if (heap[name] is ArrayOfLength array) heap[name] = Array.CreateInstance(ClrType(types[name][..^"Array".Length]), array.Length);
            }
            else if (raw.EndsWith(":"))
            {
                // A label maps to code.Count, the index of the instruction that follows it. Add
                // throws on a duplicate label.
                labels.Add(raw.TrimEnd(':'), code.Count);
            }
            else
            {
                var comma = raw.IndexOf(',');
                // The operand is the text after the first comma, trimmed and unquoted, so the line
                // EXTERN, "sig" becomes the pair EXTERN and sig.
                code.Add(comma < 0 ? new[] { raw } : new[] { raw.Substring(0, comma), raw.Substring(comma + 1).Trim().Trim('"') });
            }
        }

        // Every instruction is validated, reachable or not, before any is run.
        foreach (var instruction in code)
        {
            switch (instruction[0])
            {
                case "PUSH" or "JUMP_INDIRECT":
                    Assert.True(heap.ContainsKey(instruction[1]), "undeclared heap name " + instruction[1]);
                    break;
                case "JUMP" or "JUMP_IF_FALSE":
                    Assert.True(instruction[1] == Halt || labels.ContainsKey(instruction[1]), "undefined label " + instruction[1]);
                    break;
                case "EXTERN":
                    Assert.True(Arity(instruction[1]) >= 0, "unknown extern " + instruction[1]);
                    break;
            }
        }

        // Each CodeAddress on the heap is a JUMP_INDIRECT target, so it must name a defined label.
        foreach (var address in heap.Values.OfType<CodeAddress>())
        {
            Assert.True(labels.ContainsKey(address.Label), "undefined code address " + address.Label);
        }
    }

    public List<string> Log { get; } = new List<string>();

    /// <summary>
    /// Lets tests set inputs before Run and read results after it.
    /// </summary>
    public object this[string name]
    {
        get => heap[name];
        set => heap[name] = value;
    }

    /// <summary>Runs one entry point until the program halts.</summary>
    public UdonMachine Run(string entry)
    {
        var stack = new Stack<string>();
        var at = labels[entry];
        // Capping the steps at 100000 makes a non-halting program fail the test instead of hanging
        // it.
        for (var steps = 0; ; steps++)
        {
            Assert.True(steps < 100000, "the program did not halt");
            var instruction = code[at++];
            switch (instruction[0])
            {
                case "PUSH":
                    stack.Push(instruction[1]);
                    break;
                case "COPY":
                    // The destination name is popped first and the source second, so the program
                    // pushes the source before the destination.
                    var target = stack.Pop();
                    heap[target] = heap[stack.Pop()];
                    break;
                case "JUMP" when instruction[1] == Halt:
                    // Halting with an empty stack shows that every pushed name was consumed.
                    Assert.Empty(stack);
                    return this;
                case "JUMP":
                    at = labels[instruction[1]];
                    break;
                case "JUMP_IF_FALSE":
                    // The cast throws if the popped name does not hold a bool.
                    var condition = (bool)heap[stack.Pop()];
                    if (!condition) at = labels[instruction[1]];
                    break;
                case "JUMP_INDIRECT":
                    at = labels[((CodeAddress)heap[instruction[1]]).Label];
                    break;
                case "EXTERN":
                    var names = new string[Arity(instruction[1])];
                    // Operands were pushed in order, so popping fills names from last to first.
                    // For example, a static binary operator with a result pops three names into
                    // slots 2, 1, then 0.
                    for (var index = names.Length - 1; index >= 0; index--) names[index] = stack.Pop();
                    Extern(instruction[1], names);
                    break;
            }
        }
    }

    /// <summary>
    /// Types without a case, including reference and array types, start as null.
    /// </summary>
    private static object Default(string type) => type switch
    {
        "SystemInt32" => 0,
        "SystemSingle" => 0f,
        "SystemDouble" => 0d,
        "SystemBoolean" => false,
        "SystemUInt32" => 0u,
        _ => null,
    };

    /// <summary>
    /// Inserts a dot after System, so SystemSingle gives System.Single; unknown names fall back to
    /// object.
    /// </summary>
    private static Type ClrType(string udonType) => Type.GetType("System." + udonType.Substring("System".Length)) ?? typeof(object);

    /// <summary>
    /// These externs take no instance name from the stack: constructors, static operators, the
    /// listed static classes and string concatenation.
    /// </summary>
    private static bool IsStatic(string signature) =>
        signature.Contains("__ctor__") || signature.Contains("__Equals__SystemObject_SystemObject__") || signature.Contains("__CreateInstance__") || signature.Contains("__Copy__") || signature.Contains(".__op_") || signature.StartsWith("SystemConvert.") || signature.StartsWith("SystemMath.") ||
        signature.StartsWith("UnityEngineDebug.") || signature.StartsWith("UnityEngineTime.") || signature.Contains("__Concat__");

    /// <summary>The heap names an extern takes: instance, parameters and result; -1 when not one of the tests'.</summary>
    private static int Arity(string signature)
    {
        // For example, SystemMath.__Abs__SystemSingle__SystemSingle splits into four parts: one
        // parameter, one result and no instance, so the arity is 2. A three-part signature has no
        // parameter list.
        var parts = signature.Split("__");
        var parameters = parts.Length == 4 ? parts[2].Split('_').Length : 0;
        var result = parts[^1] == "SystemVoid" ? 0 : 1;
        // Any other family gives -1, which the constructor reports as an unknown extern.
        var known = signature.Contains(".__op_") || signature.Contains("__ToString__") || signature.Contains("__Concat__") ||
            signature.StartsWith("SystemConvert.") || signature.StartsWith("SystemMath.") || signature.StartsWith("UnityEngine") ||
            signature.StartsWith(Receiver) || signature.StartsWith("SystemArray.") || signature.StartsWith("SystemObject");
        return known ? parameters + result + (IsStatic(signature) ? 0 : 1) : -1;
    }

    private void Extern(string signature, string[] names)
    {
        // Values are dynamic, so each operator case binds at run time to the operands' actual
        // types.
        dynamic[] values = names.Select(name => heap[name]).ToArray();
        // The second part of the signature is the member name, for example op_Addition.
        var name = signature.Split("__")[1];
        // Set takes index then value while SetValue takes value then index, so the two cases pass
        // them to Stored swapped. Receiver externs log the member name with every argument after
        // the instance. Names starting with To convert through System.Convert, for example ToInt32
        // to System.Int32. get_deltaTime is fixed at 0.5, and an unmatched name throws.
        object result = name switch
        {
            "op_Addition" => values[0] + values[1],
            "op_Subtraction" => values[0] - values[1],
            "op_Multiplication" => values[0] * values[1],
            "op_Division" => values[0] / values[1],
            "op_Remainder" => values[0] % values[1],
            "op_Equality" or "Equals" => Equals(values[0], values[1]),
            "op_Inequality" => !Equals(values[0], values[1]),
            "op_LessThan" => values[0] < values[1],
            "op_LessThanOrEqual" => values[0] <= values[1],
            "op_GreaterThan" => values[0] > values[1],
            "op_GreaterThanOrEqual" => values[0] >= values[1],
            "op_UnaryMinus" => -values[0],
            "op_UnaryNegation" => !values[0],
            "Concat" => string.Concat(values[0], values[1]),
            "ToString" => System.Convert.ToString(values[0], CultureInfo.InvariantCulture),
            "Truncate" => Math.Truncate((double)values[0]),
            "get_deltaTime" => 0.5f,
            "Log" => Logged(values[0]),
            "ctor" => new object[values[0]],
            "Get" or "GetValue" => ((Array)values[0]).GetValue((int)values[1]),
            "Set" => Stored(values[0], values[2], values[1]),
            "SetValue" => Stored(values[0], values[1], values[2]),
            "get_Length" => ((Array)values[0]).Length,
            "CreateInstance" => Array.CreateInstance(ClrType(((TypeOfSymbol)values[0]).Symbol), (int)values[1]),
            "Copy" => Copied(values[0], values[1], values[2]),
            _ when signature.StartsWith(Receiver) => Logged(name + "(" + string.Join(", ", names.Skip(1).Select(item => System.Convert.ToString(heap[item], CultureInfo.InvariantCulture))) + ")"),
            _ when name.StartsWith("To") => System.Convert.ChangeType(values[0], Type.GetType("System." + name.Substring(2))!, CultureInfo.InvariantCulture),
            _ => throw new InvalidOperationException("The machine has no extern " + signature),
        };
        // The result goes to the last pushed name, which Arity counted as the result slot; void
        // externs write nothing.
        if (!signature.EndsWith("__SystemVoid")) heap[names[^1]] = result;
    }

    /// <summary>
    /// Returns null only so it fits the switch expression; void externs discard the result.
    /// </summary>
    private static object Stored(Array array, object value, int index)
    {
        array.SetValue(value, index);
        return null;
    }

    private static object Copied(Array from, Array to, int length)
    {
        Array.Copy(from, to, length);
        return null;
    }

    private object Logged(object message)
    {
        // Entries are formatted with the invariant culture, so numbers read the same on any
        // machine.
        Log.Add(System.Convert.ToString(message, CultureInfo.InvariantCulture));
        return null;
    }
}

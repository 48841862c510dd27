/*
 * The compiler core: turns one root behaviour into a ProgramLayout. The root's fields become field
 * slots, each method it reaches becomes one subroutine, and each event or public method becomes
 * an exported entry point that calls its subroutine and ends the program's run. A call pushes a
 * return address and jumps; a subroutine returns by popping that address into a slot and jumping
 * through it. Every problem is reported into the refusals with its source location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Operations;
using SyntaxNodes;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Scope;
using Alvadex.Compiler.Udon;

namespace Activation;

internal sealed partial class AlvadexBehaviourCompilation
{
    /// <summary>Code addresses live in the heap as unsigned words.</summary>
    private const string AddressType = "SystemUInt32";

    private static readonly SymbolDisplayFormat TypeNameFormat = new SymbolDisplayFormat(
        typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
        genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters);

    private readonly CSharpCompilation compilation;
    private readonly DiagnosticBag refusals;
    private readonly string rootTypeName;
    private readonly ExcludedSources excluded;
    private readonly IExternRegistry externRegistry;
    private readonly bool heapPairingOff;
    private readonly IReadOnlyDictionary<string, byte> eventIds;
    private readonly TypeGraph visibility;
    private readonly CompilationIndex usage;

    private readonly VariableAllocator slots = new VariableAllocator();
    private readonly List<NodeBase> nodes = new List<NodeBase>();
    private readonly List<string> evidence = new List<string>();
    private readonly Dictionary<IMethodSymbol, MethodFrame> frames = new Dictionary<IMethodSymbol, MethodFrame>(SymbolEqualityComparer.Default);
    private readonly Queue<MethodFrame> pendingBodies = new Queue<MethodFrame>();
    private readonly List<(MethodFrame Caller, MethodFrame Callee, IOperation At)> calls = new List<(MethodFrame Caller, MethodFrame Callee, IOperation At)>();
    private readonly List<(MethodFrame Caller, IEventSymbol Event, IOperation At)> raises = new List<(MethodFrame Caller, IEventSymbol Event, IOperation At)>();
    private readonly Dictionary<ILabelSymbol, string> labels = new Dictionary<ILabelSymbol, string>(SymbolEqualityComparer.Default);
    private readonly Dictionary<string, bool> usable = new Dictionary<string, bool>(StringComparer.Ordinal);
    private readonly Dictionary<string, ValueSpec> typeOfSlots = new Dictionary<string, ValueSpec>(StringComparer.Ordinal);
    private readonly List<ISymbolInitializerOperation> initializers = new List<ISymbolInitializerOperation>();
    private readonly HashSet<INamedTypeSymbol> ownTypes = new HashSet<INamedTypeSymbol>(SymbolEqualityComparer.Default);
    private INamedTypeSymbol root;
    private MethodFrame current;
    private int labelCount;
    private int cellsAdded;

    public AlvadexBehaviourCompilation(
        CSharpCompilation compilation,
        DiagnosticBag refusals,
        string rootTypeName,
        ExcludedSources excluded,
        IExternRegistry externRegistry,
        bool heapPairingOff,
        IReadOnlyDictionary<string, byte> eventIds,
        TypeGraph sharedVisibility,
        CompilationIndex sharedUsage)
    {
        this.compilation = compilation;
        this.refusals = refusals;
        this.rootTypeName = rootTypeName;
        this.excluded = excluded ?? ExcludedSources.None;
        this.externRegistry = externRegistry;
        this.heapPairingOff = heapPairingOff;
        this.eventIds = eventIds;
        this.visibility = sharedVisibility ?? new TypeGraph(compilation, this.excluded);
        this.usage = sharedUsage ?? new CompilationIndex(compilation);
    }

    /// <summary>The heap cells the default layout added that heapPairingOff does without.</summary>
    public int CellsAdded => this.cellsAdded;

    /// <summary>The source paths of the root and of every type its compile reached.</summary>
    public IEnumerable<string> VisibilityEvidence => this.evidence;

    /// <summary>The program, or null when the root is refused.</summary>
    public ProgramLayout Compile()
    {
        var errorsBefore = this.refusals.ErrorCount;
        this.root = this.rootTypeName == null ? null : this.compilation.GetTypeByMetadataName(this.rootTypeName);
        if (this.root == null)
        {
            this.refusals.AddError(
                DiagnosticCodes.Udn0003,
                $"Alvadex cannot find the root behaviour '{this.rootTypeName}'. Give its metadata name, such as 'Namespace.Type', or 'Namespace.Outer+Inner' for a nested type.",
                SourceLocation.None);
            return null;
        }

        if (!BehaviourScanner.IsUnityBehaviour(this.root))
        {
            this.refusals.AddError(
                DiagnosticCodes.Udn0003,
                $"'{BehaviourScanner.GetFullName(this.root)}' does not derive from UnityEngine.MonoBehaviour, so it cannot become an Udon program.",
                LocationOf(this.root));
            return null;
        }

        for (var type = this.root; type != null && type.DeclaringSyntaxReferences.Length > 0; type = type.BaseType)
        {
            this.ownTypes.Add(type.OriginalDefinition);
        }

        if (!this.CheckScope())
        {
            return null;
        }

        this.ReportSyncedFlows();
        this.DeclareFields();
        this.DeclareEntryPoints();
        while (this.pendingBodies.Count > 0)
        {
            this.EmitBody(this.pendingBodies.Dequeue());
        }

        this.ReportRecursion();

        if (this.refusals.ErrorCount > errorsBefore)
        {
            return null;
        }

        return new ProgramLayout(this.slots.GetSlots().ToList(), this.nodes, this.SyncMode(), this.layoutMembers);
    }

    /// <summary>
    /// What the root reaches: crossings into excluded sources and partly excluded types refuse it,
    /// and the source paths of everything reached are the visibility evidence.
    /// </summary>
    private bool CheckScope()
    {
        var closure = new ClosureBuilder(new ScanCache(this.compilation, this.excluded), this.visibility);
        this.reached = BehaviourScanner.SortByName(closure.CollectReachableTypes(this.root));
        var clean = true;
        foreach (var crossing in closure.Crossings())
        {
            this.refusals.AddError(DiagnosticCodes.Udn0008, crossing.Message, crossing.Location);
            clean = false;
        }

        foreach (var type in this.reached.Prepend(this.root))
        {
            if (this.excluded.Classify(type.OriginalDefinition) == ExclusionState.Split)
            {
                this.refusals.AddError(
                    DiagnosticCodes.Udn0009,
                    $"'{BehaviourScanner.GetFullName(type)}' is a partial type with some of its declarations excluded and some not, so it cannot be compiled. Exclude all of it or none of it.",
                    LocationOf(type));
                clean = false;
            }

            foreach (var reference in type.OriginalDefinition.DeclaringSyntaxReferences)
            {
                if (!this.evidence.Contains(reference.SyntaxTree.FilePath))
                {
                    this.evidence.Add(reference.SyntaxTree.FilePath);
                }
            }
        }

        return clean;
    }

    /// <summary>
    /// One slot per field of the root and its source bases, and per static field of the program's
    /// classes. A field the engine serializes is exported, and a constant initializer is the
    /// slot's initial value; other initializers run in a subroutine before the first event code.
    /// A serialized field of the program's serializable types starts as its layout's default.
    /// </summary>
    private void DeclareFields()
    {
        var fields = FieldEventLayout.CollectFields(this.root)
            .Concat(this.ownTypes.Concat(this.reached.Where(type => IsObjectType(type) && !type.IsGenericType))
                .SelectMany(type => type.GetMembers().OfType<IFieldSymbol>().Where(field => field.IsStatic && !field.IsConst)))
            .Where(field => field.ContainingType.DeclaringSyntaxReferences.Length > 0);
        foreach (var field in fields)
        {
            if (field.Type.IsSynced())
            {
                this.DeclareSynced(field);
                continue;
            }

            var initializer = this.InitializerOf(field);
            if (this.Embed(field, initializer))
            {
                continue;
            }

            var layout = IsSerialized(field) ? this.SerializedLayout(field.Type, FirstLocation(field)) : null;
            object value = layout == null ? null : new SerializedDefault(layout);
            if (layout == null && initializer != null && !TryStartingValue(initializer.Value, out value))
            {
                value = null;
                this.initializers.Add(initializer);
            }

            var type = layout is LayoutMember.Array array ? array.UdonArrayType
                : layout is LayoutMember.List list ? list.UdonArrayType
                : this.UdonType(field.Type, FirstLocation(field));
            var slot = this.slots.GetFieldSlot(field.OriginalDefinition, type, IsSerialized(field), value, field.AssociatedSymbol?.Name);
            if (layout != null)
            {
                this.layoutMembers[slot.Name] = layout;
            }
        }
    }

    private ISymbolInitializerOperation InitializerOf(IFieldSymbol field)
    {
        var declared = (ISymbol)field.AssociatedSymbol ?? field;
        foreach (var reference in declared.DeclaringSyntaxReferences)
        {
            var syntax = reference.GetSyntax();
            var initializer = syntax.ChildNodes().OfType<Microsoft.CodeAnalysis.CSharp.Syntax.EqualsValueClauseSyntax>().FirstOrDefault();
            if (initializer != null)
            {
                return this.usage.GetSemanticModel(syntax.SyntaxTree).GetOperation(initializer) as ISymbolInitializerOperation;
            }
        }

        return null;
    }

    /// <summary>The engine serializes public fields and fields marked UnityEngine.SerializeField.</summary>
    private static bool IsSerialized(IFieldSymbol field)
    {
        if (field.IsStatic || field.IsReadOnly || field.IsConst)
        {
            return false;
        }

        return field.DeclaredAccessibility == Accessibility.Public ||
            field.GetAttributes().Any(attribute => attribute.AttributeClass?.ToDisplayString() == "UnityEngine.SerializeField");
    }

    /// <summary>
    /// Registry events under their Udon symbol, with the registry's parameter slots, and public
    /// methods under their own names; an override hides the method it overrides.
    /// </summary>
    private void DeclareEntryPoints()
    {
        var methods = this.ownTypes
            .SelectMany(type => type.GetMembers().OfType<IMethodSymbol>())
            .Where(method => method.MethodKind == MethodKind.Ordinary && !method.IsStatic && !method.IsAbstract)
            .ToList();
        methods.RemoveAll(method => methods.Any(other => SymbolEqualityComparer.Default.Equals(other.OverriddenMethod, method)));

        MethodFrame initializer = null;
        ValueSpec pending = null;
        if (this.initializers.Count > 0)
        {
            pending = this.slots.CreateNamedSlot("__fieldsPending", "SystemBoolean", true, false);
            initializer = new MethodFrame(null, this.NewLabel("initializeFields"), this.slots.CreateNamedSlot("__initializeFields_returnAddress", AddressType, null, false), null);
            this.EmitInitializer(initializer, pending);
        }

        var exported = new HashSet<string>(StringComparer.Ordinal);
        foreach (var method in methods)
        {
            string label;
            if (EventRegistry.TryGetEvent(method.Name, out var udonEvent) && udonEvent.Parameters.Count == method.Parameters.Length)
            {
                label = udonEvent.UdonSymbol;
                this.FrameOf(method, udonEvent);
            }
            else if (method.DeclaredAccessibility == Accessibility.Public)
            {
                label = method.Name;
            }
            else
            {
                continue;
            }

            if (!exported.Add(label))
            {
                this.refusals.AddError(
                    DiagnosticCodes.Udn0004,
                    $"More than one method of '{BehaviourScanner.GetFullName(this.root)}' would be the entry point '{label}'. Give each public method its own name.",
                    FirstLocation(method));
                continue;
            }

            this.BeginEntryPoint(label, initializer, pending);
            var end = this.NewLabel(label + "_end");
            this.Call(this.FrameOf(method, null).Label, end);
            this.nodes.Add(new EmptyNode());
        }

        this.DeclareDeserialization(exported, initializer, pending);
    }

    /// <summary>
    /// An entry point's label, then the field initializers while they are pending and, for the
    /// deserialization event, the subscribed handlers.
    /// </summary>
    private void BeginEntryPoint(string label, MethodFrame initializer, ValueSpec pending)
    {
        this.nodes.Add(new TextNode(label, true));
        if (initializer != null)
        {
            var initialized = this.NewLabel("initialized");
            this.nodes.Add(new TypedNode(pending, initialized));
            this.Call(initializer.Label, initialized);
        }

        this.CallSubscribers(label);
    }

    private void EmitInitializer(MethodFrame frame, ValueSpec pending)
    {
        this.nodes.Add(new TextNode(frame.Label, false));
        this.current = frame;
        this.slots.SetScope(frame.Label);
        foreach (var initializer in this.initializers)
        {
            foreach (var field in ((IFieldInitializerOperation)initializer).InitializedFields)
            {
                this.slots.TryGetFieldSlot(field.OriginalDefinition, out var slot);
                this.nodes.Add(new PairNode(this.Lower(initializer.Value), slot));
            }
        }

        this.nodes.Add(new PairNode(this.slots.GetConstantSlot("SystemBoolean", false), pending));
        this.Return(frame);
    }

    private void EmitBody(MethodFrame frame)
    {
        this.current = frame;
        this.slots.SetScope(frame.Label);
        this.nodes.Add(new TextNode(frame.Label, false));
        if (frame.Body != null)
        {
            frame.Body();
            this.Return(frame);
            return;
        }

        var operation = frame.Method.DeclaringSyntaxReferences
            .Select(reference => this.usage.GetSemanticModel(reference.SyntaxTree).GetOperation(reference.GetSyntax()))
            .FirstOrDefault(found => found != null);
        var body = operation as IMethodBodyBaseOperation;
        if (frame.Method.MethodKind == MethodKind.Constructor)
        {
            this.InitializeInstance(frame, body as IConstructorBodyOperation);
        }

        var automatic = this.EmitAutoAccessor(frame);
        if (!automatic && body?.BlockBody != null)
        {
            this.LowerStatement(body.BlockBody);
        }
        else if (!automatic && body?.ExpressionBody != null)
        {
            this.LowerStatement(body.ExpressionBody);
        }
        else if (!automatic && operation is IBlockOperation arrowBody)
        {
            // A property's expression body.
            this.LowerStatement(arrowBody);
        }

        this.Return(frame);
    }

    /// <summary>Pops the caller's return address and jumps back through it.</summary>
    private void Return(MethodFrame frame)
    {
        this.nodes.Add(new TextNode(frame.Exit, false));
        this.nodes.Add(new ParenNode(frame.ReturnAddress));
        this.nodes.Add(new SpreadNode(frame.ReturnAddress));
    }

    /// <summary>Pushes the address of the label after the call, jumps, and places that label.</summary>
    private void Call(string target, string back)
    {
        this.nodes.Add(new UnaryNode(this.slots.GetConstantSlot(AddressType, new CodeAddress(back))));
        this.nodes.Add(new NameNode(target));
        this.nodes.Add(new TextNode(back, false));
    }

    /// <summary>
    /// A method has one set of slots, so a call that can reach its own caller again before that
    /// returns would overwrite them: each such call is refused. Raising an event calls each
    /// method subscribed to it anywhere in the program.
    /// </summary>
    private void ReportRecursion()
    {
        var handlers = this.stubs.Keys.Where(key => key.Item2 != null).ToLookup(key => key.Item1, key => this.frames[key.Item2], SymbolEqualityComparer.Default);
        var edges = this.calls.Concat(this.raises.SelectMany(raise => handlers[raise.Event].Select(handler => (raise.Caller, Callee: handler, raise.At)))).ToList();
        var callees = edges.ToLookup(call => call.Caller, call => call.Callee);
        bool Reaches(MethodFrame from, MethodFrame to, HashSet<MethodFrame> seen) =>
            from == to || seen.Add(from) && callees[from].Any(next => Reaches(next, to, seen));
        foreach (var call in edges.Where(call => call.At != null && Reaches(call.Callee, call.Caller, new HashSet<MethodFrame>())).DistinctBy(call => call.At))
        {
            this.refusals.AddError(
                DiagnosticCodes.Udn0004,
                $"Alvadex cannot compile this recursive call to '{call.Callee.Method.Name}' to Udon: '{Snippet(call.At)}'. Each method has one set of slots, so rewrite the recursion as a loop.",
                LocationOf(call.At));
        }
    }

    /// <summary>
    /// The subroutine of one of the program's methods, made and queued for its body on first use.
    /// An event's parameters are the slots the registry names; other parameters are named by their
    /// position. A generic method, or a method of a generic type, has one subroutine per
    /// instantiation, its names suffixed with the type arguments. A method of an own class keeps
    /// its instance in a slot of its own.
    /// </summary>
    private MethodFrame FrameOf(IMethodSymbol method, UdonEvent udonEvent)
    {
        if (this.frames.TryGetValue(method, out var frame))
        {
            return frame;
        }

        var location = FirstLocation(method);
        var name = (method.MethodKind == MethodKind.Constructor ? method.ContainingType.Name + "_ctor" : method.Name) + GenericSubstitution.MangleTypeArguments(method);
        var result = method.ReturnsVoid ? null : this.slots.CreateNamedSlot(name + "_return", this.UdonType(method.ReturnType, location), null, false);
        frame = new MethodFrame(method, this.NewLabel(name), this.slots.CreateNamedSlot(name + "_returnAddress", AddressType, null, false), result)
        {
            Substitution = GenericSubstitution.Create(this.compilation, method),
            Self = method.IsStatic || !IsObjectType(method.ContainingType) ? null : this.slots.CreateNamedSlot(name + "_this", UdonTypeDescriptor.ObjectArray().UdonName(), null, false),
        };
        for (var index = 0; index < method.Parameters.Length; index++)
        {
            var parameter = method.Parameters[index];
            frame.Parameters[parameter.OriginalDefinition] = udonEvent != null
                ? this.slots.CreateNamedSlot(udonEvent.Parameters[index].Name, udonEvent.Parameters[index].TypeName, null, false)
                : this.slots.CreateNamedSlot(name + "_" + index, this.UdonType(parameter.Type, location), null, false);
        }

        this.frames.Add(method, frame);
        this.pendingBodies.Enqueue(frame);
        return frame;
    }

    private string NewLabel(string hint) => $"__{hint}_{this.labelCount++}";

    private string LabelOf(ILabelSymbol label)
    {
        if (!this.labels.TryGetValue(label, out var name))
        {
            this.labels.Add(label, name = this.NewLabel(label.Name));
        }

        return name;
    }

    /// <summary>
    /// The Udon name of a type: another behaviour is an UdonBehaviour, the program's own classes
    /// and structs (and arrays of them) are object arrays, and anything else is itself, in final
    /// form. A type parameter is its current instantiation's argument. With a registry, a type it
    /// does not support is an error.
    /// </summary>
    private string UdonType(ITypeSymbol type, SourceLocation location)
    {
        string name;
        type = this.current == null ? type : this.current.Substitution.Substitute(type);
        if (type is IArrayTypeSymbol array && !IsObjectType(array.ElementType))
        {
            name = this.UdonType(array.ElementType, location) + "Array";
        }
        else if (BehaviourScanner.IsUnityBehaviour(type) || this.IsBehaviourInterface(type))
        {
            name = UdonTypeDescriptor.UdonBehaviourComponent().UdonName();
        }
        else if (type.DeclaringSyntaxReferences.Length > 0 && type.TypeKind is TypeKind.Class or TypeKind.Struct or TypeKind.Interface || type is IArrayTypeSymbol)
        {
            name = UdonTypeDescriptor.ObjectArray().UdonName();
        }
        else
        {
            name = UdonTypeDescriptor.FromSource(UdonTypeNames.SignatureName(type.ToDisplayString(TypeNameFormat))).UdonName();
        }

        if (this.externRegistry != null && !this.IsUsable(name, true))
        {
            this.refusals.AddError(DiagnosticCodes.Udn0005, $"The type '{name}' is not one Udon supports, so '{type.ToDisplayString()}' cannot be used here.", location);
        }

        return name;
    }

    /// <summary>
    /// Asks the request's registry, or with none the built-in set, once per name.
    /// </summary>
    private bool IsUsable(string name, bool isType)
    {
        var key = (isType ? "type:" : "extern:") + name;
        if (!this.usable.TryGetValue(key, out var answer))
        {
            answer = this.externRegistry == null
                ? UdonExternSignatures.IsKnownExtern(name)
                : isType ? this.externRegistry.IsTypeSupported(name) : this.externRegistry.IsSupported(name);
            this.usable.Add(key, answer);
        }

        return answer;
    }

    private static SourceLocation FirstLocation(ISymbol symbol)
    {
        var location = symbol.Locations.FirstOrDefault(candidate => candidate.IsInSource);
        return location == null ? SourceLocation.None : ToSourceLocation(location);
    }

    private static SourceLocation LocationOf(INamedTypeSymbol type) => FirstLocation(type);

    private static SourceLocation LocationOf(IOperation operation) => ToSourceLocation(operation.Syntax.GetLocation());

    private static SourceLocation ToSourceLocation(Location location)
    {
        var span = location.GetLineSpan();
        return new SourceLocation(span.Path, span.StartLinePosition.Line + 1, span.StartLinePosition.Character + 1);
    }

    /// <summary>One subroutine: its label, its exit, where it keeps its return address, its result and its parameters.</summary>
    private sealed class MethodFrame
    {
        public MethodFrame(IMethodSymbol method, string label, ValueSpec returnAddress, ValueSpec result)
        {
            Method = method;
            Label = label;
            Exit = label + "_exit";
            ReturnAddress = returnAddress;
            Result = result;
        }

        public IMethodSymbol Method { get; }
        public string Label { get; }
        public string Exit { get; }
        public ValueSpec ReturnAddress { get; }
        public ValueSpec Result { get; }
        public Dictionary<IParameterSymbol, ValueSpec> Parameters { get; } = new Dictionary<IParameterSymbol, ValueSpec>(SymbolEqualityComparer.Default);
        public GenericSubstitution Substitution { get; init; } = GenericSubstitution.Empty;
        public ValueSpec Self { get; init; }

        /// <summary>The code of a subroutine that is not one of the program's methods.</summary>
        public Action Body { get; init; }
    }
}

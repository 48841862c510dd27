/*
 * The program's own classes and structs, arrays, generics and other behaviours in the compiler
 * core. An instance of an own class or struct is an object array laid out by FieldEventLayout:
 * element 0 holds its type's TypeGraph ordinal, on which a virtual or interface call dispatches,
 * and its fields follow. Arrays go through System.Array. Another behaviour of the program is
 * reached through its UdonBehaviour: its fields by name, and its methods as custom events whose
 * parameters and result are the callee's slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Operations;
using SyntaxNodes;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Udon;

namespace Activation;

internal sealed partial class AlvadexBehaviourCompilation
{
    private const string IntType = "SystemInt32";

    private readonly Dictionary<INamedTypeSymbol, FieldEventLayout> layouts = new Dictionary<INamedTypeSymbol, FieldEventLayout>(SymbolEqualityComparer.Default);
    private readonly Dictionary<string, LayoutMember> layoutMembers = new Dictionary<string, LayoutMember>(StringComparer.Ordinal);
    private readonly HashSet<ITypeSymbol> openLayouts = new HashSet<ITypeSymbol>(SymbolEqualityComparer.Default);
    private readonly Dictionary<IEventSymbol, (IReadOnlyList<ValueSpec>, ValueSpec, ValueSpec)> eventSlots = new Dictionary<IEventSymbol, (IReadOnlyList<ValueSpec>, ValueSpec, ValueSpec)>(SymbolEqualityComparer.Default);
    private readonly Dictionary<(IEventSymbol, IMethodSymbol), string> stubs = new Dictionary<(IEventSymbol, IMethodSymbol), string>();
    private readonly Dictionary<IFieldSymbol, Dictionary<IFieldSymbol, ValueSpec>> embedded = new Dictionary<IFieldSymbol, Dictionary<IFieldSymbol, ValueSpec>>(SymbolEqualityComparer.Default);
    private IReadOnlyList<INamedTypeSymbol> reached = Array.Empty<INamedTypeSymbol>();

    /// <summary>A class or struct of the program that is not a behaviour: an object array at run time.</summary>
    private static bool IsObjectType(ITypeSymbol type) =>
        type is INamedTypeSymbol { TypeKind: TypeKind.Class or TypeKind.Struct } named && named.DeclaringSyntaxReferences.Length > 0 && !BehaviourScanner.IsUnityBehaviour(named);

    /// <summary>An interface of the program that behaviours implement and none of its classes does.</summary>
    private bool IsBehaviourInterface(ITypeSymbol type) =>
        type is INamedTypeSymbol { TypeKind: TypeKind.Interface } face && face.DeclaringSyntaxReferences.Length > 0 &&
        this.visibility.GetImplementers(face).Count == 0 && this.usage.GetImplementors(face).Count > 0;

    /// <summary>A member reached through another behaviour rather than this one.</summary>
    private bool IsRemote(IOperation instance) =>
        instance is not (null or IInstanceReferenceOperation) && (BehaviourScanner.IsUnityBehaviour(instance.Type) || this.IsBehaviourInterface(instance.Type));

    private static bool InSource(ISymbol member) => member.ContainingType?.DeclaringSyntaxReferences.Length > 0;

    private FieldEventLayout LayoutOf(ITypeSymbol type)
    {
        var named = ((INamedTypeSymbol)type).OriginalDefinition;
        if (!this.layouts.TryGetValue(named, out var layout))
        {
            this.layouts.Add(named, layout = new FieldEventLayout(named, FieldEventLayout.CollectFields(named)));
        }

        return layout;
    }

    private ValueSpec Index(int index) => this.slots.GetConstantSlot(IntType, index);

    private ValueSpec Element(ValueSpec instance, int index, string type, IOperation at) =>
        this.Extern(UdonExternSignatures.ObjectArrayGetSignature, at, instance, new[] { this.Index(index) }, type);

    private void SetElement(ValueSpec instance, int index, ValueSpec value, IOperation at) =>
        this.Extern(UdonExternSignatures.ObjectArraySetSignature, at, instance, new[] { this.Index(index), value }, "SystemVoid");

    private int FieldIndex(IFieldSymbol field)
    {
        this.LayoutOf(field.ContainingType).TryGetFieldIndex(field, out var index);
        return index;
    }

    /// <summary>A field of an own object or a static field of the program, as a value.</summary>
    private ValueSpec FieldValue(IFieldSymbol field, ValueSpec self, IOperation at)
    {
        if (field.IsStatic)
        {
            this.slots.TryGetFieldSlot(field.OriginalDefinition, out var slot);
            return slot;
        }

        return this.Element(self, this.FieldIndex(field), this.UdonType(field.Type, at == null ? FirstLocation(field) : LocationOf(at)), at);
    }

    private void SetFieldValue(IFieldSymbol field, ValueSpec self, ValueSpec value, IOperation at)
    {
        if (field.IsStatic)
        {
            this.slots.TryGetFieldSlot(field.OriginalDefinition, out var slot);
            this.Copy(value, slot);
        }
        else
        {
            this.SetElement(self, this.FieldIndex(field), value, at);
        }
    }

    /// <summary>A new instance: its object array, its type's ordinal in element 0, then its constructor.</summary>
    private ValueSpec Create(IObjectCreationOperation creation)
    {
        var type = this.current.Substitution.Substitute(creation.Type);
        if (creation.Initializer != null)
        {
            return this.Unsupported(creation.Initializer);
        }

        var instance = this.Extern(UdonExternSignatures.ObjectArrayConstructorSignature, creation, null, new[] { this.Index(this.LayoutOf(type).GetLayoutSize()) }, UdonTypeDescriptor.ObjectArray().UdonName());
        this.SetElement(instance, 0, this.Index(this.visibility.GetOrdinal((INamedTypeSymbol)type)), creation);
        var constructor = this.current.Substitution.SubstituteMethod(creation.Constructor);
        this.CallOwn(constructor, instance, this.Arguments(creation.Arguments), creation);
        return instance;
    }

    /// <summary>
    /// Before a constructor's body: the field initializers of its type (a number without one starts
    /// at zero, as in C#), then the base type's constructor, the one the constructor names or else the parameterless one.
    /// </summary>
    private void InitializeInstance(MethodFrame frame, IConstructorBodyOperation body)
    {
        var type = frame.Method.ContainingType;
        foreach (var field in type.GetMembers().OfType<IFieldSymbol>().Where(field => !field.IsStatic && !field.IsConst))
        {
            if (this.InitializerOf(field) is { } initializer)
            {
                this.SetElement(frame.Self, this.FieldIndex(field), this.ValueOf(initializer.Value), initializer);
            }
            else if (ZeroOf(field.Type) is { } zero)
            {
                this.SetElement(frame.Self, this.FieldIndex(field), this.slots.GetConstantSlot(this.UdonType(field.Type, FirstLocation(field)), zero), null);
            }
        }

        foreach (var symbol in type.GetMembers().OfType<IEventSymbol>())
        {
            if (this.EventIndex(symbol) is { } index)
            {
                var none = this.Extern(UdonExternSignatures.ObjectArrayConstructorSignature, null, null, new[] { this.Index(0) }, UdonTypeDescriptor.ObjectArray().UdonName());
                this.SetElement(frame.Self, index, none, null);
            }
        }

        var chained = body?.Initializer?.DescendantsAndSelf().OfType<IInvocationOperation>().FirstOrDefault();
        if (chained != null && InSource(chained.TargetMethod))
        {
            this.Lower(chained);
        }
        else if (chained == null && IsObjectType(type.BaseType) && type.BaseType.InstanceConstructors.FirstOrDefault(constructor => constructor.Parameters.Length == 0) is { } baseConstructor)
        {
            this.CallOwn(baseConstructor, frame.Self, Array.Empty<ValueSpec>(), null);
        }
    }

    /// <summary>An auto-property's accessor reads or writes its backing field.</summary>
    private bool EmitAutoAccessor(MethodFrame frame)
    {
        if (frame.Method.AssociatedSymbol is not IPropertySymbol property || IsOwn(property) || this.BackingFieldOf(property) is not { } field)
        {
            return false;
        }

        if (frame.Result != null)
        {
            this.Copy(this.FieldValue(field, frame.Self, null), frame.Result);
        }
        else
        {
            this.SetFieldValue(field, frame.Self, frame.Parameters.Values.Last(), null);
        }

        return true;
    }

    /// <summary>
    /// Calls a method of the program's own classes. A virtual or interface call compares the
    /// instance's ordinal with each implementing type's and calls that type's implementation.
    /// </summary>
    private ValueSpec Dispatch(IMethodSymbol method, ValueSpec self, IReadOnlyList<ValueSpec> arguments, IOperation at, bool exact)
    {
        var targets = exact || !(method.IsVirtual || method.IsAbstract || method.IsOverride) ? null : this.Implementations(method);
        if (targets == null || targets.Count <= 1)
        {
            return this.CallOwn(targets?.Count == 1 ? targets[0].Method : method, self, arguments, at);
        }

        var ordinal = this.Element(self, 0, IntType, at);
        var result = method.ReturnsVoid ? null : this.slots.CreateTempSlot(this.UdonType(method.ReturnType, LocationOf(at)));
        var end = this.NewLabel("dispatched");
        foreach (var target in targets)
        {
            var next = this.NewLabel("notType");
            var same = this.Operator(BinaryOperatorKind.Equals, this.compilation.GetSpecialType(SpecialType.System_Int32), ordinal, this.Index(target.Ordinal), at);
            this.nodes.Add(new TypedNode(same, next));
            this.Copy(this.CallOwn(target.Method, self, arguments, at), result);
            this.nodes.Add(new NameNode(end));
            this.nodes.Add(new TextNode(next, false));
        }

        this.nodes.Add(new TextNode(end, false));
        return result;
    }

    /// <summary>An interface's implementers as TypeGraph lists them, or the reached classes that derive from the method's type.</summary>
    private List<(int Ordinal, IMethodSymbol Method)> Implementations(IMethodSymbol method)
    {
        var declaring = method.ContainingType;
        var types = declaring.TypeKind == TypeKind.Interface
            ? this.visibility.GetImplementers(declaring)
            : this.reached.Where(type => !type.IsAbstract && IsObjectType(type) && Inherits(type, declaring));
        var result = new List<(int Ordinal, IMethodSymbol Method)>();
        foreach (var type in types)
        {
            var implementation = declaring.TypeKind == TypeKind.Interface
                ? type.FindImplementationForInterfaceMember(method) as IMethodSymbol
                : OverrideIn(type, method);
            if (implementation != null)
            {
                result.Add((this.visibility.GetOrdinal(type), implementation));
            }
        }

        return result;
    }

    private static bool Inherits(INamedTypeSymbol type, INamedTypeSymbol ancestor)
    {
        for (var current = type; current != null; current = current.BaseType)
        {
            if (SymbolEqualityComparer.Default.Equals(current.OriginalDefinition, ancestor.OriginalDefinition))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>The method of the type or its nearest base that is, or overrides, the given one.</summary>
    private static IMethodSymbol OverrideIn(INamedTypeSymbol type, IMethodSymbol method)
    {
        for (var current = type; current != null; current = current.BaseType)
        {
            foreach (var candidate in current.GetMembers(method.Name).OfType<IMethodSymbol>())
            {
                for (var overridden = candidate; overridden != null; overridden = overridden.OverriddenMethod)
                {
                    if (SymbolEqualityComparer.Default.Equals(overridden.OriginalDefinition, method.OriginalDefinition))
                    {
                        return candidate;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A method of another behaviour as a custom event: its arguments go into the callee's
    /// parameter slots first, and its result is read from the callee's result slot. Parameter slots
    /// are named by position, as an override or an implementation may rename a parameter.
    /// </summary>
    private ValueSpec CallRemote(IMethodSymbol method, ValueSpec behaviour, IReadOnlyList<ValueSpec> arguments, IOperation at)
    {
        for (var index = 0; index < arguments.Count; index++)
        {
            this.SetRemote(behaviour, method.Name + "_" + index, arguments[index], at);
        }

        this.Extern(UdonExternSignatures.SendCustomEventSignature, at, behaviour, new[] { this.slots.GetConstantSlot("SystemString", method.Name) }, "SystemVoid");
        return method.ReturnsVoid ? null : this.GetRemote(behaviour, method.Name + "_return", method.ReturnType, at);
    }

    private ValueSpec GetRemote(ValueSpec behaviour, string name, ITypeSymbol type, IOperation at) =>
        this.Extern(UdonExternSignatures.GetProgramVariableSignature, at, behaviour, new[] { this.slots.GetConstantSlot("SystemString", name) }, this.UdonType(type, LocationOf(at)));

    private void SetRemote(ValueSpec behaviour, string name, ValueSpec value, IOperation at) =>
        this.Extern(UdonExternSignatures.SetProgramVariableSignature, at, behaviour, new[] { this.slots.GetConstantSlot("SystemString", name), value }, "SystemVoid");

    private ValueSpec CreateArray(IArrayCreationOperation creation)
    {
        if (creation.DimensionSizes.Length != 1)
        {
            return this.Unsupported(creation);
        }

        var name = this.UdonType(creation.Type, LocationOf(creation));
        var element = this.TypeOf(name.Substring(0, name.Length - "Array".Length));
        var array = this.Extern(UdonExternSignatures.ArrayCreateInstanceSignature, creation, null, new[] { element, this.Lower(creation.DimensionSizes[0]) }, name);
        for (var index = 0; index < creation.Initializer?.ElementValues.Length; index++)
        {
            this.Extern(UdonExternSignatures.ArraySetValueSignature, creation, array, new[] { this.ValueOf(creation.Initializer.ElementValues[index]), this.Index(index) }, "SystemVoid");
        }

        return array;
    }

    private ValueSpec ReadElement(IArrayElementReferenceOperation element) =>
        element.Indices.Length != 1
            ? this.Unsupported(element)
            : this.Extern(UdonExternSignatures.ArrayGetValueSignature, element, this.Lower(element.ArrayReference), new[] { this.Lower(element.Indices[0]) }, this.UdonType(element.Type, LocationOf(element)));

    /// <summary>foreach over an array walks its indices.</summary>
    private void LowerForEach(IForEachLoopOperation loop)
    {
        var collection = loop.Collection is IConversionOperation { IsImplicit: true } conversion ? conversion.Operand : loop.Collection;
        if (collection.Type is not IArrayTypeSymbol || loop.LoopControlVariable is not IVariableDeclaratorOperation declarator)
        {
            this.Unsupported(loop);
            return;
        }

        var array = this.Lower(collection);
        this.EachIndex(array, this.LabelOf(loop.ContinueLabel), this.LabelOf(loop.ExitLabel), loop, index =>
        {
            var item = this.Extern(UdonExternSignatures.ArrayGetValueSignature, loop, array, new[] { index }, this.UdonType(declarator.Symbol.Type, LocationOf(loop)));
            this.Copy(item, this.Local(declarator.Symbol, declarator));
            this.LowerStatement(loop.Body);
        });
    }

    /// <summary>
    /// Walks an array's indices: the body runs for each, and the code at the next label moves to
    /// the following one, until the index reaches the array's length and the walk ends at exit.
    /// </summary>
    private void EachIndex(ValueSpec array, string next, string exit, IOperation at, Action<ValueSpec> body)
    {
        var index = this.slots.CreateTempSlot(IntType);
        var top = this.NewLabel("each");
        var intType = this.compilation.GetSpecialType(SpecialType.System_Int32);
        this.nodes.Add(new PairNode(this.Index(0), index));
        this.nodes.Add(new TextNode(top, false));
        var length = this.Extern(UdonExternSignatures.ArrayLengthSignature, at, array, Array.Empty<ValueSpec>(), IntType);
        this.nodes.Add(new TypedNode(this.Operator(BinaryOperatorKind.LessThan, intType, index, length, at), exit));
        body(index);
        this.nodes.Add(new TextNode(next, false));
        this.Copy(this.Operator(BinaryOperatorKind.Add, intType, index, this.Index(1), at), index);
        this.nodes.Add(new NameNode(top));
        this.nodes.Add(new TextNode(exit, false));
    }

    /// <summary>A value that is stored somewhere: a struct of the program is copied, as C# copies it.</summary>
    private ValueSpec ValueOf(IOperation operation)
    {
        var value = this.Lower(operation);
        if (!IsObjectType(operation.Type) || !operation.Type.IsValueType || operation is IObjectCreationOperation or IInvocationOperation)
        {
            return value;
        }

        var size = this.Index(this.LayoutOf(operation.Type).GetLayoutSize());
        var copy = this.Extern(UdonExternSignatures.ObjectArrayConstructorSignature, operation, null, new[] { size }, UdonTypeDescriptor.ObjectArray().UdonName());
        this.Extern(UdonExternSignatures.ArrayCopySignature, operation, null, new[] { value, copy, size }, "SystemVoid");
        return copy;
    }

    /// <summary>
    /// The initial heap value an initializer gives without running: a constant, an array of
    /// constant length, or an engine struct built from constant arguments.
    /// </summary>
    private static bool TryStartingValue(IOperation value, out object start)
    {
        start = value switch
        {
            { ConstantValue.HasValue: true } => value.ConstantValue.Value,
            IArrayCreationOperation { DimensionSizes.Length: 1, Initializer: null } array when array.DimensionSizes[0].ConstantValue.Value is int length => new ArrayOfLength(length),
            IObjectCreationOperation { Type.IsValueType: true, Initializer: null, Constructor: { } constructor } creation
                when !InSource(constructor) && creation.Arguments.All(argument => argument.Value.ConstantValue.HasValue) =>
                new ConstructedValue(creation.Arguments.Select(argument => argument.Value.ConstantValue.Value).ToArray()),
            _ => value,
        };
        return start != value;
    }

    /// <summary>
    /// The layout of a serialized value whose type is one of the program's serializable classes or
    /// structs, an array or a List of them; otherwise null. A type inside itself is a plain slot.
    /// </summary>
    private LayoutMember SerializedLayout(ITypeSymbol type, SourceLocation location)
    {
        if (type is IArrayTypeSymbol array)
        {
            return this.SerializedLayout(array.ElementType, location) is { } element ? new LayoutMember.Array(element, this.UdonType(array, location)) : null;
        }

        if (type is INamedTypeSymbol { IsGenericType: true } list && list.ConstructedFrom.ToDisplayString() == "System.Collections.Generic.List<T>")
        {
            return this.SerializedLayout(list.TypeArguments[0], location) is { } item
                ? new LayoutMember.List(item, this.UdonType(this.compilation.CreateArrayTypeSymbol(list.TypeArguments[0]), location))
                : null;
        }

        if (!IsObjectType(type) || !((INamedTypeSymbol)type).IsSerializable || !this.openLayouts.Add(type))
        {
            return null;
        }

        var layout = this.LayoutOf(type);
        var members = new Dictionary<int, LayoutMember.Member>();
        foreach (var field in layout.GetInstanceFields())
        {
            members[this.FieldIndex(field)] = new LayoutMember.Member(
                field.AssociatedSymbol?.Name ?? field.Name,
                this.SerializedLayout(field.Type, location) ?? new LayoutMember.Scalar(this.UdonType(field.Type, location)));
        }

        this.openLayouts.Remove(type);
        return new LayoutMember.Composite(layout.GetLayoutSize(), this.visibility.GetOrdinal((INamedTypeSymbol)type), members);
    }

    /// <summary>
    /// A field-like event of an own class keeps, in its layout slot, an object array of handlers,
    /// each a pair of the address of a stub that calls the handler and the handler's instance.
    /// Raising the event runs each stub in order, through the event's argument slots; removing a
    /// handler turns its last entry into one whose stub does nothing.
    /// </summary>
    private void Subscribe(IEventAssignmentOperation assignment)
    {
        if (this.EventOf(assignment.EventReference, out var symbol, out var instance) is not { } index ||
            assignment.HandlerValue is not IDelegateCreationOperation { Target: IMethodReferenceOperation handler } || !InSource(handler.Method))
        {
            this.Unsupported(assignment);
            return;
        }

        var self = this.Lower(instance);
        var address = this.slots.GetConstantSlot(AddressType, new CodeAddress(this.HandlerStub(symbol, this.current.Substitution.SubstituteMethod(handler.Method))));
        var target = handler.Instance == null ? this.slots.GetNullSlot("SystemObject") : this.Lower(handler.Instance);
        var handlers = this.Element(self, index, UdonTypeDescriptor.ObjectArray().UdonName(), assignment);
        var length = this.Extern(UdonExternSignatures.ArrayLengthSignature, assignment, handlers, Array.Empty<ValueSpec>(), IntType);
        var intType = this.compilation.GetSpecialType(SpecialType.System_Int32);
        if (assignment.Adds)
        {
            var entry = this.Extern(UdonExternSignatures.ObjectArrayConstructorSignature, assignment, null, new[] { this.Index(2) }, UdonTypeDescriptor.ObjectArray().UdonName());
            this.SetElement(entry, 0, address, assignment);
            this.SetElement(entry, 1, target, assignment);
            var longer = this.Extern(UdonExternSignatures.ObjectArrayConstructorSignature, assignment, null, new[] { this.Operator(BinaryOperatorKind.Add, intType, length, this.Index(1), assignment) }, UdonTypeDescriptor.ObjectArray().UdonName());
            this.Extern(UdonExternSignatures.ArrayCopySignature, assignment, null, new[] { handlers, longer, length }, "SystemVoid");
            this.Extern(UdonExternSignatures.ObjectArraySetSignature, assignment, longer, new[] { length, entry }, "SystemVoid");
            this.SetElement(self, index, longer, assignment);
            return;
        }

        var position = this.slots.CreateTempSlot(IntType);
        var top = this.NewLabel("unsubscribe");
        var end = this.NewLabel("unsubscribed");
        this.nodes.Add(new PairNode(length, position));
        this.nodes.Add(new TextNode(top, false));
        this.nodes.Add(new TypedNode(this.Operator(BinaryOperatorKind.GreaterThan, intType, position, this.Index(0), assignment), end));
        this.Copy(this.Operator(BinaryOperatorKind.Subtract, intType, position, this.Index(1), assignment), position);
        var found = this.Extern(UdonExternSignatures.ObjectArrayGetSignature, assignment, handlers, new[] { position }, UdonTypeDescriptor.ObjectArray().UdonName());
        var sameStub = this.Extern(UdonExternSignatures.ObjectEqualsObjectSignature, assignment, null, new[] { this.Element(found, 0, AddressType, assignment), address }, "SystemBoolean");
        this.nodes.Add(new TypedNode(sameStub, top));
        var sameTarget = this.Extern(UdonExternSignatures.ObjectEqualsObjectSignature, assignment, null, new[] { this.Element(found, 1, "SystemObject", assignment), target }, "SystemBoolean");
        this.nodes.Add(new TypedNode(sameTarget, top));
        this.SetElement(found, 0, this.slots.GetConstantSlot(AddressType, new CodeAddress(this.HandlerStub(null, null))), assignment);
        this.nodes.Add(new TextNode(end, false));
    }

    /// <summary>The layout index of a field-like event, read as the event or as its backing field.</summary>
    private int? EventOf(IOperation reference, out IEventSymbol symbol, out IOperation instance)
    {
        (symbol, instance) = reference switch
        {
            IEventReferenceOperation named => (named.Event, named.Instance),
            IFieldReferenceOperation { Field.AssociatedSymbol: IEventSymbol backed } field => (backed, field.Instance),
            _ => (null, null),
        };
        return symbol == null ? null : this.EventIndex(symbol);
    }

    private int? EventIndex(IEventSymbol symbol) =>
        !symbol.IsStatic && IsObjectType(symbol.ContainingType) && this.LayoutOf(symbol.ContainingType).TryGetEventIndex(symbol, out var index) ? index : null;

    private ValueSpec Raise(IOperation reference, IEnumerable<IArgumentOperation> arguments, IOperation at)
    {
        if (this.EventOf(reference, out var symbol, out var instance) is not { } index)
        {
            return this.Unsupported(at);
        }

        this.raises.Add((this.current, symbol.OriginalDefinition, at));
        var values = this.Arguments(arguments);
        var handlers = this.Element(this.Lower(instance), index, UdonTypeDescriptor.ObjectArray().UdonName(), at);
        var (parameters, target, address) = this.EventSlots(symbol);
        this.EachIndex(handlers, this.NewLabel("nextHandler"), this.NewLabel("raised"), at, position =>
        {
            var entry = this.Extern(UdonExternSignatures.ObjectArrayGetSignature, at, handlers, new[] { position }, UdonTypeDescriptor.ObjectArray().UdonName());
            for (var argument = 0; argument < values.Count; argument++)
            {
                this.Copy(values[argument], parameters[argument]);
            }

            this.Copy(this.Element(entry, 1, "SystemObject", at), target);
            this.Copy(this.Element(entry, 0, AddressType, at), address);
            var back = this.NewLabel("handled");
            this.nodes.Add(new UnaryNode(this.slots.GetConstantSlot(AddressType, new CodeAddress(back))));
            this.nodes.Add(new SpreadNode(address));
            this.nodes.Add(new TextNode(back, false));
        });
        return null;
    }

    /// <summary>The slots an event hands its arguments, its handler's instance and its stub's address through.</summary>
    private (IReadOnlyList<ValueSpec> Parameters, ValueSpec Target, ValueSpec Address) EventSlots(IEventSymbol symbol)
    {
        symbol = symbol.OriginalDefinition;
        if (!this.eventSlots.TryGetValue(symbol, out var found))
        {
            var invoke = ((INamedTypeSymbol)symbol.Type).DelegateInvokeMethod;
            found = (
                invoke.Parameters.Select(parameter => this.slots.CreateNamedSlot(symbol.Name + "_" + parameter.Name, this.UdonType(parameter.Type, FirstLocation(symbol)), null, false)).ToList(),
                this.slots.CreateNamedSlot(symbol.Name + "_target", "SystemObject", null, false),
                this.slots.CreateNamedSlot(symbol.Name + "_handler", AddressType, null, false));
            this.eventSlots.Add(symbol, found);
        }

        return found;
    }

    /// <summary>
    /// The label of the stub that hands an event's arguments and instance to one handler and
    /// calls it, made once per event and handler; with no event, the stub that does nothing.
    /// </summary>
    private string HandlerStub(IEventSymbol symbol, IMethodSymbol handler)
    {
        var key = (symbol?.OriginalDefinition, handler);
        if (!this.stubs.TryGetValue(key, out var label))
        {
            label = this.NewLabel(handler == null ? "noHandler" : handler.Name + "_handler");
            var frame = new MethodFrame(null, label, this.slots.CreateNamedSlot(label + "_returnAddress", AddressType, null, false), null)
            {
                Body = () =>
                {
                    if (handler == null)
                    {
                        return;
                    }

                    var callee = this.FrameOf(handler, null);
                    var (parameters, target, _) = this.EventSlots(symbol);
                    for (var index = 0; index < handler.Parameters.Length; index++)
                    {
                        this.Copy(parameters[index], callee.Parameters[handler.Parameters[index].OriginalDefinition]);
                    }

                    this.Copy(target, callee.Self);
                    this.Call(callee.Label, this.NewLabel(handler.Name + "_back"));
                },
            };
            this.stubs.Add(key, label);
            this.pendingBodies.Enqueue(frame);
        }

        return label;
    }

    private static object ZeroOf(ITypeSymbol type) =>
        type.IsValueType && Type.GetType("System." + type.MetadataName) is { IsPrimitive: true } primitive ? Activator.CreateInstance(primitive) : null;

    /// <summary>
    /// The default heap layout pairs each field of an object embedded in the behaviour with a slot
    /// of its own: the object is a root field's new instance of an own class or struct, made with
    /// no arguments, and the root's code only reads and writes its fields. With heapPairingOff the
    /// object is kept whole in its one object-array slot. The paired slots are the cells that
    /// CellsAdded counts.
    /// </summary>
    private bool Embed(IFieldSymbol field, ISymbolInitializerOperation initializer)
    {
        if (this.heapPairingOff || field.IsStatic ||
            initializer?.Value is not IObjectCreationOperation { Arguments.Length: 0, Initializer: null, Constructor.IsImplicitlyDeclared: true } creation ||
            !IsObjectType(creation.Type) || ((INamedTypeSymbol)creation.Type).IsGenericType || !this.OnlyMembersUsed(field))
        {
            return false;
        }

        var layout = this.LayoutOf(creation.Type);
        var values = new List<object>();
        foreach (var member in layout.GetInstanceFields())
        {
            object value = ZeroOf(member.Type);
            if (this.InitializerOf(member) is { } memberInitializer && !TryStartingValue(memberInitializer.Value, out value))
            {
                return false;
            }

            values.Add(value);
        }

        if (layout.GetInstanceEvents().Count > 0)
        {
            return false;
        }

        var cells = new Dictionary<IFieldSymbol, ValueSpec>(SymbolEqualityComparer.Default);
        for (var index = 0; index < values.Count; index++)
        {
            var member = layout.GetInstanceFields()[index];
            cells[member.OriginalDefinition] = this.slots.CreateNamedSlot(field.Name + "_" + (member.AssociatedSymbol?.Name ?? member.Name), this.UdonType(member.Type, FirstLocation(member)), values[index], IsSerialized(field));
        }

        this.embedded.Add(field.OriginalDefinition, cells);
        this.cellsAdded += cells.Count;
        return true;
    }

    /// <summary>Whether every use of the field in the root's code is the instance of one of its fields.</summary>
    private bool OnlyMembersUsed(IFieldSymbol field)
    {
        foreach (var reference in this.ownTypes.SelectMany(type => type.DeclaringSyntaxReferences))
        {
            var model = this.usage.GetSemanticModel(reference.SyntaxTree);
            foreach (var name in reference.GetSyntax().DescendantNodes().OfType<Microsoft.CodeAnalysis.CSharp.Syntax.IdentifierNameSyntax>().Where(name => name.Identifier.ValueText == field.Name))
            {
                var node = name.Parent is Microsoft.CodeAnalysis.CSharp.Syntax.MemberAccessExpressionSyntax access && access.Name == name ? access : (SyntaxNode)name;
                if (model.GetOperation(node) is IFieldReferenceOperation use && SymbolEqualityComparer.Default.Equals(use.Field.OriginalDefinition, field.OriginalDefinition) &&
                    !(use.Parent is IFieldReferenceOperation { Field.IsStatic: false } member && member.Instance == use))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>The paired slot of a field of an embedded object, or null.</summary>
    private ValueSpec EmbeddedCell(IFieldReferenceOperation reference) =>
        reference.Instance is IFieldReferenceOperation { Instance: null or IInstanceReferenceOperation } owner &&
        this.embedded.TryGetValue(owner.Field.OriginalDefinition, out var cells) && cells.TryGetValue(reference.Field.OriginalDefinition, out var cell) ? cell : null;
}

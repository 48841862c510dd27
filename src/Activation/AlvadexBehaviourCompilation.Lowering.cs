/*
 * Statements and expressions of the compiler core, lowered over Roslyn's operation tree. An
 * expression lowers to the slot that holds its value; a construct with no lowering here is an
 * error at its location that names it. The lowering recurses, so it checks the stack at every
 * level: code nested too deeply ends in InsufficientExecutionStackException, which the caller
 * reports as UDN0002.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Operations;
using SyntaxNodes;
using Alvadex.Compiler.Diagnostics;
using Alvadex.Compiler.Udon;

namespace Activation;

internal sealed partial class AlvadexBehaviourCompilation
{
    /// <summary>
    /// The Udon extern for joining two strings. Binary uses it for string + once both sides have
    /// been turned into strings.
    /// </summary>
    private const string ConcatSignature = "SystemString.__Concat__SystemString_SystemString__SystemString";
    /// <summary>
    /// Convert uses this extern so that a cast from a real number to an integer drops the fraction.
    /// Without it, System.Convert would round instead.
    /// </summary>
    private const string TruncateSignature = "SystemMath.__Truncate__SystemDouble__SystemDouble";

    /// <summary>
    /// Appends the nodes for one statement to the shared node list, in source order. An expression
    /// statement drops the value that Lower returns.
    /// </summary>
    private void LowerStatement(IOperation operation)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        switch (operation)
        {
            case IBlockOperation block:
                foreach (var statement in block.Operations)
                {
                    this.LowerStatement(statement);
                }

                break;
            case IVariableDeclarationGroupOperation group:
                foreach (var declaration in group.Declarations)
                {
                    foreach (var declarator in declaration.Declarators)
                    {
                        var local = this.Local(declarator.Symbol, declarator);
                        // The declarator's own initializer is used first. If it has none, the
                        // initializer shared by the whole declaration is used.
                        var initializer = declarator.Initializer ?? declaration.Initializer;
                        if (initializer != null)
                        {
                            // Copy adds no node when the initializer's slot is already the local's
                            // slot.
                            this.Copy(this.ValueOf(initializer.Value), local);
                        }
                    }
                }

                break;
            case IExpressionStatementOperation statement:
                this.Lower(statement.Operation);
                break;
            // Both forms of return jump to the frame's exit label. Statements after a return in
            // the same block are still lowered, but at run time the jump passes over them.
            case IReturnOperation { ReturnedValue: { } value }:
                this.Copy(this.Lower(value), this.current.Result);
                this.nodes.Add(new NameNode(this.current.Exit));
                break;
            case IReturnOperation:
                this.nodes.Add(new NameNode(this.current.Exit));
                break;
            case IConditionalOperation conditional:
                this.LowerIf(conditional);
                break;
            case IWhileLoopOperation loop:
                this.LowerWhile(loop);
                break;
            case IForLoopOperation loop:
                this.LowerFor(loop);
                break;
            case IForEachLoopOperation loop:
                this.LowerForEach(loop);
                break;
            // The jump goes to the label that LabelOf gives the branch target. The loop and switch
            // lowerings place their labels through LabelOf as well, so the jump and the label
            // match.
            case IBranchOperation { BranchKind: BranchKind.Break or BranchKind.Continue } branch:
                this.nodes.Add(new NameNode(this.LabelOf(branch.Target)));
                break;
            case ISwitchOperation switchOperation:
                this.LowerSwitch(switchOperation);
                break;
            case IEmptyOperation:
                break;
            // Any other statement kind, such as goto or try, is reported, and no node is emitted
            // for it.
            default:
                this.Unsupported(operation);
                break;
        }
    }

    private void LowerIf(IConditionalOperation conditional)
    {
        // For "if (c) A else B" the layout is: jump to else when c is false; A; jump to endIf;
        // else:; B; endIf:. With no else branch, the else label sits right after A, and no endIf
        // label or jump is made.
        var otherwise = this.NewLabel("else");
        this.nodes.Add(new TypedNode(this.Lower(conditional.Condition), otherwise));
        this.LowerStatement(conditional.WhenTrue);
        if (conditional.WhenFalse == null)
        {
            this.nodes.Add(new TextNode(otherwise, false));
            return;
        }

        var end = this.NewLabel("endIf");
        this.nodes.Add(new NameNode(end));
        this.nodes.Add(new TextNode(otherwise, false));
        this.LowerStatement(conditional.WhenFalse);
        this.nodes.Add(new TextNode(end, false));
    }

    private void LowerWhile(IWhileLoopOperation loop)
    {
        var next = this.LabelOf(loop.ContinueLabel);
        var exit = this.LabelOf(loop.ExitLabel);
        // A while loop places the continue label, tests the condition and jumps out when it is
        // false, runs the body, then jumps back to the continue label to test again.
        if (loop.ConditionIsTop)
        {
            this.nodes.Add(new TextNode(next, false));
            this.nodes.Add(new TypedNode(this.Lower(loop.Condition), exit));
            this.LowerStatement(loop.Body);
            this.nodes.Add(new NameNode(next));
        }
        else
        {
            // A do-while runs the body first from a fresh top label. The continue label sits just
            // before the test, so continue still checks the condition. A passing test jumps back
            // to top.
            var top = this.NewLabel("do");
            this.nodes.Add(new TextNode(top, false));
            this.LowerStatement(loop.Body);
            this.nodes.Add(new TextNode(next, false));
            this.nodes.Add(new TypedNode(this.Lower(loop.Condition), exit));
            this.nodes.Add(new NameNode(top));
        }

        this.nodes.Add(new TextNode(exit, false));
    }

    private void LowerFor(IForLoopOperation loop)
    {
        var top = this.NewLabel("for");
        var exit = this.LabelOf(loop.ExitLabel);
        // The Before statements, such as "int i = 0", run once, ahead of the top label the loop
        // jumps back to.
        foreach (var statement in loop.Before)
        {
            this.LowerStatement(statement);
        }

        this.nodes.Add(new TextNode(top, false));
        // A for loop with no condition, as in for(;;), emits no test, so only a break or a return
        // leaves it.
        if (loop.Condition != null)
        {
            this.nodes.Add(new TypedNode(this.Lower(loop.Condition), exit));
        }

        this.LowerStatement(loop.Body);
        // The continue label is placed after the body and before the AtLoopBottom statements. A
        // continue therefore still runs the increment, for example i++, before the next test.
        this.nodes.Add(new TextNode(this.LabelOf(loop.ContinueLabel), false));
        foreach (var statement in loop.AtLoopBottom)
        {
            this.LowerStatement(statement);
        }

        this.nodes.Add(new NameNode(top));
        this.nodes.Add(new TextNode(exit, false));
    }

    /// <summary>
    /// The value is compared with each case value in order, jumping to the first section that
    /// matches, else to the default section, else past the switch.
    /// </summary>
    private void LowerSwitch(ISwitchOperation switchOperation)
    {
        var value = this.Lower(switchOperation.Value);
        var exit = this.LabelOf(switchOperation.ExitLabel);
        // One label is made per section, in section order, before any test is emitted, so the test
        // chain can jump forward to the bodies.
        var sections = switchOperation.Cases.Select(_ => this.NewLabel("case")).ToArray();
        // With no default clause, a value that matches nothing jumps straight to the exit.
        var fallback = exit;
        for (var index = 0; index < sections.Length; index++)
        {
            foreach (var clause in switchOperation.Cases[index].Clauses)
            {
                if (clause is IDefaultCaseClauseOperation)
                {
                    // A default clause only records its section and is never tested in the chain,
                    // so it is taken last wherever it appears. Example: for sections case 1,
                    // default, case 2 and a value of 2, the chain tests 1, then 2, and enters the
                    // third section. A value of 5 fails both tests and enters the default section.
                    fallback = sections[index];
                }
                else if (clause is ISingleValueCaseClauseOperation single)
                {
                    var next = this.NewLabel("notCase");
                    // The switch value is lowered once and compared with each case value in turn.
                    // Operator chooses the equality extern from the switch value's type.
                    var equal = this.Operator(BinaryOperatorKind.Equals, switchOperation.Value.Type, value, this.Lower(single.Value), clause);
                    // On a mismatch, control jumps to a fresh notCase label placed just after the
                    // jump into the section, so the next clause's test follows.
                    this.nodes.Add(new TypedNode(equal, next));
                    this.nodes.Add(new NameNode(sections[index]));
                    this.nodes.Add(new TextNode(next, false));
                }
                else
                {
                    // Any other clause kind, such as a pattern or a relational clause, is reported
                    // rather than lowered.
                    this.Unsupported(clause);
                }
            }
        }

        // Control reaches this jump only after every test has failed.
        this.nodes.Add(new NameNode(fallback));
        // The bodies are laid out back to back with no jumps between them. C# requires each
        // section to end in a jump such as break or return, and break goes to the exit label, so
        // one section does not run into the next.
        for (var index = 0; index < sections.Length; index++)
        {
            this.nodes.Add(new TextNode(sections[index], false));
            foreach (var statement in switchOperation.Cases[index].Body)
            {
                this.LowerStatement(statement);
            }
        }

        this.nodes.Add(new TextNode(exit, false));
    }

    /// <summary>The slot holding the expression's value; null for a call that returns nothing.</summary>
    private ValueSpec Lower(IOperation operation)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        // A compile-time constant, such as 2 + 3 or a const field, becomes a constant slot at
        // once, and its operands are never lowered. A constant without a type goes on to the
        // switch below.
        if (operation.ConstantValue.HasValue && operation.Type != null)
        {
            return this.Constant(operation.Type, operation.ConstantValue.Value, operation);
        }

        switch (operation)
        {
            // This case is checked before every other, so an operation that IsSyncedFlow accepts
            // never reaches the case for its own kind.
            case var flow when this.IsSyncedFlow(flow):
                return this.slots.GetNullSlot("SystemObject");
            case ILocalReferenceOperation local:
                return this.Local(local.Local, operation);
            // A parameter that is not in the current frame's table falls through to the default
            // case and is reported.
            case IParameterReferenceOperation parameter when this.current.Parameters.TryGetValue(parameter.Parameter.OriginalDefinition, out var slot):
                return slot;
            case IFieldReferenceOperation field:
                return this.ReadField(field);
            // The cases are matched in order, so a read of a synced property is taken here before
            // the plain property case below.
            case IPropertyReferenceOperation property when property.Property.ContainingType.IsSynced():
                return this.ReadSynced(property);
            case IPropertyReferenceOperation property:
                return this.ReadProperty(property);
            case IInstanceReferenceOperation:
                // `this` becomes the frame's own self slot when the frame has one. Otherwise it
                // becomes the shared this slot, typed as the UdonBehaviour component.
                return this.current.Self ?? this.slots.GetThisSlot(UdonTypeDescriptor.UdonBehaviourComponent().UdonName());
            case IArrayCreationOperation creation:
                return this.CreateArray(creation);
            case IArrayElementReferenceOperation element:
                return this.ReadElement(element);
            case ITypeOfOperation typeOf:
                return this.TypeOf(typeOf);
            case IDefaultValueOperation:
                return this.slots.GetNullSlot(this.UdonType(operation.Type, LocationOf(operation)));
            case IConversionOperation conversion:
                return this.Convert(conversion);
            // The && and || operators are split off ahead of the general binary case because their
            // right operand must not be lowered up front.
            case IBinaryOperation binary when binary.OperatorKind is BinaryOperatorKind.ConditionalAnd or BinaryOperatorKind.ConditionalOr:
                return this.ShortCircuit(binary);
            case IBinaryOperation binary:
                return this.Binary(binary.OperatorKind, binary.LeftOperand, null, binary.RightOperand, binary.OperatorMethod, binary);
            case IUnaryOperation unary:
                return this.Unary(unary);
            case IIncrementOrDecrementOperation increment:
                return this.Increment(increment);
            case ISimpleAssignmentOperation assignment:
                // The assigned value is also the value of the expression, so in a = b = c the slot
                // of c passes outward.
                var assigned = this.ValueOf(assignment.Value);
                this.Store(assignment.Target, assigned);
                return assigned;
            // Only compound assignments with no conversion on either side reuse Binary, with the
            // target already lowered as the left value. For example, x += 1 on an int qualifies. A
            // byte b with b += 1 widens to int and narrows back, so it falls to the default case.
            case ICompoundAssignmentOperation compound when compound.InConversion.IsIdentity && compound.OutConversion.IsIdentity:
                var combined = this.Binary(compound.OperatorKind, compound.Target, this.Lower(compound.Target), compound.Value, compound.OperatorMethod, compound);
                this.Store(compound.Target, combined);
                return combined;
            // An if statement is also an IConditionalOperation but has no type, so only the ?:
            // expression reaches Choose.
            case IConditionalOperation conditional when conditional.Type != null:
                return this.Choose(conditional);
            case IEventAssignmentOperation assignment:
                this.Subscribe(assignment);
                return null;
            // Invoking an event raises it, whether the call goes through the event or through its
            // associated field. The next case passes the accessed reference of a conditional
            // access whose not-null branch is an invocation, such as `handler?.Invoke(x)`, to
            // Raise.
            case IInvocationOperation { Instance: IEventReferenceOperation or IFieldReferenceOperation { Field.AssociatedSymbol: IEventSymbol } } raise:
                return this.Raise(raise.Instance, raise.Arguments, raise);
            case IConditionalAccessOperation { Operation: var reference, WhenNotNull: IInvocationOperation raise }:
                return this.Raise(reference, raise.Arguments, raise);
            case IInvocationOperation invocation when IsNetworkCall(invocation):
                return this.LowerNetworkCall(invocation);
            case IInvocationOperation invocation:
                return this.Invoke(invocation);
            case IObjectCreationOperation creation when IsObjectType(creation.Type):
                return this.Create(creation);
            // A constructor with no source declaration and no object or collection initializer
            // becomes a ctor extern. Any other object creation outside the object types is
            // reported.
            case IObjectCreationOperation creation when creation.Constructor != null && creation.Constructor.DeclaringSyntaxReferences.Length == 0 && creation.Initializer == null:
                return this.ExternCall(creation.Constructor, null, this.Arguments(creation.Arguments), creation);
            default:
                return this.Unsupported(operation);
        }
    }

    private void Copy(ValueSpec value, ValueSpec target)
    {
        // No node is emitted when either slot is null, as for the value of a void call, or when a
        // slot would be copied onto itself.
        if (value != null && target != null && value != target)
        {
            this.nodes.Add(new PairNode(value, target));
        }
    }

    private ValueSpec Local(ILocalSymbol local, IOperation at) => this.slots.GetLocalSlot(local, this.UdonType(local.Type, LocationOf(at)));

    private ValueSpec Constant(ITypeSymbol type, object value, IOperation at)
    {
        var name = this.UdonType(type, LocationOf(at));
        // A null constant gets a null slot of its type rather than a constant slot.
        return value == null ? this.slots.GetNullSlot(name) : this.slots.GetConstantSlot(name, value);
    }

    private ValueSpec TypeOf(ITypeOfOperation typeOf) => this.TypeOf(this.UdonType(typeOf.TypeOperand, LocationOf(typeOf)));

    private ValueSpec TypeOf(string name)
    {
        // Type objects are cached by Udon type name, so every typeof(T) for the same T shares one
        // slot named "type_" followed by that name.
        if (!this.typeOfSlots.TryGetValue(name, out var slot))
        {
            this.typeOfSlots.Add(name, slot = this.slots.CreateTypedSlot("type_" + name, "SystemType", new TypeOfSymbol(name)));
        }

        return slot;
    }

    /// <summary>
    /// The comparison uses original definitions, so a constructed generic form of one of the
    /// program's types still counts as its own.
    /// </summary>
    private bool IsOwn(ISymbol member) => member.ContainingType != null && this.ownTypes.Contains(member.ContainingType.OriginalDefinition);

    private ValueSpec ReadField(IFieldReferenceOperation reference)
    {
        // A field read tries, in order: an embedded cell; a field slot; a remote get; a per-object
        // field; and a metadata get_ extern.
        if (this.EmbeddedCell(reference) is { } cell)
        {
            return cell;
        }

        // The `is` pattern binds tighter than &&. The test is therefore: the field is the
        // program's own or static, AND it is read through `this` or through no instance, AND it
        // has a slot. So this.speed reads its slot directly, while other.speed goes on to the
        // later cases.
        if ((this.IsOwn(reference.Field) || reference.Field.IsStatic) && reference.Instance is null or IInstanceReferenceOperation &&
            this.slots.TryGetFieldSlot(reference.Field.OriginalDefinition, out var slot))
        {
            return slot;
        }

        if (InSource(reference.Field) && this.IsRemote(reference.Instance))
        {
            return this.GetRemote(this.Lower(reference.Instance), reference.Field.Name, reference.Field.Type, reference);
        }

        if (IsObjectType(reference.Field.ContainingType) && !reference.Field.IsStatic)
        {
            return this.FieldValue(reference.Field, this.Lower(reference.Instance), reference);
        }

        // A field with no source declaration is read through a get_ extern. For v.x on a Vector3,
        // the signature uses the Vector3 Udon type, the name get_x, no parameters, and the Udon
        // type of the field as the result.
        if (reference.Field.DeclaringSyntaxReferences.Length == 0)
        {
            var field = reference.Field;
            var signature = UdonExternSignatures.BuildExternSignature(
                this.UdonType(field.ContainingType, LocationOf(reference)), "get_" + field.Name, Array.Empty<string>(), this.UdonType(field.Type, LocationOf(reference)));
            // A static field passes no instance. An instance field read through `this` uses `this`
            // typed as the field's declaring type.
            var instance = field.IsStatic ? null : this.Instance(reference.Instance, field);
            return this.Extern(signature, reference, instance, Array.Empty<ValueSpec>(), this.UdonType(field.Type, LocationOf(reference)));
        }

        return this.Unsupported(reference);
    }

    private ValueSpec ReadProperty(IPropertyReferenceOperation reference)
    {
        var property = reference.Property;
        // An own property read through `this` uses its backing field slot when it has one, as an
        // auto-property does. Otherwise its getter is called as one of the program's methods.
        if (this.IsOwn(property) && reference.Instance is null or IInstanceReferenceOperation)
        {
            if (this.BackingField(property) is { } field)
            {
                return field;
            }

            // The arguments of an indexer's access become the getter's arguments.
            return this.CallOwn(property.GetMethod, null, this.Arguments(reference.Arguments), reference);
        }

        if (InSource(property) && this.IsRemote(reference.Instance))
        {
            return this.GetRemote(this.Lower(reference.Instance), property.Name, property.Type, reference);
        }

        if (InSource(property) && property.GetMethod != null)
        {
            var self = property.IsStatic ? null : this.Lower(reference.Instance);
            // The getter is substituted for the current frame's generic arguments. IsBase tells
            // Dispatch whether the access was written as base.
            return this.Dispatch(this.current.Substitution.SubstituteMethod(property.GetMethod), self, this.Arguments(reference.Arguments), reference, IsBase(reference.Instance));
        }

        if (property.DeclaringSyntaxReferences.Length == 0 && property.GetMethod != null)
        {
            // An engine or system property becomes an extern call of its getter.
            return this.ExternCall(property.GetMethod, this.Instance(reference.Instance, property), this.Arguments(reference.Arguments), reference);
        }

        return this.Unsupported(reference);
    }

    private ValueSpec BackingField(IPropertySymbol property) =>
        this.BackingFieldOf(property) is { } field && this.slots.TryGetFieldSlot(field.OriginalDefinition, out var slot) ? slot : null;

    /// <summary>
    /// Looks for the containing type's field whose AssociatedSymbol is the property, and returns
    /// null when there is none, as for a computed property.
    /// </summary>
    private IFieldSymbol BackingFieldOf(IPropertySymbol property) =>
        property.ContainingType.GetMembers().OfType<IFieldSymbol>()
            .FirstOrDefault(candidate => SymbolEqualityComparer.Default.Equals(candidate.AssociatedSymbol, property.OriginalDefinition));

    /// <summary>
    /// Decided from syntax alone: true only when the receiver is written as base.
    /// </summary>
    private static bool IsBase(IOperation instance) => instance?.Syntax is Microsoft.CodeAnalysis.CSharp.Syntax.BaseExpressionSyntax;

    /// <summary>Writes a value to a local, parameter, field of the program or property.</summary>
    private void Store(IOperation target, ValueSpec value)
    {
        switch (target)
        {
            case ILocalReferenceOperation local:
                this.Copy(value, this.Local(local.Local, target));
                return;
            case IParameterReferenceOperation parameter when this.current.Parameters.TryGetValue(parameter.Parameter.OriginalDefinition, out var slot):
                this.Copy(value, slot);
                return;
            // The same test as in ReadField: the field is own or static, it is reached through
            // `this` or through no instance, and it has a slot.
            case IFieldReferenceOperation field when (this.IsOwn(field.Field) || field.Field.IsStatic) && field.Instance is null or IInstanceReferenceOperation &&
                this.slots.TryGetFieldSlot(field.Field.OriginalDefinition, out var fieldSlot):
                this.Copy(value, fieldSlot);
                return;
            case IFieldReferenceOperation field when this.EmbeddedCell(field) is { } cell:
                this.Copy(value, cell);
                return;
            case IFieldReferenceOperation field when InSource(field.Field) && this.IsRemote(field.Instance):
                this.SetRemote(this.Lower(field.Instance), field.Field.Name, value, target);
                return;
            case IFieldReferenceOperation field when IsObjectType(field.Field.ContainingType) && !field.Field.IsStatic:
                this.SetFieldValue(field.Field, this.Lower(field.Instance), value, target);
                return;
            case IArrayElementReferenceOperation element when element.Indices.Length == 1:
                // The array extern takes the array instance, then the value, then the index. Only
                // single-index access matches here; any other shape falls to the default case.
                this.Extern(UdonExternSignatures.ArraySetValueSignature, target, this.Lower(element.ArrayReference), new[] { value, this.Lower(element.Indices[0]) }, "SystemVoid");
                return;
            case IPropertyReferenceOperation property when property.Property.ContainingType.IsSynced():
                this.WriteSynced(property, value);
                return;
            case IPropertyReferenceOperation property when this.IsOwn(property.Property) && property.Instance is null or IInstanceReferenceOperation:
                if (this.BackingField(property.Property) is { } backing)
                {
                    this.Copy(value, backing);
                }
                else if (property.Property.SetMethod != null)
                {
                    // A setter receives any index arguments first and the value last, in the order
                    // of the setter's parameters.
                    this.CallOwn(property.Property.SetMethod, null, this.Arguments(property.Arguments).Append(value).ToList(), target);
                }
                else
                {
                    this.Unsupported(target);
                }

                return;
            case IPropertyReferenceOperation property when InSource(property.Property) && this.IsRemote(property.Instance):
                this.SetRemote(this.Lower(property.Instance), property.Property.Name, value, target);
                return;
            case IPropertyReferenceOperation property when InSource(property.Property) && property.Property.SetMethod != null:
                var self = property.Property.IsStatic ? null : this.Lower(property.Instance);
                var setter = this.current.Substitution.SubstituteMethod(property.Property.SetMethod);
                // The setter is substituted for the current frame's generic arguments and
                // dispatched like the getter in ReadProperty, with the value appended after the
                // index arguments.
                this.Dispatch(setter, self, this.Arguments(property.Arguments).Append(value).ToList(), target, IsBase(property.Instance));
                return;
            case IPropertyReferenceOperation property when property.Property.DeclaringSyntaxReferences.Length == 0 && property.Property.SetMethod != null:
                this.ExternCall(
                    property.Property.SetMethod,
                    this.Instance(property.Instance, property.Property),
                    this.Arguments(property.Arguments).Append(value).ToList(),
                    target);
                return;
            default:
                this.Unsupported(target);
                return;
        }
    }

    /// <summary>
    /// The instance of an engine or system member: a member the behaviour inherits is called on
    /// `this` typed as the member's declaring type.
    /// </summary>
    private ValueSpec Instance(IOperation instance, ISymbol member)
    {
        // For example, transform read inside a behaviour goes through `this` typed as Component,
        // the type that declares transform, rather than as the behaviour itself.
        if (instance is IInstanceReferenceOperation)
        {
            return this.slots.GetThisSlot(this.UdonType(member.ContainingType, LocationOf(instance)));
        }

        return instance == null ? null : this.Lower(instance);
    }

    private IReadOnlyList<ValueSpec> Arguments(IEnumerable<IArgumentOperation> arguments)
    {
        var values = new List<ValueSpec>();
        // Arguments are sorted by parameter ordinal, so F(b: 2, a: 1) yields the slots for 1 and
        // 2, in that order. Evaluation also follows parameter order rather than source order. A
        // ref, out or in argument is reported and takes its place in the list.
        foreach (var argument in arguments.OrderBy(argument => argument.Parameter?.Ordinal ?? 0))
        {
            values.Add(argument.Parameter?.RefKind is null or RefKind.None
                ? this.ValueOf(argument.Value)
                : this.Unsupported(argument));
        }

        return values;
    }

    private ValueSpec Invoke(IInvocationOperation invocation)
    {
        var method = this.current.Substitution.SubstituteMethod(invocation.TargetMethod);
        // An own method called through `this` or with no receiver uses the most derived override,
        // unless the call is written as base.
        if (this.IsOwn(method) && invocation.Instance is null or IInstanceReferenceOperation)
        {
            return this.CallOwn(IsBase(invocation.Instance) ? method : this.MostDerived(method), null, this.Arguments(invocation.Arguments), invocation);
        }

        // A method declared outside source becomes an extern. ReducedFrom supplies the unreduced
        // static form when the symbol is a reduced extension method.
        if (!InSource(method))
        {
            var instance = method.IsStatic ? null : this.Instance(invocation.Instance, method);
            return this.ExternCall(method.ReducedFrom ?? method, instance, this.Arguments(invocation.Arguments), invocation);
        }

        // Any other source method goes to CallRemote when its instance is remote, and through
        // Dispatch otherwise.
        var self = method.IsStatic ? null : this.Lower(invocation.Instance);
        if (this.IsRemote(invocation.Instance))
        {
            return this.CallRemote(method, self, this.Arguments(invocation.Arguments), invocation);
        }

        return this.Dispatch(method, self, this.Arguments(invocation.Arguments), invocation, IsBase(invocation.Instance));
    }

    /// <summary>The override the root's own chain gives a virtual method, else the method itself.</summary>
    private IMethodSymbol MostDerived(IMethodSymbol method)
    {
        // A method that is not virtual, abstract or override cannot be overridden, so it is
        // returned as it is.
        if (!method.IsVirtual && !method.IsAbstract && !method.IsOverride)
        {
            return method;
        }

        return OverrideIn(this.root, method) ?? method;
    }

    /// <summary>
    /// Calls one of the program's methods: arguments are all evaluated before any parameter is
    /// written, and the result is copied out before another call can overwrite it.
    /// </summary>
    private ValueSpec CallOwn(IMethodSymbol method, ValueSpec self, IReadOnlyList<ValueSpec> arguments, IOperation at)
    {
        // FrameOf gives the callee's fixed slots: its parameters, self and result, along with its
        // entry label. Each call site is recorded together with the caller's frame.
        var frame = this.FrameOf(method, null);
        this.calls.Add((this.current, frame, at));
        // An argument whose kind is not Value2 or Value3 is first copied into a temp. Example:
        // inside F(a, b), a call F(b, a) without temps would copy b into a, then copy the new a
        // into b, and both would end up equal to b.
        var values = arguments.Select(argument => argument != null && argument.Kind != Priority.Value2 && argument.Kind != Priority.Value3
            ? this.Duplicate(argument)
            : argument).ToList();
        for (var index = 0; index < values.Count; index++)
        {
            this.Copy(values[index], frame.Parameters[frame.Method.Parameters[index].OriginalDefinition]);
        }

        this.Copy(self, frame.Self);
        // The return label is a fresh label built from the method name plus "_back".
        this.Call(frame.Label, this.NewLabel(frame.Method.Name + "_back"));
        if (frame.Result == null)
        {
            return null;
        }

        // The callee has one result slot, and its next call reuses it. So in F(1) + F(2), the
        // first result must be copied to a temp before the second call overwrites that slot.
        return this.Duplicate(frame.Result);
    }

    private ValueSpec Duplicate(ValueSpec value)
    {
        // Returns a new temp of the same Udon type, with the copy node already emitted.
        var copy = this.slots.CreateTempSlot(value.TypeName);
        this.nodes.Add(new PairNode(value, copy));
        return copy;
    }

    /// <summary>
    /// An engine or system method as an extern: declaring type, name, parameter types and result
    /// type in Udon names. A constructor's result is its type.
    /// </summary>
    private ValueSpec ExternCall(IMethodSymbol method, ValueSpec instance, IReadOnlyList<ValueSpec> arguments, IOperation at)
    {
        var location = LocationOf(at);
        var constructor = method.MethodKind == MethodKind.Constructor;
        var declaring = this.UdonType(method.ContainingType, location);
        // Example: new Vector3(1, 2, 3) builds a ctor signature on the Vector3 Udon type with
        // three float parameters and Vector3 as the result. The signature passes no instance.
        var result = constructor ? declaring : this.UdonType(method.ReturnType, location);
        var signature = UdonExternSignatures.BuildExternSignature(
            declaring,
            constructor ? "ctor" : method.Name,
            method.Parameters.Select(parameter => this.UdonType(parameter.Type, location)).ToList(),
            result,
            constructor && method.Parameters.Length == 0);
        return this.Extern(signature, at, constructor ? null : instance, arguments, result);
    }

    private ValueSpec Extern(string signature, IOperation at, ValueSpec instance, IEnumerable<ValueSpec> arguments, string resultType)
    {
        // An extern that Udon does not expose is reported as UDN0005 but is still emitted, so
        // lowering continues and later errors are reported too.
        if (!this.IsUsable(signature, false))
        {
            this.refusals.AddError(
                DiagnosticCodes.Udn0005,
                $"The extern '{signature}' is not one Udon exposes, so '{(at == null ? this.current.Method.ToDisplayString() : Snippet(at))}' cannot run in Udon.",
                at == null ? FirstLocation(this.current.Method) : LocationOf(at));
        }

        // The node's operands are the instance first, then the arguments, then the result slot. A
        // void extern gets no result slot and returns null.
        var items = new List<ValueSpec>();
        if (instance != null)
        {
            items.Add(instance);
        }

        items.AddRange(arguments);
        ValueSpec result = null;
        if (resultType != "SystemVoid")
        {
            result = this.slots.CreateTempSlot(resultType);
            items.Add(result);
        }

        this.nodes.Add(new ListNode(signature, items.ToArray()));
        return result;
    }

    /// <summary>
    /// A conversion that keeps the value (identity, reference, boxing, enum) reuses its slot;
    /// numbers go through System.Convert, and a cast from a real number to an integer truncates
    /// first, as C# does.
    /// </summary>
    private ValueSpec Convert(IConversionOperation conversion)
    {
        var kind = conversion.GetConversion();
        // A conversion that keeps the value returns the operand's own slot, so (object)x and x
        // share one slot.
        if (kind.IsIdentity || kind.IsReference || kind.IsBoxing || kind.IsUnboxing || kind.IsEnumeration)
        {
            return this.Lower(conversion.Operand);
        }

        // A user-defined conversion declared in metadata, such as Unity's implicit Vector3 to
        // Vector2, becomes a static extern that takes the operand as its one argument.
        if (kind.IsUserDefined && kind.MethodSymbol is { } method && method.DeclaringSyntaxReferences.Length == 0)
        {
            return this.ExternCall(method, null, new[] { this.Lower(conversion.Operand) }, conversion);
        }

        if (!kind.IsNumeric)
        {
            return this.Unsupported(conversion);
        }

        var from = conversion.Operand.Type;
        var to = conversion.Type;
        var value = this.Lower(conversion.Operand);
        var fromName = this.UdonType(from, LocationOf(conversion));
        // Example: (int)-2.7f widens the float to a double, truncates it to -2.0, and converts
        // that to -2. Without the truncate step, Convert would round to -3.
        if (from.SpecialType is SpecialType.System_Single or SpecialType.System_Double && IsInteger(to))
        {
            if (from.SpecialType == SpecialType.System_Single)
            {
                value = this.Extern(UdonExternSignatures.ConvertSignature(fromName, "SystemDouble", "Double"), conversion, null, new[] { value }, "SystemDouble");
            }

            value = this.Extern(TruncateSignature, conversion, null, new[] { value }, "SystemDouble");
            fromName = "SystemDouble";
        }

        var toName = this.UdonType(to, LocationOf(conversion));
        // The target's metadata name, such as Int32, is passed as ConvertSignature's third
        // argument, just as Double is for the widening above.
        return this.Extern(UdonExternSignatures.ConvertSignature(fromName, toName, to.MetadataName), conversion, null, new[] { value }, toName);
    }

    /// <summary>
    /// char counts as an integer here, so (char)65.9 also truncates before converting.
    /// </summary>
    private static bool IsInteger(ITypeSymbol type) => type.SpecialType is SpecialType.System_SByte or SpecialType.System_Byte
        or SpecialType.System_Int16 or SpecialType.System_UInt16 or SpecialType.System_Int32 or SpecialType.System_UInt32
        or SpecialType.System_Int64 or SpecialType.System_UInt64 or SpecialType.System_Char;

    /// <summary>
    /// A binary operator: string + joins the operands as strings, a user-defined engine operator
    /// is its extern, and the rest come from the operator tables. The left value may already be
    /// lowered, as for a compound assignment.
    /// </summary>
    private ValueSpec Binary(BinaryOperatorKind kind, IOperation left, ValueSpec leftValue, IOperation right, IMethodSymbol operatorMethod, IOperation at)
    {
        // The test is on the result type, so both "a" + 1 and 1 + "a" join strings, with each side
        // passed through AsString.
        if (kind == BinaryOperatorKind.Add && at.Type?.SpecialType == SpecialType.System_String)
        {
            var first = this.AsString(left, leftValue);
            var second = this.AsString(right, null);
            return this.Extern(ConcatSignature, at, null, new[] { first, second }, "SystemString");
        }

        // The left operand is lowered before the right, which keeps C#'s left-to-right order. A
        // compound assignment passes its target already lowered.
        leftValue ??= this.Lower(left);
        var rightValue = this.Lower(right);
        // An operator method declared in metadata, such as Vector3 +, becomes a static extern of
        // its two operands.
        if (operatorMethod != null && operatorMethod.DeclaringSyntaxReferences.Length == 0)
        {
            return this.ExternCall(operatorMethod, null, new[] { leftValue, rightValue }, at);
        }

        return this.Operator(kind, left.Type, leftValue, rightValue, at);
    }

    private ValueSpec Operator(BinaryOperatorKind kind, ITypeSymbol type, ValueSpec left, ValueSpec right, IOperation at)
    {
        var name = this.UdonType(type, LocationOf(at));
        // For reference types other than string, == and != use an equality extern. Types deriving
        // from UnityEngine.Object get Unity's own comparison, under which a destroyed object
        // equals null.
        if (kind is BinaryOperatorKind.Equals or BinaryOperatorKind.NotEquals && type.IsReferenceType && type.SpecialType != SpecialType.System_String)
        {
            var unity = InheritsUnityObject(type);
            var signature = kind == BinaryOperatorKind.Equals
                ? unity ? UdonExternSignatures.UnityObjectEqualitySignature : UdonExternSignatures.ObjectEqualitySignature
                : unity ? UdonExternSignatures.UnityObjectInequalitySignature : UdonExternSignatures.ObjectInequalitySignature;
            return this.Extern(signature, at, null, new[] { left, right }, "SystemBoolean");
        }

        // Every other operator, such as int + int or float < float, is looked up by the left
        // type's Udon name. The lookup also gives the result type.
        if (UdonExternSignatures.TryGetBinaryOperatorSignature(kind, name, out var operatorSignature, out var result))
        {
            return this.Extern(operatorSignature, at, null, new[] { left, right }, result);
        }

        return this.Unsupported(at);
    }

    private static bool InheritsUnityObject(ITypeSymbol type)
    {
        // The walk starts at the type itself, so UnityEngine.Object counts as inheriting from
        // itself.
        for (var current = type; current != null; current = current.BaseType)
        {
            if (current.ToDisplayString() == "UnityEngine.Object")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>A string operand as itself; any other as its ToString.</summary>
    private ValueSpec AsString(IOperation operand, ValueSpec value)
    {
        // Implicit conversions are unwrapped only when no value was passed in. For count + "
        // items", this drops the boxing to object, so the int's own ToString extern is called.
        while (operand is IConversionOperation { IsImplicit: true } conversion && conversion.Operand.Type != null && value == null)
        {
            operand = conversion.Operand;
        }

        value ??= this.Lower(operand);
        // An operand with no type, or one already of type string, is used as it is.
        if (operand.Type == null || operand.Type.SpecialType == SpecialType.System_String)
        {
            return value;
        }

        var name = this.UdonType(operand.Type, LocationOf(operand));
        var signature = UdonExternSignatures.BuildExternSignature(name, "ToString", Array.Empty<string>(), "SystemString");
        return this.Extern(signature, operand, value, Array.Empty<ValueSpec>(), "SystemString");
    }

    /// <summary>&amp;&amp; and || skip their right operand once the left one decides.</summary>
    private ValueSpec ShortCircuit(IBinaryOperation binary)
    {
        var result = this.slots.CreateTempSlot("SystemBoolean");
        var end = this.NewLabel("shortCircuit");
        this.nodes.Add(new PairNode(this.Lower(binary.LeftOperand), result));
        // a && b: the result takes a; if it is false, control jumps to the end, keeping false;
        // otherwise the result takes b. a || b: the result takes a; if it is false, control jumps
        // to orElse; otherwise it jumps to the end, keeping true; orElse assigns b to the result.
        // The right operand runs only when it decides the result.
        if (binary.OperatorKind == BinaryOperatorKind.ConditionalAnd)
        {
            this.nodes.Add(new TypedNode(result, end));
        }
        else
        {
            var right = this.NewLabel("orElse");
            this.nodes.Add(new TypedNode(result, right));
            this.nodes.Add(new NameNode(end));
            this.nodes.Add(new TextNode(right, false));
        }

        this.nodes.Add(new PairNode(this.Lower(binary.RightOperand), result));
        this.nodes.Add(new TextNode(end, false));
        return result;
    }

    private ValueSpec Choose(IConditionalOperation conditional)
    {
        var result = this.slots.CreateTempSlot(this.UdonType(conditional.Type, LocationOf(conditional)));
        var otherwise = this.NewLabel("else");
        var end = this.NewLabel("endChoice");
        // Both branches write one temp typed as the conditional's type, and only the branch taken
        // runs. The layout matches LowerIf with an else branch.
        this.nodes.Add(new TypedNode(this.Lower(conditional.Condition), otherwise));
        this.nodes.Add(new PairNode(this.Lower(conditional.WhenTrue), result));
        this.nodes.Add(new NameNode(end));
        this.nodes.Add(new TextNode(otherwise, false));
        this.nodes.Add(new PairNode(this.Lower(conditional.WhenFalse), result));
        this.nodes.Add(new TextNode(end, false));
        return result;
    }

    private ValueSpec Unary(IUnaryOperation unary)
    {
        var operand = this.Lower(unary.Operand);
        if (unary.OperatorKind == UnaryOperatorKind.Plus)
        {
            return operand;
        }

        var name = this.UdonType(unary.Operand.Type, LocationOf(unary));
        // Only operators without an operator method are looked up. The result slot takes the
        // operand's type, so ! on a bool and - on an int keep their types.
        if (unary.OperatorMethod == null && UdonExternSignatures.TryGetUnaryOperatorSignature(unary.OperatorKind, name, out var signature))
        {
            return this.Extern(signature, unary, null, new[] { operand }, name);
        }

        return this.Unsupported(unary);
    }

    /// <summary>++ and --: the target plus or minus one, written back; a postfix use reads the old value.</summary>
    private ValueSpec Increment(IIncrementOrDecrementOperation increment)
    {
        var type = increment.Target.Type;
        var before = this.Lower(increment.Target);
        // A postfix use whose value is read, such as a[i++], keeps a copy of the old value,
        // because the store below overwrites the target's slot. When i++ stands alone as a
        // statement, no copy is needed.
        var old = increment.IsPostfix && increment.Parent is not IExpressionStatementOperation ? this.Duplicate(before) : before;
        // The constant one is made in the target's CLR type, found by name, so Operator gets
        // operands of the same type. For a float this is System.Single, giving 1f. A name that is
        // not found falls back to int.
        var one = this.Constant(type, System.Convert.ChangeType(1, Type.GetType("System." + type.MetadataName) ?? typeof(int)), increment);
        var kind = increment.Kind == OperationKind.Increment ? BinaryOperatorKind.Add : BinaryOperatorKind.Subtract;
        var after = this.Operator(kind, type, old, one, increment);
        this.Store(increment.Target, after);
        return increment.IsPostfix ? old : after;
    }

    /// <summary>Reports a construct the core does not lower, and stands a null slot in for its value.</summary>
    private ValueSpec Unsupported(IOperation operation)
    {
        this.refusals.AddError(
            DiagnosticCodes.Udn0004,
            $"Alvadex cannot compile this {operation.Kind} to Udon: '{Snippet(operation)}'. Rewrite it with the statements and expressions Alvadex supports.",
            LocationOf(operation));
        // A construct with no type yields null. One with a type gets a null object slot, so the
        // callers can keep lowering around it.
        return operation.Type == null ? null : this.slots.GetNullSlot("SystemObject");
    }

    private static string Snippet(IOperation operation)
    {
        // Only the construct's first source line is shown, trimmed and cut to 80 characters
        // followed by "...".
        var text = operation.Syntax.ToString().Split('\n')[0].Trim();
        return text.Length > 80 ? text.Substring(0, 80) + "..." : text;
    }
}

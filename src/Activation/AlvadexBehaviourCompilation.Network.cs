/*
 * Network state in the compiler core. A Synced<T> field of the root is a synced slot of T, with
 * the interpolation its initializer names; reading its Value reads that slot, and writing it
 * writes the slot and requests serialization. Subscribe declares a handler that the
 * deserialization event calls. The networking package's event methods are their Udon externs on
 * the behaviour they are called on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Operations;
using SyntaxNodes;

namespace Activation;

internal sealed partial class AlvadexBehaviourCompilation
{
    private const string NetworkEventsName = "Alvadex.NetworkEvents";
    private const string DeserializationEvent = "OnDeserialization";

    /// <summary>The delayed events run at EventTiming.Update, the first value of that enum.</summary>
    private const string EventTimingType = "VRCUdonCommonEnumsEventTiming";

    private readonly Dictionary<IFieldSymbol, ValueSpec> syncedSlots = new Dictionary<IFieldSymbol, ValueSpec>(SymbolEqualityComparer.Default);
    private List<IMethodSymbol> subscribers;

    /// <summary>
    /// The interpolation is the constant argument of the field's initializer (none without one);
    /// the initializer itself does not run.
    /// </summary>
    private void DeclareSynced(IFieldSymbol field)
    {
        var interpolation = Qualifier.Value0;
        var initializer = this.InitializerOf(field);
        var creation = initializer?.Value is IConversionOperation { IsImplicit: true } targetTyped ? targetTyped.Operand : initializer?.Value;
        if (creation is IObjectCreationOperation { Arguments: { Length: 1 } arguments } && arguments[0].Value.ConstantValue is { HasValue: true } constant)
        {
            interpolation = constant.Value switch
            {
                1 => Qualifier.Value1,
                2 => Qualifier.Value2,
                _ => Qualifier.Value0,
            };
        }
        else if (initializer != null)
        {
            this.Unsupported(initializer.Value);
        }

        var type = this.UdonType(((INamedTypeSymbol)field.Type).TypeArguments[0], FirstLocation(field));
        var name = field.AssociatedSymbol?.Name ?? field.Name;
        this.syncedSlots.Add(field.OriginalDefinition, this.slots.CreateNamedSlot(name, type, null, IsSerialized(field), interpolation));
    }

    /// <summary>None without synced fields, Continuous when one is interpolated, otherwise Manual.</summary>
    private Access SyncMode()
    {
        if (this.syncedSlots.Count == 0)
        {
            return Access.Value0;
        }

        return this.syncedSlots.Values.Any(slot => slot.Interpolation != Qualifier.Value0) ? Access.Value1 : Access.Value2;
    }

    private ValueSpec OwnSyncedSlot(IOperation instance) =>
        instance is IFieldReferenceOperation { Instance: null or IInstanceReferenceOperation } field &&
        this.syncedSlots.TryGetValue(field.Field.OriginalDefinition, out var slot) ? slot : null;

    private ValueSpec ReadSynced(IPropertyReferenceOperation reference) => this.OwnSyncedSlot(reference.Instance) ?? this.Unsupported(reference);

    private void WriteSynced(IPropertyReferenceOperation reference, ValueSpec value)
    {
        this.Copy(value, this.ReadSynced(reference));
        var behaviour = this.slots.GetThisSlot(UdonTypeDescriptor.UdonBehaviourComponent().UdonName());
        this.Extern(UdonExternSignatures.RequestSerializationSignature, reference, behaviour, Array.Empty<ValueSpec>(), "SystemVoid");
    }

    private static bool IsNetworkCall(IInvocationOperation invocation) =>
        invocation.TargetMethod.ContainingType.IsSynced() || invocation.TargetMethod.ContainingType.ToDisplayString() == NetworkEventsName;

    /// <summary>
    /// Subscribe leaves no code of its own. An event method's first argument is the behaviour it
    /// is called on; the delayed events also take their timing.
    /// </summary>
    private ValueSpec LowerNetworkCall(IInvocationOperation invocation)
    {
        if (invocation.TargetMethod.ContainingType.IsSynced())
        {
            return this.SubscribedHandler(invocation) == null ? this.Unsupported(invocation) : null;
        }

        var values = this.Arguments(invocation.Arguments).ToList();
        var signature = (invocation.TargetMethod.Name, values.Count) switch
        {
            ("SendCustomNetworkEvent", 3) => UdonExternSignatures.SendCustomNetworkEventSignature,
            ("SendCustomNetworkEvent", 4) => UdonExternSignatures.SendCustomNetworkEventWithValueSignature,
            ("SendCustomEventDelayedSeconds", 3) => UdonExternSignatures.SendCustomEventDelayedSecondsSignature,
            ("SendCustomEventDelayedFrames", 3) => UdonExternSignatures.SendCustomEventDelayedFramesSignature,
            _ => null,
        };
        if (signature == null)
        {
            return this.Unsupported(invocation);
        }

        if (invocation.TargetMethod.Name != "SendCustomNetworkEvent")
        {
            values.Add(this.slots.GetConstantSlot(EventTimingType, 0));
        }

        return this.Extern(signature, invocation, values[0], values.Skip(1), "SystemVoid");
    }

    /// <summary>The handler of `field.Subscribe(Method)` on an own synced field and method; otherwise null.</summary>
    private IMethodSymbol SubscribedHandler(IInvocationOperation invocation)
    {
        if (invocation.TargetMethod.ContainingType.IsSynced() && invocation.TargetMethod.Name == "Subscribe" && this.OwnSyncedSlot(invocation.Instance) != null &&
            invocation.Arguments.Length == 1 &&
            invocation.Arguments[0].Value is IDelegateCreationOperation { Target: IMethodReferenceOperation { Instance: null or IInstanceReferenceOperation } handler } &&
            this.IsOwn(handler.Method))
        {
            return this.MostDerived(handler.Method);
        }

        return null;
    }

    /// <summary>Every handler the root's own methods subscribe, once each, in source order.</summary>
    private List<IMethodSymbol> Subscribers()
    {
        this.subscribers ??= this.syncedSlots.Count == 0
            ? new List<IMethodSymbol>()
            : this.ownTypes
                .SelectMany(type => type.GetMembers().OfType<IMethodSymbol>())
                .SelectMany(method => method.DeclaringSyntaxReferences)
                .Select(reference => this.usage.GetSemanticModel(reference.SyntaxTree).GetOperation(reference.GetSyntax()))
                .Where(body => body != null)
                .SelectMany(body => body.Descendants().OfType<IInvocationOperation>())
                .Select(this.SubscribedHandler)
                .Where(handler => handler != null)
                .Distinct<IMethodSymbol>(SymbolEqualityComparer.Default)
                .ToList();
        return this.subscribers;
    }

    /// <summary>The deserialization entry point calls each subscribed handler before the behaviour's own method.</summary>
    private void CallSubscribers(string label)
    {
        if (!EventRegistry.TryGetEvent(DeserializationEvent, out var udonEvent) || label != udonEvent.UdonSymbol)
        {
            return;
        }

        foreach (var handler in this.Subscribers())
        {
            this.Call(this.FrameOf(handler, null).Label, this.NewLabel(handler.Name + "_back"));
        }
    }

    /// <summary>A behaviour with subscribers but no deserialization event of its own gets one that calls them.</summary>
    private void DeclareDeserialization(HashSet<string> exported, MethodFrame initializer, ValueSpec pending)
    {
        EventRegistry.TryGetEvent(DeserializationEvent, out var udonEvent);
        if (this.Subscribers().Count == 0 || !exported.Add(udonEvent.UdonSymbol))
        {
            return;
        }

        this.BeginEntryPoint(udonEvent.UdonSymbol, initializer, pending);
        this.nodes.Add(new EmptyNode());
    }
}

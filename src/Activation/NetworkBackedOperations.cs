/*
 * Collects, in one walk over every descendant of an operation, the pieces a later stage reads:
 * invocations that touch network-state-backed collections or arguments, filtered constructor
 * arguments, value-returning statements of methods with network-state-backed return types, and
 * simple assignments whose target type resolves. OperationScanner does the walk and stores four
 * lists that its accessors return unchanged. It wraps each invocation in a CollectionAddCall,
 * which classifies the call once in its constructor and keeps it only if HasCollectionEffect
 * holds. Nothing is recomputed after construction.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Operations;

namespace Activation {
    internal sealed class OperationScanner
    {
        /// <summary>
        /// Root passed in; the lists below hold only its descendants, never the root itself.
        /// </summary>
        private readonly IOperation operation;
        private readonly IReadOnlyList<CollectionAddCall> list;
        private readonly IReadOnlyList<IArgumentOperation> args;
        private readonly IReadOnlyList<(IReturnOperation, IMethodSymbol)> returns;
        private readonly IReadOnlyList<(ISimpleAssignmentOperation, ITypeSymbol)> assignments;
        
        public OperationScanner(IOperation operation, SemanticModel model) {
            this.operation = operation;
            var list = new List<CollectionAddCall>();
            var args =  new List<IArgumentOperation>();
            var rets =  new List<(IReturnOperation, IMethodSymbol)>();
            var asgs =  new List<(ISimpleAssignmentOperation, ITypeSymbol)>();
            // Each branch ends with continue, so a node lands in at most one list.
            foreach (IOperation child in operation.Descendants()) {
                if (child is IInvocationOperation invocation) {
                    // Every invocation is wrapped, but only those with a filtered argument, an
                    // Add-style element type or a SetValue-style value type are kept.
                    var call = new CollectionAddCall(invocation);
                    
                    if (call.HasCollectionEffect()) {
                        list.Add(call);
                    }
                    continue;
                }
                if (child is IObjectCreationOperation creation) {
                    // Only the filtered arguments are kept, not the creation itself, so callers
                    // lose which constructor they came from.
                    args.AddRange(creation.Arguments.Where(x => x.IsNetworkStateBackedBehaviour()));
                    continue;
                }
                // The property pattern skips a bare return with no value.
                if (child is IReturnOperation { ReturnedValue: { } } ret) {
                    // The symbol enclosing the return's start position is the method or function
                    // it returns from.
                    var owner = model.GetEnclosingSymbol(child.Syntax.SpanStart) as IMethodSymbol;
                    // A return inside a lambda has an anonymous-function owner and is dropped;
                    // local functions and ordinary methods are kept if their return type passes
                    // the check.
                    if (owner is { MethodKind: not MethodKind.AnonymousFunction } && owner.ReturnType.IsNetworkStateBacked()) {
                        rets.Add((ret, owner));
                    }
                    continue;
                }
                if (child is ISimpleAssignmentOperation assign) {
                    // Assignments whose target type cannot be found come back null and are
                    // skipped.
                    var type = assign.GetTargetType();
                    if (type != null) {
                        asgs.Add((assign, type));
                    }
                }
            }

            this.list = list;
            this.args = args;
            this.returns = rets;
            this.assignments = asgs;
        }

        public IOperation GetRoot() => this.operation;
        public IReadOnlyList<CollectionAddCall> GetCollectionCalls() => this.list;
        public IReadOnlyList<IArgumentOperation> GetAddedArguments() => this.args;
        public IReadOnlyList<(IReturnOperation ret, IMethodSymbol method)> ReturnedValues => returns;
        public IReadOnlyList<(ISimpleAssignmentOperation, ITypeSymbol)> Assignments => assignments;
    }

    /// <summary>
    /// Classifies one invocation by its method name, argument count and the receiver's generic type
    /// arguments, filling at most one of the added or assigned pairs; fields left unset stay null.
    /// </summary>
    internal sealed class CollectionAddCall
    {
        private const string nameAddFunc = "Add";
        private const string nameSetFunc = "SetValue";
        private const int argSetterConstValue = 0;
        private const int argSetterFieldSymbol = 1;
        private const int argSetterNetworkTypeIndex = 1;
        private const int argSetterLocalValue = 2;
        internal const int FirstArgumentIndex = 0;
        internal const int SecondArgumentIndex = 1;

        private readonly IInvocationOperation operation;
        private readonly bool isInstanceTargetBacked;
        private readonly IReadOnlyList<IArgumentOperation> arguments;

        private readonly ITypeSymbol addedType;
        private readonly IOperation valueToAdd;
        private readonly ITypeSymbol assignedType;
        private readonly IOperation setValue;
        
        public CollectionAddCall(IInvocationOperation operation) {
            this.operation = operation;
            // True only for an explicit receiver other than this or base whose type the behaviour
            // scanner accepts.
            this.isInstanceTargetBacked = operation.Instance != null
                                          && operation.Instance is not IInstanceReferenceOperation
                                          && BehaviourScanner.IsUnityBehaviour(operation.Instance.Type);
            // Filtered from all arguments, whatever the method name, so any call can qualify
            // through its arguments alone.
            this.arguments = operation.Arguments.Where(x => x.IsNetworkStateBackedBehaviour()).ToList();

            string name = operation.TargetMethod.Name;
            
            // fieldClass.Add(fieldSymbol);
            if (name == nameAddFunc) {
                // Single-argument Add on a container type: the element type is the first type
                // argument, and the value is the only argument.
                if (operation.Arguments.Length == 1
                    && operation.Instance?.Type is INamedTypeSymbol instanceNamedType
                    && instanceNamedType.IsNetworkStateBackedBehaviourContainer()) {
                    // If the element type is not network-state-backed, both fields stay null even
                    // though the receiver is a container.
                    if (instanceNamedType.TypeArguments[0].IsNetworkStateBacked()) {
                        this.addedType = instanceNamedType.TypeArguments[0];
                        this.valueToAdd = operation.Arguments[FirstArgumentIndex].Value;
                    }
                }
            }

            // fieldClass.SetValue(fieldSymbol, localField);
            if (name is nameAddFunc or nameSetFunc) {
                // Two-argument Add or SetValue, as in a key/value Add(key, value): the second type
                // argument and the second argument are used. The argument counts keep this branch
                // and the one above exclusive, so at most one of addedType and assignedType is set.
                if (operation.Arguments.Length == 2
                    && operation.Instance?.Type is INamedTypeSymbol innerClass
                    && innerClass.GenericClassHasNetworkStateType()) {
                    // The value type is the second type argument; if it fails the check, nothing
                    // is recorded.
                    if (innerClass.TypeArguments[1].IsNetworkStateBacked()) {
                        this.assignedType = innerClass.TypeArguments[1];
                        this.setValue = operation.Arguments[SecondArgumentIndex].Value;
                    }
                }
            }
        }

        public IInvocationOperation GetInvocation() => this.operation;
        public bool IsExternalInstance() => this.isInstanceTargetBacked;
        public IReadOnlyList<IArgumentOperation> GetFilteredArguments() => this.arguments;

        public ITypeSymbol GetAddedType() => this.addedType;
        public IOperation GetAddedValue() => this.valueToAdd;
        public ITypeSymbol GetAssignedType() => this.assignedType;
        public IOperation GetAssignedValue() => this.setValue;
        /// <summary>
        /// False means the scanner drops the call.
        /// </summary>
        public bool HasCollectionEffect() => this.GetFilteredArguments().Count > 0 || this.GetAddedType() != null || this.GetAssignedType() != null;
    }

}

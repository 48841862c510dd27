/*
 * Gives each instance field and field-like event of a type, including those declared in base
 * classes up to object or ValueType, a numbered slot. Slots follow declaration order with
 * base-class members first. Each slot is the member's position plus one, because slot 0 stands for
 * the object itself. Lookups go through OriginalDefinition, so members of a constructed generic
 * type resolve to the same slot as their definitions. The field list handed to the constructor is
 * stored as given and is not the list used for numbering.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Activation
{
    internal sealed class FieldEventLayout
    {
        readonly INamedTypeSymbol targetType;
        readonly IReadOnlyList<IFieldSymbol> instanceFields;
        /// <summary>
        /// Slot 0 is the one Increment skips when numbering members.
        /// </summary>
        public const int FirstIndex = 0;
        readonly IReadOnlyList<IEventSymbol> instanceEvents;

        public INamedTypeSymbol GetTargetType()
        {
            return this.targetType;
        }

        public IReadOnlyList<IFieldSymbol> GetInstanceFields()
        {
            return this.instanceFields;
        }

        public int GetLayoutSize()
        {
            // The extra 1 is slot 0, so for instance fields [x, y] and no events the size is 3.
            return this.GetInstanceFields().Count + this.GetInstanceEvents().Count + 1;
        }

        public IReadOnlyList<IEventSymbol> GetInstanceEvents()
        {
            return this.instanceEvents;
        }

        readonly Dictionary<IFieldSymbol, int> fieldIndices = new Dictionary<IFieldSymbol, int>(SymbolEqualityComparer.Default);
        readonly Dictionary<IEventSymbol, int> eventIndices = new Dictionary<IEventSymbol, int>(SymbolEqualityComparer.Default);

        public FieldEventLayout(INamedTypeSymbol namedType, IReadOnlyList<IFieldSymbol> fields)
        {
            this.targetType = namedType;
            this.instanceFields = fields;
            this.instanceEvents = CollectFieldLikeEvents(namedType);
            var eventsAndFields = GetEventsAndFields(namedType);
            for (var i = 0; i < eventsAndFields.Count; i++)
            {
                if (eventsAndFields[i] is IFieldSymbol field)
                {
                    // Keys use OriginalDefinition to match the lookups in TryGetFieldIndex and
                    // TryGetEventIndex, and position i in the combined list becomes slot i + 1.
                    this.fieldIndices[field.OriginalDefinition] = Increment(i);
                }
                else if (eventsAndFields[i] is IEventSymbol ev)
                {
                    this.eventIndices[ev.OriginalDefinition] = Increment(i);
                }
            }
        }

        public bool TryGetEventIndex(IEventSymbol symbol, out int index)
        {
            return this.eventIndices.TryGetValue(symbol.OriginalDefinition, out index);
        }

        /// <summary>
        /// get field-like events in the class and its base class.
        /// </summary>
        static IReadOnlyList<IEventSymbol> CollectFieldLikeEvents(INamedTypeSymbol type)
        {
            var result = new List<IEventSymbol>();
            // Recursion stops at object and ValueType, and base events are added before the type's
            // own events.
            if (type.BaseType != null && type.BaseType.SpecialType != SpecialType.System_Object &&
                type.BaseType.SpecialType != SpecialType.System_ValueType)
            {
                result.AddRange(CollectFieldLikeEvents(type.BaseType));
            }

            result.AddRange(GetFieldLikeEvents(type));
            return result;
        }

        static IEnumerable<IEventSymbol> GetFieldLikeEvents(INamedTypeSymbol type)
        {
            // An event counts as field-like when its add accessor is compiler-generated, that is,
            // when it was declared without explicit add and remove accessors.
            return type.GetMembers().OfType<IEventSymbol>().Where(c =>
                !c.IsStatic && c.AddMethod is
                {
                    IsImplicitlyDeclared: true
                });
        }

        static IEnumerable<IFieldSymbol> GetFields(INamedTypeSymbol type)
        {
            // Keeps explicit non-const instance fields, plus compiler-generated backing fields
            // tied to a property or event, such as an auto-property's backing field.
            return type.GetMembers().OfType<IFieldSymbol>().Where(c =>
                !c.IsStatic &&
                !c.IsConst &&
                (!c.IsImplicitlyDeclared ||
                 c.AssociatedSymbol is IPropertySymbol || c.AssociatedSymbol is IEventSymbol));
        }

        // fields and field-like events in the base class are initialized first.
        static IReadOnlyList<ISymbol> GetEventsAndFields(INamedTypeSymbol type)
        {
            var result = new List<ISymbol>();
            if (type.BaseType != null && type.BaseType.SpecialType != SpecialType.System_Object &&
                type.BaseType.SpecialType != SpecialType.System_ValueType)
            {
                // For example, if A declares int x and B : A declares int y, this yields [x, y]
                // for B, so x gets slot 1 and y gets slot 2.
                result.AddRange(GetEventsAndFields(type.BaseType));
            }

            result.AddRange(GetFields(type));
            result.AddRange(GetFieldLikeEvents(type));
            return result;
        }

        public static int Increment(int position)
        {
            return position + 1; // object is initialized at first.
        }

        public bool TryGetFieldIndex(IFieldSymbol symbol, out int index)
        {
            return this.fieldIndices.TryGetValue(symbol.OriginalDefinition, out index);
        }

        public static IReadOnlyList<IFieldSymbol> CollectFields(INamedTypeSymbol namedType)
        {
            var result = new List<IFieldSymbol>();
            // Unlike the other walks, this one stops only at object, not at ValueType.
            if (namedType.BaseType != null && namedType.BaseType.SpecialType != SpecialType.System_Object)
            {
                result.AddRange(CollectFields(namedType.BaseType));
            }

            result.AddRange(GetFields(namedType));

            return result;
        }
    }
}

/*
 * Hands out named value slots and deduplicates them, so each field, scoped local, this type, null
 * type and distinct constant maps to exactly one ValueSpec. Every name passes through
 * MakeUniqueName, which records it in a shared set so no two slots ever share a name. Each slot is
 * appended to one list in creation order, and GetSlots returns that list. Locals are looked up in
 * a dictionary chosen by the current scope, so SetScope must be called before locals of a method
 * are requested.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.CodeAnalysis;

namespace Activation {
    internal sealed class VariableAllocator {
        /// <summary>
        /// Every name issued so far, compared ordinally; nothing is ever removed.
        /// </summary>
        private readonly HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
        private readonly Dictionary<IFieldSymbol, ValueSpec> fields = new Dictionary<IFieldSymbol, ValueSpec>(SymbolEqualityComparer.Default);
        private readonly Dictionary<ILocalSymbol, ValueSpec> localMembers = new Dictionary<ILocalSymbol, ValueSpec>(SymbolEqualityComparer.Default);
        /// <summary>
        /// One local map per scope name, so the same local symbol seen under two scopes gets two
        /// slots.
        /// </summary>
        private readonly Dictionary<string, Dictionary<ILocalSymbol, ValueSpec>> localMembersByMethod = new Dictionary<string, Dictionary<ILocalSymbol, ValueSpec>>(StringComparer.Ordinal);
        private readonly Dictionary<string, ValueSpec> constMembers = new Dictionary<string, ValueSpec>(StringComparer.Ordinal);
        private readonly Dictionary<string, ValueSpec> thisMembers = new Dictionary<string, ValueSpec>(StringComparer.Ordinal);
        private readonly Dictionary<string, ValueSpec> nullMembers = new Dictionary<string, ValueSpec>(StringComparer.Ordinal);
        
        /// <summary>
        /// Only slots made through Add appear here; registered slots that came from elsewhere are
        /// not appended.
        /// </summary>
        private readonly List<ValueSpec> list = new List<ValueSpec>();
        /// <summary>
        /// The constant and temp counters only grow, so their numbers can skip but never repeat.
        /// </summary>
        private int constId;
        private int uniqueId;
        private string currentMethodName;
        
        public IReadOnlyList<ValueSpec> GetSlots() => this.list;

        public string GetScope() => this.currentMethodName;

        public void SetScope(string name) {
            this.currentMethodName = name;
        }

        private Dictionary<ILocalSymbol, ValueSpec> GetLocalDictionary() {
            // A null or empty scope falls back to the single shared local map.
            if (string.IsNullOrEmpty(this.GetScope())) {
                return localMembers;
            }

            if (!localMembersByMethod.TryGetValue(this.GetScope(), out var result)) {
                // Created on the first lookup for that scope and kept for later calls.
                localMembersByMethod[this.GetScope()] = result = new Dictionary<ILocalSymbol, ValueSpec>(SymbolEqualityComparer.Default);
            }

            return result;
        }

        public ValueSpec GetFieldSlot(IFieldSymbol fieldSymbol, string type, bool exported, object defaultValue, string unprefixedName = null, Qualifier? interpolation = null) {
            // Later calls return the first slot and ignore the type, default and interpolation passed
            // in.
            if (this.fields.TryGetValue(fieldSymbol, out var existing)) {
                return existing;
            }

            // The name is the given unprefixed name, or the field name if none is given, made
            // unique.
            var created = this.Add(new ValueSpec(this.MakeUniqueName(unprefixedName ?? fieldSymbol.Name), type, Priority.Value0, exported, defaultValue, interpolation));
            this.fields.Add(fieldSymbol, created);
            return created;
        }

        public bool TryGetFieldSlot(IFieldSymbol fieldSymbol, out ValueSpec variable) {
            return this.fields.TryGetValue(fieldSymbol, out variable);
        }

        public void RegisterFieldSlot(IFieldSymbol fieldSymbol, ValueSpec variable) {
            // The first registration wins; later ones for the same field are ignored without
            // error.
            if (!this.fields.ContainsKey(fieldSymbol)) {
                this.fields.Add(fieldSymbol, variable);
            }
        }

        /// <summary>
        /// Always allocates a new package per call (not shared with others).
        /// </summary>
        public ValueSpec CreateNamedSlot(string unprefixed, string runtimeType, object defaultValue, bool exported, Qualifier? interpolation = null) {
            return this.Add(new ValueSpec(this.MakeUniqueName(unprefixed), runtimeType, Priority.Value0, exported, defaultValue, interpolation));
        }

        public ValueSpec GetLocalSlot(ILocalSymbol symbol, string type) {
            if (this.GetLocalDictionary().TryGetValue(symbol, out var existing)) {
                return existing;
            }

            // A local named x gets a name starting "local_x", with a suffix if that is taken.
            var created = this.Add(new ValueSpec(this.MakeUniqueName("local_" + symbol.Name), type, Priority.Value1, false, null, null));
            this.GetLocalDictionary().Add(symbol, created);
            return created;
        }

        public bool TryGetLocalSlot(ILocalSymbol localSymbol, out ValueSpec variable) {
            return this.GetLocalDictionary().TryGetValue(localSymbol, out variable);
        }

        public void RegisterLocalSlot(ILocalSymbol localSymbol, ValueSpec variable) {
            // Same first-wins rule as fields, applied within the current scope's map.
            if (!this.GetLocalDictionary().ContainsKey(localSymbol)) {
                this.GetLocalDictionary().Add(localSymbol, variable);
            }
        }

        public ValueSpec CreateTypedSlot(string name, string type, object value = null) {
            return this.Add(new ValueSpec(this.MakeUniqueName(name), type, Priority.Value4, false, value, null));
        }

        public ValueSpec GetThisSlot(string type) {
            if (this.thisMembers.TryGetValue(type, out var member)) {
                return member;
            }

            // One this slot per type string, with the this marker as its value.
            var newThis = this.Add(new ValueSpec(this.MakeUniqueName("__this_" + type), type, Priority.Value3, false, ThisMarker.Instance, null));
            this.thisMembers.Add(type, newThis);
            return newThis;
        }
        
        public ValueSpec GetNullSlot(string type) {
            if (this.nullMembers.TryGetValue(type, out var member)) {
                return member;
            }

            var created = this.Add(new ValueSpec(this.MakeUniqueName("null_" + type), type, Priority.Value3, false, null, null));
            this.nullMembers.Add(type, created);
            return created;
        }

        public ValueSpec CreateTempSlot(string type) {
            // The counter makes each base name distinct before uniquing, giving temp_0, temp_1 and
            // so on.
            return this.Add(new ValueSpec(this.MakeUniqueName($"temp_{this.uniqueId++}"), type, Priority.Value2, false, null, null));
        }

        public ValueSpec GetConstantSlot(string type, object value) {
           // The value's runtime type is part of the key, so int 1 and long 1 get separate slots;
           // GetType means value must not be null. For 1.5f the key ends in "|System.Single|1.5".
           string key = $"{type}|{value.GetType().FullName}|{SerializeConstant(value)}";
            if (this.constMembers.TryGetValue(key, out var member)) {
                return member;
            }

            var created = this.Add(new ValueSpec(this.MakeUniqueName($"const_{this.constId++}"), type, Priority.Value3, false, value, null));
            this.constMembers.Add(key, created);
            return created;
        }

        private static string SerializeConstant(object value)
        {
            // Round-trip format under the invariant culture keeps close floats and doubles apart
            // and makes the key independent of the machine's locale.
            return value switch {
                float fl => fl.ToString("R", CultureInfo.InvariantCulture),
                double dbl => dbl.ToString("R", CultureInfo.InvariantCulture),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture),
            };
        }

        public bool IsNameUsed(string name) {
            return this.names.Contains(name);
        }

        public string MakeUniqueName(string name) {
            string suggestion = name;
            int i = 0;
            // Tries the name itself, then name_0, name_1 and so on. If x and x_0 are already
            // taken, the loop adds x_1.
            while (!this.names.Add(suggestion)) {
                suggestion = $"{name}_{i++}";
            }
            
            return suggestion;
        }

        private ValueSpec Add(ValueSpec variable) {
            list.Add(variable);
            return variable;
        }
    }
}

using System.Collections.Generic;

namespace Activation
{
    /// <summary>Stands for the behaviour instance itself.</summary>
    internal sealed class ThisMarker
    {
        /// <summary>
        /// There is one shared instance and the constructor is private, so a reference comparison
        /// identifies "this".
        /// </summary>
        public static readonly ThisMarker Instance = new ThisMarker();

        private ThisMarker() { }

        public override string ToString() => "this";
    }

    /// <summary>A parameter of an Udon event: its name and type name.</summary>
    internal sealed class UdonParameter
    {
        /// <summary>
        /// Name and type name are stored without checks and may be null.
        /// </summary>
        public UdonParameter(string name, string typeName)
        {
            Name = name;
            TypeName = typeName;
        }

        public string Name { get; }

        public string TypeName { get; }
    }

    /// <summary>
    /// An Udon event with its parameters; its Udon symbol is the name with a leading
    /// underscore and a lower-case first letter.
    /// </summary>
    internal sealed class UdonEvent
    {
        public UdonEvent(string name, params UdonParameter[] parameters)
        {
            Name = name;
            // The name must be non-empty: an empty name throws from name[0], and null throws
            // before that. "SendEvent" becomes "_sendEvent", lowered with the invariant culture.
            UdonSymbol = "_" + char.ToLowerInvariant(name[0]) + name.Substring(1);
            // With no arguments, params supplies an empty array; an explicit null argument is
            // stored as null.
            Parameters = parameters;
        }

        public string Name { get; }

        public string UdonSymbol { get; }

        public IReadOnlyList<UdonParameter> Parameters { get; }

        public bool IsMarked { get; private set; }

        /// <summary>
        /// Marking is one-way, since nothing clears IsMarked, and returns this so calls can be
        /// chained.
        /// </summary>
        public UdonEvent Mark()
        {
            IsMarked = true;
            return this;
        }
    }
}

using System;

namespace Alvadex.Compiler.Scope
{
    /// <summary>
    /// One recorded exclusion of an assembly or a directory GUID.
    /// </summary>
    public sealed class Exclusion
    {
        public ExclusionKind Kind { get; }

        /// <summary>The assembly's simple name, or the directory GUID.</summary>
        public string Key { get; }

        /// <summary>Why it's here.</summary>
        public string Note { get; }

        /// <summary>False records the exclusion without applying it.</summary>
        public bool Enabled { get; }

        public Exclusion(ExclusionKind kind, string key, string note = null, bool enabled = true)
        {
            Kind = kind;
            Key = key ?? throw new ArgumentNullException(nameof(key));
            Note = note;
            Enabled = enabled;
        }

        public override string ToString()
        {
            // A disabled assembly "Foo" prints as "!asm:Foo". Any kind other than Assembly prints
            // with "guid:".
            return (Enabled ? "" : "!") + (Kind == ExclusionKind.Assembly ? "asm:" : "guid:") + Key;
        }
    }
}
